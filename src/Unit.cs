/*
 * Models one battle unit on a tactical grid. It holds base stats, equipped skills with charges and
 * cooldowns, and buffs with their visual effects, and it plays out the unit's part of a turn:
 * action buttons, grid movement, skill execution, wounding and death. Start builds the skill list
 * and passive skill and then calls initUnitValue, which computes the raw stats; the public stat
 * properties later fold buff, passive and live-song modifiers onto those raw values. A player
 * action usually runs PopActions, then Move and MoveCoroutine, then PrepareAttack, UseSkill and
 * ActionCoroutine, which ends by setting IsActived; that setter either closes the unit's turn or,
 * when extra actions remain, leaves the unit available. Shared state lives in the SceneController
 * singleton and in the static actionButtons list, which all units share.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;

[RequireComponent(typeof(Rigidbody))]
public partial class Unit : MonoBehaviour {
	public enum Type {
		None,
		Infanter,
		Lancer,
		Knight,
		Mage,
		Archer
	};
	/// <summary>
	/// ConvertToFaction maps team numbers onto the first three values and never returns Invalid.
	/// </summary>
	public enum Faction
	{
		Player,
		Neutral,
		Enemy,

		Invalid
	}

	/// <summary>
	/// Keys used by GetProperty, GetRowProperty and buff matching. Values from Dummy_00 upward,
	/// including CounterRange at 90, fall into GetProperty's last branch and resolve to a buff and
	/// passive percentage applied to 100.
	/// </summary>
	public enum Property {
		All = -1,
		HP,
		MaxHP,
		MOV,
		Attack,
		Deffence,
		HitRate,
		Dodge,
		Critical,
		Counter,
		Block,
		MagicPower,
		Max,
        Lv,
        Rare,
		SS_PAtk,
		SS_PDef,
		SS_MagAtk,
		SS_MagDef,
		SS_Heal,
		SS_Recover,
		SS_HitRate,
		SS_DodgeRate,
		SS_CriRate,
		Dummy_00 = 22,
		Dummy_01,
		Dummy_02,
		Dummy_03,
		Dummy_04,
		Dummy_05,
		Dummy_06,
		Dummy_07,
		Temp_Value_00,
		Temp_Value_01,
		Temp_Value_02,
		Temp_Value_03,
		Temp_Value_04,
		Temp_Value_05,
		Temp_Value_06,
		Temp_Value_07,
		Temp_Value_08,
		Temp_Value_09,
		Temp_Value_10,
		Temp_Value_11,
		Temp_Value_12,
		Temp_Value_13,
		Temp_Value_14,
		Temp_Value_15,
		Temp_Value_16=46,
		CounterRange=90,
	};
	/// <summary>
	/// Under an ElementReverse buff, UnitElement swaps Earth with Fire and Water with Wind; None,
	/// Light and Darkness read unchanged.
	/// </summary>
	public enum Element {
		All = -1,
		None,
		Light,
		Darkness,
		Earth,
		Water,
		Fire,
		Wind
	};

	/// <summary>
	/// One cooldown record per skill id in mapSkillCoolDown; cd_time counts remaining turns and
	/// ExcuteCD floors it at zero.
	/// </summary>
	public class CDSkill
	{
		public int skill_id;
		public int cd_time;
	};
	/// <summary>
	/// Num holds the remaining charges, and -2 marks an unlimited skill that ConsumeSkill never
	/// decrements. Lv is -2 when GetMySkillLv finds no owned level.
	/// </summary>
	public class EquipSkill
	{
		public Skill skill;
		public ObscuredInt Num;
		public ObscuredInt Lv;

		public EquipSkill()
		{
			this.skill = null;
			Num = 0;
			Lv = -2;
		}

		/// <summary>
		/// The -2 defaults produce an unlimited skill with no level; Start passes -2 explicitly for
		/// fixed and weapon skills.
		/// </summary>
		public EquipSkill(int id, int count = -2, int lv = -2)
		{
			this.skill = Skill.GetSkill(id);
			Num = count;
			Lv = lv;
		}

		public bool IsAvailable
		{
			get
			{
				// Usable with positive charges or with the unlimited marker. Zero, -1 and any
				// other negative count are unusable.
				return Num > 0 || Num == -2;
			}
		}
	};
	/// <summary>
	/// Invoked by initUnitValue through postInitAction after the stats are computed and before
	/// activeTimes is set.
	/// </summary>
	public delegate void PostUnitInitCallback(Unit u);
	/// <summary>
	/// Bit flags OR-ed together by GetAttitudeFlags; All is the union of the four non-zero flags.
	/// </summary>
	public enum Attitude
	{
		Ignore = 0,
		Self = 1,
		Friendly = 2,
		Hostile = 4,
		Neutral = 8,
		All = 15,
	}
	/// <summary>
	/// Normal buffs come from callers directly, Pskill buffs are unpacked from a passive-skill buff
	/// inside ApplyBuff, and Place buffs come from grid cells in CheckPlaceBuff; only Place buffs
	/// have their effect tracked in placeBuffsEffect.
	/// </summary>
	public enum AddBuffType
	{
		Normal = 1,
		Pskill = 2,
		Place = 3,
	}
	/// <summary>
	/// Stays -1 until Start draws a random id; ApplyBuff copies it into each buff as the source id.
	/// </summary>
	public int UniqueBattleFieldID = -1;
	/// <summary>
	/// True once the unit has used up its actions for this turn; all writes should go through
	/// IsActived so colours, commands and extra actions stay in step.
	/// </summary>
	private ObscuredBool isActived = false;
	/// <summary>
	/// Used as a map keyed by skill_id; SetSkillCDTime appends an entry the first time a skill goes
	/// on cooldown.
	/// </summary>
	public List<CDSkill> mapSkillCoolDown = new List<CDSkill>();
	public string nameOverride = string.Empty;
	float height = 1;

	/// <summary>
	/// Remaining God of War uses, loaded by ResetGodOfWar from the passive's power and spent by
	/// TriggerGodOfWar.
	/// </summary>
	private int godOfWarCount;
	/// <summary>
	/// Marks the current action so ActionCoroutine leaves the unit active and spends one use; it
	/// does not test CanTriggerGodOfWar, so callers check that first.
	/// </summary>
	public void TriggerGodOfWar(){
		godOfWarActivated = true;
		godOfWarCount--;
	}
	public bool CanTriggerGodOfWar() {
		return godOfWarCount > 0;
	}
	/// <summary>
	/// When the passive has no GodOfWar effect the count keeps its previous value.
	/// </summary>
	public void ResetGodOfWar()
	{
		PassiveSkill.Effect eff = passiveSkills.getSpecialEffect(PassiveSkill.Special.GodOfWar);
		if (eff != null)
		{
			godOfWarCount = eff.GetPower();
		}
	}
	/// <summary>
	/// Needs both an expired cooldown and enough team morale. Example: remaining 0, morale 5, cost
	/// 3 gives true; remaining 1 gives false whatever the morale.
	/// </summary>
	public bool CanSkillCast(int skillID) {
		Unit unit=this;
		int remainTime = unit.GetSkillCDTime(skillID);
		int CDTime = Skill.GetSkill(skillID).CDTime;

		if(remainTime <= 0)
		{
			int morale = SceneController.GetInstance().GetMorale (unit.Team);
			if (morale >= Skill.GetSkill (skillID).MoraleCost) {
				return true;
			}
			else return false;
		}
		else
			return false;
	}
	
	/// <summary>
	/// The morale test from CanSkillCast without the cooldown test.
	/// </summary>
	public bool HasEnoaghMorale(int skillID) {
		Unit unit=this;
		int morale = SceneController.GetInstance().GetMorale (unit.Team);
		if (morale >= Skill.GetSkill (skillID).MoraleCost) {
			return true;
		} else {
			return false;
		}
	}
	/// <summary>
	/// Returns the first matching record; a skill that never went on cooldown reads as 0, so it is
	/// ready.
	/// </summary>
	public int GetSkillCDTime(int skill_id)
	{
		foreach (var element in mapSkillCoolDown) {
			if(element.skill_id == skill_id)
				return element.cd_time;
		}
		return 0;
	}
	/// <summary>
	/// Adds to the remaining time instead of replacing it. Example: 1 turn left plus a new cooldown
	/// of 3 gives 4; with no record, a new one is created holding 3.
	/// </summary>
	public void SetSkillCDTime(int skill_id , int time)
	{
		bool IsExist = false;
		foreach (var element in mapSkillCoolDown) {
			if(element.skill_id == skill_id){
				element.cd_time = element.cd_time + time;
				IsExist = true;
			}
		}
		if(!IsExist)
		{
			CDSkill NewSkillCD = new CDSkill();
			NewSkillCD.cd_time = time;
			NewSkillCD.skill_id = skill_id;
			mapSkillCoolDown.Add(NewSkillCD);
		}
	}
	/// <summary>
	/// Ticks every record down one turn, clamped at 0; records are kept, so a finished cooldown
	/// reads 0.
	/// </summary>
	public void ExcuteCD()
	{
		foreach (var element in mapSkillCoolDown) {
			element.cd_time = element.cd_time - 1;
			if(element.cd_time < 0)
				element.cd_time = 0;
		}
	}
	/// <summary>
	/// Runs the end-of-action checks in order (buff update, turn-over check, win/lose) and then
	/// unfreezes input. The GameObject argument is ignored; it lets the method serve as the
	/// message-box callback in CheckingWinLoseCondition.
	/// </summary>
	public static void CheckEveryThing(GameObject go){
		SceneController.GetInstance().UpdateBuff();
		SceneController.GetInstance().panelInfo.actionList.CheckTurnOver();
		SceneController.GetInstance().CheckWinLoseCondition();

		TableCreator.Freeze(false);
	}

	/// <summary>
	/// Resolves a chest under the unit before the end-of-action checks. When the cell has an
	/// unopened chest and no prop, input is frozen and the pickup effect spawns. A player-faction
	/// unit records the next cached chest by rarity and runs the checks at once; any other faction
	/// shows a lost-item message whose close callback runs them, so input stays frozen until the
	/// message is dismissed.
	/// </summary>
	private void CheckingWinLoseCondition(){
		SceneController sc=SceneController.GetInstance();
		if (sc.CheckChest(gridPos.X,gridPos.Y) && sc.GetProp(gridPos)==null) {
			TableCreator.Freeze (true);
			GameObject coinsEffect=Instantiate(sc.GetVFXPrefab("FX/GetItem"),Vector3.zero,Quaternion.identity) as GameObject;
			coinsEffect.transform.position=new Vector3(transform.position.x,transform.position.y,transform.position.z);
			if(GetFaction()==Faction.Player){
				StringBuilder inventoryStr = new StringBuilder();
				// Chests are taken from the stage cache in the order they are opened, indexed by
				// the running OpenedChest count rather than by grid position.
				DropItem item=ClientData.instance.stageCache.chest[QuestPassData.OpenedChest];
				int rarity=item.GetRarity();
				sc.panelInfo.AddChest(QuestPassData.OpenedChest,rarity);
				QuestPassData.OpenedChest++;
				CheckEveryThing(null);
			}else{
				StageMode.instance.MsgBox.Show( Caption.Get("LostItemInBattleCaption") ,Caption.Get("LostItemInBattle"), CheckEveryThing ,false );
			}
		} else {
			CheckEveryThing(null);
		}
	}

	/// <summary>
	/// Refreshes buffs that come from the ground. It first strips every buff whose id has a place
	/// effect and closes that effect, then, if the unit is alive, re-applies the buffs of the cell
	/// it stands on. Moving off a buff cell therefore drops its buffs, and standing on one renews
	/// them.
	/// </summary>
	public void CheckPlaceBuff(){

		if (buffs != null && placeBuffsEffect !=null)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if(placeBuffsEffect.ContainsKey(buffs[i].id)){
					placeBuffsEffect[buffs[i].id].BuffFX.CloseBuff();
					placeBuffsEffect.Remove(buffs[i].id);

					buffs.RemoveAt(i);
					// Steps the index back after RemoveAt so the element shifted into slot i is
					// not skipped.
					i--;
				}
			}
		}


		// A dead unit loses its place buffs but gets no new ones.
		if ((int)HP < 1)
			return;

		Grid currGrid=MapContainer.GetInstance().GetGrid(gridPos);
		if(currGrid.GridBuffs.Count !=0)
		{
			for(int i=0;i<currGrid.GridBuffs.Count;i++)
			{
				for(int j=0;j < currGrid.GridBuffs[i].buffId.Count;j++)
				{
					int _id = currGrid.GridBuffs[i].buffId[j];

					// The null source makes ApplyBuff log this as a buff with no source unit. The
					// trailing 2 is the duration multiplier used for place buffs.
					ApplyBuff( 
						 null,
						 _id,
						Buff.GetPropertyMultitpier(_id),
						Buff.GetPropertyAdder(_id),
						Buff.GetHpEffectValue(_id),
						AddBuffType.Place,
						2
					 );
				}
					 
			}
		}
	}

	/// <summary>
	/// Pushes one tint and one global-lighting value to every visual part: the skinned mesh
	/// material, the avatar config, each body part, the head and each weapon slot. sRenderer must
	/// be set first, which the IsActived setter ensures.
	/// </summary>
	private void SetColorAndGA(Color c, float ga)
	{
	
		sRenderer.material.color = c;
		AvatarConfig avatarConfig = GetComponent<AvatarConfig> ();
		if(avatarConfig != null)
			avatarConfig.SetGlobalLighting (ga);
		AvatarBody[] body = GetComponentsInChildren<AvatarBody> ();
		if (body != null) {
			foreach(AvatarBody p in body) 
				p.SetGA(ga);
		}
		HeadSlot head = GetComponentInChildren<HeadSlot> ();
		if(head != null)
				head.SetGA(ga);
		WeaponSlot[] weapon = GetComponentsInChildren<WeaponSlot> ();
		foreach (WeaponSlot p in weapon) {
				p.SetGA(ga);	
		}
	}

	/// <summary>
	/// The activated pair dims a finished unit to dark grey at half lighting; the inactive pair
	/// restores white at full lighting.
	/// </summary>
	static Color activatedColor = new Color(0.35f, 0.35f, 0.35f);
	static Color inactiveColor = new Color(1, 1, 1);

	static float activatedGA = 0.5f;
	static float inactiveGA = 1;
	/// <summary>
	/// Speeds up movement animations; waitingTimeFactor is its reciprocal, 1 / 1.75 ≈ 0.571, and
	/// scales the waits in MoveCoroutine.
	/// </summary>
	public static float moveTimeScale = 1.75f;
	/// <summary>
	/// PushBackActionButton refuses new buttons once the shared list holds this many.
	/// </summary>
	public static int actionButtonCountMax = 7;
	public static bool fireUnitClick = false;
	/// <summary>
	/// Actions the unit still has this turn. Setting IsActived to true spends one, setting it to
	/// false refills it, and BeingLead adds one.
	/// </summary>
	int activeTimes;
	/// <summary>
	/// Grants one more action. new_value is computed before IsActived is cleared because the setter
	/// refills activeTimes for player units; assigning afterwards makes the lead result win.
	/// Example: 0 actions left becomes 1 and the unit may act again.
	/// </summary>
	public void BeingLead(){
		if (activeTimes < 0)
			activeTimes = 0;
		int new_value = activeTimes + 1;
		IsActived = false;

		activeTimes = new_value;
		IsMoved = false;
	}

	public int BypassGetActiveTimes()
	{
		return activeTimes;
	}

	/// <summary>
	/// The setter does nothing when the value is unchanged, when the object is inactive, or when no
	/// skinned mesh renderer can be found. For player-team units, setting true spends an action,
	/// and if any remain while the unit lives the flag drops back to false. Example: 2 left becomes
	/// 1, so the unit stays selectable; 1 left becomes 0, so it becomes active. ActivatedStuff runs
	/// exactly once per true assignment either way.
	/// </summary>
	public bool IsActived{
		get{
			return isActived;
		}
		set{
			if (isActived != value && gameObject != null && (gameObject.activeSelf))
			{
			// Caches the first skinned mesh renderer lazily; SetColorAndGA needs it.
			if (sRenderer == null)
			{
				sRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			}

			if (sRenderer == null)
			{
				// Returns before storing the value, so without a renderer the flag itself is not
				// updated either.
				return;
			}

			SceneController sc=SceneController.GetInstance();
			isActived = value;

			if (Team == (int)GameState.Turn.Player)
			{

				if(value){
					// Prefix decrement: the action is spent before the test.
					if ( (--activeTimes) > 0  && (int)HP >0)
					{
						isActived = false;
					}

					if (!isActived)
						ActivatedStuff();
				}
				else
				{
					// Setting false starts a new turn for the unit, with 1 action, or with the
					// TimeBackTrack power when that passive occurs.
					PassiveSkill.Effect eff = passiveSkills.getSpecialEffect(PassiveSkill.Special.TimeBackTrack);
					int time = 1;
					if (eff != null && eff.isOccurrence())
						time = eff.GetPower();
					
					activeTimes = time;
				}
			}
				if (isActived)
				{
					ActivatedStuff();
				}
				else
				{
					SetColorAndGA(inactiveColor, inactiveGA);
				}
				// Thumbnails are updated only for player units outside co-op.
				if (!sc.IsCoOp && Team == (int)GameState.Turn.Player)
					BattleThumbnail.SetActive(this, isActived);

			}
		}
	}

	/// <summary>
	/// Records gridPos as the confirmed position that Move resets to, and enqueues the activation
	/// command with the turn number. It dims the unit only when it really became active, then
	/// resolves chest and win/lose checks and returns input to InitialState.
	/// </summary>
	private void ActivatedStuff()
	{
		SceneController controller = SceneController.GetInstance();
		lastGridPos = gridPos;
		controller.EnqueueCommand( 
			StageCommand.BakeActivatedCommand(initIdx, controller.gameState.TurnCount)
		);


		if(isActived)
		SetColorAndGA(activatedColor, activatedGA);

		CheckingWinLoseCondition();

		StageInputHandler.GetInstance().ChangeState<InitialState>();
	}

	/// <summary>
	/// The stored height, read regardless of HP.
	/// </summary>
	public float rawHeight {
		get {
			return height;
		}
	}

	/// <summary>
	/// Reads 0 once HP drops below 1, so a destroyed prop no longer counts as an obstacle height.
	/// For non-props it logs a warning but still returns the value.
	/// </summary>
	public float Height
	{
		get	{
			if (!isProp) 
			{
				Debug.LogWarning ("Getting height of non-prop unit!!");
			}
			return (int)HP > 0 ? this.height : 0;
		}
		set {
			this.height = value;
		}
	}

	public float waitingTimeFactor{
		get{
			return 1 / moveTimeScale;
		}
	}

	/// <summary>
	/// Props load prop data, are forced to the Neutral team in Start, use raw cell positions, and
	/// are never friendly to anyone.
	/// </summary>
	public bool isProp;
	public AI.AIType aiType;
	bool aiRandom;

	public bool GetAIRandom(){
		return aiRandom;
	}

	public void SetAIRandom(bool b){
		aiRandom = b;
	}

	/// <summary>
	/// Always true outside co-op; in co-op, true only when ownerUID equals the signed-in user's
	/// UID.
	/// </summary>
	public bool IsOwnUnitInCoOp(){
		return !SceneController.GetInstance().IsCoOp || ownerUID == ClientData.instance.UserData.UID;
	}
}

public partial class Unit : MonoBehaviour {
	/// <summary>
	/// Index carried in stage commands and looked up by GetUnitWithIdx to find casters.
	/// </summary>
	public int initIdx = -1;
	public int UnitID = -1;
	public int Lv = 1;
	/// <summary>
	/// Awake sets HP to -1 so initUnitValue fills it with MaxHP; a non-negative HP assigned before
	/// Start is kept.
	/// </summary>
	public ObscuredInt HP = 15, MaxHP = 1 * 15;
	public int multiPlayDataIdx = -1;

	/// <summary>
	/// The first ElementNullify or ElementReverse buff in list order decides, and the list is kept
	/// sorted by priority. Example: an Earth unit with only ElementReverse reads Fire; if an
	/// ElementNullify buff comes first it reads None.
	/// </summary>
	public Element UnitElement {
		get {
			for (int i = 0; i < buffs.Count; i++) {
				if (buffs[i].type == Buff.Type.ElementNullify) {
					return Unit.Element.None;
				} else if(buffs[i].type == Buff.Type.ElementReverse) {
					switch (unitElement) {
					case Unit.Element.Earth:
						return Unit.Element.Fire;
					case Unit.Element.Water:
						return Unit.Element.Wind;
					case Unit.Element.Fire:
						return Unit.Element.Earth;
					case Unit.Element.Wind:
						return Unit.Element.Water;
					}
					return unitElement;
				}
			}
			return unitElement;
		}
		set {
			unitElement = value;
		}
	}

	/// <summary>
	/// -2 means not loaded yet; when unit data is missing the cached value becomes 0.
	/// </summary>
	private int _gender=-2;
	public int gender
	{
		get{
			if (_gender == -2) 
			{
				UnitDataObject unitSourceData=ClientData.GetUnitData(UnitID);
				_gender=unitSourceData == null ? 0 : unitSourceData.gender;
			}
			return _gender;
		}
	}


	/// <summary>
	/// -1 means not loaded; when unit data is missing it stays -1, so the lookup repeats on every
	/// read.
	/// </summary>
	private int _class = -1;
	public int UnitClass
	{
		get
		{
			if(_class == -1)
			{
				UnitDataObject unitSourceData=ClientData.GetUnitData(UnitID);
				_class=unitSourceData == null ? -1 : unitSourceData._class;
			}
			return _class;
		}
	}

	/// <summary>
	/// Sums every multiplier's offset from 1 and every adder over Normal buffs on this property,
	/// plus the passive effect, then applies both once. Example: base 100 with buffs x1.2 +5 and
	/// x1.1 +0 and a passive x1.0 +3 gives mult 1.3 and add 8, so 130 + 8 = 138. Multipliers
	/// therefore add rather than compound.
	/// </summary>
	public int CalcBuffAndPSkill(int r, Property property)
	{
		int result = r;
		float mult = 1f;
		float add = 0f;
		for (int i = 0; i < buffs.Count; i++) {
			if (buffs[i].type == Buff.Type.Normal && buffs[i].affectedProperty == property) {
				mult += buffs[i].propertyMultiplier - 1f;
				add += buffs[i].propertyAdder;
			}
		}
		PassiveSkill.Effect eff = GetBasicProp(property);
		if (eff != null) {
			mult += eff.GetRatio() - 1f;
			add += eff.GetAdder();
		}
		result = CalcBuffProp(result, mult, add);
		return result;
	}

	// Song buffs only last for three turns after the song started.
	private int ApplySongBuff(int value, Property property)
	{
		// Example with ActiveTurn 5: the song's buffs apply on turns 5, 6 and 7 and stop from turn
		// 8.
		SceneController sc = SceneController.GetInstance();
		LiveTactics song = sc.AliveTactics;
		if (!song.isSinging || sc.gameState.TurnCount - song.ActiveTurn >= 3)
			return value;

		// Usage picks the side: both flags reach every unit, enemy-only reaches units not friendly
		// to the singer, and ally-only reaches the singer's friends, including the singer.
		bool toEnemy = Skill.UsageEnemy(song.SongSKill.usage);
		bool toAlly = Skill.UsageAlly(song.SongSKill.usage);
		if (toEnemy && toAlly) {
			value = UseLiveSongBuffValue(value, property, song.SongSKill.buffIDs);
		} else if (toEnemy) {
			if (!IsFriendly(song.UseUnit))
				value = UseLiveSongBuffValue(value, property, song.SongSKill.buffIDs);
		} else if (toAlly && IsFriendly(song.UseUnit)) {
			value = UseLiveSongBuffValue(value, property, song.SongSKill.buffIDs);
		}
		return value;
	}

	/// <summary>
	/// Attack, Deffence and MagicPower also take live-song buffs; the other stats take only buffs
	/// and passives. Each setter writes the raw base value, so assigning a getter's result back
	/// would bake the modifiers in.
	/// </summary>
	public int MagicPower {
		get {
			int value = CalcBuffAndPSkill(magicPower, Property.MagicPower);
			return ApplySongBuff(value, Property.MagicPower);
		}
		set {
			magicPower = value;
		}
	}

	public int MOV {
		get {
			return CalcBuffAndPSkill(moveSpeed, Property.MOV);
		}
		set {
			moveSpeed = value;
		}
	}

	public int Attack {
		get {
			int value = CalcBuffAndPSkill(attack, Property.Attack);
			return ApplySongBuff(value, Property.Attack);
		}
		set {
			attack = value;
		}
	}

	public int Deffence {
		get {
			int value = CalcBuffAndPSkill(defence, Property.Deffence);
			return ApplySongBuff(value, Property.Deffence);
		}
		set {
			defence = value;
		}
	}

	public int HitRate {
		get {
			return CalcBuffAndPSkill(hitRate, Property.HitRate);
		}
		set {
			hitRate = value;
		}
	}

	public int Dodge {
		get {
			return CalcBuffAndPSkill(dodge, Property.Dodge);
		}
		set {
			dodge = value;
		}
	}

	public int Critical {
		get {
			return CalcBuffAndPSkill(criticalHit, Property.Critical);
		}
		set {
			criticalHit = value;
		}
	}

	public int Block {
		get {
			return CalcBuffAndPSkill(block, Property.Block);
		}
		set {
			block = value;
		}
	}

	public int CounterAtk {
		get {
			return CalcBuffAndPSkill(counterAtk, Property.Counter);
		}
		set {
			counterAtk = value;
		}
	}

	public WeaponObject Weapon {
		get {
			return weapon;
		}
		set {
			weapon = value;
		}
	}

	/// <summary>
	/// Truncates after each step. Example: 7 × 1.5 = 10.5 becomes 10, then + 0.9 becomes 10 again.
	/// </summary>
	private int CalcBuffProp(int value, float pm, float pa)
	{
		value = (int)(value * pm);
		value = (int)(value + pa);
		return value;
	}

	/// <summary>
	/// Always queries with Faction.Player. A UnitPresent property effect wins only when some unit
	/// on the field has a UnitID listed in its param; otherwise the InBattle effect is used, and
	/// null is returned without passive skills.
	/// </summary>
	private PassiveSkill.Effect GetBasicProp(Property target)
	{
		if (passiveSkills != null) {
			SceneController sc = SceneController.GetInstance();
			PassiveSkill.Effect prop = passiveSkills.getPSEffect(Faction.Player, PassiveSkill.TriggerTime.UnitPresent, PassiveSkill.Type.Property, target);
			if (prop != null) {
				bool present = false;
				if (sc != null && prop.param != null) {
					present = sc.Units.Exists(delegate (Unit u) { return prop.param.Contains(u.UnitID); });
				}
				if (present)
					return prop;
			}
			prop = passiveSkills.getPSEffect(Faction.Player, PassiveSkill.TriggerTime.InBattle, PassiveSkill.Type.Property, target);
			if (prop != null)
				return prop;
		}
		return null;
	}

	/// <summary>
	/// Returns the modified value for combat stats, HP and MaxHP as stored, SS values from
	/// ClientData, and rarity from unit data. Dummy, Temp and CounterRange keys resolve as a
	/// percentage of 100. Anything else, such as All or Max, gives -1.
	/// </summary>
	public int GetProperty(Property p)
	{
		if (p == Property.HP)
			return (int)HP;
		if (p == Property.MaxHP)
			return (int)MaxHP;
		if (p == Property.MOV)
			return MOV;
		if (p == Property.Attack)
			return Attack;
		if (p == Property.Deffence)
			return Deffence;
		if (p == Property.HitRate)
			return HitRate;
		if (p == Property.Dodge)
			return Dodge;
		if (p == Property.Critical)
			return Critical;
		if (p == Property.Block)
			return Block;
		if (p == Property.MagicPower)
			return MagicPower;
		if (p == Property.Counter)
			return CounterAtk;
		if (p == Property.Lv)
			return Lv;
		if (p == Property.Rare)
			return ClientData.GetUnitData(UnitID).rare;
		if (p == Property.SS_PAtk)
			return ClientData.GetSSPAtk(null, this);
		if (p == Property.SS_PDef)
			return ClientData.GetSS_PDef(null, this);
		if (p == Property.SS_MagAtk)
			return ClientData.GetSS_MagAtk(null, this);
		if (p == Property.SS_MagDef)
			return ClientData.GetSS_MagDef(null, this);
		if (p == Property.SS_Heal)
			return ClientData.GetSS_Heal(null, this);
		if (p == Property.SS_Recover)
			return ClientData.GetSS_Recover(null, this);
		if (p == Property.SS_HitRate)
			return ClientData.GetSS_HitRate(null, this);
		if (p == Property.SS_DodgeRate)
			return ClientData.GetSS_DodgeRate(null, this);
		if (p == Property.SS_CriRate)
			return ClientData.GetSS_CriRate(null, this);
		if (p >= Property.Dummy_00)
			return CalcBuffAndPSkill(100, p);
		return -1;
	}

	/// <summary>
	/// Returns base values without buffs, passives or songs; only HP, MaxHP and the combat stats
	/// are handled, and everything else gives -1.
	/// </summary>
	public int GetRowProperty(Property p)
	{
		if (p == Property.HP)
			return (int)HP;
		if (p == Property.MaxHP)
			return (int)MaxHP;
		if (p == Property.MOV)
			return moveSpeed;
		if (p == Property.Attack)
			return attack;
		if (p == Property.Deffence)
			return defence;
		if (p == Property.HitRate)
			return hitRate;
		if (p == Property.Dodge)
			return dodge;
		if (p == Property.Critical)
			return criticalHit;
		if (p == Property.Block)
			return block;
		if (p == Property.MagicPower)
			return magicPower;
		if (p == Property.Counter)
			return counterAtk;
		return -1;
	}

	/// <summary>
	/// Null and props are never friendly; a unit is friendly with itself because the factions
	/// match.
	/// </summary>
	public bool IsFriendly(Unit subject)
	{
		if (subject == null)
			return false;
		if (isProp || subject.isProp)
			return false;
		return GetFaction() == subject.GetFaction();
	}

	public Faction GetFaction()
	{
		return ConvertToFaction(Team);
	}

	/// <summary>
	/// Teams 1 and below map to Player, 2 to Neutral, 3 and above to Enemy.
	/// </summary>
	public static Faction ConvertToFaction(int team)
	{
		if (team <= 1)
			return Faction.Player;
		if (team == 2)
			return Faction.Neutral;
		return Faction.Enemy;
	}

	/// <summary>
	/// Example: a player unit against itself gets Self | Friendly = 3, and a player unit against an
	/// enemy gets Hostile = 4. Any neutral side gets Neutral = 8 instead of Friendly or Hostile.
	/// </summary>
	public static int GetAttitudeFlags(Unit A, Unit B)
	{
		int flags = 0;
		if (A == B)
			flags |= (int)Attitude.Self;
		if (A.GetFaction() == Faction.Neutral || B.GetFaction() == Faction.Neutral)
			flags |= (int)Attitude.Neutral;
		else
			flags |= A.IsFriendly(B) ? (int)Attitude.Friendly : (int)Attitude.Hostile;
		return flags;
	}

	/// <summary>
	/// The default 2 is replaced when initUnitValue assigns MOV.
	/// </summary>
	int moveSpeed = 2 ;
	
	public int size = 1;

	public string title;
	
	public Point gridPos = new Point(0,0);
	/// <summary>
	/// Set by ActivatedStuff and by God of War in ActionCoroutine; Move snaps the unit back here
	/// when gridPos disagrees.
	/// </summary>
	public Point lastGridPos = new Point(0,0);
	
	public bool IsMoved = false;
	
	public Collider colliderCache;
	
	public string ownerUID;
	public bool aiTakeOver = false;
	public bool isSummoned = false;
    public Element unitElement = Element.None;
	
	private int magicPower = 0;
	public UnitNumericalData.TalentType groupType;
	
	private int attack = 0;
	private int defence = 0;
	private int hitRate = 0;
	private int dodge = 0;
	private int criticalHit = 0;
	private int block = 0;
	private int counterAtk = 0;
	//Equipment 
	private WeaponObject weapon;
	
	public int Team = 0;
		
	public AvatarObject aoOverride;
	
	public QuestObject.UnitOverride udOverride;
	
	/// <summary>
	/// Bit 0x01 stops ConsumeSkill from syncing charges with the scene or client data.
	/// </summary>
	public int miscFlag;
	
	/// <summary>
	/// -1 means not loaded, otherwise a cached 0 or 1 from unit data; when set, MoveCoroutine skips
	/// turning toward each cell.
	/// </summary>
	private int noTurning = -1;
	public bool dontTurn
	{
		get
		{
			if (noTurning < 0)
			{
				UnitDataObject unitSourceData=ClientData.GetUnitData(UnitID);
				noTurning = unitSourceData.noTurn ? 1 : 0;
			}
			return noTurning >= 1;
		}
	}
	
	/// <summary>
	/// -1 means the skills have not been scanned, 0 means no combo skill, 1 means comboSkill holds
	/// the first combo-capable skill. IsComboable and ComboTrigger share the scan, and the result
	/// is cached, so skills added after the first read are not seen.
	/// </summary>
	private int comboAbility = -1;
	private EquipSkill comboSkill;
	public bool IsComboable
	{
		get
		{
			if (comboAbility < 0)
			{
				comboAbility = 0;
				foreach(EquipSkill es in Skills)
				{
				
					if (es.skill.CanTriggerCombo)
					{
						comboSkill = es;
						comboAbility = 1;
						break;
					}
				}
			}
			return comboAbility == 1;
		}
	}
	
	/// <summary>
	/// Null when no equipped skill can trigger a combo.
	/// </summary>
	public EquipSkill ComboTrigger
	{
		get
		{
			if (comboAbility < 0)
			{
				comboAbility = 0;
				foreach(EquipSkill es in Skills)
				{
				
					if (es.skill.CanTriggerCombo)
					{
						comboSkill = es;
						comboAbility = 1;
						break;
					}
				}
			}
			return comboSkill;
		}
	}
	
	public bool isBorrowed = false;
	
	public Animation animCache;
	
	public Vector3 LastPostion;
	public AudioClip SFXJump;
	public AudioClip SFXFall;
	public AudioClip SFXStep;
	public AudioClip SFXWhoop;
	public AudioClip SFXHit;
	public AudioClip SFXCriticalHit;
	public AudioClip SFXBlock;
	public bool HitFlag = false;

	/// <summary>
	/// Awake replaces it with an empty list, so Start builds it unless something fills it in
	/// between.
	/// </summary>
	public List<EquipSkill> Skills;
	public EquipSkill defAtkSkill;

	/// <summary>
	/// Static and shared by every unit: only one action menu exists at a time, and Awake clears it
	/// whenever a unit is created.
	/// </summary>
	public static List<ActionButton> actionButtons;
	public System.Action actionEndingCallback;

	/// <summary>
	/// Destination saved by Move for MoveCoroutine, which copies it into gridPos only after the
	/// walk ends.
	/// </summary>
	private int moveX,moveY;
	
	public Horse Horse;
	public BattleSpeaker Speaker;

	public bool godOfWarActivated = false;
	public bool isWounding = false;
	/// <summary>
	/// Stops Death from starting a second fade while one is running.
	/// </summary>
	private bool dying;

	public List<Material> meshMatCaches = null;
	public List<Material> skinMeshMatCaches = null;
	
	/// <summary>
	/// Adds any missing AudioSource, Animation or BoxCollider. AlwaysAnimate keeps animations
	/// advancing when the unit is off screen. In StageMode the collider is disabled, and Start
	/// disables it again once a scene exists.
	/// </summary>
	void Awake(){
		AudioSource comp = GetComponent<AudioSource> ();
		if (comp == null)
			gameObject.AddComponent<AudioSource>();
		
		animCache = GetComponent<Animation>();
		if (animCache == null)
			animCache = gameObject.AddComponent<Animation>();
		animCache.cullingType = AnimationCullingType.AlwaysAnimate;
		
		Skills = new List<EquipSkill>();
		HP = -1;

		defAtkSkill = null;

		if (actionButtons == null)
			actionButtons = new List<ActionButton>();
		actionButtons.Clear();

		colliderCache = collider;
		if (colliderCache == null)
			colliderCache = gameObject.AddComponent<BoxCollider>();
		if (GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
			colliderCache.enabled = false;
		else
			colliderCache.enabled = true;
	}

	/// <summary>
	/// Reads the movement type from class data. Type 2 ignores terrain limits and enemies; every
	/// other type is blocked by props, and type 3 also ignores enemies. Example: type 3 gives
	/// Ordinary | IsPropBlockable | IgnoreEnemy.
	/// </summary>
	public int GetMoveOptionFlag(){
		SceneController.GridSelectionFlag flag = SceneController.GridSelectionFlag.Ordinary;

		int classID=ClientData.GetUnitData(UnitID)._class;
		int movementType=ClientData.instance.StaticClassData[classID].type;
		if (movementType == 2){
			flag |= SceneController.GridSelectionFlag.IgnoreGeoLimit;
			flag |= SceneController.GridSelectionFlag.IgnoreEnemy;
		}
		else {
			flag |= SceneController.GridSelectionFlag.IsPropBlockable;
		}
		if (movementType == 3) {
			flag |= SceneController.GridSelectionFlag.IgnoreEnemy;
		}
		
		return (int)flag;
	}
	
	/// <summary>
	/// Destroys each surviving button's object before emptying the shared list; a null list is only
	/// created.
	/// </summary>
	public static void ClearActionButtons(){
		if (actionButtons == null) {
			actionButtons = new List<ActionButton> ();
			return;
		}
		foreach (ActionButton ab in actionButtons) {
			if (ab != null && ab.gameObject!=null)
			{
				Destroy(ab.gameObject);
			}
		}
		actionButtons.Clear();
	}

	public void CloseActions(){
		ClearActionButtons();
	}
	
	/// <summary>
	/// Returns false when the menu already holds actionButtonCountMax buttons, when TrashMan has no
	/// instance, when the prefab fails to instantiate, or when a skill button lacks its EquipSkill.
	/// The new button is added to the shared list and, when animate is set, slides into place with
	/// a delay that grows with its position.
	/// </summary>
	public bool PushBackActionButton(GameState.Actions ac, bool animate = true, EquipSkill es = null){
		if (actionButtons.Count >= actionButtonCountMax || TrashMan.instance == null)
			return false;

		bool emergency = ac == GameState.Actions.End || ac == GameState.Actions.Stay;

		Transform root = SceneController.GetInstance().panelInfo.actionList.gameObject.transform;
		string skillName=string.Empty;

		int skillNum = -1;
		GameObject actionButton = Instantiate(ActionButton.GetPrefabRef(),
		                                   		root.position,
		                                   		Quaternion.identity) as GameObject;
		if (actionButton == null)
        {
            return false;
        }

		actionButton.transform.parent = SceneController.GetInstance().panelInfo.actionList.gameObject.transform;
		actionButton.transform.localScale = ActionButton.scale;
		if (!emergency)
		{
			// The slot index is the count before this button is added. Example: the third button
			// sits at offset × 2.
			actionButton.transform.localPosition = ActionButton.offset * actionButtons.Count;
		}
		else
		{
			//emergency action move to lower scene
			actionButton.transform.localPosition = ActionButton.offset * 4;
		}

		ActionButton ab = actionButton.GetComponent<ActionButton>();
		ab.Actions = ac;
		ab.cap.color = ActionButton.normalC;

		// Only skill buttons keep their icon.
		if (ab.Actions != GameState.Actions.Skill) {
			ab.Icon.gameObject.SetActive(false);
		}

        if (ac == GameState.Actions.Skill)
        {
            bool banned = false;

			if (es==null) {
				Debug.LogError("Please setup EquipSkill for this button");
				return false;
			}

			skillName = es.skill.Name;


			UnitDataObject ud = ClientData.GetUnitData(UnitID);

			WeaponObject w = Weapon!=null ? Weapon : null;
		
			// Fixed skills from unit data and the weapon's skill get the fixed colour, or the
			// banned variant, and show no count because skillNum stays -1.
			if (ud.fixedSkill.Contains(es.skill.id)) {
                ab.IsFixedSkill = true;
                banned = SkillIsBanned(es.skill);
                ab.cap.color = banned ?
                    ActionButton.bannedFixedC : ActionButton.fixedC;
                skillNum = -1;
            }
            else if (w != null && w.skill == es.skill.id)
            {
                ab.IsFixedSkill = true;
                banned = SkillIsBanned(es.skill);
                ab.cap.color = banned ?
                    ActionButton.bannedFixedC : ActionButton.fixedC;
                skillNum = -1;
            }
            else
            {
                ab.IsFixedSkill = false;

				SceneController sc=SceneController.GetInstance();
				// Borrowed units show no count. In co-op the count comes from the scene and is
				// written back into es.Num before the ban test.
				if (!isBorrowed) {
					if (sc.IsCoOp) {
						skillNum=sc.GetSkillCountCoOp(this, es.skill.id);
						es.Num=skillNum;
					} else {
						skillNum = (int)es.Num;
					}
				}

                if (es.Num <= 0 || SkillIsBanned(es.skill)) 
				{
                    banned = true;
                }
            }
			ab.equippedSkill = es;
            ab.Setup(ac, es.skill.id, banned);
        }
        else
        {
            ab.Setup(ac);
        }

		// Example: 3 charges show "x3"; a count of -1 shows nothing.
		ab.Num.text = (skillNum < 0) ? string.Empty : 'x' + skillNum.ToString();
		actionButtons.Add(ab);
	
		if(animate) {
			Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
			parms.Ease (Holoville.HOTween.EaseType.EaseOutCubic);
			parms.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3Y(actionButton.transform.localPosition.y));
			// Delay uses the count after adding, so each later button starts moving a little
			// later.
			parms.Delay(ActionButton.delay + ActionButton.delayDelta * actionButtons.Count);
			Holoville.HOTween.HOTween.To(actionButton.transform, ActionButton.delayDelta * 2, parms);
			// Moves the button off its slot by the start offset after the tween is created; the
			// tween brings its y back to the slot's y.
			actionButton.transform.localPosition += ActionButton.tweenStartOffset;
		}

        return true;
	}

	/// <summary>
	/// Replaces the menu with a single Back button shown without animation.
	/// </summary>
	public void PopActionCancel(){
		CloseActions();
		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.Back, false); 
	}

	/// <summary>
	/// A unit that is singing gets only KeepSinging and End.
	/// </summary>
	public void PopSongActions() {
		CloseActions();
		SceneController.GetInstance().MainCamera.LookAt( ShiftCameraPos(transform.position), false);
		SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectAction;

		if (actionButtons == null)
			actionButtons = new List<ActionButton> ();

		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.KeepSinging);
		PushBackActionButton(GameState.Actions.End);
	}

	/// <summary>
	/// Replaces the menu with OK and Cancel, both without animation.
	/// </summary>
	public void PopCheckActions()
	{
		CloseActions();
		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.OK, false); 
		PushBackActionButton(GameState.Actions.Cancel, false);  
	}

	/// <summary>
	/// The singing unit gets the song menu; every other case gets the normal menu.
	/// </summary>
	public void PopActions(){
		if (SceneController.GetInstance().AliveTactics.isSinging && SceneController.GetInstance().AliveTactics.UseUnit == this) {
				PopSongActions();
		} else {
			PopNormalActions();
		}
	}

	/// <summary>
	/// Steps back 0.8 along the camera's forward direction flattened onto the ground. Example:
	/// forward (0, -0.7, 0.7) flattens to (0, 0, 1), so the result is the position minus (0, 0,
	/// 0.8).
	/// </summary>
	public Vector3 ShiftCameraPos(Vector3 oPos){
		Vector3 dir = SceneController.GetInstance().MainCamera.transform.forward;
		dir.y = 0;
		dir.Normalize();
		return oPos - dir*0.8f;
	}

	/// <summary>
	/// One button per equipped skill in list order, then Stay; buttons past the cap are dropped
	/// without notice.
	/// </summary>
	public void PopNormalActions(){
		CloseActions();
		SceneController.GetInstance().MainCamera.LookAt(ShiftCameraPos(transform.position), false);
		SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectAction;
		if (actionButtons == null)
			actionButtons = new List<ActionButton>();
		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);

		foreach (EquipSkill eSkill in Skills) {
			PushBackActionButton(
				GameState.Actions.Skill,
				true,
				eSkill
			);
		}
		PushBackActionButton(GameState.Actions.Stay);
	}

	/// <summary>
	/// Invalid or unstandable cells are only logged and the unit is still placed there. Props use
	/// the raw cell position; other units use the position that accounts for props.
	/// </summary>
	public void SetPosition(Point p)
	{
		if (!MapContainer.GetInstance().IsValidGridPos(p))
		{
			Debug.LogError("Invalid cell pos " + p.ToString());
		}
		if (!MapContainer.GetInstance().IsStandable(p.X, p.Y))
		{
			Debug.LogError("Un-standable cell pos " + p.ToString());
		}

		gridPos = p;

		if (isProp)
		{
			transform.position = MapContainer.GetInstance().GetPosRaw(p);
		}
		else
		{
			transform.position = MapContainer.GetInstance().GetPosWithProp(p);
		}
	}

	/// <summary>
	/// Ignored while the object is inactive. The move command is enqueued before the coroutine
	/// starts, and gridPos keeps the start cell until MoveCoroutine finishes.
	/// </summary>
	public void Move(Point p){
		
		if (!gameObject.activeSelf)
			return;
		
		//If start position is wrong, fix it.
		if (gridPos != lastGridPos) {
			SetPosition(lastGridPos);
		}
		
		SceneController sc=SceneController.GetInstance();
		GameState gameState=sc.gameState;
		
		gameState.CurrentAction = GameState.Actions.Move;
		moveX = p.X;
		moveY = p.Y;
		
		gameState.CurrentState = GameState.State.Moving;
		
		sc.SetGridCallback(null);
		
		sc.EnqueueCommand( StageCommand.BakeMoveCommand(initIdx, ref p, gameState.TurnCount) );
		StartCoroutine(MoveCoroutine());
	}

	/// <summary>
	/// A friendly unit steps aside by 0.2 along (1, 0, 1) in about a sixth of a second, waits
	/// passTime, returns in about a fifth of a second, and is then snapped to its exact original
	/// position.
	/// </summary>
	private IEnumerator PassShift(float passTime) {
		float et = 0;
		Vector3 pos;
		Vector3 o = transform.position;
		while (et < 1) {
			et += Time.deltaTime * 6;
			pos = o;
			pos += (new Vector3(1, 0, 1) * 0.2f) * et;
			transform.position = pos;
			yield return null;
		}
		yield return new WaitForSeconds (passTime);
		et = 0;
		while (et < 1) {
			et += Time.deltaTime * 5;
			pos = o + (new Vector3(1, 0, 1) * 0.2f) * (1 - et);
			transform.position = pos;
			yield return null;
		}
		transform.position = o;
	}
	
	/// <summary>
	/// Returns false when the skill is not equipped or has no charges left. The weapon's own skill
	/// and unlimited skills succeed without spending. Otherwise one charge is spent and, unless the
	/// unit is borrowed or flagged, synced: in co-op from the scene's count; for the player, from
	/// client data, copied to every other non-borrowed player unit holding the skill when the new
	/// count is not negative.
	/// </summary>
	public bool ConsumeSkill(int id){
		EquipSkill es;

		es = Skills.Find( delegate(EquipSkill _es) { return _es.skill.id == id; } );
		if (es == null)
			return false;

		if (weapon != null && weapon.skill == id) {
			//Weapon use it self, go on!!
			return true;
		}

		if (es.Num == -2)
			return true;

		if (es.Num <= 0)
			return false;

		es.Num--;

		// Avatar unit' skill are ignored.
		if (!isBorrowed && (miscFlag & 0x01) == 0) 
		{
			SceneController sc=SceneController.GetInstance();
			if(sc.IsCoOp)
			{
				es.Num=sc.ComsumeSkillCoOp(this, id);
			}
			else if (Team == (int)GameState.Turn.Player) {
				int newNum=ClientData.instance.ConsumeSkill(id);
				for (int i = 0; i < sc.Units.Count; i++) 
				{
					if (sc.Units[i] == null || sc.Units[i] == this) 
					{
						continue;
					}
					if(sc.Units[i].Team != (int)GameState.Turn.Player || sc.Units[i].isBorrowed) 
					{
						continue;
					}
					
					sc.Units[i].Skills.ForEach(
						delegate(EquipSkill _es) {
							if (_es.skill.id == id) {
								if (newNum >= 0) {
									_es.Num = newNum;
								}
							}
						});
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Drives one skill use from start to finish. Cooldown and morale are paid first, then the move
	/// command is finalised before the skill command is queued, the charge is consumed, and a voice
	/// line or cut-in plays. A cutscene coroutine is then chosen and run inline. Afterwards a
	/// speech line may play, and the unit is deactivated unless God of War was triggered.
	/// </summary>
	public IEnumerator ActionCoroutine(){
		SceneController sc=SceneController.GetInstance();
		sc.isKnockEnemy = false;
		EnemyAI.unitIsActing=true;
		BattlePanel.CurrentUnit = null;

		CloseActions();	
		sc.TurnOffCells();
		
		GameState gameState=sc.gameState;
		Skill skill=gameState.CurrentSkill.skill;
		
		// Cool down by Turn
		SetSkillCDTime (skill.id, Skill.GetSkill (skill.id).CDTime);
		// Consume morale
		SceneController.GetInstance ().SetMorale (Team, SceneController.GetInstance ().GetMorale (Team) - Skill.GetSkill (skill.id).MoraleCost);

		#region Battle Log
		sc.LogBattle(0, UnitID, 2, skill.id, 0, 0);
		#endregion

		sc.FinalizeMoveCmd();
		sc.EnqueueCommand( 
			StageCommand.BakeSkillCommand(
				gameState.CurrentUnit.initIdx,
				ref gameState.CurrentTargetGrid.pos,
				skill.id,
				gameState.TurnCount
				)
		);
		
		#region Update Owner Data
		UnitDataObject data = ClientData.GetUnitData(UnitID);
		if (!ConsumeSkill(skill.id))
		{
			Debug.LogWarning("Failed to consume skill " + skill.id);
		}
		#endregion

		HandleCutInOrCV(skill);

		System.Collections.IEnumerator action=null;
		
		if(skill.IsBuffZone)
		{
			action=ActionCutscene.BuffZone();
		}
		// Runs before the cutscene so place buffs of the cell the unit moved onto are in effect
		// for this action.
		CheckPlaceBuff ();

		// Skills whose IDName contains this prefix give the caster an extra action through
		// BeingLead.
		if (skill.IDName.Contains("LeadlikeS_")) {
			BeingLead();
		}

		// Singing and effect.
		if(skill.skillType==Skill.Type.Song){
			// Only one song is live at a time: any current song stops before the new one starts.
			// Buffs without an effect name get Song4 written into the shared buff data. Each
			// target is filtered by usage side as in ApplySongBuff, and IsReduceSelf excludes the
			// caster.
			LiveTactics aliveSong=sc.AliveTactics;
			if(aliveSong.isSinging){
				aliveSong.StopSinging();
			}
			aliveSong.StartSinging(skill,this,gridPos,sc.gameState.TurnCount);

			string sFX=skill.GetSongFX((int)gameState.CurrentSkill.Lv);
			if (!string.IsNullOrEmpty (sFX)) {
				aliveSong.CreateSkillFX (Instantiate (SceneController.GetInstance ().GetVFXPrefab (sFX)) as GameObject, skill.SongBGMName, this.transform);
			}
			for (int BuffIndex=0; BuffIndex<skill.buffIDs.Count; BuffIndex++) {
				int target = skill.buffIDs [BuffIndex];
				if (string.IsNullOrEmpty (Buff.GetBuff (target).buffFX)) {
					Buff.GetBuff (target).buffFX = "FX/Skill/Song4";
				}
				for (int UnitIndex=0; UnitIndex<sc.Units.Count; UnitIndex++) {
					Unit TargetUnit = sc.Units [UnitIndex];
					if (skill.IsReduceSelf && TargetUnit == this) {
						continue;
					}

					if (Skill.UsageEnemy (skill.usage) && Skill.UsageAlly (skill.usage)) {
					} else if (Skill.UsageEnemy (skill.usage) && TargetUnit.IsFriendly (this)) {
						continue;
					} else if (Skill.UsageAlly (skill.usage) && !TargetUnit.IsFriendly (this)) {
						continue;
					}
					BuffEffect newBuffFX = new BuffEffect (Instantiate (SceneController.GetInstance ().GetVFXPrefab (Buff.GetBuff (target).buffFX)) as GameObject, TargetUnit.transform);

					TargetUnit.songBuffsEffect.Add (target, newBuffFX);
				}
			}
			action=ActionCutscene.SongAction();
		}else{
			// Any non-song skill used by the singer ends its song.
			if(sc.AliveTactics.UseUnit == this)
			{
				sc.AliveTactics.StopSinging();
			}
			if(Skill.UsageHeal( skill.usage ) && !Skill.UsageDamage( skill.usage )){
				action=ActionCutscene.HealAction();
			}
			else if(skill.IDName.Equals("Lead")){
				action=ActionCutscene.LeadAction();
			}
			else if(skill.IDName.Equals("Blink") || skill.IDName.Equals("Teleport"))
            {
                //Nothing to do here
            }
			else if(skill.IsMagic){
				action=ActionCutscene.MagicAttack();
			}else if(skill.skillType==Skill.Type.Summon){
				action=ActionCutscene.SummonAction();
			}else if(skill.IsBuffZone){
			
			}else if (skill.skillType == Skill.Type.Tactical) {
				action=ActionCutscene.MagicAttack();
			} else {
				action=ActionCutscene.MeleeAttack();
			}
		}
		
		// Forwards every yield of the chosen cutscene, so the code below runs only after it
		// finishes; Blink, Teleport and some other cases leave action null and skip straight on.
		while(action != null && action.MoveNext()){
			yield return action.Current;
		}
		
		// Battle speaker.
		if (skill.skillType != Skill.Type.Song) {
			if (Skill.UsageDamage( skill.usage ) || Skill.UsageDebuff( skill.usage )) {
				if (sc.isKnockEnemy) {
					StartCoroutine( sc.RandomUnitSpeak(
						SceneController.SpeakEvent.knockEnemy,
						UnitID) );
				} else {
					StartCoroutine( sc.RandomUnitSpeak(
						SceneController.SpeakEvent.afterAttack,
						UnitID) );
				}
			}
		}
        LineScript.Close();
		gameState.CurrentState = GameState.State.SelectUnit;

		// A God of War trigger keeps a living unit active and makes its current cell the new reset
		// point for Move; a dead unit is always deactivated.
		if (!godOfWarActivated || (int)HP <= 0) {
			IsActived = true;
		} 
		else {
			lastGridPos = gridPos;
		}
		godOfWarActivated = false;

		// For player units the ending callback runs first (UseSkill sets it to restore
		// InitialState). In single-player, if the turn is not over, a finished unit passes control
		// to the next unit and a unit with actions left is selected again.
		if (Team == (int)GameState.Turn.Player) {
			if(actionEndingCallback != null)
					actionEndingCallback();
			if(!sc.IsCoOp){
				if(!sc.panelInfo.actionList.CheckTurnOver()){
					if(IsActived){
						sc.SelectNextUnit();
					} else {
						StageInputHandler.GetInstance().SelectUnitBypass(this);
					}
				}
			}
			else // CO-OP IS ON
			{	
				StageInputHandler.GetInstance().ChangeState<InitialState>();
			}
		}
		EnemyAI.unitIsActing=false;

		yield return null;
	}

	/// <summary>
	/// Rolls 0 to 99. On 50 or less, with a speaker, it shows a dialogue line: the buff line for
	/// ally buff or heal skills that do not both heal and damage, otherwise the attack line with
	/// its voice. When no line was shown, it starts the matching random speech events instead.
	/// </summary>
	private void HandleCutInOrCV( Skill skill ){
		SceneController sc=SceneController.GetInstance();

		int rndCutin=UnityEngine.Random.Range(0, 100);
		if(rndCutin>-10){
			bool cutinExecuted=false;
			if(rndCutin<=50&&Speaker!=null) {
				string txt;
				bool isAttackSpeech=false;
				if(Skill.UsageAlly(skill.usage) && 
				   (Skill.UsageBuff(skill.usage)||Skill.UsageHeal(skill.usage)) &&
				   !(Skill.UsageHeal(skill.usage)&&Skill.UsageDamage(skill.usage))){
					txt=BattleSpeaker.GetDialog(Speaker.DialogData.buff);
				}else{
					txt=BattleSpeaker.GetDialog(Speaker.DialogData.CVAttack);
					isAttackSpeech=true;
				}
				if (!string.IsNullOrEmpty(txt)) {
					LineScript.Show(UnitID, txt);					
					if(isAttackSpeech){
						sc.SpeakerID_BeforeAtk=UnitID;
						CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.CVAttack, this, txt);
					}
					cutinExecuted=true;
				}
			}
			if(!cutinExecuted){
				if(Skill.UsageAlly(skill.usage)
				   && (Skill.UsageBuff(skill.usage)||Skill.UsageHeal(skill.usage))
				   && !(Skill.UsageHeal(skill.usage)&&Skill.UsageDamage(skill.usage))){
					StartCoroutine( sc.RandomUnitSpeak(SceneController.SpeakEvent.buff,UnitID));
				}else{
					sc.SpeakerID_BeforeAtk=UnitID;
					CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beforeAttack, this, string.Empty);
					StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beforeAttack,UnitID));
				}
			}
		}
	}
	
	/// <summary>
	/// Finds an A* path from gridPos to the stored target and walks it cell by cell, with the
	/// camera following; when no path exists it logs and ends without moving. Steps between cells
	/// whose heights differ by more than 0.3 become jumps. At the end the unit idles, gridPos is
	/// updated and the ending callback runs.
	/// </summary>
	private IEnumerator MoveCoroutine(){
		SceneController sc=SceneController.GetInstance();
		GameState gameState=sc.gameState;
		
		Animation HorseAnim=null;
		if (Horse != null) 
		{
			HorseAnim=Horse.animation;
		}
		
		Point movTarget=new Point(moveX,moveY);
		SpatialAStar<Grid,Grid> pf=new SpatialAStar<Grid, Grid>(MapContainer.GetInstance().Grids);
		
		LinkedList<Grid> path = pf.Search(gridPos,movTarget,null,this);	
		
		//If path == null, the movement is definitely wrong.
		if (path == null) {
			Debug.LogError("Cell unreachable!!!!!!!!!!!!!!!");
			yield break;
		}
		
		//Path color change
		yield return new WaitForSeconds(0.151f * waitingTimeFactor);
		// Lights every path cell, then unlights and drops the start cell because the unit already
		// stands there.
		foreach(var g in path) {
			g.LitSwitch(true);
		}
		
		//Should skip first
		path.First.Value.LitSwitch(false);
		path.RemoveFirst();
		
		Vector3 target = transform.position;
		Vector3 origin = transform.position;		
		float moveTime = 0.42f * waitingTimeFactor;
		float elaspedTime = 0;
		while (path.Count > 0){
			Grid g = path.First.Value;
			
			target = new Vector3(g.transform.position.x,
					transform.position.y,
					g.transform.position.z);
			
			if(!dontTurn)
				transform.LookAt(target);
			
			//Move to the next position
			path.RemoveFirst();

			//Jump to the next if the height difference is specifically big enough
			bool isJump = false;
			// Jumps take 0.55 instead of 0.35 times the factor and pause 0.3 s before leaving.
			// Example at factor 0.571: a run step lasts about 0.2 s and a jump about 0.31 s.
			if (Mathf.Abs(g.Height - origin.y) > 0.3f) {
				moveTime = 0.55f * waitingTimeFactor;
				animCache.CrossFade("Jump", 0.2f * waitingTimeFactor); 
				
				animation["Jump"].speed = moveTimeScale;
				animation["Run"].speed = moveTimeScale;
				
				if (HorseAnim != null) 
				{
					HorseAnim.CrossFade("Jump", 0.2f * waitingTimeFactor); 
					HorseAnim["Jump"].speed = moveTimeScale; 
					HorseAnim["Run"].speed = moveTimeScale;
				}
				yield return new WaitForSeconds(0.3f);
				isJump = true;
			} else {
				moveTime = 0.35f * waitingTimeFactor;
				animCache.CrossFade("Run", 0.3f * waitingTimeFactor); 
				
				animation["Jump"].speed = moveTimeScale;
				animation["Run"].speed = moveTimeScale;
				
				if (HorseAnim != null) 
				{
					HorseAnim.CrossFade("Run", 0.3f * waitingTimeFactor); 
					HorseAnim["Jump"].speed = moveTimeScale; 
					HorseAnim["Run"].speed = moveTimeScale;
				}
			}
			
			//Pass shift
			Unit pass_unit=sc.GetUnit(g.pos);
			// Friendly units standing on a passed cell step aside, and stay aside longer for a
			// jump.
			if(pass_unit!=null && pass_unit != this && pass_unit.IsFriendly( this )){
				if(isJump){
					pass_unit.StartCoroutine(pass_unit.PassShift(1.5f));
				}else{
					pass_unit.StartCoroutine(pass_unit.PassShift(0.6f));
				}
			}	

			//Update position
			elaspedTime = 0;
			if (isJump) {
				var parms = new Holoville.HOTween.TweenParms();
				parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
				// The jump arc rises to 0.85 above the higher of the two heights, then falls to
				// the target height, while x and z move linearly over the whole step.
				parms.Prop("position", new Holoville.HOTween.Plugins.PlugVector3Y( Mathf.Max( g.Height, origin.y) + 0.85f ));
				Holoville.HOTween.HOTween.To(transform, moveTime * 0.45f, parms);
				
				var parms2 = new Holoville.HOTween.TweenParms();
				parms2.Prop("position", new Holoville.HOTween.Plugins.PlugVector3Y( g.Height ) );
				parms2.Ease(Holoville.HOTween.EaseType.EaseInCubic);
				parms2.Delay(moveTime * 0.45f);
				Holoville.HOTween.HOTween.To(transform, moveTime * 0.65f, parms2);
				
				var parms3 = new Holoville.HOTween.TweenParms();
				parms3.Prop("position", new Holoville.HOTween.Plugins.PlugVector3X( target.x  ) );
				parms3.Ease(Holoville.HOTween.EaseType.Linear);
				Holoville.HOTween.HOTween.To(transform, moveTime, parms3);
				
				var parms4 = new Holoville.HOTween.TweenParms();
				parms4.Prop("position", new Holoville.HOTween.Plugins.PlugVector3Z( target.z  ) );
				parms4.Ease(Holoville.HOTween.EaseType.Linear);
				Holoville.HOTween.HOTween.To(transform, moveTime, parms4);
			}
			// For runs the loop moves the unit by linear interpolation; for jumps the tweens move
			// it and the loop only waits and keeps the camera following.
			while (elaspedTime < moveTime) {
				elaspedTime += Time.deltaTime;
				float inter = Mathf.Min(1, elaspedTime / moveTime);
				Vector3 pos = origin + inter * (target - origin);
				if (!isJump) {
					transform.position = pos;
				}
				sc.MainCamera.LookAt( ShiftCameraPos(transform.position), false);
				yield return null;
			}
			
			//Delay on jumping
			if (isJump) {
				yield return new WaitForSeconds(0.21f * waitingTimeFactor);
			}
			// Snaps to the exact cell position and height to remove drift, and that point becomes
			// the next step's origin.
			target.y = g.Height;
			transform.position = target;
			origin = target;

			//Delay on jumping
			g.LitSwitch(false);
			if (isJump) {
				yield return new WaitForSeconds(0.2f  * waitingTimeFactor);
		
				animCache.CrossFade("Idle", 0.12f); 
				if (HorseAnim != null) 
				{
					HorseAnim.CrossFade("Idle", 0.12f); 
				}
				yield return new WaitForSeconds(0.351f  * waitingTimeFactor);
			}
		}
		sc.MainCamera.LookAt(transform.position, false);
		animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		if (HorseAnim != null) 
		{
			HorseAnim.CrossFade("Idle", 0.3f * waitingTimeFactor); 
		}
		
		gridPos.X = moveX;
		gridPos.Y = moveY;

		// EnemyAI.unitIsActing is cleared here only on non-player turns, in co-op or in auto-play.
		if ((gameState.CurrentTurn != (int)GameState.Turn.Player || sc.IsCoOp || sc.IsInAutoPlay)) {
			EnemyAI.unitIsActing=false;
		}

		if (actionEndingCallback!=null) {
			actionEndingCallback();
		}
	}

	/// <summary>
	/// An empty or null effect name spawns nothing.
	/// </summary>
	private void SpawnFXAt(string fxName, Unit target)
	{
		if (string.IsNullOrEmpty(fxName))
			return;
		Instantiate(SceneController.GetInstance().GetVFXPrefab(fxName), target.transform.position, Quaternion.identity);
	}

	/// <summary>
	/// Applies a battle result to the target u, which may differ from this unit. Heals and damage
	/// are clamped to the range 0 to MaxHP. The coroutine stops early whenever PopDamageDisplay
	/// returns false. At the end a target at 0 HP dies when checkDeath is set, and isWounding is
	/// cleared.
	/// </summary>
	public IEnumerator Wounding(BattleLogic.BattleInfo info, Unit u, bool checkDeath = true, int skillID = -1)
	{
		SceneController sc = SceneController.GetInstance();
		isWounding = true;

		if (info.Result == BattleLogic.BattleInfo.BattleResult.Heal) {
			u.HP = Mathf.Clamp((int)u.HP + info.Damage, 0, (int)u.MaxHP);
			Unit caster = sc.GetUnitWithIdx(info.SubjectUnitIdx);
			sc.LogBattle(0, caster != null ? caster.UnitID : -1, 1, info.Damage, 0, u.UnitID);

			GameState gs = sc.gameState;
			Skill skill = skillID < 0 ? gs.CurrentSkill.skill : Skill.GetSkill(skillID);
			SpawnFXAt(skill.GetHitFX((int)gs.CurrentSkill.Lv), u);
			SpawnFXAt(info.extraFXName, u);
			if (!sc.PopDamageDisplay(u, info))
				yield break;
		}

		if (info.isDealingDamage()) {
			// Any damage dealt by this unit while it sings ends its song.
			if (sc.AliveTactics.UseUnit == this) {
				sc.AliveTactics.StopSinging();
			}
			if (info.isSuddenDeath()) {
				// Sudden death deals MaxHP + 1 so the clamp lands exactly on 0. Example: MaxHP 40
				// gives damage 41 and HP 0.
				info.Damage = (int)u.MaxHP + 1;
			}
			u.HP = Mathf.Clamp((int)u.HP - info.Damage, 0, (int)u.MaxHP);
			if (!sc.PopDamageDisplay(u, info))
				yield break;

			GameState gs = sc.gameState;
			Skill skill = skillID < 0 ? gs.CurrentSkill.skill : Skill.GetSkill(skillID);

			if (info.Result == BattleLogic.BattleInfo.BattleResult.LifeSteal) {
				Unit stealer = sc.gameState.CurrentUnit;
				if (stealer != null) {
					int oldHP = (int)stealer.HP;
					int realDamage = info.Damage;
					BattleLogic.BattleInfo.BattleResult realResult = info.Result;
					// The current unit regains half the damage, adjusted by its recover stat, or
					// loses that amount when its passive turns heals into damage. info is
					// rewritten only for the popup and then restored, so the code below sees the
					// original damage and result.
					int healPoint = BattleLogic.HealCalculator(info.Damage / 2f, ClientData.GetSS_Recover(null, stealer));
					if (stealer.passiveSkills.isHealGiveDamage(skill)) {
						stealer.HP = Mathf.Clamp((int)stealer.HP - healPoint, 0, (int)stealer.MaxHP);
						info.BPassiveSkillId = stealer.passiveSkills.id;
						info.Result = BattleLogic.BattleInfo.BattleResult.Damage;
						info.Damage = oldHP - (int)stealer.HP;
					} else {
						stealer.HP = Mathf.Clamp((int)stealer.HP + healPoint, 0, (int)stealer.MaxHP);
						info.Result = BattleLogic.BattleInfo.BattleResult.Heal;
						info.Damage = (int)stealer.HP - oldHP;
					}
					if (!sc.PopDamageDisplay(stealer, info))
						yield break;
					info.Result = realResult;
					info.Damage = realDamage;
					Instantiate(sc.GetVFXPrefab("FX/Skill/Heal4"), stealer.transform.position, Quaternion.identity);
				}
			}

			if (info.Damage > 0) {
				u.PlayAnimation("Wound");
			}

			if (info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter) {
				GameObject counterFX = sc.GetVFXPrefab("extFX0/SkillCounterTrigger_" + info.skillCounterBuffID);
				if (counterFX == null) {
					counterFX = sc.GetVFXPrefab("extFX0/SkillCounterTrigger");
				}
				Instantiate(counterFX, u.transform.position, Quaternion.identity);
			}

			SpawnFXAt(skill.GetHitFX((int)gs.CurrentSkill.Lv), u);
			SpawnFXAt(info.extraFXName, u);

			Unit caster = sc.GetUnitWithIdx(info.SubjectUnitIdx);
			sc.LogBattle(0, caster != null ? caster.UnitID : -1, 0, info.Damage, 0, u.UnitID);

			yield return new WaitForSeconds(0.51f);
			u.PlayAnimation("Idle");
		}

		if (info.Result == BattleLogic.BattleInfo.BattleResult.Block) {
			if (!sc.PopDamageDisplay(u, info))
				yield break;
			u.animCache.CrossFade("Block", 0.2f * waitingTimeFactor);
			SceneController.GetInstance().MainCamera.Shake();
			SystemSFX.GetInstance().Play(audio, SFXBlock);
			yield return new WaitForSeconds(0.6f);
			u.animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		}

		if (info.Result == BattleLogic.BattleInfo.BattleResult.Flee) {
			if (!sc.PopDamageDisplay(u, info))
				yield break;
			u.animCache.CrossFade("Dodge", 0.2f * waitingTimeFactor);
			yield return new WaitForSeconds(1.1f);
			u.animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		}

		if (checkDeath && (int)u.HP <= 0) {
			Death(u);
		}
		isWounding = false;
		sc.UpdateGvEUI(false);
	}

	/// <summary>
	/// Closes the effects only; the dictionary entries and buffs remain.
	/// </summary>
	private void CloseNormalBuffEffects()
	{
		if (normalBuffsEffect != null) {
			foreach (KeyValuePair<int, BuffEffect> kv in normalBuffsEffect) {
				kv.Value.BuffFX.CloseBuff();
			}
		}
	}

	/// <summary>
	/// The predicate returns true for every buff, so the whole buff list is emptied, and buffs with
	/// a place effect also get that effect closed and removed.
	/// </summary>
	private void RemoveAllPlaceBuff()
	{
		if (buffs != null && placeBuffsEffect != null) {
			buffs.RemoveAll(delegate (EquippedBuff eb) {
				if (placeBuffsEffect.ContainsKey(eb.id)) {
					placeBuffsEffect[eb.id].BuffFX.CloseBuff();
					placeBuffsEffect.Remove(eb.id);
				}
				return true;
			});
		}
	}

	/// <summary>
	/// Cleanup as in Death without speech, the dead-unit list, the fade or ally passives; the unit
	/// is hidden at once. Scene removal, debuffs, the death count and hiding act on u, while the
	/// quest goal, buff effects, thumbnail and buff lists act on this unit.
	/// </summary>
	public void DeathNoAnim(Unit u)
	{
		if (u.isProp) {
			SceneController.GetInstance().RemoveProp(u);
			MapContainer.GetInstance().Grids[u.gridPos.X, u.gridPos.Y].UpdateFXGridPos();
		} else {
			SceneController.GetInstance().RemoveUnit(u);
		}
		if (questGoal != null) {
			questGoal.enabled = false;
		}
		CloseNormalBuffEffects();
		BattleThumbnail.Disable(this);
		u.RemoveAllDebuff();
		if (songBuffsEffect != null) {
			songBuffsEffect.Clear();
		}
		if (u.Team == (int)GameState.Turn.Player) {
			SceneController.GetInstance().numNonEnemyDeath++;
		}
		u.gameObject.SetActive(false);
		RemoveAllPlaceBuff();
	}

	/// <summary>
	/// A random speaker reacts: a speaker hostile to the dead unit says the knock line and sets
	/// isKnockEnemy, which ActionCoroutine uses for its speech, while a speaker that is the dead
	/// unit says retreat. The fade runs on CoroutineHub, not on the dying unit. It is skipped while
	/// a fade is running, or when the game is ending with bit 1 of the quest flags set.
	/// </summary>
	public void Death(Unit u)
	{
		SceneController sc = SceneController.GetInstance();
		Unit speaker = sc.RandomSpeakingUnit();
		if (speaker != null) {
			if (!speaker.IsFriendly(u)) {
				sc.isKnockEnemy = true;
				CoroutineHub.GetInstance().StartCoroutine(sc.UnitSpeak(speaker, SceneController.SpeakEvent.allyKnockEnemy));
			} else if (speaker == u) {
				CoroutineHub.GetInstance().StartCoroutine(sc.UnitSpeak(speaker, SceneController.SpeakEvent.retreat));
			}
		}
		sc.CurrentTurnDeadUnits.Add(u);
		if (u.isProp) {
			sc.RemoveProp(u);
			MapContainer.GetInstance().Grids[u.gridPos.X, u.gridPos.Y].UpdateFXGridPos();
		} else {
			sc.RemoveUnit(u);
		}
		BattleThumbnail.Disable(this);
		if (questGoal != null) {
			questGoal.enabled = false;
		}
		CloseNormalBuffEffects();
		u.RemoveAllDebuff();
		if (songBuffsEffect != null) {
			songBuffsEffect.Clear();
		}
		if (u.Team == (int)GameState.Turn.Player) {
			sc.numNonEnemyDeath++;
		}
		if (!dying && (!sc.gameIsEnding || !MiscUtilities.BitFlagAnd(sc.quest.miscFlag, 1))) {
			CoroutineHub.GetInstance().StartCoroutine(u.DeadCorountine());
		}
		RemoveAllPlaceBuff();

		// Allies with an "ally dead" passive get their buffs.
		foreach (Unit ally in sc.Units) {
			if (!ally.IsFriendly(u) || ally == u) {
				continue;
			}
			int passiveID = ally.passiveSkills.id;
			PassiveSkill.Effect eff = ally.passiveSkills.getPSEffect(Faction.Player, PassiveSkill.TriggerTime.AllyDead, PassiveSkill.Type.Buff, PassiveSkill.TypeEffect.Giving);
			if (eff != null && eff.isOccurrence()) {
				List<int> buffIDs = eff.getParam();
				if (buffIDs == null || buffIDs.Count <= 0) {
					return;
				}
				sc.panelInfo.SetPassiveSkills(passiveID, -1);
				for (int i = 0; i < buffIDs.Count; i++) {
					if (buffIDs[i] < 0) {
						continue;
					}
					BattleLogic.HandleBuff(ally, ally, buffIDs[i]);
				}
			}
		}
	}

	/// <summary>
	/// Plays Dead for non-props, waits, spawns the death effect 0.1 above the unit, waits again,
	/// then swaps every renderer to one shared additive material, caching the originals. Alpha
	/// falls at 0.5 per second, about two seconds, before the object is hidden and the flags reset.
	/// </summary>
	private IEnumerator DeadCorountine()
	{
		dying = true;
		if (!isProp) {
			animCache.CrossFade("Dead", 0.3f * waitingTimeFactor);
		}
		yield return new WaitForSeconds(0.5f);

		GameObject deadFX = Instantiate(SceneController.GetInstance().GetVFXPrefab("FX/Dead")) as GameObject;
		if (deadFX != null) {
			deadFX.transform.position = transform.position;
			deadFX.transform.Translate(new Vector3(0, 0.1f, 0));
		}
		yield return new WaitForSeconds(0.5f);

		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		SkinnedMeshRenderer[] skinnedRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		Material fadeMat = new Material(Shader.Find("Particles/Additive"));
		if (meshMatCaches == null)
			meshMatCaches = new List<Material>();
		if (skinMeshMatCaches == null)
			skinMeshMatCaches = new List<Material>();
		meshMatCaches.Clear();
		skinMeshMatCaches.Clear();
		foreach (MeshRenderer m in meshRenderers) {
			meshMatCaches.Add(m.material);
			m.material = fadeMat;
		}
		foreach (SkinnedMeshRenderer m in skinnedRenderers) {
			skinMeshMatCaches.Add(m.material);
			m.material = fadeMat;
		}

		GameObject go = gameObject;
		float alpha = 1;
		while (alpha > 0) {
			alpha -= Time.deltaTime * 0.5f;
			fadeMat.SetColor("_TintColor", new Color(1, 1, 0.3f, alpha));
			yield return null;
		}
		yield return new WaitForSeconds(0.15f);
		if (go != null) {
			gameObject.SetActive(false);
			isWounding = false;
			dying = false;
		}
	}
}

public partial class Unit : MonoBehaviour {
	
	/// <summary>
	/// Kept sorted by priority after every ApplyBuff; stat properties, UnitElement and
	/// SkillIsBanned read it on every access. The dictionaries map a buff id to its single visual
	/// effect; placeBuffsEffect also marks which buffs CheckPlaceBuff treats as ground buffs.
	/// </summary>
	public List<EquippedBuff> buffs = new List<EquippedBuff>();
	public Dictionary<int, BuffEffect> normalBuffsEffect=new Dictionary<int, BuffEffect>();
	public Dictionary<int, BuffEffect> songBuffsEffect=new Dictionary<int, BuffEffect>();
	public Dictionary<int, BuffEffect> placeBuffsEffect=new Dictionary<int, BuffEffect>();
	
	
	/// <summary>
	/// ApplyBuff: Will call it in BattleLogic.cs
	/// </summary>
	public void ApplyBuff(Unit FromUnit, int buffID, float propMult, int propAdd, int hpEffValue, AddBuffType addBuffType = AddBuffType.Normal, int durationMultiplier = 0)
	{

		// A Normal-type call for a PSkill buff adds nothing itself: it applies the target buffs of
		// its passive's effects 0 and 1 as Pskill buffs, using this buff's duration multiplier.
		// Exclusive types remove every existing buff of the same type and reset the stack count to
		// 0. Otherwise existing copies are counted, and their activation turn is refreshed unless
		// they are Countdown buffs. A new copy is added only while the count is below the maximum
		// stack. Example: maximum 3 with two copies adds a third; with three, the existing copies
		// are only refreshed.
		SceneController sc = SceneController.GetInstance ();
		
		if (addBuffType == AddBuffType.Normal && Buff.GetType(buffID) == Buff.Type.PSkill)
		{
			PassiveSkill.Effect eff = PassiveSkill.GetPassive(Buff.GetParam(buffID)).getEffectById(0);
			if (eff != null)
			{
				ApplyBuff(FromUnit, eff.getTargetParam(0), propMult, propAdd, hpEffValue, AddBuffType.Pskill, Buff.GetDurationMultiplier(buffID));
			}
			eff = PassiveSkill.GetPassive(Buff.GetParam(buffID)).getEffectById(1);
			if (eff != null)
			{
				ApplyBuff(FromUnit, eff.getTargetParam(0), propMult, propAdd, hpEffValue, AddBuffType.Pskill, Buff.GetDurationMultiplier(buffID));
			}
			return;
		}

		bool ifExisted = false;
		int stackCount = 0;
		// Taunt, skill absorb, skill reduce and skill counter never stack; a new one replaces the old one.
		bool exclusive =
			Buff.GetType(buffID) == Buff.Type.Taunt || 
			Buff.GetType(buffID) == Buff.Type.SkillAbsorb || 
			Buff.GetType(buffID) == Buff.Type.SkillReduce || 
			Buff.GetType(buffID) == Buff.Type.SkillCounter;
		
		List<int> removedBuff=new List<int>();
		for (int i = 0; i < buffs.Count; i++) {
			if (exclusive)
			{
				if (Buff.GetType(buffs[i].id) == Buff.GetType(buffID))
					removedBuff.Add(buffs[i].id);

				continue;
			}

			if (buffs[i].id == buffID) 
			{
				stackCount++;
				if (buffs [i].type != Buff.Type.Countdown) {
					buffs [i].activationTurn = SceneController.GetInstance ().gameState.TurnCount;
				}
				ifExisted=true;

				Buff.Type buffType=Buff.GetType(buffID);
				// If not allow noisy, just refresh timing.
				if(Buff.GetMaxStackCount(buffID)==1){					
					if(buffType==Buff.Type.Normal){
						continue;
					}else if(buffType==Buff.Type.AffectHPOverTime){
						buffs[i].hpEffectValue=MiscUtilities.AbsMax(buffs[i].hpEffectValue, hpEffValue);
					}
				}		
			} 
		}

		for (int i = 0; i < removedBuff.Count; i++)
		{
			RemoveBuff(removedBuff[i]);
		}
		if (exclusive) {
			stackCount = 0;
		}

		#region Battle Log
		if (FromUnit == null) {
			// No source buff
			sc.LogBattle(3, 0, 3, buffID, 0, UnitID);
		} else {
			// Add buff to other
			sc.LogBattle(0, FromUnit.UnitID, 3, buffID, 0, UnitID);
		}
		#endregion
		
		if (stackCount < Buff.GetMaxStackCount(buffID))
		{
			EquippedBuff equippedBuff = new EquippedBuff();
			if (FromUnit != null)
			{
				equippedBuff.UniqueBattleFieldIDFrom = FromUnit.UniqueBattleFieldID;
			}
			equippedBuff.id = buffID;
			equippedBuff.activationTurn = sc.gameState.TurnCount;
			equippedBuff.timesUsed = 0;
			// For Pskill and Place buffs the activation turn is shifted by the difference between
			// the passed multiplier and the buff's own, measured from the current turn.
			if (addBuffType !=AddBuffType.Normal) {
				if (durationMultiplier < equippedBuff.durationMultiplier)
					equippedBuff.activationTurn = durationMultiplier - equippedBuff.durationMultiplier + sc.gameState.TurnCount;
				else
					equippedBuff.activationTurn = durationMultiplier - equippedBuff.durationMultiplier + sc.gameState.TurnCount;
			}
			
			equippedBuff.hpEffectValue = hpEffValue;
			
			buffs.Add(equippedBuff);
			
			// Only create one fx when created at first time
			if (!ifExisted) {
				if(string.IsNullOrEmpty(equippedBuff.BuffFX)) {
					BuffEffect newBuffFX=new BuffEffect(Instantiate(sc.GetVFXPrefab("FX/Skill/Song4")) as GameObject, transform);
					
					if(!normalBuffsEffect.ContainsKey(equippedBuff.id) && addBuffType!= AddBuffType.Place) {
						normalBuffsEffect.Add(equippedBuff.id, newBuffFX);
					}
					if(!placeBuffsEffect.ContainsKey(equippedBuff.id) && addBuffType==AddBuffType.Place){
						placeBuffsEffect.Add(equippedBuff.id, newBuffFX);
					}

				} else {
					BuffEffect newBuffFX=new BuffEffect(Instantiate(sc.GetVFXPrefab(equippedBuff.BuffFX)) as GameObject, transform);
					
					if(!normalBuffsEffect.ContainsKey(equippedBuff.id) && addBuffType!= AddBuffType.Place) {
						normalBuffsEffect.Add(equippedBuff.id, newBuffFX);
					}
					
					if(!placeBuffsEffect.ContainsKey(equippedBuff.id) && addBuffType==AddBuffType.Place){
						placeBuffsEffect.Add(equippedBuff.id, newBuffFX);
					}
				}
			}
		}
		
		buffs.Sort( delegate (EquippedBuff a, EquippedBuff b) { return a.priority.CompareTo(b.priority);});
	}

	/// <summary>
	/// Removes only buffs whose effect type is debuff, closing their normal effects; does nothing
	/// when either collection is null.
	/// </summary>
	public void RemoveAllDebuff() {
		if (buffs == null || normalBuffsEffect == null) {
			return;
		}

		buffs.RemoveAll(delegate (EquippedBuff eb) {
			if (eb.effectType != Buff.EffectType.debuff) {
				return false;
			}
			if (normalBuffsEffect.ContainsKey(eb.id)) {
				normalBuffsEffect[eb.id].BuffFX.CloseBuff();
				normalBuffsEffect.Remove(eb.id);
			}
			return true;
		});
	}

	/// <summary>
	/// Removes every copy of the id; only normal effects are closed, so a place effect for that id
	/// stays in placeBuffsEffect.
	/// </summary>
	public void RemoveBuff(int buffID)
	{		
		buffs.RemoveAll(delegate (EquippedBuff eb) 
		{
			if (buffID == eb.id) {
				if (normalBuffsEffect.ContainsKey(eb.id))
				{
					normalBuffsEffect[eb.id].BuffFX.CloseBuff();
					normalBuffsEffect.Remove (eb.id);
				}
				return true;
			}
			return false;
		});
	}
	
	/// <summary>
	/// Empties the buff list, closing normal effects; place and song effects are left as they are.
	/// </summary>
	public void RemoveAllBuff()
	{
		buffs.RemoveAll (delegate (EquippedBuff eb) {
			if (normalBuffsEffect.ContainsKey(eb.id))
			{
				normalBuffsEffect[eb.id].BuffFX.CloseBuff();
				normalBuffsEffect.Remove (eb.id);
			}
			return true;
		});
	}

	/// <summary>
	/// Treats each matching buff's multiplier as a percentage and compounds in list order. Example:
	/// 200 with multiplier 150 and adder 10 gives 300 + 10 = 310.
	/// </summary>
	public int UseLiveSongBuffValue(int TempResult, Unit.Property Application, List<int> TempBuffIDList ){
			List<int> totalBuffs = TempBuffIDList;
				for(int i = 0, j = totalBuffs.Count; i < j; i++)
				{
					int buffID = totalBuffs[i];
					if (Buff.GetBuff(buffID).type == Buff.Type.Normal && Buff.GetBuff(buffID).affectedProperty == Application)
					{ 
						TempResult = (int)(TempResult * Buff.GetBuff(buffID).propertyMultiplier /100.0f);
						TempResult += Buff.GetBuff(buffID).propertyAdder;

					}
				}
			return	TempResult;
	}
	
	/// <summary>
	/// Banned when any InvalidateSkillType buff on the unit lists the skill's type, or when the
	/// live song carries such a buff that reaches this unit by the same side rules as
	/// ApplySongBuff. This song test has no three-turn limit.
	/// </summary>
	public bool SkillIsBanned(Skill skill)
    {
        //Buff handling, only disables skills
        for (int i = 0; i < buffs.Count; i++)
        {
            if (buffs[i].type != Buff.Type.InvalidateSkillType)
                continue;

            for (int j = 0; j < buffs[i].invalidSkillType.Count; j++)
            {
                if (skill.skillType == buffs[i].invalidSkillType[j])
                    return true;
            }
        }

		
		LiveTactics sng = SceneController.GetInstance ().AliveTactics;
		
		if (sng.isSinging) {
			for (int i = 0 , j =sng.SongSKill.buffIDs.Count; i < j; i++)
			{
				int twk = sng.SongSKill.buffIDs[i];
				if(Buff.GetBuff(twk).type == Buff.Type.InvalidateSkillType)
				{
					for (int ii = 0; ii < Buff.GetBuff(twk).invalidSkillType.Count; ii++)
					{
						if (skill.skillType == Buff.GetBuff(twk).invalidSkillType[ii])
						{
							if (Skill.UsageEnemy( sng.SongSKill.usage ) && Skill.UsageAlly( sng.SongSKill.usage ))
							{
								return true;
							}
							else if (Skill.UsageEnemy( sng.SongSKill.usage ))
							{
					
								if (!IsFriendly( sng.UseUnit ))
								{
									return true;
								}
							}
							else if (Skill.UsageAlly( sng.SongSKill.usage ) && IsFriendly( sng.UseUnit ))
							{
								return true;
							}
						}
					}
				}
				
			}
		}
        return false;
    }

	/// <summary>
	/// Animation event hooks: the sound callbacks play the class sounds loaded by LoadClassConfig,
	/// and HitCallback only raises HitFlag for other code to poll.
	/// </summary>
	public void WhoopCallback(){
		SystemSFX.GetInstance().Play(audio, SFXWhoop);
	}
	
	public void HitCallback(){
        HitFlag = true;
	}
	
	public void StepCallback(){
		SystemSFX.GetInstance().Play(audio, SFXStep);
	}
	
	public void LandingCallback(){
		SystemSFX.GetInstance().Play(audio, SFXFall);
	}
	
	public void JumpCallback(){
		SystemSFX.GetInstance().Play(audio, SFXJump);
	}

	public void CastCallback(){
	}

	/// <summary>
	/// Builds base stats from the unit's level curves plus weapon attributes, each read under its
	/// own key, or 0 when the key is absent. HP is filled from MaxHP only when negative, so
	/// carried-over HP survives. The post-init callback then runs, and activeTimes is set from
	/// TimeBackTrack. passiveSkills must already be assigned; Start assigns it just before the
	/// call.
	/// </summary>
	void initUnitValue() {
		UnitDataObject ud;
	
		ud = isProp ? ClientData.GetPropData(UnitID) : ClientData.GetUnitData(UnitID);

		//retrieve the weapon's attributes including MaxHp , Ap ,Def , Mag
		Dictionary<int, int> weaponAttr = new Dictionary<int,int>();

		if(Weapon != null)
			weaponAttr = ClientData.instance.weaponSystem.GetWeaponAttr(Weapon);

		if (ud != null) {
			// Calculate base by LV.
			MaxHP =  UnitNumericalData.getNewHp(ud.maxHP, 
				(UnitNumericalData.TalentType)ud.curveHP, 
				Lv) + ( weaponAttr.ContainsKey(1) ? weaponAttr[1] : 0) * (1/1);

			if (HP < 0)
			{
				HP = MaxHP;
			}

			MagicPower = UnitNumericalData.getNewMp(ud.maxMag, 
				(UnitNumericalData.TalentType)ud.curveMag, 
				Lv) + ( weaponAttr.ContainsKey(10) ? weaponAttr[10] : 0) * (1/1);

			attack = UnitNumericalData.getNewAtk(ud.maxAtk, 
				(UnitNumericalData.TalentType)ud.curveAtk, 
				Lv) + ( weaponAttr.ContainsKey(3) ? weaponAttr[3] : 0);

			defence = UnitNumericalData.getNewDef(ud.maxDef, 
				(UnitNumericalData.TalentType)ud.curveDef, 
				Lv) + ( weaponAttr.ContainsKey(4) ? weaponAttr[4] : 0) ;

			hitRate = UnitNumericalData.getNewHit(ud.maxHit, 
				(UnitNumericalData.TalentType)ud.curveHit, 
				Lv) + ( weaponAttr.ContainsKey(5) ? weaponAttr[5] : 0) ;

			dodge = UnitNumericalData.getNewDod(ud.maxDod, 
				(UnitNumericalData.TalentType)ud.curveDod, 
				Lv) + ( weaponAttr.ContainsKey(6) ? weaponAttr[6] : 0) ;

			criticalHit = UnitNumericalData.getNewCrt(ud.maxCri, 
				(UnitNumericalData.TalentType)ud.curveCri, 
				Lv) + ( weaponAttr.ContainsKey(7) ? weaponAttr[7] : 0) ;

			block = ud.block + ( weaponAttr.ContainsKey(9) ? weaponAttr[9] : 0) ;
			counterAtk = ud.counter + ( weaponAttr.ContainsKey(8) ? weaponAttr[8] : 0);

			MOV = ud.move + ( weaponAttr.ContainsKey(2) ? weaponAttr[2] : 0);
			
			UnitElement = (Unit.Element)ud.element;
			size = ud.size;
		}

		if(postInitAction != null)
			postInitAction(this);
		PassiveSkill.Effect eff = passiveSkills.getSpecialEffect(PassiveSkill.Special.TimeBackTrack);
		int time = 1;
		if (eff != null && eff.isOccurrence())
			time = eff.GetPower();
		activeTimes = time;
	}
}
public partial class Unit:MonoBehaviour
{
	/// <summary>
	/// Assigned in Start from the unit data's passive id, before initUnitValue reads it.
	/// </summary>
	public PassiveSkill passiveSkills;
	public SongController questGoal;
    public PostUnitInitCallback postInitAction;
	
	private SkinnedMeshRenderer sRenderer;
	private FXMarker fxMarker;
	public UnitPanel panel;

	/// <summary>
	/// Assigns a random battlefield id, makes the rigidbody kinematic, and outside StageMode
	/// returns before any visuals are set up. Without a SceneController the component removes
	/// itself and any horse. It spawns the team ring and unit panel and loads the weapon, speaker
	/// and class config. Props are forced to the Neutral team. It then builds the skill list, sets
	/// the passive skill and computes stats.
	/// </summary>
	public void Start(){
        if (UniqueBattleFieldID == -1)
        {
            // Random.Range with ints excludes the upper bound, so the id lies between 1 and
            // int.MaxValue - 2.
            UniqueBattleFieldID = UnityEngine.Random.Range(1, int.MaxValue - 1);
        }
		
		rigidbody.isKinematic = true;
		rigidbody.useGravity = false;
		
		//Co-op setting up unit, do not need put shadow and team circle.
		if (GlobalStates.CurrentMode != GlobalStates.Mode.StageMode) {
			return;
		}
		
		if (ClientData.instance.UserData != null) {
			//MY UNIT
			if (Team == (int)GameState.Turn.Player && ownerUID == ClientData.instance.UserData.UID ) {
				UnitObject uo=ClientData.instance.GetUnit(UnitID);
				Weapon = uo != null && !string.IsNullOrEmpty(uo.weapon) ?
					ClientData.instance.weaponSystem.GetEquipment(uo.weapon, UnitID) :
						null;
			} 
			// CO-OP or SENKAN-OP
			else if (Team == (int)GameState.Turn.Player || Team == (int)GameState.Turn.Guest) {
				if (ownerUID != "AI" && Weapon == null) {
					Weapon = ClientData.instance.weaponSystem.GetUserCacheLeaderEquipment(
						ownerUID, UnitID);
				}
			}
		}

		// Place Shadow
		gameObject.AddComponent<FS_ShadowSimple>();
		

		GameObject unitPanel = null;
		
		panel = null;
		if (buffs == null) {
			buffs = new List<EquippedBuff>();
		}	
		
		SceneController sc=SceneController.GetInstance();
		if(sc!=null){
			collider.enabled = false;
			GameObject fxMarkerGameObject = Instantiate(sc.GetVFXPrefab("FX/TeamRing")) as GameObject;
			fxMarker = fxMarkerGameObject.GetComponent<FXMarker>();
			fxMarker.transform.position = transform.position;
			Vector3 fxPos = fxMarker.transform.localPosition;
			fxPos.y += 0.42f;
			fxMarker.transform.localPosition = fxPos;
			fxMarker.transform.parent = transform;
			fxMarker.Team = Team;			
			
			unitPanel = Instantiate(sc.GetVFXPrefab("UI/Prefab/UnitPanel")) as GameObject;
			unitPanel.transform.parent = SceneController.GetInstance().UnitPanelLayer.transform;
			panel = unitPanel.GetComponent<UnitPanel>();
			panel.Owner = this;
			panel.Camera = SceneController.GetInstance().MainCamera.gameObject.GetComponent<Camera>();
		}else{
			Horse horse=GetComponentInChildren<Horse>();
			if(horse!=null){
				Destroy(horse.gameObject);
			}
			Destroy (this);
			return;
		}

		if(UnitID<0){
			Debug.LogError("Invalid unit ID!!");
			return;
		}

		Speaker = gameObject.AddComponent<BattleSpeaker>();
		Speaker.UnitID = UnitID;
		Speaker.Init();
		if (Speaker.IsFailed) {
			Destroy(Speaker);
			Speaker = null;
		}
		UnitDataObject ud = isProp ? ClientData.GetPropData(UnitID) : ClientData.GetUnitData(UnitID);
		if (!isProp) {
			if (ud != null)
				LoadClassConfig(ud._class);	
		} else {
			Team = (int)GameState.Turn.Neutral;
		}

		if (ud == null) {
			Debug.LogError("Missing unit data for " + UnitID);
			return;
		}

		if (Skills == null)
		{
			Skills = new List<EquipSkill>();
		}
		// Fixed skills are unlimited; then up to three user slots are added with the owned count,
		// or 0 when not owned, skipping empty slots and duplicates of fixed skills; last comes the
		// weapon's skill, unlimited. When Skills is already filled, only the missing weapon skill
		// is added for player and guest units.
		if (Skills.Count == 0)
		{
			//Firstly we put all the fixed skills into consideration

			for (int i = 0; i < ud.fixedSkill.Count; i++) {
				Skills.Add(new EquipSkill(ud.fixedSkill[i], 
				                          -2,
				                          GetMySkillLv(ud.fixedSkill[i])));
			}


			UserDataObject uo = ClientData.instance.UserData;
			UnitObject unit=ClientData.instance.GetUnit (UnitID);
			//We then put the user's to.
			if (uo != null && unit!=null && Team == (int)GameState.Turn.Player) {
				int[] thkill=new int[]{unit.skill1, unit.skill2, unit.skill3};
				for(int i=0; i<thkill.Length; i++){
					int uoSkill=thkill[i];
					int mySkillNum=0;
					if (uoSkill < 0 || ud.fixedSkill.Contains(uoSkill)) {
						continue;
					}
					ObjectContainer container = uo.skills.Find(delegate(ObjectContainer oc) { return oc.id == uoSkill; } );
					
					if (container != null) {
						mySkillNum = container.num;
					} 
					Skills.Add(new EquipSkill(uoSkill, mySkillNum,
					                          GetMySkillLv(uoSkill) ) );
				}
			}
			
			//Finally, the weapon overrides all, if it is not the skill
			WeaponObject w = Weapon!=null ? Weapon : null;
			if (w != null && w.skill >= 0) {
				Skills.Add(new EquipSkill(w.skill, 
				                          -2,
				                          GetMySkillLv(w.skill)));
			}
		}else if (Team == (int)GameState.Turn.Player || Team == (int)GameState.Turn.Guest) {
			WeaponObject w = Weapon != null ? Weapon : null;
			if (w != null && w.skill >= 0) {
				EquipSkill findSkill = Skills.Find(delegate (EquipSkill s) { return s.skill.id == w.skill; } );
				if (findSkill == null) {
					Skills.Add(new EquipSkill(w.skill, 
					                          -2,
					                          GetMySkillLv(w.skill)));
				}
			}
		}
		
		passiveSkills = PassiveSkill.GetPassive( ud.passiveSkill );
		
		//Init attr
		initUnitValue();
	}
	
	/// <summary>
	/// Loads class sounds, with default clips for whoop, hit, block and critical; jump, fall and
	/// step stay unset when unnamed. It equips the weapon models and registers override animation
	/// clips under their mapped names. Idle then jumps after 0.02 s to a random point between 0 and
	/// 0.8 so units do not idle in sync.
	/// </summary>
	private void LoadClassConfig(int classID){
		Animation anim=GetComponent<Animation>();		
		if(anim==null){
			Debug.LogError("Unit "+UnitID+" need anim component");
			return;
		}
		ClientData.ClassConfig ccfg=ClientData.instance.BakeClassConfig(classID);
		if (ccfg != null) {
			if(ccfg.sfx!=null){
				if(!string.IsNullOrEmpty(ccfg.sfx.Jump)){
					SFXJump=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.Jump);
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.fall)){
					SFXFall=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.fall);
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.step)){
					SFXStep=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.step);
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.whoop)){
					SFXWhoop=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.whoop);
				}else{
					SFXWhoop=AssetManager.GetInstance().LoadAudioClip("SFX/Whoop");
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.hit)){
					SFXHit=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.hit);
				}else{
					SFXHit=AssetManager.GetInstance().LoadAudioClip("SFX/Hit");
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.block)){
					SFXBlock=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.block);
				}else{
					SFXBlock=AssetManager.GetInstance().LoadAudioClip("SFX/Block");
				}
				if(!string.IsNullOrEmpty(ccfg.sfx.critical)){
					SFXCriticalHit=AssetManager.GetInstance().LoadAudioClip(ccfg.sfx.critical);
				}else{
					SFXCriticalHit=AssetManager.GetInstance().LoadAudioClip("SFX/CriHit");
				}
			}
			
			int wpType=GetWeaponTypeAndEquip();
			Dictionary<string, string> overrideMapping=null;
			overrideMapping=ClientData.instance.StaticAnimSetting.OverrideMapping(UnitID, wpType, ccfg.animation);
			if(overrideMapping!=null){
				foreach(KeyValuePair<string,string> kv in overrideMapping){
					AnimationClip clip=AssetManager.GetInstance().LoadAnimClip(kv.Value);
					if(clip==null){
						Debug.LogError("AnimClip \""+ kv.Value +"\" not found!!");
					}else{
						anim.AddClip(clip, kv.Key);
					}			
				}
			}
		}
		anim.Play("Idle");
		StartCoroutine( MiscUtilities.DelayedLambda0Arg(0.02f , delegate() {
			float normalizedTime= UnityEngine.Random.Range(0.0f, 0.800f);
			AnimationState state = anim["Idle"];
			state.normalizedTime = normalizedTime;
		})); // let the unit idle back and forth
	}
	
	/// <summary>
	/// The type is -1 without a weapon or without design data; when the weapon has a model,
	/// main-hand slots get the main model and the others the sub model.
	/// </summary>
	private int GetWeaponTypeAndEquip(){
		int type=-1;
		object wpModel=null;
		string wpName=null;
		
		UnitObject uo=ClientData.instance.GetUnit(UnitID);
		if(uo!=null){
			wpName=uo.weapon;
		}
		
		WeaponObject wpObj=Weapon!=null ? Weapon : null;
		if(wpObj!=null){
			WeaponDesignData design=ClientData.instance.weaponDesignTable.GetWeaponDesignData(wpObj.id);
			if(design!=null){
				type=design.type;
			}
			wpModel=ClientData.instance.weaponSystem.GetWeaponModelName(wpObj) ;
		}
		if(wpModel!=null){
			WeapenModelName wp=wpModel as WeapenModelName;
			WeaponSlot[] slots=GetComponentsInChildren<WeaponSlot>();
			if (slots != null && slots.Length > 0) {
				for (int i = 0; i < slots.Length; i++) {
					if (slots[i].isMainHand) {
						slots[i].EquipWeapon(wp.mainMoedl);
					} else {
						slots[i].EquipWeapon(wp.subModel);
					}
					
				}
			}
		} 
		return type;
	}
	
	void Update(){
	}
	
	void OnMouseDown(){
	}
	
	void OnMouseUp(){
	}
}

public partial class Unit:MonoBehaviour
{
    /// <summary>
    /// Lights the effect cells (every cell for songs), gathers them, and aims the camera midway
    /// between the unit and the top of the first cell. Example: unit at (0, 0, 0) and cell at (4,
    /// 0, 2) with height 1 gives (2, 0.5, 1).
    /// </summary>
    public void PrepareAttack(Point target)
    {
        SceneController sc=SceneController.GetInstance();
        GameState gameState = sc.gameState;
        Skill skill = gameState.CurrentSkill.skill;
		
        //Light up grids
		if(skill.IsSong){
			sc.LightUpGlobalCells( skill.usage, this, Grid.FXState.EffectCell );
		}else{
			sc.LightUpEffectCells(this, target, skill);
		}
        if (gameState.CurrentEffectedGrids == null)
            gameState.CurrentEffectedGrids = new List<Grid>();
        sc.GetCellsOfState(ref gameState.CurrentEffectedGrids, Grid.FXState.EffectCell);

        if (gameState.CurrentEffectedGrids.Count == 0)
        {
            Debug.LogWarning("No effect cells!!");
            return;
        }
        
        //Turn camera
        Vector3 grid_pos = gameState.CurrentEffectedGrids[0].transform.position;
        grid_pos.y = grid_pos.y + gameState.CurrentEffectedGrids[0].Height;
        Vector3 camera_pos = (grid_pos + transform.position) / 2;

        SceneController.GetInstance().MainCamera.LookAt(camera_pos, false);
    }
	
    /// <summary>
    /// Expects effect cells already lit, as by PrepareAttack; otherwise it logs and returns. It
    /// disables input and sets the ending callback so ActionCoroutine restores InitialState when
    /// done.
    /// </summary>
    public void UseSkill() {
        //Turn camera
        GameState gameState = SceneController.GetInstance().gameState;
        if (gameState.CurrentEffectedGrids == null)
            gameState.CurrentEffectedGrids = new List<Grid>();
        SceneController.GetInstance().GetCellsOfState(ref gameState.CurrentEffectedGrids, Grid.FXState.EffectCell);

        if (gameState.CurrentEffectedGrids.Count == 0)
        {
            Debug.LogError("No effect cells!!"); 
            return;
        }

        Vector3 grid_pos = gameState.CurrentEffectedGrids[0].transform.position;
        grid_pos.y = grid_pos.y + gameState.CurrentEffectedGrids[0].Height;
        Vector3 camera_pos = (grid_pos + transform.position) / 2;

        SceneController.GetInstance().MainCamera.LookAt(camera_pos, false);

        StageInputHandler.GetInstance().ChangeState<global::DisabledState>();
		actionEndingCallback = delegate() {
			StageInputHandler.GetInstance().ChangeState<InitialState>();
		};
        StartCoroutine(ActionCoroutine());
    }

	/// <summary>
	/// Does nothing when the unit lacks the clip; the horse mirrors the fade only when it has the
	/// clip too.
	/// </summary>
	public void PlayAnimation(string animName, float crossFadeTime = 0.3f) {
		if (animation.GetClip(animName) == null) {
			return;
		}
		animation.CrossFade(animName, crossFadeTime);
		if (Horse != null && Horse.animation.GetClip(animName) != null) {
			Horse.animation.CrossFade(animName, crossFadeTime);
		}
	}
	
	/// <summary>
	/// -2 for non-player teams, when there is no user data, or when the skill is not owned.
	/// </summary>
	int GetMySkillLv(int id) {
		int Reval_Skill_Lv = -2;
		if (Team != (int)GameState.Turn.Player || ClientData.instance.UserData == null) {
			Reval_Skill_Lv= -2;
		} else {
			SkillObject skillObj =ClientData.instance.UserData.skillObjs.Find(delegate (SkillObject so) { return so.id == id; });
			if (skillObj == null) {
				Reval_Skill_Lv = -2;
			} else {
				Reval_Skill_Lv= skillObj.GetLv();
			}
		}
		return Reval_Skill_Lv;
	}
}
