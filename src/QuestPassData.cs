/*
 * Static values for the chosen stage and play mode, read and written straight through the class
 * with no instance, so every reader sees the same values.
 */
using UnityEngine;

public class QuestPassData {
	public static int difficulty = 0;
	
	public static int StageID = -1;
	public static int AreaID = -1;
	public static string AreaName;
	
	public static string BGM;

	public static int OpenedChest = 0;
	

	public static int Width = 0;
	public static int Height = 0;

	public static bool isPreview = false;
	
	private static bool isPvP = false;
	private static bool isCoOp = false;


	public static StageSettingData multiData;
	
	public static string allyUID = System.String.Empty;
	public static bool allyIsFriend = false;

	/// <summary>
	/// Both mode properties only wrap their private fields and do no checks.
	/// </summary>
	public static bool IsPvP{
		get{ 
			return isPvP;
		}
		set{
			isPvP = value;
		}
	}
	
	public static bool IsCoOp{
		get{ 
			return isCoOp;
		}
		set{
			isCoOp = value;
		}
	}
}
