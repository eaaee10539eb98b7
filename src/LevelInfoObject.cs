/*
 * Per-level data row; its rare array is indexed by unit rarity minus one.
 */
using UnityEngine;

public class LevelInfoObject
{
	public LevelInfoObject()
	{
	}

	public int Level { get; set; }
	
	public int apLimit { get; set; }
	
	public int []expType { get; set; }
	
	public int []rare { get; set; }
}
