/*
 * Before base opening, titles the page with itemID's caption name, using an empty name when none
 * exists.
 */
using UnityEngine;

public class SelectListPageVer2 : SelectListPage { 
	public UILabel titleLabel;
	void Start () {
	}
	
	void Update () {
	
	}
	public override void OnOpen(string[] param){
		string item = Caption.GetItemCaption(ShopItemType.Item,itemID,CaptionType.Name);
		if(item == null) item = string.Empty;
		titleLabel.text = Caption.Get("UseItemTitleWithName",item);
		base.OnOpen(param);
	}
}
