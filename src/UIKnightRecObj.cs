/*
 * Fills three label widgets with a record's name, item and time strings on Setup.
 */
using UnityEngine;

public class UIKnightRecObj : MonoBehaviour {
	
	public UILabel name;
	public UILabel item;
	public UILabel time;
	
	public void Setup(string name_str, string item_str, string time_str)
	{
		name.text = name_str;
		item.text = item_str;
		time.text = time_str;
	}
}
