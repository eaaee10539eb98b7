/*
 * Holds a guild search page's three filters: a join-method value, a direction value and a name
 * input. Every time the page is enabled, both values go back to "NoAssign" and the name is
 * cleared. The two Change methods store the picked value and relabel it from captions. Start caps
 * the name length from the guild setting table.
 */
using UnityEngine;

public class GuildSearchPage : MessagePage
{
	public GameObject joinSelectionObj;
	public UILabel joinLabel;
	
	public GameObject directionSelectionObj;
	public UILabel directionLabel;
	
	public UIInput nameInput;
	
	[HideInInspector]
	public string joinValue;
	[HideInInspector]
	public string directionValue;
	
	void OnEnable()
	{
		joinValue = "NoAssign";
		directionValue = "NoAssign";
		joinLabel.text = Caption.Get(joinValue);
		directionLabel.text = Caption.Get(directionValue);
		nameInput.value = string.Empty;
	}

	public void OpenJoinSelection()
	{
		ButtonSFX.ins.Open ();
		joinSelectionObj.SetActive(true);
	}
	public void OpenDirectionSelection()
	{
		ButtonSFX.ins.Open ();
		directionSelectionObj.SetActive(true);
	}
	
	public void ChangeJoin(string _join)
	{
		joinValue = _join;
		// Every value except "NoAssign" gets a prefixed caption key; for example, a value of "1"
		// looks up "JoinMethods1".
		joinLabel.text = (joinValue == "NoAssign")? Caption.Get("NoAssign") : Caption.Get("JoinMethods" + joinValue);
	}
	public void ChangeDirection(string _direction)
	{
		directionValue = _direction;
		directionLabel.text = (directionValue == "NoAssign")? Caption.Get("NoAssign") : Caption.Get("Directions" + directionValue);
	}
	
	void Start()
	{
		//來自Table的設定
		KnightsGuildSetting _kd = ClientData.GetGuildSetting();
		nameInput.characterLimit = _kd.Restricts.nameLen;
		InputTextNum _input = nameInput.GetComponent<InputTextNum>();
		if (_input != null){
			_input.UpdateDisplay();
		}
	}
	
	void Update()
	{
		
	}
}
