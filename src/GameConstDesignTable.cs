/// <summary>
/// The ids of the const design table's rows (StaticData/Const.json) that the weapon rules read.
/// </summary>
public class GameConstDesignTable {
	public enum BASIC {
		WEAPON_SLOT = 1,
		EQUIP_SLOT = 2,
		EXPAND_SLOT_GEM = 3,
		REFORM_LIMIT_01 = 4,
		REFORM_LIMIT_02 = 5,
		REFORM_LIMIT_03 = 6,
		REFORM_LIMIT_04 = 7,
		REFORM_LIMIT_05 = 8,
		ENCHANT_LIMIT_01 = 9,
		ENCHANT_LIMIT_02 = 10,
		ENCHANT_LIMIT_03 = 11,
		RESET_REFORM_COST = 13,
	}
}
