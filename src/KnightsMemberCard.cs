/*
 * Fills one guild member's card from a user data object, looked up by UID when none is passed. The
 * card shows the leader unit's head, the name with guild job, level, title, self-intro, how long
 * ago the member last logged in, how many days since they joined, and guild points. Setup returns
 * false when no user data or no leader unit is found. The self-intro edit flow runs from Update,
 * which watches the input's selection. When the input loses focus, Update starts
 * CloseSubmitButton, which swaps the buttons back after a short delay and may restore the saved
 * message.
 */
using UnityEngine;
using System.Collections;

public class KnightsMemberCard : MonoBehaviour
{
	//成員姓名	職位 等級 加入天數 最後上線時間 公會貢獻度 主將
	public UILabel titleLabel;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel joinDayLabel;
	public UILabel lastLoginLabel;
	public UILabel contributionLabel;
	public UnitsCard LeaderUnit;
	
	public UILabel msgLabel;
	public UIInput msgLabelInput;
	bool isEditing = false;
	bool isSubmit = false;
	string originMsg;
	public GameObject editMsgButton;
	public GameObject submitMsgButton;
	public GameObject addFriendButton;
	
	public string UID;
	public UserDataObject userDataObj;
	public int Lv;
	
	AvatarObject ao = null;
	
	/// <summary>
	/// uObj is optional, and only its absence triggers the ClientData lookup by memberUID. The
	/// return value tells the caller whether the card was filled.
	/// </summary>
	public bool Setup(string memberUID, AvatarObject aObj, UserDataObject uObj = null)
	{
		isEditing = false;
		
		if (uObj == null){
			uObj = ClientData.instance.GetUserDataWithUID(memberUID);	
		}
		if (uObj == null)
			return false;
		
		userDataObj = uObj;
		// The edit button appears only on the local user's own card, and the add-friend button
		// only on other members' cards.
		editMsgButton.SetActive((memberUID == ClientData.instance.UserData.UID));
		submitMsgButton.SetActive(false);
		
		if (addFriendButton != null) {
			addFriendButton.SetActive((memberUID != ClientData.instance.UserData.UID));
		}		
		
		UnitObject unitObj = uObj.GetLeader();
		int mainUnitId = UserDataObject.GetMainUnitID(uObj);
		// The displayed name starts as the main unit's localized name and is replaced by the
		// avatar's name whenever an AvatarObject is supplied.
		string userName = uObj.GetUnitObjByID(mainUnitId).GetLocalName();
		if (unitObj == null)
			return false;
		int unitId = unitObj.id;
		
		UID = memberUID;
		Lv = unitObj.GetLv();
		ao = aObj;
		if (ao != null)
			userName = ao.name;
		LeaderUnit.Setup(unitId, UnitCardType.onlyhead, isQuestRelated_:false, isNeedObtainNew_:false , UID, ao);
		LeaderUnit.Rare.star = ClientData.GetUnitData(unitId).rare;
		LeaderUnit.SetBorder(ClientData.GetUnitData(unitId).rare);
		// The job caption key is built from the number, so guildJob 2 reads caption "GuildJob2".
		nameLabel.text = userName + "("+Caption.Get("GuildJob"+uObj.guildJob)+")";
		if (msgLabel != null) {
			msgLabel.text = uObj.selfIntro;
			originMsg = uObj.selfIntro;
		}
		
		if (lastLoginLabel != null) {
			System.DateTime finalDateTime = ClientData.GetApproxServerTime();
			// lastAPUpdate is treated as seconds: seconds * 1000 * 10000 gives 100-ns ticks
			// counted from 1970-01-01, so 3600 becomes 36,000,000,000 ticks, one hour past it. The
			// next line then adds 9 hours on top.
			System.DateTime serverDateTime = new System.DateTime(1970, 1, 1).AddTicks(uObj.lastAPUpdate*1000*10000);
			serverDateTime = serverDateTime.AddHours(9f);
			// The interval is approximate server time minus the shifted last-update time. Negative
			// or tiny intervals fall into the "Now" branch.
			System.TimeSpan intervalTime = new System.TimeSpan(finalDateTime.Ticks - serverDateTime.Ticks);
			
			lastLoginLabel.text = Caption.Get("LastLogin") + "：";
			// "{0:#}" rounds to a whole number, so 2.6 days shows "3" and 5.4 hours shows "5". The
			// hours branch covers intervals from one hour up to just under one day.
			if (intervalTime.TotalDays >= 1) {
				lastLoginLabel.text += string.Format("{0:#}", intervalTime.TotalDays)+Caption.Get("DayAgo");
			}else if (intervalTime.TotalHours < 1){
				lastLoginLabel.text += Caption.Get("Now");
			}else{
				lastLoginLabel.text += string.Format("{0:#}", intervalTime.TotalHours)+Caption.Get("HourAgo");
			}
		}
		
		titleLabel.text = Caption.Get(uObj.guildTitle);
		levelLabel.text = "Lv." + Lv.ToString();
		if (joinDayLabel != null){
			System.DateTime finalDateTime = ClientData.GetApproxServerTime();
			// Below one day a literal "0" is used because "{0:#}" formats a value that rounds to
			// zero as an empty string. For example, 0.3 days would otherwise print nothing.
			System.TimeSpan intervalTime = new System.TimeSpan(finalDateTime.Ticks - uObj.joinDate.Ticks);
			joinDayLabel.text = Caption.Get("JoinDays") +"："+ 
				(intervalTime.TotalDays <1?"0" :string.Format("{0:#}", intervalTime.TotalDays)) 
				+ "天前";
		}
		contributionLabel.text = Caption.Get("GuildPoint") +"："+ uObj.guildPoint.ToString();
		
		return true;
	}
	
	/// <summary>
	/// Only focuses the input. Update notices the selection on the next frame and sets isEditing.
	/// </summary>
	public void isEditingMsg()
	{
		msgLabelInput.isSelected = true;
	}
	
	public void isSubmitMsg()
	{
		isSubmit = true;
	}
	
	void Start()
	{
		// The input's character limit comes from the guild setting once, when the component
		// starts.
		msgLabelInput.characterLimit = ClientData.GetGuildSetting().MessageTextLimit;
	}
	
	public void DisplayOriginMsg()
	{
		msgLabel.text = originMsg;
	}
	
	public void SetOriginMsg(string value)
	{
		originMsg = value;
	}
	
	/// <summary>
	/// After 0.15 s this puts the edit button back in place of the submit button. Update clears
	/// isSubmit right after starting this coroutine, so the edited text survives only if
	/// isSubmitMsg runs during the wait; otherwise the saved originMsg is shown again.
	/// </summary>
	IEnumerator CloseSubmitButton() 
	{
		yield return new WaitForSeconds(0.15f);
		submitMsgButton.SetActive(false);
		editMsgButton.SetActive(true);
		if (!isSubmit) {
			msgLabel.text = originMsg;	
		}
	}
	
	void Update()
	{
		// Edge detection on the input focus: the first selected frame sets isEditing, and the
		// first unselected frame afterwards closes the edit state exactly once.
		if (!isEditing && msgLabelInput.isSelected) {
			isEditing = true;
		}
		if (isEditing && !msgLabelInput.isSelected) {
			isEditing = false;
			StartCoroutine(CloseSubmitButton());
			isSubmit = false;
		}
	}
}
