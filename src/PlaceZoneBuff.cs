/*
 * Record for one zone buff entry, filled from JSON by LitJson and copied field by field into
 * ZoneBuff's list.
 */
using System.Collections.Generic;
using LitJson;

public class PlaceZoneBuff
{	
    public int id = -1;
	public PlaceZoneBuff()
	{
	
	}
	
	 public List<int> buffs { get; set; }
	 
	 public string name { get; set; }
	
	 public int during { get; set; }
	
	 public int pattern  { get; set; }
	
	 public int range  { get; set; }
	
	 public int dir  { get; set; }
	
	 public int objId  { get; set; }
}
