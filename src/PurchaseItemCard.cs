/*
 * Shows one activity-store entry. Setup hides all four sub-cards through ResetData, then enables
 * and fills the one that matches the shop type. It also sets the name, bundle quantity and
 * remaining purchase limit, and decides whether the entry can be clicked. Every frame, Update
 * redraws the remaining-time text from the TimePeriod handed to Setup.
 */
using UnityEngine;

public class PurchaseItemCard : MonoBehaviour
{
	public ItemCard itemCard;
	public UnitsCard unitsCard;
	public StuffsCard stuffsCard;
	public WeaponsCard weaponCard;
	public UILabel NameLabel;   
	public UIStarCount Rare;
	public UILabel NumLabel;  
	public UILabel InfoLabel;  
	
	public UILabel TimeTitleLabel; 
	public UILabel TimeLabel;  
	
	public UILabel BuyNumLabel;  
	
	public GameObject NumTitleLabel; 
	public GameObject NumPic; 
	
	public GameObject selectPic;  
	
	public GameObject blackPic;  
	
	public int storeID;  
	public ShopItemType sType;
	/// <summary>
	/// Replaced by the period passed to Setup. The default instance only serves frames that run
	/// before Setup.
	/// </summary>
	TimePeriod time = new TimePeriod();
	
	public bool isSelect = false;
	
	static UIAtlas defaultAtlas = null;
	
	void Start()
	{
	
	}
	
	void Update()
	{ 
		ShowLeftTime();
	}

	void Awake()
	{
	}
	
	public void Setup(ClientData.ActivityStoreContent sitem,TimePeriod Ttime)
	{
		time = Ttime;
		// Clearing first means a reused card shows at most one sub-card. An unlisted shop type
		// leaves all four hidden.
		ResetData();
		storeID = sitem.shopID;
		sType = (ShopItemType)sitem.shopType;		
		
		if(sType == ShopItemType.Item)
		{
			itemCard.gameObject.SetActive(true);
			itemCard.Setup(sitem.id,StuffCardType.OnlyIcon);
			NameLabel.text = Caption.Get("Item_"+ sitem.id);
		}
		else if(sType == ShopItemType.Pack) // 後來的Item 一律用pack商品的形式
		{
			// Pack entries take their icon from iconID, and their name, info caption key and star
			// rarity straight from the entry, instead of deriving keys from the ID.
			itemCard.gameObject.SetActive(true);
			itemCard.Setup(sitem.iconID,StuffCardType.OnlyIcon);
			
			itemCard.InfoLabel.text = Caption.Get(sitem.info);
			NameLabel.text = Caption.Get(sitem.name);
			Rare.star = sitem.rare;
			
		}
		else if(sType == ShopItemType.Skill)
		{
			stuffsCard.gameObject.SetActive(true);
			stuffsCard.Setup(sitem.id,StuffCardType.OnlyIcon,true);
			NameLabel.text = Caption.Get("Skill_"+ sitem.id);
		}
		else if(sType == ShopItemType.Unit)
		{
			unitsCard.gameObject.SetActive(true);
			unitsCard.Setup(sitem.id, UnitCardType.onlyhead,true);
			NameLabel.text = Caption.Get("unit_"+ sitem.id);
		}
		else if(sType == ShopItemType.Weapon)
		{
			weaponCard.gameObject.SetActive(true);
			weaponCard.SetUpById(sitem.id, WeaponCardType.store);
			NameLabel.text = Caption.Get("Weapon_"+ sitem.id);
		}
		else if(sType == ShopItemType.Gem)
		{
			itemCard.gameObject.SetActive(true);
			itemCard.SetupCurrency("Gem");
			NameLabel.text = Caption.Get("Gem");
		}
		else if(sType == ShopItemType.Gold)
		{
			itemCard.gameObject.SetActive(true);
			itemCard.SetupCurrency("Gold");
			NameLabel.text = Caption.Get("Gold");
		}
		
		// The bundle size is shown as, for example, "X 5".
		BuyNumLabel.text = "X " + sitem.num;
		// A limit of -1 means unlimited: the count and its title are hidden and the button stays
		// enabled. Zero disables the button and shows the dark overlay. Any other value is shown
		// as the remaining count.
		if(sitem.limit != -1)
		{
			NumLabel.text = sitem.limit.ToString();
			NumTitleLabel.SetActive(true);
			NumPic.SetActive(true);
		}
		else 
		{
			NumLabel.text = string.Empty;
			NumTitleLabel.SetActive(false);
			NumPic.SetActive(false);
		}
		
		if(sitem.limit == 0)
		{
			UIButton btn = this.gameObject.GetComponent<UIButton>();
			btn.enabled = false;
			blackPic.SetActive(true);
		}
		else
		{
			UIButton btn = this.gameObject.GetComponent<UIButton>();
			btn.enabled = true;
			blackPic.SetActive(false);
		}
			
	}
	
	public void ResetData()
	{
		if(NumLabel != null)
		{
			NumLabel.text = string.Empty;
		}
		
		if(InfoLabel != null)
		{
			InfoLabel.text = string.Empty;
		}
		
		itemCard.gameObject.SetActive(false);
		unitsCard.gameObject.SetActive(false);
		stuffsCard.gameObject.SetActive(false);
		weaponCard.gameObject.SetActive(false);
	}
	
	void ShowLeftTime()
	{
		// With no dates set, or both set to empty, the time title is hidden. Otherwise the largest
		// non-zero unit of time left until the end is shown, for example "3" days. Anything over
		// 365 days shows "Forever", and outside the period shows "OutOfTime".
		if((time.dateBegin == null && time.dateEnd == null) || (time.dateBegin == string.Empty && time.dateEnd == string.Empty))
		{
			TimeTitleLabel.gameObject.SetActive(false);
			TimeLabel.text = string.Empty;
		}
		
		else
		{
			System.DateTime finalDateTime = ClientData.GetApproxServerTime();
			if(time.IsInTime(finalDateTime))
			{
				TimeTitleLabel.gameObject.SetActive(true);
				System.TimeSpan intervalTime = time.GetEndTime() - finalDateTime;
				if(intervalTime.Days > 365)
				{
					TimeLabel.text = Caption.Get("Forever");
				}
				else if(intervalTime.Days != 0)
				{
					TimeLabel.text = intervalTime.Days.ToString() + Caption.Get("Days");
				}
				else if(intervalTime.Hours != 0)
				{
					TimeLabel.text = intervalTime.Hours.ToString() + Caption.Get("Hours");
				}
				else 
				{
					TimeLabel.text = intervalTime.Minutes.ToString() + Caption.Get("Minutes");
				}
				
			}
			else
			{
				TimeTitleLabel.gameObject.SetActive(false);
				TimeLabel.text = Caption.Get("OutOfTime");
			}
		}
	}
	
	/// <summary>
	/// Only toggles the highlight sprite; isSelect is left as it is.
	/// </summary>
	public void SelectCard(bool bSelect)
	{
		selectPic.SetActive(bSelect);
	}
	
}
