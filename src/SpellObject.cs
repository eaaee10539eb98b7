/*
 * Holds one record as settable properties with no logic: an id and name, an active flag, a harvest
 * id with amount and period, and integer and string lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpellObject
{
	public SpellObject()
	{
	}

	public int id { get; set; }
   	public string name { get; set; }

	public bool active { get; set; }
	public int harvestId { get; set; } // content::id
	public int amount { get; set; } // content::num
	public int period { get; set; } // -1: N days
	
	public List<int> pagingCollection { get; set; }
	
	public int minPerGem { get; set; }
	public List<string> lyrics { get; set; }
	
	public List<int> lostLyrics { get; set; }
}
