/*
 * Shows a guild's summary card: name, leader head and name, member count, policy, join method and
 * hiring notice. It also has an apply button that is enabled only while the guild is hiring or the
 * card is for an invitation. ButtonSwitch both recolours and disables that button.
 */
using UnityEngine;
using System.Collections;

public class KnightsInfoCard : MonoBehaviour 
{
	public UILabel infoLabel;
	public UILabel nameLabel;
	public UnitsCard unitCard;
	public UILabel commentLabel;
	public GameObject applyButton;
	public UILabel applyLabel;
	public KnightsGuildObject guildObject;
	

	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	public void SetKnightsInfo(KnightsGuildObject _guildObject, bool isInvite = false)
	{
		guildObject = _guildObject;
		if(guildObject == null) {
			return;
		}
		string guildName = guildObject.name;
		// This placeholder stays when the avatar cache is missing or has no avatar for the leader.
		string presidentName = "name";
		
		if(ClientData.instance.FetchAvatarCache != null)
		{
			AvatarObject ao = ClientData.instance.GetAvatarWithUID(guildObject.leaderID);
			UserDataObject udo = ClientData.instance.GetUserDataWithUID(guildObject.leaderID);
			if(ao != null)
			{
				presidentName = ao.name;
				if(udo != null)
				{
					UnitObject leaderUnitObj = udo.GetLeader();
					// The leader's head is set only when both the avatar and the user data are
					// found. Otherwise the unit card keeps whatever it showed before.
					unitCard.Setup( leaderUnitObj.id, UnitCardType.onlyhead, false, false,ao.UID, ao);
				}
			}
		}
		
		int currentMemberAmount = guildObject.memberAmount;
		int maxMemberAmount = guildObject.maxMemberAmount;
		string Direction = Caption.Get("Directions" + guildObject.direction);
		string JoinMethod = Caption.Get("JoinMethods" + guildObject.joinMethod);
		string announceString = guildObject.hireBoard;
		// An invitation always allows applying, even when the guild is not hiring.
		bool applyAvailable = (isInvite)?true:guildObject.isHiring;
		ButtonSwitch(applyButton, applyAvailable);
		applyLabel.text =Caption.Get(applyAvailable?"knightsApplyJoin":"knightStopEnlist");
		nameLabel.text = guildName;
		infoLabel.text = Caption.Get("president")+"："+ presidentName + "\n" +
			Caption.Get("member")+"："+ currentMemberAmount + "/"+maxMemberAmount + "\n" +
				Caption.Get("policy")+"："+ Direction + "\n" +
				Caption.Get("join")+"："+ JoinMethod;
		
		commentLabel.text = announceString;
	}
	
	void ButtonSwitch(GameObject target, bool turnOn)
	{	
		ArrayList allWidget = new ArrayList();
		
		foreach(Transform ts in target.transform)
		{
			UIWidget uw = ts.GetComponent<UIWidget>();
			if(uw != null)
			{
				allWidget.Add(uw);
			}
		}
		
		for(int i =0; i< allWidget.Count; i++)
		{
			if(((UIWidget)allWidget[i]).GetComponent<UILabel>() == null)
			{
				((UIWidget)allWidget[i]).color = turnOn?Color.white:Color.grey;		
			}
		}
		
		// Unlike the recolour-only version on the building card, this also turns off the collider
		// and the UIButton component.
		target.collider.enabled = turnOn;
		UIButton bt = target.GetComponent<UIButton>();
		
		if(bt !=null)
		{
			bt.enabled = turnOn;
		}
	}
}
