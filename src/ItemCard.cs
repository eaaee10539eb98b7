/*
 * Shows an item or a currency on a small card. Setup clears the card, looks the item up by id and,
 * only when the item is found, fills the icon, name, rarity stars, border, owned count and
 * description. SetupCurrency instead shows a currency icon and the player's balance. Icons come
 * from an external atlas when one is mapped for the item, otherwise from an atlas shared by all
 * cards.
 */
using UnityEngine;
using System;

public class ItemCard : MonoBehaviour
{
	//Item icon atlas
	private static UIAtlas defaultAtlas = null;
	public string FixedBGSprite = "board_00_2";
	public string EquipBGSprite = "board_00_1";
	public string SelectBGSprite = "board_00";
	public UISprite BorderSprite;
	public UISprite IconSprite;
	public UISprite CurrencySprite;
	public UILabel NameLabel;
	public UIStarCount Rare;
	public UILabel NumLabel;
	public UILabel InfoLabel;
	public UISprite BGSprite;
	public SelectBorder selector;
	public int itemID;
	public StuffCardType sType;
	public bool isSelect;
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{

	}
	
	/// <summary>
	/// The first card to wake stores its IconSprite atlas in the static field, and later cards keep
	/// that value as the fallback.
	/// </summary>
	void Awake()
	{
		if(defaultAtlas == null)
		{
			defaultAtlas = IconSprite.atlas;
		}
	}
	
	public void SelectCard(bool selected)
	{
		if(selector == null) return;
		
		isSelect = selected;
		selector.SetSelect(isSelect);
	}
	
	public void Setup(int id, StuffCardType type)
	{
		itemID = id;
		sType = type;
		
		ResetStatus();
		ResetData();
		
		Item _item = Item.getItemById(itemID);
		// An unknown id leaves the card blank after the two resets.
		if(_item!=null)
		{
			SetupStatus(_item);
			SetupData();
		}
	}
	
	public void SetupCurrency(string type)
	{
		ResetStatus();
		int num = 0;
		// Matching ignores case, so Gold and gold both show the gold balance. An unknown type logs
		// a warning and shows 0.
		if(type.ToLower().Equals("gold"))
		{
			num = ClientData.instance.UserData.gold;
		}
		else if(type.ToLower().Equals("gem"))
		{
			num = ClientData.instance.UserData.gem;
		}
		else if(type.ToLower().Equals("karma"))
		{
			num = ClientData.instance.UserData.karma;
		}
		else 
		{
			Debug.LogWarning("Wrong Currency Type : " + type);
		}
		
		if(CurrencySprite != null)
		{
			CurrencySprite.spriteName = GetCurrencyForItemName(type);
			CurrencySprite.gameObject.SetActive(true);
		}
		
		if(NumLabel != null)
		{
			NumLabel.text = num.ToString();
		}
	}
	
	public void ResetStatus()
	{
		if(IconSprite != null)
		{
			IconSprite.spriteName = string.Empty;
		}
		
		if(NameLabel != null)
		{
			NameLabel.text = string.Empty;
		}
		
		if(Rare != null)
		{
			Rare.star = 0;
			Rare.Modify();
		}
		
		// This sets the border for rarity 0, and SetupStatus replaces it with the border for the
		// item's rarity.
		BorderSprite.spriteName = UnitsCard.GetCircleBorderName(0);
		
		if(CurrencySprite != null)
		{
			CurrencySprite.spriteName = string.Empty;
		}
	}
	
	public void SetupStatus(Item item)
	{
		if(defaultAtlas == null)
		{
			defaultAtlas = IconSprite.atlas;
		}
		if(IconSprite != null)
		{
			string path;
			string name;
			if(ClientData.extIconsMap.GetPathAndName(IconType.Item, itemID, out path, out name))
			{
				IconSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
				IconSprite.spriteName = name;
			}else
			{
				IconSprite.spriteName = GetItemIconName(itemID);
			}
			
			// This covers a mapped path whose atlas failed to load, and a card with no atlas set.
			// In both cases the shared default atlas and the computed icon name are used.
			if(IconSprite.atlas == null)
			{
				IconSprite.atlas = defaultAtlas;
				IconSprite.spriteName = GetItemIconName(itemID);
			}
		}
		
		if(NameLabel != null)
		{
			NameLabel.text = Caption.Get("Item_" + itemID.ToString());
		}
		
		if(Rare!=null)
		{
			Rare.star = item.rare;
			Rare.Modify();
		}
		
		BorderSprite.spriteName = UnitsCard.GetCircleBorderName(item.rare);
		
		if(CurrencySprite != null)
		{
			CurrencySprite.spriteName = string.Empty;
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
	}
	
	public void SetupData()
	{
		if(NumLabel != null)
		{
			// Shows how many of this item the player holds, for example x3 for three.
			NumLabel.text = "x" + ClientData.instance.GetItemNum(itemID).ToString();
		}
		if(InfoLabel!=null)
		{
			InfoLabel.text = Caption.Get("Item_Info_" + itemID.ToString());
		}
	}
	
	public static string GetItemIconName(int id)
	{
		// Ids below 100 are padded to two digits, so 7 gives item_icon_07 while 123 gives
		// item_icon_123.
		string IDstr = (id < 100) ? string.Format("{0:00}",id) : id.ToString();
		return "item_icon_" + IDstr;
	}
	
	public static string GetCurrencyForItemName(string type)
	{
		if(!string.IsNullOrEmpty(type))
		{
			// For example, Gold gives icon_gold1, and a null or empty type gives an empty sprite
			// name.
			return "icon_" + type.ToLower() + "1";
		}
		return string.Empty;
	}
	
	
}
