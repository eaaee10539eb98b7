/*
 * Data record keyed by id: breakthrough and item arrays, a promote value, and gold, gem and kp
 * amounts.
 */
using UnityEngine;

public class UnitPromotionObject
{
	public UnitPromotionObject()
	{
	}

	public int id { get; set; }
	
	public int [] breakThrough { get; set; }
	public int [] item { get; set; }
    public int promote { get; set; }
	
	public int gold { get; set; }
	public int gem { get; set; }
	public int kp { get; set; }
}
