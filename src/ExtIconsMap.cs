/*
 * Resolves an icon type and id to an atlas path and sprite name. Weapon icons come from the weapon
 * design table; each other handled type is searched in its own list of entries. GetPathAndName
 * wraps the lookup in a bool-returning form with out values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ExtIconsMap
{
	public class Entry {
		public int id;
		public string atlasPath;
		public string sprite;
	}

	public List<Entry> skillIcons;
	public List<Entry> itemIcons;
	public List<Entry> buffIcons;
	public List<Entry> weaponIcons;
	public List<Entry> miscIcons;
	public List<Entry> achievementIcons;
	public List<Entry> buildingIcons;

	Entry GetEntry(IconType type, int id)
	{
		Entry entry = null;
		List<Entry> list = null;
		if(type == IconType.Item) {
			list = itemIcons;
		}
		else if(type == IconType.Skill) {
			list = skillIcons;
		}
		else if(type == IconType.Buff) {
			list = buffIcons;
		}
		else if(type == IconType.Misc) {
			list = miscIcons;
		}
		else if(type == IconType.Weapon) {
			// Weapon always yields a new entry, with empty strings when the design table has no
			// such id, so GetPathAndName returns true for it.
			entry = new Entry();
			entry.id = id;
			var wData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(id);
			if(wData != null) {
				entry.atlasPath = wData.icon_atlas;
				entry.sprite = wData.icon;
			}
			else {
				entry.atlasPath = String.Empty;
				entry.sprite = String.Empty;
			}

			return entry;
		}
		else if(type == IconType.Achievement) {
			list = achievementIcons;
		}
		else if(type == IconType.Building) {
			list = buildingIcons;
		}
		if(list == null) {
			return null;
		}

		// There is no break: null items are skipped, and with repeated ids the last match wins.
		for(int i = 0; i < list.Count; i++) {
			if(list[i] != null && list[i].id == id) {
				entry = list[i];
			}
		}
		
		return entry;
	}
	
	public bool GetPathAndName(IconType type, int id, out string path, out string sprite)
	{
		Entry entry = GetEntry(type, id);
		if(entry == null) {
			path = null;
			sprite = null;
			return false;
		}
		path = entry.atlasPath;
		sprite = entry.sprite;
		return true;
	}
}
