/*
 * Fills one card in a gift list from a GiftsListsObject. Setup records the gift id and data,
 * ResetData blanks the labels and hides the previews, and SetupData shows the one preview that
 * matches the gift's type string and passes the gift value to that preview's own card component.
 * Name, count, message and sender labels come from the same object, and the dismiss button appears
 * only for unit gifts.
 */
using UnityEngine;

public class GiftsCard : MonoBehaviour
{
	public GameObject UnitPrefab;
	public GameObject SkillPrefab;
	public GameObject ItemPrefab;
	public GameObject WeaponPrefab;
	public UILabel NameLabel;
	public UILabel CountLabel;
	public UILabel CoolDownLabel;
	public UILabel InfoLabel;
	public UILabel SenderLabel;
	public GameObject DismissBtn;
	public SelectBorder selector;
	public bool isSelect;
	public string giftID;
	internal GiftsListsObject objData;

	void Start () {
	}
	
	void Update () {
	}
	
	/// <summary>
	/// With no selector assigned this returns before isSelect is set, so the flag changes only on
	/// cards that can show selection.
	/// </summary>
	public void SelectCard(bool selected)
	{
		if(selector == null) return;
		
		isSelect = selected;
		selector.SetSelect(isSelect);
	}
	
	public void Setup(GiftsListsObject gObj)
	{
		this.giftID = gObj.giftID;
		this.objData = gObj;
		// ResetData runs first so the message and sender labels start empty, and SetupData then
		// overwrites each label that is assigned.
		ResetData();
		SetupData(gObj);
	}
	
	public void ResetData()
	{
		if(UnitPrefab != null)
		{
			UnitPrefab.SetActive(false);
		}
		if(SkillPrefab != null)
		{
			SkillPrefab.SetActive(false);
		}
		if(ItemPrefab != null)
		{
			ItemPrefab.SetActive(false);
		}
		NameLabel.text = string.Empty;
		if(CountLabel != null)
		{
			CountLabel.text = string.Empty;
		}
		if(CoolDownLabel != null)
		{
			CoolDownLabel.text = string.Empty;
		}
		if(InfoLabel != null)
		{
			InfoLabel.text = string.Empty;
		}
		if(SenderLabel != null)
		{
			SenderLabel.text = string.Empty;
		}
		if(DismissBtn != null)
		{
			DismissBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// This hides all four previews before choosing one, so a reused card does not keep the
	/// previous gift's preview visible.
	/// </summary>
	public void SetupData(GiftsListsObject go)
	{
		if(ItemPrefab.activeInHierarchy )
		{
			ItemPrefab.SetActive(false);
		}
		if(SkillPrefab.activeInHierarchy)
		{
			SkillPrefab.SetActive(false);
		}
		if(UnitPrefab.activeInHierarchy)
		{
			UnitPrefab.SetActive(false);
		}
		if(WeaponPrefab.activeInHierarchy)
		{
			WeaponPrefab.SetActive(false);
		}
		// Type names are matched case-sensitively. Any other type leaves every preview hidden and
		// logs an error, while the count, message and sender labels below are still filled.
		if(go.gift.type.Equals("item"))
		{
			NameLabel.text = Caption.Get("Item_" + go.gift.value.ToString());
			if(ItemPrefab != null)
			{
				ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
				ic.Setup(go.gift.value, StuffCardType.OnlyIcon);
				ItemPrefab.SetActive(true);
			}
		}
		else if(go.gift.type.Equals("skill"))
		{
			NameLabel.text = Caption.Get("Skill_" + go.gift.value.ToString());
			if(SkillPrefab != null)
			{
				StuffsCard sc = SkillPrefab.GetComponent<StuffsCard>();
				sc.Setup(go.gift.value, StuffCardType.OnlyIcon, true);
				SkillPrefab.SetActive(true);
			}
		}
		else if(go.gift.type.Equals("gold"))
		{
			NameLabel.text = Caption.Get("Gold");
			if(ItemPrefab != null)
			{
				ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
				// Currency gifts reuse the item preview. SetupCurrency shows the player's current
				// balance there, while this card's CountLabel shows the gift amount.
				ic.SetupCurrency(go.gift.type);
				ItemPrefab.SetActive(true);
			}
		}
		else if(go.gift.type.Equals("gem"))
		{
			NameLabel.text = Caption.Get("Gem");
			if(ItemPrefab != null)
			{
				ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
				ic.SetupCurrency(go.gift.type);
				ItemPrefab.SetActive(true);
			}
		}
		else if(go.gift.type.Equals("unit"))
		{
			// Only unit gifts show the dismiss button, because ResetData hid it for every other
			// type.
			if(DismissBtn != null)
			{
				DismissBtn.SetActive(true);
			}
			NameLabel.text = Caption.Get("unit_" + go.gift.value.ToString());
			if(UnitPrefab != null)
			{
				UnitsCard uc = UnitPrefab.GetComponent<UnitsCard>();
				uc.setOnlyHead(go.gift.value, false, false, false);
				UnitPrefab.SetActive(true);
			}
		}
		else if(go.gift.type.Equals("weapon"))
		{
			// The weapon caption key uses the design table entry's id rather than the raw gift
			// value.
			WeaponDesignData wd = ClientData.instance.weaponDesignTable.GetWeaponDesignData(go.gift.value);
			NameLabel.text = Caption.Get("Weapon_" + wd.id.ToString());
			if(WeaponPrefab != null)
			{
				WeaponsCard wc = WeaponPrefab.GetComponent<WeaponsCard>();
				wc.SetUpById(go.gift.value, WeaponCardType.store);
				WeaponPrefab.SetActive(true);
			}
		}
		else
		{
			Debug.LogError("this gift type can't find");
		}
		
		if(CountLabel != null)
		{
			// For example, an amount of 5 reads x5.
			CountLabel.text = "x" + go.gift.amount.ToString();
		}
		
		if(CoolDownLabel != null)
		{
			CoolDownLabel.text = string.Empty;
		}
		if(InfoLabel != null)
		{
			InfoLabel.text = go.message;
		}
		if(SenderLabel != null)
		{
			SenderLabel.text = go.from;
		}
	}
}
