/*
 * Parses a JSON array of id and value records into a dictionary keyed by id, then answers lookups
 * by id; ParseDesignData builds and fills a new table in one call.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ConstDesignData
{
	public int id { get; set; }
	public int value { get; set; }
}

public class ConstDesignTable
{
	Dictionary<int, ConstDesignData> datas;
	
	public ConstDesignTable()
	{
	}
	
	public static ConstDesignTable ParseDesignData(string json)
	{
		ConstDesignTable table = new ConstDesignTable();
		table.DoParseDesignData(json);
		return table;
	}

	public void DoParseDesignData(string json)
	{
		datas = new Dictionary<int, ConstDesignData>();
		var array = JsonMapper.ToObject<ConstDesignData[]>(json);
		if(array != null) {
			for(int i = 0; i < array.Length; i++) {
				// A repeated id overwrites the earlier record, so the last one in the JSON wins.
				datas[array[i].id] = array[i];
			}
		}
	}
	
	public ConstDesignData GetConstDesignData(int id)
	{
		return datas.ContainsKey(id) ? datas[id] : null;
	}

	public int GetConstValue(int id)
	{
		ConstDesignData data = GetConstDesignData(id);
		return (data != null) ? data.value : -1;
	}
}
