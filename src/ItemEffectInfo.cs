/*
 * Data record: an item ID, a base value and effect-type codes.
 */
using UnityEngine;

public class ItemEffectInfo
{
	public ItemEffectInfo()
	{
	}
	
	public int itemID { get; set; }
	
	public int basicValue { get; set; }
	
	public int [] effectType { get; set; }
}
