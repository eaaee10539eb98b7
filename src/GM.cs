/*
 * Debug console commands for the player's weapons and equipment. RegisterGmCommand sends every
 * GmCmd name but none to GmWeaponCommand, which prints lists itself, forwards weaponexp to the
 * server through GmRequest, and hands all other names to the WeaponRequest coroutine. Console
 * arguments name weapons by their index in UserData.weapons or in a unit's equipments list, and
 * these are turned into uuids before any request. Because GM has no MonoBehaviour base, its
 * coroutines run on GmConsole.instance, and after a successful change both lists are printed
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class GM
{
	/// <summary>
	/// Registers the weapon commands (each name of GmCmd) with the console.
	/// </summary>
	public void RegisterGmCommand()
	{
		// Enum.GetValues yields each GmCmd member, and its ToString name is the command word typed
		// in the console.
		foreach(GmCmd cmd in Enum.GetValues(typeof(GmCmd))) {
			if(cmd != GmCmd.none) {
				GmConsole.instance.RegisterCommand(cmd.ToString(), GmWeaponCommand);
			}
		}
	}

	string GmConsoleCommand(string[] param)
	{
		return null;
	}

	/// <summary>
	/// param[0] is the command word. The returned string is shown as an error; null means done,
	/// with output sent through PrintLog. WeaponRequest and GmResponse also call this with a lone
	/// weapons or equipments word to reprint the lists.
	/// </summary>
	string GmWeaponCommand(string[] param)
	{
		string cmdName = param[0];
		if(string.IsNullOrEmpty(cmdName)) {
			return "Invalid Command!";
		}

		// A word that fails to parse becomes none and falls to default, where WeaponRequest prints
		// it as unrecognized.
		switch(GetGmCmd(cmdName)) {
		case GmCmd.weapons: {
			string text = String.Empty;
			var weapons = ClientData.instance.UserData.weapons;
			for(int i = 0; i < weapons.Count; i++) {
				// Each line is the list index, then the weapon as JSON; that index is what the
				// other commands take. Two weapons give lines starting 0. and 1.
				text = String.Format("{0}\n{1}. {2}", text, i, JsonMapper.ToJson(weapons[i]));
			}
			// WeaponSlot is the weapon system's slot limit, printed after all weapons.
			text = String.Format("Weapons = {0}\nWeaponSlot = {1}", text, ClientData.instance.weaponSystem.GetWeaponLimit());
			GmConsole.instance.PrintLog(text, LogType.Log);
			break;
		}
		case GmCmd.equipments: {
			string text = String.Empty;
			// Equipment lists are keyed by the unit id as a string.
			Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
			// With a second word, only that unit's list is printed.
			if(param.Length >= 2) {
				int unitID = 0;
				if(!int.TryParse(param[1], out unitID)) {
					return "unit id need int!";
				}
				// Parsing first normalizes the key, so 07 looks up 7.
				string key = unitID.ToString();
				if(!equipments.ContainsKey(key)) {
					return String.Format("Unit ({0}) don't have any equipment!", unitID);
				}
				text = String.Format("{0} equipments = ", unitID);
				List<WeaponObject> list = equipments[key];
				for(int i = 0; i < list.Count; i++) {
					text = String.Format("{0}\n{1}. {2}", text, i, JsonMapper.ToJson(list[i]));
				}
			}
			else {
				// Without a unit id, every unit's list is printed in dictionary order.
				foreach(var pair in equipments) {
					text = String.Format("{0}\n{1} equipments = ", text, pair.Key);
					for(int i = 0; i < pair.Value.Count; i++) {
						text = String.Format("{0}\n{1}. {2}", text, i, JsonMapper.ToJson(pair.Value[i]));
					}
				}
			}
			text = String.Format("Equipments = {0}", text);
			GmConsole.instance.PrintLog(text, LogType.Log);
			break;
		}
		case GmCmd.unitcanequip: {
			if(param.Length < 2) {
				return "need unit id";
			}
			int unitID = 0;
			if(!int.TryParse(param[1], out unitID)) {
				return "unit id need int";
			}
			string text = String.Empty;
			// Lists the uuid of each weapon the weapon system says the unit may equip; the text is
			// empty when there are none.
			foreach(WeaponObject weapon in ClientData.instance.UserData.weapons) {
				if(ClientData.instance.weaponSystem.CheckUnitCanEquipWeapon(unitID, weapon.uuid)) {
					text += String.Format("\n{0}", weapon.uuid);
				}
			}
			GmConsole.instance.PrintLog(text, LogType.Log);
			break;
		}
		case GmCmd.weaponexp: {
			// Words are name, unit id, index, exp. A unit id above -1 picks that unit's equipment
			// list for the index; a negative one picks UserData.weapons.
			if(param.Length < 4) {
				return "need equipment idx, unit id, exp!";
			}
			int unitID = 0;
			if(!int.TryParse(param[1], out unitID)) {
				return "unit id need int";
			}
			int index = -1;
			if(!int.TryParse(param[2], out index)) {
				return "weapon or equipment index need int";
			}
			if(index == -1) {
				return "weapon or equipment index error";
			}
			if(unitID > -1 && ClientData.instance.UserData.equipments[unitID.ToString()].Count <= index) {
				return "equipment index error";
			}
			if(unitID < 0 && ClientData.instance.UserData.weapons.Count <= index) {
				return "weapon index error";
			}
			// Example: weaponexp 3 1 500 takes the second equipment of unit 3; weaponexp -1 0 500
			// takes the first weapon.
			string uuid = unitID > -1
				? ClientData.instance.UserData.equipments[unitID.ToString()][index].uuid
				: ClientData.instance.UserData.weapons[index].uuid;
			// The server gets the index replaced by the uuid, with the unit id and exp as typed:
			// weaponexp, uuid, 3, 500.
			string[] requestArgs = new string[] { param[0], uuid, param[1], param[3] };
			// This method returns null at once; the server reply is printed later by the
			// coroutine.
			GmConsole.instance.StartCoroutine(GmRequest(requestArgs));
			break;
		}
		default:
			GmConsole.instance.StartCoroutine(WeaponRequest(param));
			break;
		}
		return null;
	}

	GmCmd GetGmCmd(string cmd)
	{
		try {
			// Enum.Parse is case-sensitive here, so Weapons does not match weapons; an unknown
			// name throws ArgumentException, mapped to none.
			return (GmCmd)Enum.Parse(typeof(GmCmd), cmd);
		}
		catch(ArgumentException) {
			return GmCmd.none;
		}
	}

	/// <summary>
	/// Checks the words for one weapon command, starts the matching weapon system request with a
	/// shared WeaponResponseObject, steps it to completion and reports the result. Every bad
	/// argument prints a message and ends the coroutine before the request is stepped.
	/// </summary>
	IEnumerator WeaponRequest(string[] args)
	{
		string cmd = args[0];
		GmCmd gmCmd = GetGmCmd(cmd);
		WeaponResponseObject wro = new WeaponResponseObject();
		IEnumerator request = null;

		switch(gmCmd) {
		// Words: name, unit id, weapon index, slot index; the weapon comes from UserData.weapons
		// whatever the unit.
		case GmCmd.equip: {
			if(args.Length < 4) {
				MonoBehaviour.print("need weapon uuid, unit id, equip idx");
				yield break;
			}
			int weaponIdx = -1;
			if(!int.TryParse(args[2], out weaponIdx)) {
				MonoBehaviour.print("weapon index need int");
				yield break;
			}
			if(weaponIdx == -1 || ClientData.instance.UserData.weapons.Count <= weaponIdx) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			string uuid = ClientData.instance.UserData.weapons[weaponIdx].uuid;
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			int slotIdx = 0;
			if(!int.TryParse(args[3], out slotIdx)) {
				MonoBehaviour.print("equip idx need int");
				yield break;
			}
			request = ClientData.instance.weaponSystem.EquipWeaponRequest(wro, uuid, unitID, slotIdx);
			break;
		}
		case GmCmd.sellweapon: {
			if(args.Length < 2) {
				MonoBehaviour.print("need weapon uuid");
				yield break;
			}
			List<string> uuidList = new List<string>();
			// Each word after the name is a weapon index. The request is rebuilt after each add,
			// so the one kept covers the whole list; one bad index ends the command with none
			// stepped.
			for(int i = 1; i < args.Length; i++) {
				int weaponIdx = -1;
				if(!int.TryParse(args[i], out weaponIdx)) {
					MonoBehaviour.print("weapon index need int");
					yield break;
				}
				if(weaponIdx == -1 || ClientData.instance.UserData.weapons.Count <= weaponIdx) {
					MonoBehaviour.print("weapon index error");
					yield break;
				}
				uuidList.Add(ClientData.instance.UserData.weapons[weaponIdx].uuid);
				request = ClientData.instance.weaponSystem.SellWeaponRequest(wro, uuidList);
			}
			break;
		}
		case GmCmd.selectweapon: {
			if(args.Length < 3) {
				MonoBehaviour.print("need equipment idx, unit id");
				yield break;
			}
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			// The unit must have an equipment list before its index is checked.
			if(!ClientData.instance.UserData.equipments.ContainsKey(unitID.ToString())) {
				MonoBehaviour.print(String.Format("unit ({0}) don't have equipments!", unitID));
				yield break;
			}
			int equipIdx = -1;
			if(!int.TryParse(args[2], out equipIdx)) {
				MonoBehaviour.print("equipment index need int");
				yield break;
			}
			if(equipIdx == -1 || ClientData.instance.UserData.equipments[unitID.ToString()].Count <= equipIdx) {
				MonoBehaviour.print("equipment index error");
				yield break;
			}
			// The uuid, not the index, is what the weapon system request gets.
			string uuid = ClientData.instance.UserData.equipments[unitID.ToString()][equipIdx].uuid;
			request = ClientData.instance.weaponSystem.UnitSelectEqeupmentRequest(wro, uuid, unitID);
			break;
		}
		// Needs no arguments.
		case GmCmd.expandwslot:
			request = ClientData.instance.weaponSystem.ExpandSlotsRequest(wro);
			break;
		case GmCmd.reform: {
			// Words: name, unit id, index, reform index, base attribute index; unit id and index
			// pick the weapon as in weaponexp.
			if(args.Length < 5) {
				MonoBehaviour.print("need weapon idx, unit id, reform idx, base attr idx!");
				yield break;
			}
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			int index = -1;
			if(!int.TryParse(args[2], out index)) {
				MonoBehaviour.print("weapon or equipment index need int");
				yield break;
			}
			if(index == -1) {
				MonoBehaviour.print("weapon or equipment index error");
				yield break;
			}
			if(unitID > -1 && ClientData.instance.UserData.equipments[unitID.ToString()].Count <= index) {
				MonoBehaviour.print("equipment index error");
				yield break;
			}
			if(unitID < 0 && ClientData.instance.UserData.weapons.Count <= index) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			string uuid = unitID > -1
				? ClientData.instance.UserData.equipments[unitID.ToString()][index].uuid
				: ClientData.instance.UserData.weapons[index].uuid;
			int reformIdx = 0;
			if(!int.TryParse(args[3], out reformIdx)) {
				MonoBehaviour.print("reform idx need int");
				yield break;
			}
			int baseAttrIdx = 0;
			if(!int.TryParse(args[4], out baseAttrIdx)) {
				MonoBehaviour.print("base attr idx need int");
				yield break;
			}
			request = ClientData.instance.weaponSystem.ReformWeaponRequest(wro, uuid, reformIdx, baseAttrIdx, unitID);
			break;
		}
		case GmCmd.enchant: {
			// Words: name, unit id, index, enchant index, with the same weapon choice as reform.
			if(args.Length < 4) {
				MonoBehaviour.print("need weapon uuid, unit id, enchat idx");
				yield break;
			}
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			int index = -1;
			if(!int.TryParse(args[2], out index)) {
				MonoBehaviour.print("weapon or equipment index need int");
				yield break;
			}
			if(index == -1) {
				MonoBehaviour.print("weapon or equipment index error");
				yield break;
			}
			if(unitID > -1 && ClientData.instance.UserData.equipments[unitID.ToString()].Count <= index) {
				MonoBehaviour.print("equipment index error");
				yield break;
			}
			if(unitID < 0 && ClientData.instance.UserData.weapons.Count <= index) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			string uuid = unitID > -1
				? ClientData.instance.UserData.equipments[unitID.ToString()][index].uuid
				: ClientData.instance.UserData.weapons[index].uuid;
			int enchantIdx = 0;
			if(!int.TryParse(args[3], out enchantIdx)) {
				MonoBehaviour.print("enchat idx need int");
				yield break;
			}
			request = ClientData.instance.weaponSystem.EnchantWeaponRequest(wro, uuid, enchantIdx, unitID);
			break;
		}
		case GmCmd.resetreform: {
			if(args.Length < 3) {
				MonoBehaviour.print("need weapon uuid idx, unit id");
				yield break;
			}
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			int index = -1;
			if(!int.TryParse(args[2], out index)) {
				MonoBehaviour.print("weapon or equipment index need int");
				yield break;
			}
			if(index == -1) {
				MonoBehaviour.print("weapon or equipment index error");
				yield break;
			}
			if(unitID > -1 && ClientData.instance.UserData.equipments[unitID.ToString()].Count <= index) {
				MonoBehaviour.print("equipment index error");
				yield break;
			}
			if(unitID < 0 && ClientData.instance.UserData.weapons.Count <= index) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			string uuid = unitID > -1
				? ClientData.instance.UserData.equipments[unitID.ToString()][index].uuid
				: ClientData.instance.UserData.weapons[index].uuid;
			request = ClientData.instance.weaponSystem.ResetReformRequest(wro, uuid, unitID);
			break;
		}
		case GmCmd.weaponlock: {
			// Words: name, weapon index, then 0 or 1, passed on as false or true.
			if(args.Length < 3) {
				MonoBehaviour.print("need weapon uuid, lock (0/1)");
				yield break;
			}
			int weaponIdx = -1;
			if(!int.TryParse(args[1], out weaponIdx)) {
				MonoBehaviour.print("weapon index need int");
				yield break;
			}
			if(weaponIdx == -1 || ClientData.instance.UserData.weapons.Count <= weaponIdx) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			string uuid = ClientData.instance.UserData.weapons[weaponIdx].uuid;
			int intLock = -1;
			if(!int.TryParse(args[2], out intLock)) {
				MonoBehaviour.print("lock valeu iis 0(false) or 1(true)");
				yield break;
			}
			if(intLock < 0 || intLock > 1) {
				MonoBehaviour.print("lock valeu is 0(false) or 1(true)");
				yield break;
			}
			request = ClientData.instance.weaponSystem.LockWeapon(wro, uuid, intLock == 1);
			break;
		}
		case GmCmd.revertenchant: {
			// Four words are needed: the last, 0 or 1, becomes the revert flag.
			if(args.Length < 4) {
				MonoBehaviour.print("need weapon uuid idx, unit id");
				yield break;
			}
			int unitID = 0;
			if(!int.TryParse(args[1], out unitID)) {
				MonoBehaviour.print("unit id need int");
				yield break;
			}
			int index = -1;
			if(!int.TryParse(args[2], out index)) {
				MonoBehaviour.print("weapon or equipment index need int");
				yield break;
			}
			if(index == -1) {
				MonoBehaviour.print("weapon or equipment index error");
				yield break;
			}
			if(unitID > -1 && ClientData.instance.UserData.equipments[unitID.ToString()].Count <= index) {
				MonoBehaviour.print("equipment index error");
				yield break;
			}
			if(unitID < 0 && ClientData.instance.UserData.weapons.Count <= index) {
				MonoBehaviour.print("weapon index error");
				yield break;
			}
			int intRevert = -1;
			if(!int.TryParse(args[3], out intRevert)) {
				MonoBehaviour.print("revert valeu is 0(false) or 1(true)");
				yield break;
			}
			if(intRevert < 0 || intRevert > 1) {
				MonoBehaviour.print("revert valeu is 0(false) or 1(true)");
				yield break;
			}
			string uuid = unitID > -1
				? ClientData.instance.UserData.equipments[unitID.ToString()][index].uuid
				: ClientData.instance.UserData.weapons[index].uuid;
			request = ClientData.instance.weaponSystem.RevertEnchant(wro, uuid, intRevert == 1, unitID);
			break;
		}
		default:
			// The command word is wrapped in the console's color markup.
			MonoBehaviour.print("Unrecognized weapon command: " + String.Format("[808080]{0}[-]", cmd));
			yield break;
		}

		// Stepping the request here passes its yields up to Unity, so this coroutine waits while
		// it runs; IsDone is then polled once a frame in case the response is filled later.
		while(request.MoveNext()) {
			yield return request.Current;
		}
		while(!wro.IsDone) {
			yield return null;
		}
		// ErrorCode 0 counts as success and reprints both lists; any other code prints ToMessage
		// as a warning.
		if(wro.ErrorCode == 0) {
			GmWeaponCommand(new string[] { "weapons" });
			GmWeaponCommand(new string[] { "equipments" });
		}
		else {
			GmConsole.instance.PrintLog(wro.ToMessage, LogType.Warning);
		}
	}

	/// <summary>
	/// Sends a command the server carries out ("GmCommand", its words as args); its answer is
	/// handled by GmResponse, a refusal printed.
	/// </summary>
	IEnumerator GmRequest(string[] args)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		// The server receives the player's UID and the words as built by the caller.
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("args", args);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GmCommand", param, SRO);
		while(e.MoveNext()) {
			yield return e.Current;
		}
		// On failure Result holds the text to show; otherwise it is JSON for a GmReposeObject.
		if(SRO.IsFailed) {
			GmConsole.instance.PrintLog(SRO.Result, LogType.Warning);
			yield break;
		}
		e = GmResponse(JsonMapper.ToObject<GmReposeObject>(SRO.Result));
		while(e.MoveNext()) {
			yield return e.Current;
		}
	}

	/// <summary>
	/// Prints what the server changed, reads the player's data again and reprints the lists.
	/// </summary>
	IEnumerator GmResponse(GmReposeObject gmro)
	{
		GmConsole.instance.PrintLog(String.Format("{0} = {1}", gmro.cmd, gmro.json), LogType.Log);
		// Waiting for this reload first is what lets the reprinted lists include the server's
		// changes.
		IEnumerator e = BaseLobbyMode.instance.OnlyUpdateUserData();
		while(e.MoveNext()) {
			yield return e.Current;
		}
		GmWeaponCommand(new string[] { "weapons" });
		GmWeaponCommand(new string[] { "equipments" });
	}
}
