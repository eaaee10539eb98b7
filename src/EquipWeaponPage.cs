using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Equips a weapon on a unit. "/equipweaponpage/fixedweapon/" lists the player's units for the
/// weapon chosen before (SetSelectWeapon), those that can hold it enabled; choosing one puts the
/// weapon in that unit's next slot and shows the weapon's detail page, or the refusal's message.
/// </summary>
public class EquipWeaponPage : UIFramePage {
	public UIGrid unitGrid;
	public GameObject unitCardPrefab;
	public UILabel weaponLabel;

	private string weaponUID;
	private List<GameObject> cards = new List<GameObject>();

	public void SetSelectWeapon(string uuid) {
		weaponUID = uuid;
	}

	public override void OnOpen(string[] param) {
		WeaponObject weapon = ClientData.instance.weaponSystem.GetWeapon(weaponUID);
		weaponLabel.text = weapon != null ? Caption.Get("Weapon_" + weapon.id) : string.Empty;
		foreach (UnitObject unit in ClientData.instance.UserData.units) {
			GameObject card = Instantiate(unitCardPrefab) as GameObject;
			card.name = "Unit" + unit.id;
			unitGrid.AddChild(card.transform);
			card.SetActive(true);
			card.GetComponent<UnitsCard>().Setup(unit.id, UnitCardType.shortdata);
			card.GetComponent<UIButton>().isEnabled = ClientData.instance.weaponSystem.CheckUnitCanEquipWeapon(unit.id, weaponUID);
			cards.Add(card);
		}
		unitGrid.repositionNow = true;
		base.OnOpen(param);
	}

	public override void OnClose() {
		foreach (GameObject card in cards) {
			card.SetActive(false);
			Destroy(card);
		}
		cards.Clear();
		base.OnClose();
	}

	/// <summary>
	/// Equips the weapon on the unit, in the slot after its last one.
	/// </summary>
	public void SelectUnit(int unitID) {
		ButtonSFX.ins.Ok();
		StartCoroutine(Equipping(unitID));
	}

	private IEnumerator Equipping(int unitID) {
		BaseLobbyMode.instance.OpenConnectingPage();
		WeaponResponseObject wro = new WeaponResponseObject();
		int slot = ClientData.instance.weaponSystem.GetUnitEquipments(unitID).Count;
		IEnumerator e = ClientData.instance.weaponSystem.EquipWeaponRequest(wro, weaponUID, unitID, slot);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		if (wro.ErrorCode != 0) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"), wro.ToMessage, null);
			yield break;
		}
		WeaponDetailPage detail = UIFrameManager.GetPageFromURL("/weapondetailpage/").GetComponent<WeaponDetailPage>();
		UIFrameManager.CloseURL(URL);
		detail.Setup(weaponUID);
		UIFrameManager.GoURL("/weapondetailpage/");
	}
}
