/*
 * Lazily loads Item records from StaticData/Item.txt on the first getItemById call, keeping them
 * in a list and an id-keyed dictionary.
 */
using System.Collections.Generic;
using LitJson;

public class Item
{
	public int id;
	public string name;
	public int rare;
	public int type;

	private static Dictionary<int, Item> itemDict;
	private static List<Item> itemStackList;

	public static Item getItemById(int itemId)
	{
		initData ();
		
		Item result = null;
		
		if (itemDict.ContainsKey (itemId)) 
		{	
			// The dictionary only confirms the id; the returned item is the list's first one with
			// that id.
			result = itemStackList.Find (x => x.id == itemId);
		}
		
		return result;
	}

	private static void initData(){
		if(itemDict == null)
		{
			itemDict = new Dictionary<int, Item>();
			string json = AssetManager.GetInstance().LoadTXT("StaticData/Item.txt");
			itemStackList = JsonMapper.ToObject< List<Item> >(json);
			foreach(Item e in itemStackList)
			{
				// Dictionary.Add throws on an id repeated in the file.
				itemDict.Add( e.id, e );
			}
		}
		
	}
	
	private static void clearListContent()
	{
		foreach(Item e in itemStackList)
		{
			itemDict.Add(e.id, e);
		}
	}

}
