using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A zone buff laid on a cell: the zone (ZoneBuff id) and its buffs, the turns it lasts, the cast it
/// came from (all cells of one cast share unitPlaceId) and, on the aimed cell, the zone's object.
/// </summary>
public class GridBuff {
	public int unitPlaceId;
	public int zoneId;
	public List<int> buffId;
	public int buffTurn;
	public int objId;
	public GameObject obj;
	public bool isCenter;
}
