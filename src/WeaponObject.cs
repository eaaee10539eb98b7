using System.Collections.Generic;

/// <summary>
/// One of the player's weapons as the server holds it: its own uuid, the design id, level and
/// experience, the lock, the weapon's skill (-1 for none), the attribute index chosen in each
/// reform slot and the enchant in each enchant slot.
/// </summary>
public class WeaponObject {
	public string uuid { get; set; }
	public int id { get; set; }
	public int lv { get; set; }
	public int exp { get; set; }
	public bool locked { get; set; }
	public int skill { get; set; }
	public List<int> reform { get; set; }
	public List<EnchantData> enchant { get; set; }

	public WeaponObject() {
		skill = -1;
		reform = new List<int>();
		enchant = new List<EnchantData>();
	}
}
