/*
 * Stages each kind of battle action on the grid map as a Unity coroutine: physical attacks with
 * multi-hit, counters, skill counters and ally combos, plus magic, heal, song, lead, summon and
 * buff-zone skills. The entry coroutines read the acting unit, skill, target grid and effected
 * grids from SceneController's game state. They ask BattleLogic for each outcome, start Wounding
 * coroutines on the struck units, shift team morale and trigger voice lines, then restore the
 * camera zoom and the skill board. A nested act runs inside its caller: the caller steps the inner
 * IEnumerator by hand and yields each Current, so the acts play strictly in sequence. Two static
 * fields are shared. handledUnits is cleared at the start of most actions so each unit is hit
 * once, and actionEndingCallback is a one-shot hook fired at the end of the song, heal, magic,
 * buff-zone and summon actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Holds only static members and no per-instance state, so every call shares the two static fields
/// below.
/// </summary>
public class ActionCutscene
{
    /// <summary>
    /// Read only at the end of SongAction, HealAction, MagicAttack, BuffZone and SummonAction. When
    /// it is set, it is invoked once and then nulled, so a hook assigned before one of these
    /// actions fires exactly once. MeleeAttack and LeadAction never read it, so a hook set before
    /// them waits for the next of those five.
    /// </summary>
    public static System.Action actionEndingCallback = null;
    /// <summary>
    /// Units already handled by the current action. Several effected grids can resolve to the same
    /// Unit, and each action checks this set before it applies FX or results, so that unit is
    /// handled once. It is a single static set, so each action relies on its own Clear and on no
    /// other action clearing the set while it runs.
    /// </summary>
    private static HashSet<Unit> handledUnits = new HashSet<Unit>();

    /// <summary>
    /// Plays one physical attack from attacker on every living target, and everything the attack
    /// sets off. With battleInfos null it computes all results itself and resolves special counters
    /// at once; with a list supplied it replays those results. After the cutscene and the
    /// animation's hit flag it applies each result hit by hit and looks for an ally combo when
    /// there is a single target. It then runs the combo, the queued skill counters and the queued
    /// normal counters; each normal counter is a nested PhysicalAttackAct against this attacker
    /// with the Counter skill.
    /// </summary>
    public static IEnumerator PhysicalAttackAct(Unit attacker, Unit.EquipSkill eSkill, List<Unit> targets, Grid targetGrid,List<BattleLogic.BattleInfo> battleInfos = null)
	{
		if (attacker.HP <= 0) { yield break; } //the attacker just died, skip the attack

		//even if a unit just die, skip this target
		targets.RemoveAll(u => u.HP <= 0);
		// The RemoveAll above edits the caller's own list, so MeleeAttack's later kill checks only
		// see targets that were alive when this attack began. A list left empty by the removal
		// ends the act before any camera or UI change.
		if (targets.Count == 0) { yield break; }

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        
        Skill skill = eSkill.skill;

        // A supplied list is used as given and never appended to, because the computing branch
        // below runs only when battleInfos is null. Such a list must hold multiHit × targets.Count
        // entries in hit-major order, because the replay loop indexes it that way.
        List<BattleLogic.BattleInfo> infos = battleInfos;
        if (infos == null)
        {
            infos = new List<BattleLogic.BattleInfo>();
        }

        // Stays -1 unless the skill has SelfMove > 0. The charge after the animation starts only
        // when this index is 0 or above.
        int assultIndex = -1;

        // Created only when a result is SpecialCounter, so null here means this attack had no
        // special counter.
        List<Unit>  sCounteringUnits = null;
        
        //计算伤害
        List<Unit> counteringUnits = new List<Unit>();
        // Filled together with counteringUnits, one entry for each Counter result.
        List<BattleLogic.BattleInfo> counterInfos = new List<BattleLogic.BattleInfo>();

        List<Unit> skillCounteringUnits = new List<Unit>();
        // Kept parallel to skillCounteringUnits. Each pair is handed to SkillCounterAttackAct
        // after the main attack, so the stored info's skillCounterValue seeds that counter.
        List<BattleLogic.BattleInfo> skillCounterInfos = new List<BattleLogic.BattleInfo>();

        //Skill Combo Relative
        List<Unit> comboUnits = new List<Unit>();
        // Filled by the combo search: comboUnits[k] strikes with comboInfos[k] when ComboAttackAct
        // replays them in order.
        List<BattleLogic.BattleInfo> comboInfos = new List<BattleLogic.BattleInfo>();

        // Running damage for each target, indexed like targets. Every Damage result from the main
        // hits and from combo results is added here, and the current total is passed into each
        // later GetResult for that target. Example: hits of 30 and 25 on target 0 leave 55, which
        // the first combo GetResult then receives.
        List<int> totalDamages = new List<int>();       
        for (int i = 0; i < targets.Count; ++i)
        {
            totalDamages.Add(0);
        }

        // The three follow-up skills are recognised by IDName. Counter Attack sets both flags;
        // Combo Attack and Support Shot set only notCounterable. notCounterable also stops this
        // attack from starting a combo later on.
        bool notCounterable = (skill.IDName.Equals("Counter Attack") || skill.IDName.Equals("Combo Attack") || skill.IDName.Equals("Support Shot")); 
        bool isCounter = skill.IDName.Equals("Counter Attack");

        // Bounds both hit loops: a skill with multiHit 0 still hits once, and one with 80 hits 50
        // times.
        int multiHit = Mathf.Clamp(skill.multiHit, 1, 50);
        

        // Fresh attack only. It shows the skill board, turns the attacker and the camera, and
        // computes every result up front, so counters are known before anything plays.
        if (battleInfos == null)
        {
            SkillBoard.Show(skill.id);

            

            // The target grid's position is flattened to the attacker's own height, so LookAt
            // turns the unit only around its vertical axis instead of tilting it.
            Vector3 targetPos = new Vector3(targetGrid.transform.position.x, attacker.transform.position.y, targetGrid.transform.position.z);
            if (!attacker.dontTurn)
            {
                attacker.transform.LookAt(targetPos);
            }
            sc.MainCamera.LookAt(targetPos);

            // Narrows the camera's field of view by 3 from its original value; Zoom(0.0f) near the
            // end of this act undoes it.
            sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV - 3.0f);

            GameState gs = SceneController.GetInstance().gameState;

            // Results are produced hit by hit across all targets, so the flat infos list is
            // hit-major. With 3 hits and 2 targets it holds 6 entries, and hit 1 on target 0 sits
            // at index 1 × 2 + 0 = 2.
            for (int time = 0; time < multiHit; ++time)
            {
                for (int i = 0; i < targets.Count; ++i)
                {
                    Unit u = targets[i];

                    // Every hit after the first passes true in the same argument slot that
                    // notCounterable fills. The running total for this target is passed last.
                    BattleLogic.BattleInfo new_info = BattleLogic.GetResult(attacker, u, skill, isCounter, (notCounterable || time != 0), totalDamages[i]);

                    // SpecialCounter units are collected to strike back right after this loop,
                    // while Counter and SkillCounter results are only queued and play after the
                    // whole attack. Only a plain Damage result adds to the running total here.
                    if (new_info.Result == BattleLogic.BattleInfo.BattleResult.SpecialCounter)
                    {
                        if (sCounteringUnits == null)
                        {
                            sCounteringUnits = new List<Unit>();
                        }
                        sCounteringUnits.Add(u);
                    }
                    else if (new_info.Result == BattleLogic.BattleInfo.BattleResult.Counter)
                    {
                        counteringUnits.Add(u);
                        counterInfos.Add(new_info);
                    }
                    else if (new_info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter)
                    {
                        skillCounteringUnits.Add(u);
                        skillCounterInfos.Add(new_info);
                    }
                    else if (new_info.Result ==BattleLogic.BattleInfo.BattleResult.Damage)
                    {
                        totalDamages[i] += new_info.Damage;
                    }

                    // Records the target index of this info. The assault step is driven from it
                    // when the skill moves its user.
                    if (skill.SelfMove > 0)
                    {
                        // The index is overwritten on every result, so it ends as the last
                        // target's index; with three targets the charge heads toward targets[2].
                        assultIndex = i;
                    }

                    // Every result is kept, counters included, so the replay loop finds one entry
                    // per hit per target.
                    infos.Add(new_info);

                }
            }

            // ---------------Special Counter, Called even if my shot is blocked
            if (sCounteringUnits != null && sCounteringUnits.Count > 0)
            {
                // Each special counterer answers at once with a full nested PhysicalAttackAct
                // using the Counter skill. It aims at the attacker's own grid with the attacker as
                // its only target, and it plays before this attack's own animation.
                List<Unit> attackerList = new List<Unit>();
                Grid g = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
                Unit.EquipSkill sCounter = new Unit.EquipSkill(Skill.CounterSkillIndex);

                attackerList.Add(attacker);
                for (int i = 0; i < sCounteringUnits.Count; ++i)
                {
                    // The inner act is advanced by hand and each value it yields is passed up.
                    // Unity therefore applies the inner waits inside this coroutine, and one
                    // counter finishes before the next starts.
                    IEnumerator sCounterAct = ActionCutscene.PhysicalAttackAct(sCounteringUnits[i], sCounter, attackerList, g);
                    while (sCounterAct.MoveNext())
                    {
                        yield return sCounterAct.Current;
                    }
                }
            }
   
        }
        //If the target is already dead (maybe killed by counter attack), skip this physical attack
        else if (targets[0].HP <= 0)
        {
            // Replay of supplied results: only targets[0] is checked, and a dead first target ends
            // the act.
            yield break;
        }


		//Check if attacker is killed by counterAttack
		if (attacker.HP <= 0) { yield break; }

        // A cutscene comes back only the first time its skill is used. While it plays, the unit
        // panel is hidden and this loop waits each frame for it to finish; without one, the act
        // pauses a fixed 0.57 seconds.
        CutsceneAction CA = ShowCutscene(attacker, skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        // HitFlag is cleared right after the animation starts, so a flag left over from an earlier
        // animation cannot end the wait below early.
        attacker.PlayAnimation(skill.animName);
		attacker.HitFlag = false; //reset HitFlag
        // The charge uses the vector from the attacker to the chosen target, which KnockOrAssult
        // reduces to one step per axis. skill.Range is the longest run and 0.3 seconds is the
        // tween delay.
        if (assultIndex >= 0)
        {
            Point assultDir = targets[assultIndex].gridPos - attacker.gridPos;
            KnockOrAssult(attacker,assultDir, skill.Range, 0.3f, true);
        }

		// The 4 second cap is measured in real time, so the wait ends even if the animation never
		// raises HitFlag, whatever the time scale.
		float animStart = Time.realtimeSinceStartup;
		while (!attacker.HitFlag && Time.realtimeSinceStartup - animStart < 4f){ yield return null;} //multiply animation time may be time consuming, wait until the animation arrive a flag
		attacker.HitFlag = false;
		
		// Ori plays the skill's unique caster effect and waits for its length before any result is
		// shown.
		IEnumerator oriAct = Ori(eSkill, attacker);
		while (oriAct.MoveNext())
		{
			yield return oriAct.Current;
		}

        // Unit IDs of every struck target, each listed once, for the buff voice line at the end;
        // allyIDBeenAttack keeps only those that took damage.
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();

        /*****************Combo*********************/
        bool handleCombo = false;    
        // The last hit index that has taken the longer multi-hit pause, so that pause happens once
        // per hit rather than once per target.
        int multiHitCounter = 0;
        // The combo search runs once per attack, on the first result examined.
        bool isComboListCompleted = false;
        // Morale is applied for each result until one with Damage > 0 has been applied. Example: a
        // first hit with Damage 0 still changes morale; a second hit with Damage 40 changes it and
        // sets this flag; a third hit changes nothing.
        bool isCalMorale = false;
     
        for (int hitTime = 0; hitTime < multiHit; ++hitTime)
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                Unit u = targets[i];

                // Props and dontTurn units keep their facing; other units turn toward the attacker
                // on the horizontal plane.
                if (!u.isProp && !u.dontTurn)
                {
                    u.transform.LookAt(new Vector3(attacker.transform.position.x, u.transform.position.y, attacker.transform.position.z));
                }
                    
                // The same hit-major index the computing loop produced.
                BattleLogic.BattleInfo info = infos[i + (hitTime * targets.Count)];

                // Shows the passive skills this result names for the attacking side and the struck
                // side.
                SceneController.GetInstance().panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                if (info.isDealingDamage())
                {
                    sc.MainCamera.Shake();
                    //Play SystemSFX (Hit & Critical Hit)
                    SystemSFX.GetInstance().Play(attacker.audio, (info.IsCriticalHit ? attacker.SFXCriticalHit : attacker.SFXHit));

                    if (info.isKnockback())
                    {
                        // Knockback pushes away from the attacker's cell. The exception is a
                        // BombAE skill with EffectedRange > 0, where units not standing on the
                        // targeted cell are pushed away from that cell instead. Example: attacker
                        // at (2,2) and target at (4,2) give (2,0), clamped to (1,0), so the target
                        // moves to (5,2) if that cell allows it.
                        Point center = attacker.gridPos;
                        if (skill.Pattern == Skill.AttackPattern.BombAE && skill.EffectedRange > 0 && u.gridPos != sc.gameState.CurrentTargetGrid.pos)
                        {
                           center = sc.gameState.CurrentTargetGrid.pos;
                        }
                        KnockOrAssult(u, u.gridPos - center, 1);
                    }
                }

                // ---------------Calcutate the combo value and init combo units if needed-----------
                // Deal with passive skill "Analyze"
                if (targets.Count == 1 && !isComboListCompleted)
                {
                    // Combos are considered only when there is a single target, and only once, on
                    // hit 0.
                    bool comboPreReq = info.isComboable();

                    // If the target's Analysis passive occurs, it cancels the combo and is shown
                    // on the panel.
                    PassiveSkill.Effect prop = u.passiveSkills.getSpecialEffect(PassiveSkill.Special.Analysis);

                    // Passive skill Analysis canceled comboPreReq.
                    if (comboPreReq && prop != null && prop.isOccurrence())
                    {
                        SceneController.GetInstance().panelInfo.SetPassiveSkills(u.passiveSkills.id, -1);
                        comboPreReq = false;
                    }

                    // Chenck comboPreReq.
                    if (comboPreReq)
                    {
                        // Follow-up skills and skills that cannot trigger combos never start one.
                        if (notCounterable || !skill.CanTriggerCombo)
                        {
                            comboPreReq = false;
                        }
                        else if (targets.Count != 1 || i != 0)
                        {
                            comboPreReq = false;
                            Debug.LogError("Multiple target, no combo");
                        }
                    }

                    if (comboPreReq)
                    {
                        bool comboInterrupted = false;

                        // Friendly units with a combo trigger are split by whether the trigger
                        // skill ignores geography. Melee comboers are resolved first; ranged ones
                        // are resolved only if no melee result ended the chain.
                        List<Unit> meleeComboer = new List<Unit>();
                        List<Unit> rangedComboer = new List<Unit>();
                        for (int j = 0; j < sc.Units.Count; ++j)
                        {
                            Unit comboer = sc.Units[j];

                            // The attacker itself and non-friendly units never join the combo.
                            if (comboer == attacker || !attacker.IsFriendly(comboer))
                                continue;

                            Unit.EquipSkill es = comboer.ComboTrigger;
                            if (es == null)
                            {
                                continue;
                            }
                            else
                            {
                                if (!es.skill.IgnoreGeoLimit)
                                {
                                    meleeComboer.Add(comboer);
                                }
                                else
                                {
                                    rangedComboer.Add(comboer);
                                }
                            }
                        }

                        foreach (Unit comboer in meleeComboer)
                        {
                            // ComboTriggered looks up whoever stands at the target's last grid
                            // position. It returns 0 when this ally has no combo-capable skill
                            // that reaches that unit.
                            int comboType = ActionCutscene.ComboTriggered(comboer, ref u.lastGridPos);
                            if (comboType == 0)
                            {
                                continue;
                            }
                            else
                            {
                                // Melee combo hits use the combo skill. A Damage result raises the
                                // running total, which the next comboer's GetResult receives.
                                BattleLogic.BattleInfo comboInfo = BattleLogic.GetResult(comboer, u, Skill.GetSkill(Skill.ComboSkillIndex), false, true, totalDamages[i]);
                                comboUnits.Add(comboer);
                                comboInfos.Add(comboInfo);

                                if (comboInfo.Result == BattleLogic.BattleInfo.BattleResult.Damage)
                                {
                                    totalDamages[i] += comboInfo.Damage;
                                }

                                // A result that is not comboable stops the melee chain and,
                                // through comboInterrupted, skips every ranged comboer.
                                if (!comboInfo.isComboable())
                                {
                                    comboInterrupted = true;
                                    break;
                                }
                            }
                        }

                        if (!comboInterrupted)
                        {
                            foreach (Unit comboer in rangedComboer)
                            {
                                int comboType = ActionCutscene.ComboTriggered(comboer, ref u.lastGridPos);
                                if (comboType == 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Ranged comboers use the combo shoot skill; a non-comboable
                                    // result here only stops the remaining ranged comboers.
                                    BattleLogic.BattleInfo comboInfo = BattleLogic.GetResult(comboer, u, Skill.GetSkill(Skill.ComboShootSkillIndex), false, true, totalDamages[i]);
                                    comboUnits.Add(comboer);
                                    comboInfos.Add(comboInfo);

                                    if (comboInfo.Result == BattleLogic.BattleInfo.BattleResult.Damage)
                                    {
                                        totalDamages[i] += comboInfo.Damage;
                                    }

                                    if (!comboInfo.isComboable())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Set once and kept for the rest of the attack; for a multi-target attack it
                    // stays false.
                    handleCombo = (comboUnits != null && comboUnits.Count > 0);
                    isComboListCompleted = true;
                }

                //Wounding
                if (!isCalMorale)
                {
                    //Calcutate the morale
                    ActionCutscene.CaleMorale(info, attacker, u);

                    if (info.Damage > 0)
                        isCalMorale = true;
                }

                // Combo hits call Wounding with false as the third argument, while the non-combo
                // branch passes true. A combo hit sends every non-zero damage to TotalComboPanel;
                // a non-combo hit does so only for a multi-hit skill.
                if (handleCombo)
                {
                    Debug.Log("Combo");
                    //CounterInfo is calculated in Physical Skill, therefore we have to make sure that
                    //only one unit is handled in combo, otherwise there will be two connter attaks.
                    u.StartCoroutine(u.Wounding(info, u, false, skill.id));

                    //Combo成功後的Damage處理（Hit的部分）
                    if (info.Damage != 0)
                    {
                        TotalComboPanel.GetInstance().UpdateCount(info.Damage);
                    }
                }
                else if (comboUnits != null && comboUnits.Count > 0)
                {
                    Debug.Log("Combo");
                    //CounterInfo is calculated in Physical Skill, therefore we have to make sure that
                    //only one unit is handled in combo, otherwise there will be two connter attaks.
                    u.StartCoroutine(u.Wounding(info, u, false, skill.id));

                    //Combo成功後的Damage處理（Hit的部分）
                    if (info.Damage != 0)
                    {
                        TotalComboPanel.GetInstance().UpdateCount(info.Damage);
                    }
                }
                else
                {
                    Debug.Log("Non-Combo");

                    if (multiHit > 1 && info.Damage != 0)
                    {
                        TotalComboPanel.GetInstance().UpdateCount(info.Damage);
                    }

                    u.StartCoroutine(u.Wounding(info, u, true, skill.id));
                    
                }

                // Pacing between results. The first target of each new hit after the first waits
                // 1.2 / multiHit seconds, and every other result waits 0.17. Example: multiHit 4
                // with two targets gives 0.17 and 0.17 for hit 0, then 0.3 and 0.17 for each of
                // hits 1 to 3.
                if (multiHit > 1 && multiHitCounter != hitTime)
                {
                    multiHitCounter = hitTime;
                    yield return new WaitForSeconds(1.2f / (float)multiHit);
                }
                else
                {
                    yield return new WaitForSeconds(0.17f);
                }             

                // Each unit's ID is recorded once, whatever the result.
                if (!allyIDBuffDebuff.Contains(u.UnitID))
                {
                    allyIDBuffDebuff.Add(u.UnitID);
                }

                // A beenAttacked line is spoken at most once per unit in this attack.
                if (info.isDealingDamage() && !allyIDBeenAttack.Contains(u.UnitID))
                {
                    allyIDBeenAttack.Add(u.UnitID);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, string.Empty);
                }
            }
        }

        isCalMorale = false;

        if (allyIDBeenAttack.Count > 0)
        {
            // One damaged unit's ID, picked at random, is handed to RandomUnitSpeak with -1 as the
            // last argument.
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, allyIDBeenAttack[UnityEngine.Random.Range(0, allyIDBeenAttack.Count)], -1));
        }

		// The delayed lambda captures a local copy and returns the attacker to Idle 0.1 seconds
		// later, without blocking this coroutine.
		Unit attacker1 = attacker;
		attacker.StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () => { attacker1.PlayAnimation("Idle"); }));

        if(handleCombo) 
        {
            // The combo always strikes targets[0], the only target a combo can have, and replays
            // the precomputed comboInfos in order.
            Grid comboTargetGrid = mc.GetGrid(targets[0].gridPos);
            IEnumerator comboAct = ComboAttackAct(comboUnits, Skill.GetSkill(Skill.ComboSkillIndex), targets[0], comboTargetGrid, comboInfos);
            while (comboAct.MoveNext())
            {
                yield return comboAct.Current;
            }
        }

        // Zoom(0.0f) undoes the narrowing made at the start.
        sc.MainCamera.Zoom(0.0f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);

        SkillBoard.Close();

        // Counters aim at the grid under the attacker. It is looked up here, after any charge has
        // already updated gridPos.
        Grid g2 = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];

        for (int i = 0; i < skillCounteringUnits.Count; ++i)
        {
            // Once the attacker is dead, the remaining skill counters are skipped, though the loop
            // keeps running.
            if (attacker.HP <= 0)
            {
                continue;
            }

            // The counterer answers with the same equipped skill that hit it, using the info
            // stored when the counter was detected.
            IEnumerator skillCounterAct = ActionCutscene.SkillCounterAttackAct(skillCounteringUnits[i], eSkill, attacker, g2, skillCounterInfos[i]);
            while (skillCounterAct.MoveNext())
            {
                yield return skillCounterAct.Current;
            }
        }

        List<Unit> units = new List<Unit>();
        units.Add(attacker);

        // Normal counters run after the skill counters. If the attacker has died by then, the
        // nested act's RemoveAll empties its target list and it returns at once.
        Unit.EquipSkill counterSkill = new Unit.EquipSkill(Skill.CounterSkillIndex);
        for (int i = 0; i < counteringUnits.Count; ++i)
        {
            IEnumerator counterAct = ActionCutscene.PhysicalAttackAct(counteringUnits[i], counterSkill, units, g2);
            while (counterAct.MoveNext())
            {
                yield return counterAct.Current;
            }
        }

        //Used for cv.
        if (allyIDBuffDebuff.Contains(attacker.UnitID))
        {
            // The attacker is dropped so that it is never the unit that speaks the buff line.
            allyIDBuffDebuff.Remove(attacker.UnitID);
        }

        // The voice line follows the type of one buff picked at random from the skill and is
        // spoken by one random struck unit. A buff takes the receiveBuff line,
        // and debuff takes the receiveDebuff line.
        if (allyIDBuffDebuff.Count > 0 && skill.buffIDs.Count > 0)
        {
            // When no struck unit is left or the skill has no buffs, no line is spoken.
            int buffID = skill.buffIDs[UnityEngine.Random.Range(0, skill.buffIDs.Count)];
            int index = UnityEngine.Random.Range(0, allyIDBuffDebuff.Count);
            int buffedUnitID = allyIDBuffDebuff[index];

            Unit buffedUnit = sc.Units.Find(u => u.UnitID == buffedUnitID);

            if (Buff.GetBuff(buffID) != null && buffedUnit != null)
            {
                if (Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
                {
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, buffedUnit, string.Empty);
                }
                else if (Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
                {
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveDebuff, buffedUnit, string.Empty);
                }
            }
        }
    }


    #region Combo Relative
    /// <summary>
    /// Reports whether comboer can reach the unit at target with a combo-capable skill: 0 for no, 1
    /// for a skill bound by geography, 2 for one that ignores it. Skills are tried in
    /// comboer.Skills order and the first one that reaches wins; target is read, never written. The
    /// board's SkillCell and EffectCell highlights are saved, cleared for the probes and set back
    /// afterwards.
    /// </summary>
    public static int ComboTriggered(Unit comboer, ref Point target)
    {
        if (comboer == null)
        {
            return 0;
        }

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
            
        int comboType = -1;

        // Returns 0 with a warning when nobody stands at that point.
        Unit targetUnit = SceneController.GetInstance().GetUnit(target);

        if (targetUnit == null)
        {
            Debug.LogWarning("Grid " + target + " is not occupied!");
            return 0;
        }

        int targetUnitSize = targetUnit.size;


        comboType = comboer.gridPos.ManhattanDistance(targetUnit.gridPos);

        List<Grid> grids = new List<Grid>();
            

        List<Grid> g1 = new List<Grid>();
        List<Grid> g2 = new List<Grid>();

        // Saves which cells carry each highlight so they can be restored after the range probes.
        sc.GetCellsOfState(ref g1, Grid.FXState.SkillCell);
        sc.GetCellsOfState(ref g2, Grid.FXState.EffectCell);

        // Clears the board, so the next read returns only the range of the skill being probed.
        sc.TurnOffCells();
            
        int result = 0;

        foreach(Unit.EquipSkill es in comboer.Skills)
        {
            if (!es.skill.CanTriggerCombo)
            {
                continue;
            }

            // Lights the skill's range from the comboer's cell for its team, reads the lit cells
            // into grids and clears them again.
            sc.LightUpCells(comboer.gridPos, es.skill.GetRange(), (GameState.Turn)comboer.Team, es.skill.GetOptionFlag(), Grid.FXState.SkillCell);
            sc.GetCellsOfState(ref grids, Grid.FXState.SkillCell);
            sc.TurnOffCells();

            // Any lit cell that holds the target unit counts, so a unit covering several cells can
            // be reached through any of them.
            for (int j = 0; j < grids.Count; ++j)
            {
                Unit u = SceneController.GetInstance().GetUnit(grids[j].pos);
                if (u == targetUnit)
                {     
                    result = es.skill.IgnoreGeoLimit ? 2 : 1;
                    break;
                }
            }

            if (result != 0)
            {
                break;
            }
        }

        // Restores the saved highlights; cells in neither saved list stay cleared.
        g1.ForEach(g => g.FXGridState = Grid.FXState.SkillCell);
        g2.ForEach(g => g.FXGridState = Grid.FXState.EffectCell);

        return result;
    }
    #endregion    

    #region Utilities
    /// <summary>
    /// Adds a result's morale changes to both teams. Block and Flee results change nothing.
    /// Otherwise OwnMorale goes to the attacker's team and TargetMorale to the target's team,
    /// skipping zero deltas and null units. Example: OwnMorale 5 on a team at 40 calls SetMorale
    /// with 45.
    /// </summary>
    public static void CaleMorale(BattleLogic.BattleInfo battleInfo, Unit attacker, Unit target)
    {
        SceneController sc = SceneController.GetInstance();

        if (battleInfo.Result == BattleLogic.BattleInfo.BattleResult.Block || battleInfo.Result == BattleLogic.BattleInfo.BattleResult.Flee)
        {
            return;
        }

        if (attacker != null && battleInfo.OwnMorale != 0)
        {
            sc.SetMorale(attacker.Team, sc.GetMorale(attacker.Team) + battleInfo.OwnMorale);
        }
        if (target != null && battleInfo.TargetMorale != 0)
        {
            sc.SetMorale(target.Team, sc.GetMorale(target.Team) + battleInfo.TargetMorale);
        }
    }
    #endregion

    #region Skill Counter
    /// <summary>
    /// Plays a skill counter. Here attacker is the unit striking back with the same equipped skill,
    /// and target is the unit that used it. The result comes from GetSkillCounterResult, seeded
    /// with the skillCounterValue of the info that caused the counter. If that result is itself
    /// SkillCounter, the act recurses with the roles swapped and the new info, so the exchange goes
    /// on until one side gets some other result.
    /// </summary>
    public static IEnumerator SkillCounterAttackAct(Unit attacker, Unit.EquipSkill eSkill, Unit target, Grid targetGrid, BattleLogic.BattleInfo battleInfo)
    {
        if (attacker.HP <= 0) { yield break; }

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        Unit skillCounteringUnit = null;
        // Replaced only when the new result is SkillCounter; otherwise skillCounteringUnit stays
        // null and no further counter runs.
        BattleLogic.BattleInfo skillCounterInfo = new BattleLogic.BattleInfo();

        Skill skill = eSkill.skill;

        int totalDamage = 0;
        bool notCounterable = (skill.IDName.Equals("Counter Attack") || skill.IDName.Equals("Combo Attack") || skill.IDName.Equals("Support Shot")); 
        bool isCounter = skill.IDName.Equals("Counter Attack");

        // Same flattening as in PhysicalAttackAct, so the counterer turns only around its vertical
        // axis.
        Vector3 targetPos = new Vector3(targetGrid.transform.position.x, attacker.transform.position.y, targetGrid.transform.position.z);
        if (!attacker.dontTurn)
        {
            attacker.transform.LookAt(targetPos);
        }
        sc.MainCamera.LookAt(targetPos);

        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV - 3.0f);

        GameState gs = SceneController.GetInstance().gameState;

        BattleLogic.BattleInfo new_info = BattleLogic.GetSkillCounterResult(attacker, target, skill, false, true, battleInfo.skillCounterValue);

        if (new_info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter)
        {
            skillCounteringUnit = target;
            skillCounterInfo = new_info;
        }
      
        if (attacker.HP <= 0) { yield break; }
        yield return new WaitForSeconds(0.57f);
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        // Cleared before Ori so an old flag is not taken as this skill's hit; this act itself
        // never waits on HitFlag.
        attacker.HitFlag = false; //reset HitFlag

        IEnumerator oriAct = Ori(eSkill, attacker);
        while (oriAct.MoveNext())
        {
            yield return oriAct.Current;
        }

        //Magic Animation
        if (skill.IsMagic)
        {
            FXCallback fxCallback = null;

            float time = eSkill.skill.delay;

            UIPSkillPanel.instance.Reset();

            string tFX = eSkill.skill.GetTargetFX((int)gs.CurrentSkill.Lv);
            // With a target FX and no unique FX time, the effect is spawned on the target cell,
            // and damage waits for its FXCallback to report a hit. Otherwise the target turns and
            // is wounded at once.
            if (!string.IsNullOrEmpty(tFX) && eSkill.skill.UniqueFXAnimationTime <= 0)
            {
                GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(tFX)) as GameObject;
                hit.transform.position = new Vector3(targetGrid.transform.position.x, targetGrid.Height, targetGrid.transform.position.z);

                fxCallback = hit.GetComponent<FXCallback>();
                if (fxCallback != null)
                {
                    fxCallback.Target = null;

                    if (target != null)
                    {
                        // SetWaitFXCallback(true) is applied only when there is a target to wound.
                        NcAutoDestruct autoDes = hit.GetComponent<NcAutoDestruct>();
                        if (autoDes != null)
                        {
                            autoDes.SetWaitFXCallback(true);
                        }

                        fxCallback.Target = target;
                    }

                    fxCallback.TargetGrid = targetGrid;
                    fxCallback.Caster = attacker;
                }
            }
            else
            {
                if (target != null)
                {
                    if (!target.isProp && !target.dontTurn)
                    {
                        target.transform.LookAt(new Vector3(attacker.transform.position.x, target.transform.position.y, attacker.transform.position.z));
                    }
                    target.StartCoroutine(target.Wounding(new_info, target, true, skill.id));
                }
            }

            // time is the skill's delay minus the time already spent. Example: delay 1.0 at 60
            // frames per second leaves about 1.0 - 0.17 - 0.017 = 0.813 seconds for the loop
            // below.
            time -= 0.17f + Time.deltaTime;
            yield return new WaitForSeconds(0.17f);

            int idx = 0;

            // Polls once per frame until the effect reports IsHit, then wounds the target and
            // destroys the effect object. A missing FXCallback skips the loop.
            while (fxCallback != null)
            {
                if (fxCallback.IsHit)
                {
                    if (target != null)
                    {
                        if (!target.dontTurn)
                        {
                            target.transform.LookAt(new Vector3(attacker.transform.position.x, target.transform.position.y, attacker.transform.position.z));
                        }
                        target.StartCoroutine(target.Wounding(new_info, target, true, skill.id));
                    }
                    UnityEngine.Object.Destroy(fxCallback.gameObject);
                    fxCallback = null;
                }

                yield return null;
            }

            yield return null;

            // Waits out the rest of the budget, so the magic counter lasts at least the skill's
            // delay.
            while (time > 0.0f)
            {
                time -= Time.deltaTime;
                yield return null;
            }

            attacker.PlayAnimation("Idle");
        }

        //Physical Animation
        else
        {
			// A physical skill counter returns to Idle after 0.1 seconds and wounds at once, with
			// no wait for an animation.
			attacker.StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () => { attacker.PlayAnimation("Idle"); }));

            target.StartCoroutine(target.Wounding(new_info, target, true, skill.id));
        }
        sc.panelInfo.SetPassiveSkills(new_info.APassiveSkillId, new_info.BPassiveSkillId);

        sc.MainCamera.Zoom(0.0f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);
        
        SkillBoard.Close();

        Grid g2 = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
        
        if (skillCounteringUnit != null)
        {
            // The roles swap: the original user becomes the counterer, and new_info seeds the next
            // round.
            IEnumerator skillCounterAct = ActionCutscene.SkillCounterAttackAct(skillCounteringUnit, eSkill, attacker, g2, new_info);
            while (skillCounterAct.MoveNext())
            {
                yield return skillCounterAct.Current;
            }
        }


    }
    #endregion

    #region Combo
    /// <summary>
    /// Replays an ally combo. Each attacker, in list order, turns the camera to the midpoint
    /// between itself and the target, plays the skill animation, waits for its hit flag and applies
    /// battleInfos[i] to the target, so battleInfos must be parallel to attackers. After all hits
    /// it waits while the target reports isWounding, then calls Death on the target if its HP is 0
    /// or below.
    /// </summary>
    public static IEnumerator ComboAttackAct(List<Unit> attackers, Skill skill, Unit target, Grid targetGrid, List<BattleLogic.BattleInfo> battleInfos)
    {
        if (battleInfos == null)
        {
            Debug.LogError("WTF!!!!!");
            yield break;
        }

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        SkillBoard.Show(skill.id);

        // Only the x and z of this position feed the camera midpoints; y is overwritten for each
        // unit so that it turns flat.
        Vector3 targetPos = target.transform.position;
        foreach (Unit u in attackers)
        {
            if (!u.dontTurn)
            {
                targetPos.y = u.transform.position.y;
                u.transform.LookAt(targetPos);
            }
        }

        for (int i = 0; i < attackers.Count; ++i)
        {
            Unit attacker = attackers[i];
            // Example: an attacker at x 0, z 0 and a target at x 4, z 2 give a look point at x 2,
            // z 1, at the attacker's height.
            Vector3 targetPos1 = new Vector3((attacker.transform.position.x + targetPos.x) * 0.5f, attacker.transform.position.y, (attacker.transform.position.z + targetPos.z) * 0.5f);
            sc.MainCamera.LookAt(targetPos1);

            sc.panelInfo.SetPassiveSkills(battleInfos[i].APassiveSkillId, battleInfos[i].BPassiveSkillId);

            attacker.HitFlag = false; 
            attacker.PlayAnimation(skill.animName);

            float t = 0.0f;
            // Counts frame time; after 3 seconds the flag is forced true, so an animation that
            // never raises it cannot stall the combo.
            while (!attacker.HitFlag)
            {
                t += Time.deltaTime;
                if (t > 3.0f)
                {
                    attacker.HitFlag = true;
                }
                yield return null;
            }

            attacker.HitFlag = false;

            // Zero-damage results are not added to the combo total.
            if (battleInfos[i].Damage != 0)
            {
                TotalComboPanel.GetInstance().UpdateCount(battleInfos[i].Damage);
            }

            if (!target.isProp && !target.dontTurn)
            {
                target.transform.LookAt(new Vector3(attacker.transform.position.x, target.transform.position.y, attacker.transform.position.z));
            }
               

            CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beforeAttack, attacker, string.Empty);

            sc.MainCamera.Shake();
            ActionCutscene.CaleMorale(battleInfos[i], attacker, target);

            //Combo內容的音效
            SystemSFX.GetInstance().Play(attacker.audio, attacker.SFXHit);

            // Wounding gets false as its third argument, the same as the combo branch in
            // PhysicalAttackAct.
            target.StartCoroutine(target.Wounding(battleInfos[i], target, false, skill.id));

			// A fresh copy is made for each iteration, so each delayed lambda idles its own
			// attacker; the null check covers a unit destroyed during the 0.1 second delay.
			Unit attacker1 = attacker; 
			attacker.StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () =>
			{
				if(attacker1!= null)
					attacker1.PlayAnimation("Idle");
			}));
		}

        // The death check waits until the target no longer reports isWounding, because the
        // Wounding coroutines started above run alongside this one.
        while(target.isWounding)
        {
            yield return null;
        }

        if(target.HP <= 0)
        {
            target.Death(target);
        }

        yield return new WaitForSeconds(0.37f);
        SkillBoard.Close();
    }
    #endregion

    #region Knock or Assult Utilities
    /// <summary>
    /// Moves u across grid cells with a tween. Each axis of dir is clamped to -1, 0 or 1
    /// separately, so (3,-2) becomes (1,-1). A knockback tries exactly one step, while an assault
    /// walks step by step along dir. The move happens only if the final cell is standable and holds
    /// no unit or prop; for a knockback the cell must also rise no more than 0.5 above the start.
    /// </summary>
    private static void KnockOrAssult(Unit u, Point dir, int maxRange, float delay = 0/*wait time*/, bool isAssult = false)
    {
        //喊話移動的方向在四方向中挑一個
        dir.X = Mathf.Clamp(dir.X, -1, 1);
        dir.Y = Mathf.Clamp(dir.Y, -1, 1);

        Point destPos = u.gridPos;

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        float srcHeight = mc.GetGridHeight(u.gridPos);
        float destHeight = 0.0f;
        
        if (isAssult)
        {
            // The assault walk stops before an occupied cell, before an invalid cell, before a
            // rise of more than 0.6, or once maxRange cells are covered. Example: from (0,0) along
            // (1,0) with maxRange 3 on flat, empty ground it stops at (3,0).
            while (sc.GetUnit(destPos + dir) == null)
            {
                destHeight = mc.GetGridHeight(destPos);
                float nextHeight = mc.GetGridHeight(destPos + dir);

                if (!mc.IsValidGridPos(destPos + dir) ||
                    nextHeight - destHeight > 0.6f ||
                    u.gridPos.ManhattanDistance(destPos) >= maxRange)
                {
                    break;
                }

                destPos = destPos + dir;
            }
        }
        else
        {
            destPos = destPos + dir;
        }

        destHeight = mc.GetGridHeight(destPos);

        // An assault's height was checked during the walk, so only a knockback limits the rise
        // here; a drop of any size is allowed. Example: a knock from height 1.0 to 1.6 rises 0.6
        // and is refused.
        bool bKnock = mc.IsStandable(destPos.X, destPos.Y) &&
            (isAssult || destHeight - srcHeight <= 0.5f) &&
                        sc.GetUnit(destPos) == null &&
                        sc.GetProp(destPos) == null;

        if (bKnock == true)
        {
            TweenParms highParms = new TweenParms();

            highParms.Ease(EaseType.EaseOutCubic);
            highParms.Prop("position", mc.GetPosRaw(destPos));
            highParms.OnComplete(new TweenDelegate.TweenCallback(delegate () {
                                                    sc.SetUnitGridPos(u, destPos);
                                                    }));

            highParms.Delay(delay);

            // gridPos changes before the tween starts, so later logic in this frame already sees
            // the new cell. SetUnitGridPos runs only when the 0.5 second tween completes.
            u.lastGridPos = destPos;
            u.gridPos = u.lastGridPos;

            // Tweens the transform to the cell's raw position with an ease-out curve, after the
            // optional delay.
            HOTween.To(u.transform, 0.5f, highParms);
        }
    }

    #endregion
    
    //通用的物理攻擊
    public static IEnumerator MeleeAttack()
    {
        // Entry point for a physical skill used by the current unit. After a 0.57 second pause it
        // gathers the unit, or else the prop, on each effected grid, keeps those that the skill's
        // usage allows, orders them and hands them to PhysicalAttackAct. Once that finishes, the
        // God of War and killing-blow passives are checked against the targets left in the list.
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);

        UIPSkillPanel.instance.Reset();

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        GameState gameState = sc.gameState;
        Unit CurrentUnit = gameState.CurrentUnit;
       
        List<Unit> targets = new List<Unit>();

        // Reset so a unit covering several effected grids is added only once.
        handledUnits.Clear();

        if(gameState.CurrentEffectedGrids == null)
        {
            Debug.LogWarning("WTF?????????????????");
        }

        foreach (Grid g in gameState.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);

            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }

            //////////////////////////////////////////
            if (Skill.UsageAlly(gameState.CurrentSkill.skill.usage) == false && CurrentUnit.IsFriendly(u))
            {
                continue;
            }

            // Together with the check above, this means a skill that allows neither allies nor
            // enemies adds no target, and filtered units also skip the Leadlike_ step below.
            if (Skill.UsageEnemy(gameState.CurrentSkill.skill.usage) == false && !CurrentUnit.IsFriendly(u))
            {
                continue;
            }

            if (u != null && !handledUnits.Contains(u))
            {
                targets.Add(u);
                handledUnits.Add(u);
            }

            // A skill whose IDName contains Leadlike_ calls BeingLead on each unit reached here,
            // before the attack plays.
            if (u != null && gameState.CurrentSkill.skill.IDName.Contains("Leadlike_"))
            {
                u.BeingLead();
            }
        }

        Skill currentSkill = gameState.CurrentSkill.skill;
        // The sort center is the attacker's cell, or the targeted cell for a BombAE skill with
        // TargetMove and an effect range.
        Point center = CurrentUnit.gridPos;

        if (currentSkill.TargetMove > 0 &&
            currentSkill.Pattern == Skill.AttackPattern.BombAE && currentSkill.EffectedRange > 0)
        {
            center = gameState.CurrentTargetGrid.pos;
        }

        // Orders targets nearest first by Manhattan distance from the center; a skill with
        // TargetMove > 0 reverses the list, so the farthest unit is resolved first. Example:
        // distances 1, 3, 2 sort to 1, 2, 3 and reverse to 3, 2, 1.
        targets.Sort((Unit a, Unit b) =>
            {
                int comp0 = a.gridPos.ManhattanDistance(center);
                int comp1 = b.gridPos.ManhattanDistance(center);

                return comp0.CompareTo(comp1);
            });

        if (currentSkill.TargetMove > 0)
        {
            targets.Reverse();
        }

        IEnumerator attackAct = PhysicalAttackAct(CurrentUnit, gameState.CurrentSkill, targets, gameState.CurrentTargetGrid);
        while (attackAct.MoveNext())
        {
            yield return attackAct.Current;
        }

        // God of War is checked first; the killing-blow panel is shown only when God of War did
        // not show its own.
        bool hasShow = false;
        hasShow = CheckGodOfWar(CurrentUnit, targets);
        hasShow = CheckKillingBlowPassive(CurrentUnit, targets, !hasShow);
    }

    /// <summary>
    /// Checks every target without stopping early, so the passive's buffs are granted once for each
    /// killed target. The panel is shown once at the end when any target triggered and show is
    /// true.
    /// </summary>
    private static bool CheckKillingBlowPassive(Unit CurrentUnit, List<Unit> targets, bool show)
    {
        bool triggered = false;

        foreach (Unit u in targets)
        {
            if (CheckKillingBlowPassive(CurrentUnit, u, false))
            {
                triggered = true;
            }
        }
        

        if (triggered && show)
        {
            SceneController.GetInstance().panelInfo.SetPassiveSkills(CurrentUnit.passiveSkills.id, -1);
        }

        return triggered;
    }


    /// <summary>
    /// Killing-blow passive of CurrentUnit against one target. It needs a KillingBlow buff-giving
    /// effect, looked up with Unit.Faction.Player, that occurs; a target at 0 HP or below; and a
    /// non-empty parameter list. Each non-negative parameter goes to BattleLogic.HandleBuff with
    /// CurrentUnit as both units. Example: parameters 12, -1, 7 make two calls, one with 12 and one
    /// with 7. It returns true even if every parameter is negative, as long as the list has
    /// entries.
    /// </summary>
    private static bool CheckKillingBlowPassive(Unit CurrentUnit, Unit target, bool show = false)
    {
        SceneController sc = SceneController.GetInstance();

        if (CurrentUnit == null || CurrentUnit.passiveSkills == null)
        {
            return false;
        }


        int passive_id = CurrentUnit.passiveSkills.id;

        PassiveSkill.Effect prop = null;

        prop = CurrentUnit.passiveSkills.getPSEffect(Unit.Faction.Player, PassiveSkill.TriggerTime.KillingBlow, PassiveSkill.Type.Buff, PassiveSkill.TypeEffect.Giving);

        if (prop != null && prop.isOccurrence())
        {
            if (target.HP <= 0)
            {
                List<int> param = null;
                param = prop.getParam();

                if (param == null || param.Count <= 0)
                {
                    return false;
                }

                if (show)
                {
                    sc.panelInfo.SetPassiveSkills(passive_id, -1);
                }

                for (int i = 0; i < param.Count; ++i)
                {
                    if (param[i] < 0)
                    {
                        continue;
                    }

                    BattleLogic.HandleBuff(CurrentUnit, CurrentUnit, param[i]);
                }

                return true;
            }
        }

        return false;
    }

    //Morale Effect, Passive Skill God Of War
    private static bool CheckGodOfWar(Unit CurrentUnit, List<Unit> targets)
    {
        

        // Stops at the first target that triggers, so God of War fires at most once per call.
        foreach (Unit u in targets)
        {
            if (CheckGodOfWar(CurrentUnit, u))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fires when the attacker's God of War effect occurs, the target is dead, the attacker is
    /// alive and CanTriggerGodOfWar allows it. It then shows the passive and calls TriggerGodOfWar.
    /// </summary>
    private static bool CheckGodOfWar(Unit CurrentUnit, Unit target)
    {
        SceneController sc = SceneController.GetInstance();

        PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect(PassiveSkill.Special.GodOfWar);


        if (prop != null && prop.isOccurrence() && target.HP <= 0 &&
            CurrentUnit.CanTriggerGodOfWar() && CurrentUnit.HP > 0)
        {
            sc.panelInfo.SetPassiveSkills(CurrentUnit.passiveSkills.id, -1);
            CurrentUnit.TriggerGodOfWar();
            return true;
        }

        return false;
    }



    #region Skill Song
    /// <summary>
    /// Song skill for the current unit. It marks the game state as a skill in the MeleeAttacking
    /// state and lights the cells chosen by the skill's usage, storing them as the effected grids.
    /// It plays a buff or debuff voice line for a random non-enemy unit other than the caster. The
    /// caster then turns toward the map centre and plays its animation and cutscene; this action
    /// applies no BattleLogic results itself.
    /// </summary>
    public static IEnumerator SongAction()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        GameState gs = SceneController.GetInstance().gameState;
        Unit usingSkillUnit = SceneController.GetInstance().gameState.CurrentUnit;

        BattlePanel.CurrentUnit = usingSkillUnit;
        
        GameState gameState = sc.gameState;
        gameState.CurrentAction = GameState.Actions.Skill;
        gameState.CurrentState = GameState.State.MeleeAttacking;

        Skill skill = gameState.CurrentSkill.skill;

        //the target grids(might be more than one)
        sc.LightUpGlobalCells(skill.usage, usingSkillUnit, Grid.FXState.EffectCell);

        // The list is created if needed, so GetCellsOfState can fill it by ref.
        if (gameState.CurrentEffectedGrids == null)
        {
            gameState.CurrentEffectedGrids = new List<Grid>();
        }

        sc.GetCellsOfState(ref gameState.CurrentEffectedGrids, Grid.FXState.EffectCell);
        
        //Used for cv.
        List<int> allyIDBuffDebuff = new List<int>();

        foreach (Grid g in gameState.CurrentEffectedGrids)
        {
            Unit findAllyUnit = sc.GetUnit(g.pos);
            // Units whose Team differs from GameState.Turn.Enemy's value count as allies for the
            // voice line.
            if (findAllyUnit != null && findAllyUnit.Team != (int)GameState.Turn.Enemy)
            {
                allyIDBuffDebuff.Add(findAllyUnit.UnitID);
            }
        }

        if (allyIDBuffDebuff.Contains(SceneController.GetInstance().gameState.CurrentUnit.UnitID))
        {
            allyIDBuffDebuff.Remove(SceneController.GetInstance().gameState.CurrentUnit.UnitID);
        }

        if (allyIDBuffDebuff.Count > 0 && SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count > 0)
        {
            // One buff and one ally are picked at random. A buff makes that ally speak directly
            // and also starts RandomUnitSpeak, while a debuff only starts RandomUnitSpeak.
            int buffID = SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs[UnityEngine.Random.Range(0, SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count)];
            int index = UnityEngine.Random.Range(0, allyIDBuffDebuff.Count);

            
            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
            {
                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDebuff[index]), string.Empty);
                SceneController.GetInstance().StartCoroutine(SceneController.GetInstance().RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDebuff[index]));
            }
            
            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
            {
                SceneController.GetInstance().StartCoroutine(SceneController.GetInstance().RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[index]));
            }
        }

        // Needs at least one effected grid; the camera first aims at the midpoint between the top
        // of that grid and the caster.
        Vector3 pos = gameState.CurrentEffectedGrids[0].transform.position;
        pos.y += gameState.CurrentEffectedGrids[0].Height;

        Vector3 look = (pos + usingSkillUnit.transform.position) / 2;
        sc.MainCamera.LookAt(look);

        // The lit cells are cleared once the effected grids have been stored.
        SceneController.GetInstance().TurnOffCells();

        UnityEngine.Debug.Log("SongAction");

        //show GfSkillBoard
        SkillBoard.Show(-1);

        //狀態描述
        FX.DarkScene(0.5f);

        usingSkillUnit.HitFlag = false;

        yield return new WaitForSeconds(0.57f);

        // The centre cell is found by integer halves: on a map 9 cells by 7 it is Grids[4,3].
        int xLength = mc.Grids.GetLength(0);
        int yLength = mc.Grids.GetLength(1);

        float LookAtCenterX = mc.Grids[xLength / 2, yLength / 2].transform.position.x;
		float LookAtCenterZ = mc.Grids[xLength / 2, yLength / 2].transform.position.z;

        if (!usingSkillUnit.dontTurn)
        {
            usingSkillUnit.transform.LookAt(new Vector3(LookAtCenterX, usingSkillUnit.transform.position.y, LookAtCenterZ));
        }
		
		SceneController.GetInstance().MainCamera.LookAt(new Vector3(usingSkillUnit.transform.position.x, usingSkillUnit.transform.position.y, usingSkillUnit.transform.position.z));
		// Widens the view to 5 over the original field of view.
		SceneController.GetInstance().MainCamera.Zoom(SceneController.GetInstance().MainCamera.OriginalFoV + 5.0f);

		yield return new WaitForSeconds(0.57f);
		
		usingSkillUnit.PlayAnimation(skill.animName);

        // Unlike the physical attack, this action starts the animation before the cutscene check.
        CutsceneAction CA = ShowCutscene(usingSkillUnit, skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        usingSkillUnit.PlayAnimation("Idle");

		FX.LightScene(0.6f);
		yield return new WaitForSeconds(0.67f);

		//hide GfSkillBoard
		SkillBoard.Close();

        // Fired after the board closes, then cleared so it runs once.
        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
    }
    #endregion
    
    #region SkillHeal
    /// <summary>
    /// Heal-type skill for the current unit. After the cutscene and the hit flag it resolves each
    /// unit on the effected grids once. A Heal waits 0.47 seconds and wounds, a SkillCounter is
    /// queued for later, and any other result also waits and wounds. Every resolved unit adjusts
    /// morale, and damaging results may trigger God of War or the killing-blow passive. Queued
    /// skill counters play after the board closes, followed by the buff voice line and the ending
    /// hook.
    /// </summary>
    public static IEnumerator HealAction()
    {
        UnityEngine.Debug.Log("HealAction");

        //show GfSkillBoard
        SkillBoard.Show(-1);

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        List<int> cvUnitsID = new List<int>();

        //狀態描述
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;

        if (!CurrentUnit.dontTurn)
        {
            CurrentUnit.transform.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        }
		
		
		sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
		sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5.0f);

		yield return new WaitForSeconds(0.57f);
		
		GameState gs = SceneController.GetInstance().gameState;
		CurrentUnit.PlayAnimation(gs.CurrentSkill.skill.animName);
        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, gs.CurrentSkill.skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

		//攻擊到這個旗標為true
		float animStart = Time.realtimeSinceStartup;
		while (!CurrentUnit.HitFlag && Time.realtimeSinceStartup - animStart < 4f){ yield return null;} //multiply animation time may be time consuming, wait until the animation arrive a flag
		CurrentUnit.HitFlag = false;
		

		//Used for cv.
		BattleLogic.BattleInfo info = null;
		List<int> allyIDBuffDeBuff = new List<int>();
		List<int> allyIDBeenAttack = new List<int>();
		List<Unit> skillCounteringUnits = new List<Unit>();
		List<BattleLogic.BattleInfo> skillCounterInfos = new List<BattleLogic.BattleInfo>();
        //Used for cv over;

		handledUnits.Clear();

		// Once God of War has fired, later units skip the check.
		bool triggeredGodOfWar = false;

		foreach ( Grid g in GameState.CurrentEffectedGrids )
		{
			Unit u = sc.GetUnit(g.pos);

			if (u != null && !handledUnits.Contains(u))
			{
                // The target FX is spawned at each unit's position, with no wait for a hit
                // callback.
                string tFX = gs.CurrentSkill.skill.GetTargetFX((int)gs.CurrentSkill.Lv);
                if (!string.IsNullOrEmpty(tFX))
                {
                    GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(tFX)) as GameObject;
                    hit.transform.position = u.transform.position;
                }

                handledUnits.Add(u);
                // No follow-up flags and a zero running total, since each unit is resolved only
                // once.
                info = BattleLogic.GetResult(CurrentUnit, u, GameState.CurrentSkill.skill, false, false, 0);

                sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

				if(info.Result == BattleLogic.BattleInfo.BattleResult.Heal)
				{
					// cvUnitsID keeps a unit from speaking more than one line in this action.
					if (!cvUnitsID.Contains(u.UnitID))
					{
						CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, u, string.Empty);
						cvUnitsID.Add(u.UnitID);
					}
					// Consecutive heals are spaced 0.47 seconds apart before each Wounding starts.
					yield return new WaitForSeconds(0.47f);
					u.StartCoroutine(u.Wounding(info, u));
				}
				else if(info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter)
				{
					skillCounteringUnits.Add(u);
					skillCounterInfos.Add(info);
				}
				else
				{
					yield return new WaitForSeconds(0.47f);
					u.StartCoroutine(u.Wounding(info, u));
				}

                if (GameState.CurrentSkill.skill.IDName.Contains("Leadlike_"))
                {
                    u.BeingLead();
                }

                //Used for cv.
                    allyIDBuffDeBuff.Add(u.UnitID);

                // Morale is applied for every resolved unit, heals included; CaleMorale itself
                // ignores Block and Flee.
                ActionCutscene.CaleMorale(info, CurrentUnit, u);

				if(info.isDealingDamage())
				{
                    allyIDBeenAttack.Add(u.UnitID);
                    if (!cvUnitsID.Contains(u.UnitID))
                    {
                        cvUnitsID.Add(u.UnitID);
                        CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, string.Empty);
                    }

                    if (!triggeredGodOfWar)
                    {
                        triggeredGodOfWar = CheckGodOfWar(CurrentUnit, u);
                    }
                    CheckKillingBlowPassive(CurrentUnit, u, true);
                }
			}
		}

        //Used for cv.
        if (allyIDBeenAttack.Count > 0)
        {
            // A damage line takes priority; the heal line is considered only when nothing took
            // damage and the last resolved result was a Heal.
            int tempID = allyIDBeenAttack[UnityEngine.Random.Range(0, allyIDBeenAttack.Count)];
            if (!cvUnitsID.Contains(tempID))
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, tempID));
                cvUnitsID.Add(tempID);
            }
        }
        else if (info != null && info.Result == BattleLogic.BattleInfo.BattleResult.Heal && allyIDBuffDeBuff.Count > 0)
        {
            int tempID = allyIDBuffDeBuff[UnityEngine.Random.Range(0, allyIDBuffDeBuff.Count)];
            if (!cvUnitsID.Contains(tempID))
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, tempID));
                cvUnitsID.Add(tempID);
            }
        }//Used for cv over;
     
        //攻撃終了
        CurrentUnit.PlayAnimation("Idle");
		
		sc.MainCamera.Zoom(0.0f);

		FX.LightScene(0.6f);
		yield return new WaitForSeconds(0.67f);
		SkillBoard.Close();

        // Queued skill counters strike back at the caster's own grid after the whole heal has
        // played.
        Grid g2 = mc.Grids[CurrentUnit.gridPos.X, CurrentUnit.gridPos.Y];

        for (int i = 0; i < skillCounteringUnits.Count; ++i)
        {
            IEnumerator skillCounterAct = ActionCutscene.SkillCounterAttackAct(skillCounteringUnits[i], gs.CurrentSkill, CurrentUnit, g2, skillCounterInfos[i]);
            while (skillCounterAct.MoveNext())
            {
                yield return skillCounterAct.Current;
            }
        }


        //Used for cv.
            if (allyIDBuffDeBuff.Contains(CurrentUnit.UnitID))
            {
                allyIDBuffDeBuff.Remove(CurrentUnit.UnitID);
            }

            // The buff line is skipped for a unit that has already spoken in this action.
            if (allyIDBuffDeBuff.Count > 0 && SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count > 0)
            {
                int buffID = SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs[UnityEngine.Random.Range(0, SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count)];
                int index = UnityEngine.Random.Range(0, allyIDBuffDeBuff.Count);
                int buffedUnitID = allyIDBuffDeBuff[index];

                Unit buffedUnit = sc.Units.Find(u => u.UnitID == buffedUnitID);

                if (Buff.GetBuff(buffID) != null && buffedUnit != null && !cvUnitsID.Contains(buffedUnitID))
                {
                    if (Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
                    {
                        CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, buffedUnit, string.Empty);
                    }
                    else if (Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
                    {
                        CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveDebuff, buffedUnit, string.Empty);
                    }
                }
            }
        //Used for cv over;

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
    }
    #endregion

	#region SKillMagic
	/// <summary>
	/// Magic attack by the current unit. For each effected grid it either spawns the target FX and
	/// leaves the result to that effect's FXCallback, or resolves the unit on the grid at once,
	/// with any skill counter playing immediately. Pending callbacks are then polled until every
	/// one has hit, each hit computing its result at that moment. The rest of the skill delay is
	/// waited out before the camera, board, voice line, ending hook and passive panel are reset.
	/// </summary>
	public static IEnumerator MagicAttack()
    {
        UnityEngine.Debug.Log("MagicAttack");

        SkillBoard.Show(-1);

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        List<int> cvUnitsID = new List<int>();

        //狀態描述
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);

        GameState gameState = sc.gameState;
        Unit CurrentUnit = gameState.CurrentUnit;

        if (!CurrentUnit.dontTurn)
        {
            CurrentUnit.transform.LookAt(new Vector3(gameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gameState.CurrentTargetGrid.transform.position.z));
        }
        sc.MainCamera.LookAt(new Vector3(gameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5.0f);

        GameState gs = SceneController.GetInstance().gameState;
        CurrentUnit.PlayAnimation(gs.CurrentSkill.skill.animName);
        CurrentUnit.HitFlag = false;
        CutsceneAction CA = ShowCutscene(CurrentUnit, gs.CurrentSkill.skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        //攻撃到這個旗標為true
        float animStart = Time.realtimeSinceStartup;
		while (!CurrentUnit.HitFlag && Time.realtimeSinceStartup - animStart < 4f) // in case the animation not arrive the flag
		{ yield return null; }
        CurrentUnit.HitFlag = false;

        IEnumerator oriAct = Ori(gs.CurrentSkill, CurrentUnit);
        while (oriAct.MoveNext())
        {
            yield return oriAct.Current;
        }

		List<FXCallback> callbackList = new List<FXCallback>();
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        List<int> targetTeam = new List<int>();
        // Budget of the skill's delay. Each grid processed takes off 0.17 seconds plus one frame,
        // and whatever is left is waited out after the callbacks.
        float time = gs.CurrentSkill.skill.delay;

        handledUnits.Clear();

        UIPSkillPanel.instance.Reset();

        bool triggeredGodOfWar = false;

		foreach (Grid g in gameState.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }

            if (Skill.UsageAlly(gs.CurrentSkill.skill.usage) == false && CurrentUnit.IsFriendly(u))
            {
                continue;
            }

            if (Skill.UsageEnemy(gs.CurrentSkill.skill.usage) == false && !CurrentUnit.IsFriendly(u))
            {
                continue;
            }

            string tFX = gs.CurrentSkill.skill.GetTargetFX((int)gs.CurrentSkill.Lv);
            // With an FX and no unique FX time, the effect drives the hit. A grid without a new
            // unit still gets the effect, but only effects bound to a unit are queued for polling.
            if (!string.IsNullOrEmpty(tFX) && gs.CurrentSkill.skill.UniqueFXAnimationTime <= 0)
            {
                GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(tFX)) as GameObject;
                hit.transform.position = new Vector3(g.transform.position.x, g.Height, g.transform.position.z);

                FXCallback fc = hit.GetComponent<FXCallback>();
                if (fc != null)
                {
                    fc.Target = null;

                    // Registering the unit here means a unit spanning several grids gets one
                    // queued effect; the extra effects have a null Target.
                    if (u != null && !handledUnits.Contains(u))
                    {
                        NcAutoDestruct autoDes = hit.GetComponent<NcAutoDestruct>();
                        if (autoDes != null)
                        {
                            autoDes.SetWaitFXCallback(true);
                        }

                        handledUnits.Add(u);
                        fc.Target = u;
                        callbackList.Add(fc);
                    }

                    fc.TargetGrid = g;
                    fc.Caster = CurrentUnit;
                }
            }
            else
            {
                if (u != null && !handledUnits.Contains(u))
                {
                   
                    if (!u.isProp && !u.dontTurn)
                    {
                        u.transform.LookAt(new Vector3(CurrentUnit.transform.position.x, u.transform.position.y, CurrentUnit.transform.position.z));
                    }
                    handledUnits.Add(u);

                    // Immediate path: the result is computed now, with no follow-up flags and a
                    // zero running total.
                    BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gameState.CurrentSkill.skill, false, false, 0);

                    sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                    u.StartCoroutine(u.Wounding(info, u));
                    ActionCutscene.CaleMorale(info, CurrentUnit, u);
                    //Used for cv.
                    allyIDBuffDebuff.Add(u.UnitID);
                    //Used for cv over;

                    if (info.isDealingDamage())
                    {
                        allyIDBeenAttack.Add(u.UnitID);
                        if (!cvUnitsID.Contains(u.UnitID))
                        {
                            cvUnitsID.Add(u.UnitID);
                            CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, string.Empty);
                        }
                    }


                    // The skill counter plays here, before the remaining grids are processed.
                    if (info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter)
                    {
                        Grid g2 = mc.Grids[CurrentUnit.gridPos.X, CurrentUnit.gridPos.Y];

                        IEnumerator skillCounterAct = SkillCounterAttackAct(u, gs.CurrentSkill, CurrentUnit, g2, info);
                        while (skillCounterAct.MoveNext())
                        {
                            yield return skillCounterAct.Current;
                        }
                    }

                    if (gameState.CurrentSkill.skill.IDName.Contains("Leadlike_"))
                    {
                        u.BeingLead();
                    }
                    //Check if trigger God of War
                    if (!triggeredGodOfWar)
                    {
                        triggeredGodOfWar = CheckGodOfWar(CurrentUnit, u);
                    }
					//Check if trigger kill passive
                    CheckKillingBlowPassive(CurrentUnit, u, true);
                }
            }

            time -= 0.17f + Time.deltaTime;
            yield return new WaitForSeconds(0.17f);
        }

        int idx = 0;

        // Polls the pending callbacks until the list is empty. A destroyed or missing callback
        // compares equal to null and is dropped. A callback that has hit is resolved and dropped
        // without waiting, and one not yet hit moves the index on and waits a frame.
        while(callbackList.Count > 0)
        {
            idx = MiscUtilities.WrapInt(idx, callbackList.Count, 0);

            FXCallback fc = callbackList[idx];

            if (fc == null)
            {
                callbackList.RemoveAt(idx--);
            }
            else
            {
                Unit u = fc.Target;
                if (fc.IsHit)
                {
                    if (u != null)
                    {
                        if (!u.dontTurn)
                        {
                            u.transform.LookAt(new Vector3(CurrentUnit.transform.position.x, u.transform.position.y, CurrentUnit.transform.position.z));
                        }

                        // The result is computed when the effect reaches the unit, not when the
                        // effect was spawned.
                        BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gameState.CurrentSkill.skill, false, false, 0);
                        sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                        u.StartCoroutine(u.Wounding(info, u));
                        //Used for cv.
                        allyIDBuffDebuff.Add(u.UnitID);
                        //Used for cv over;
                        if (info.isDealingDamage())
                        {
                            allyIDBeenAttack.Add(u.UnitID);
                            if (!cvUnitsID.Contains(u.UnitID))
                            {
                                cvUnitsID.Add(u.UnitID);
                                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, string.Empty);
                            }
                        }

                        ActionCutscene.CaleMorale(info, CurrentUnit, fc.Target);

                        if (info.Result == BattleLogic.BattleInfo.BattleResult.SkillCounter)
                        {
                            Grid g2 = mc.Grids[CurrentUnit.gridPos.X, CurrentUnit.gridPos.Y];

                            IEnumerator skillCounterAct = SkillCounterAttackAct(u, gs.CurrentSkill, CurrentUnit, g2, info);
                            while (skillCounterAct.MoveNext())
                            {
                                yield return skillCounterAct.Current;
                            }

                        }
                        if (gameState.CurrentSkill.skill.IDName.Contains("Leadlike_"))
                        {
                            u.BeingLead();
                        }
                        if (!triggeredGodOfWar)
                        {
                            triggeredGodOfWar = CheckGodOfWar(CurrentUnit, u);
                        }
                        CheckKillingBlowPassive(CurrentUnit, u, true);
                    }

                    callbackList.RemoveAt(idx--);
                    // Only the FXCallback component is destroyed; the effect's GameObject is not
                    // destroyed here.
                    UnityEngine.Object.Destroy(fc);
                }
                else
                {
                    idx += 1;
                    yield return null;
                }
            }

        }


        callbackList.Clear();
        yield return null;

        if (allyIDBeenAttack.Count > 0)
        {
            int tempID = allyIDBeenAttack[UnityEngine.Random.Range(0, allyIDBeenAttack.Count)];
            if (!cvUnitsID.Contains(tempID))
            {
                cvUnitsID.Add(tempID);
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, tempID));
            }
        }

        // Waits out whatever remains of the delay budget.
        while (time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        
        // The caster may have died to a skill counter, in which case it is not set back to Idle.
        if (CurrentUnit.HP > 0)
        {
            CurrentUnit.PlayAnimation("Idle");
        }
        sc.MainCamera.Zoom(0.0f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);

        SkillBoard.Close();

        //Used for cv.
        if (allyIDBuffDebuff.Contains(SceneController.GetInstance().gameState.CurrentUnit.UnitID))
        {
            allyIDBuffDebuff.Remove(SceneController.GetInstance().gameState.CurrentUnit.UnitID);
        }

        if (allyIDBuffDebuff.Count > 0 && SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count > 0)
        {
            int buffID = SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs[UnityEngine.Random.Range(0, SceneController.GetInstance().gameState.CurrentSkill.skill.buffIDs.Count)];
            int index = UnityEngine.Random.Range(0, allyIDBuffDebuff.Count);
            int buffedUnitID = allyIDBuffDebuff[index];

            Unit buffedUnit = sc.Units.Find(u => u.UnitID == buffedUnitID);

            if (Buff.GetBuff(buffID) != null && buffedUnit != null && !cvUnitsID.Contains(buffedUnitID))
            {
                if (Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
                {
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, buffedUnit, string.Empty);
                }
                else if (Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
                {
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveDebuff, buffedUnit, string.Empty);
                }
            }
        }//Used for cv over;


        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }

        // Clears the passive panel left showing by the last result.
        sc.panelInfo.SetPassiveSkills(-1, -1);
    }
    #endregion

    #region SKillPlaceBuff
    /// <summary>
    /// Places a zone buff on every effected grid. Each grid gets a GridBuff built from the skill's
    /// first buff ID, and all grids of this cast share one unitPlaceId. The target grid also
    /// removes an older centre buff and carries the placed prop. After a 0.17 second step, any unit
    /// standing on the grid re-checks its place buffs.
    /// </summary>
    public static IEnumerator BuffZone()
    {
        UnityEngine.Debug.Log("BuffZone");

        //show GfSkillBoard
        SkillBoard.Show(-1);

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        //狀態描述
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);
        
        GameState gameState = sc.gameState;
        Unit CurrentUnit = gameState.CurrentUnit;

        if (!CurrentUnit.dontTurn)
        {
            CurrentUnit.transform.LookAt(new Vector3(gameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gameState.CurrentTargetGrid.transform.position.z));
        }

        sc.MainCamera.LookAt(new Vector3(gameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5.0f);

        GameState gs = SceneController.GetInstance().gameState;
        CurrentUnit.PlayAnimation(gs.CurrentSkill.skill.animName);
        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, gs.CurrentSkill.skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        //攻撃到這個旗標為true
		float animStart = Time.realtimeSinceStartup;
        while (!CurrentUnit.HitFlag && Time.realtimeSinceStartup - animStart < 4f)
        { yield return null; }

        CurrentUnit.HitFlag = false;

        IEnumerator oriAct = Ori(gs.CurrentSkill, CurrentUnit);
        while (oriAct.MoveNext())
        {
            yield return oriAct.Current;
        }

        List<FXCallback> callbackList = new List<FXCallback>();
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        List<int> targetTeam = new List<int>();
        float time = gs.CurrentSkill.skill.delay;

        handledUnits.Clear();

        UIPSkillPanel.instance.Reset();


        foreach (Grid g in gameState.CurrentEffectedGrids)
        {
            GridBuff newBuff = new GridBuff();
            newBuff.unitPlaceId = sc.unitPlaceBuffId;
            // Needs the skill to have at least one buff ID; only buffIDs[0] is used.
            newBuff.zoneId = gs.CurrentSkill.skill.buffIDs[0];
            newBuff.buffId = ZoneBuff.GetBuffs(gs.CurrentSkill.skill.buffIDs[0]);
            newBuff.buffTurn = ZoneBuff.GetDuring(gs.CurrentSkill.skill.buffIDs[0]);
            newBuff.objId = ZoneBuff.GetObjId(gs.CurrentSkill.skill.buffIDs[0]);
            // On the target cell, the first centre buff found is removed through its place ID
            // before the new prop and the centre flag are set.
            if (g.pos.X == gameState.CurrentTargetGrid.pos.X && g.pos.Y == gameState.CurrentTargetGrid.pos.Y)
            {
                //中心點需要放置效果物件
                if(g.GridBuffs.Count != 0)
                {
                    for(int i = 0; i < g.GridBuffs.Count; i++)
                    {
                        if(g.GridBuffs[i].isCenter)
                        {
                            sc.RemovePlaceBuff(g.GridBuffs[i].unitPlaceId);
                            break;
                        }
                    }
                }
                    var quest = QuestObject.GetQuestObject(QuestPassData.StageID, QuestPassData.AreaID);
                    string theme = "BuffObj";

                    // The prop is placed on the target cell at the cell's height, under the map's
                    // tile root.
                    newBuff.obj = mc.PlaceSceneBuffProp(theme, newBuff.objId, g.pos.X, g.pos.Y, mc.TileRoot, g.Height);
                    newBuff.isCenter = true;
            }
            g.GridBuffs.Add(newBuff);
            time -= 0.17f + Time.deltaTime;
            yield return new WaitForSeconds(0.17f);
            // The unit is looked up after the wait, so whoever stands there at that moment applies
            // the new buff through CheckPlaceBuff.
            Unit u = sc.GetUnit(g.pos);
            if(u == null)
            {
            }
            else
            {
                u.CheckPlaceBuff();
            }
        }
        // One ID per cast: every grid of this cast shares it, and the next cast gets a new one.
        sc.unitPlaceBuffId++;

        if (allyIDBeenAttack.Count > 0)
        {
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, allyIDBeenAttack[UnityEngine.Random.Range(0, allyIDBeenAttack.Count)]));
        }

		while (time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        //攻撃終了
        CurrentUnit.PlayAnimation("Idle");
        sc.MainCamera.Zoom(0.0f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }

        sc.panelInfo.SetPassiveSkills(-1, -1);
    }
    #endregion

    #region Skill Summon
    /// <summary>
    /// Summon skill for the current unit. Each effected grid that holds no unit gets a summoned
    /// unit, either at once or when its target FX reports a hit. Otherwise it follows MagicAttack's
    /// timing: cutscene, hit flag, Ori, a 0.17 second step per grid, callback polling, then the
    /// leftover delay.
    /// </summary>
    public static IEnumerator SummonAction()
    {
        //show GfSkillBoard
        SkillBoard.Show(-1);

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        //狀態描述
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);

        GameState gs = sc.gameState;
        Unit CurrentUnit = gs.CurrentUnit;
        Skill currentSkill = gs.CurrentSkill.skill;

        if (!CurrentUnit.dontTurn)
        {
             CurrentUnit.transform.LookAt(new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z));
        }
        sc.MainCamera.LookAt(new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5.0f);

        CurrentUnit.PlayAnimation(currentSkill.animName);
        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, currentSkill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);


        //攻撃到這個旗標為true
        while (!CurrentUnit.HitFlag){ yield return null; }
        // The wait above has no time cap, so the skill's animation must raise HitFlag for the
        // summon to continue.
        CurrentUnit.HitFlag = false;

        IEnumerator oriAct = Ori(gs.CurrentSkill, CurrentUnit);
        while (oriAct.MoveNext())
        {
            yield return oriAct.Current;
        }

        List<FXCallback> callbackList = new List<FXCallback>();

        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        List<int> targetTeam = new List<int>();
        float time = currentSkill.delay;

        handledUnits.Clear();

        UIPSkillPanel.instance.Reset();

        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            // Occupied cells get no summon.
            if (u != null)
            {
                continue;
            }

            string tFX = gs.CurrentSkill.skill.GetTargetFX((int)gs.CurrentSkill.Lv);
            if (!string.IsNullOrEmpty(tFX) && currentSkill.UniqueFXAnimationTime <= 0)
            {
                GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(tFX)) as GameObject;
                hit.transform.position = new Vector3(g.transform.position.x, g.Height, g.transform.position.z);

                FXCallback fc = hit.GetComponent<FXCallback>();
                if (fc != null)
                {
                    fc.Target = null;
                    fc.TargetGrid = g;
                    fc.Caster = CurrentUnit;
                    // Every effect with a callback is queued, since a summon needs only its grid
                    // and no target unit.
                    callbackList.Add(fc);
                }
            }    
            else
            {
                SummonUnit(CurrentUnit, currentSkill, g);     
            }

            time -= 0.17f + Time.deltaTime;
            yield return new WaitForSeconds(0.17f);
            
        }

        int idx = 0;

        while (callbackList.Count > 0)
        {
            idx = MiscUtilities.WrapInt(idx, callbackList.Count, 0);

            FXCallback fc = callbackList[idx];

            if (fc == null)
            {
                callbackList.RemoveAt(idx--);
            }
            else
            {               
                if (fc.IsHit)
                {
                    // Summons using the caster and grid stored on the callback; the callback
                    // object is left in place.
                    SummonUnit(fc.Caster, currentSkill, fc.TargetGrid);

                    callbackList.RemoveAt(idx--);
                }
                else
                {
                    idx += 1;
                    yield return null;
                }
            }

        }

        callbackList.Clear();
        yield return null;

        while (time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        //攻撃終了
        CurrentUnit.PlayAnimation("Idle");
        sc.MainCamera.Zoom(0.0f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        //Used for cv.
        if (allyIDBuffDebuff.Contains(CurrentUnit.UnitID))
        {
            allyIDBuffDebuff.Remove(CurrentUnit.UnitID);
        }

        if (allyIDBuffDebuff.Count > 0 && currentSkill.buffIDs.Count > 0)
        {
            //Play CV Automatically
            int buffID = currentSkill.buffIDs[UnityEngine.Random.Range(0, currentSkill.buffIDs.Count)];
            int index = UnityEngine.Random.Range(0, allyIDBuffDebuff.Count);

            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
            {
                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDebuff[index]), string.Empty);
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDebuff[index]));
            }
            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[index]));
            }
        }//Used for cv over

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }

        sc.panelInfo.SetPassiveSkills(-1, -1);

        yield break;
    }


    /// <summary>
    /// Adds a unit for the caster's team on the cell, passing skill.Power as the first AddUnit
    /// argument, and copies the caster's rotation and level. Skills that are not of Summon type add
    /// nothing. The new unit gets the ForAutoPlay AI and is marked as summoned.
    /// </summary>
    private static void SummonUnit(Unit caster, Skill skill, Grid targetCell)
    {
        if (skill.skillType != Skill.Type.Summon)
        {
            return;
        }


        Unit u = null;

        u = SceneController.GetInstance().AddUnit(skill.Power, targetCell.pos.X, targetCell.pos.Y, 0, caster.Team);

        u.transform.localRotation = caster.transform.localRotation;

        u.aiType = AI.AIType.ForAutoPlay;

        u.Lv = caster.Lv;
        u.isSummoned = true;

        // A unit summoned for team 2 (the value of Faction.Enemy) is moved to team 0 (Faction.Player's).
        if (u.Team == (int)Unit.Faction.Enemy)
        {
            u.Team = (int)Unit.Faction.Player;
        }
    }
    #endregion


    /// <summary>
    /// Plays a skill's unique caster effect. It acts only when a target FX exists and
    /// UniqueFXAnimationTime is above 0, the opposite of the ≤ 0 test used by the magic, summon and
    /// skill-counter branches. The caster first faces the current target grid; the effect is
    /// spawned at the caster with the caster's rotation turned -90 about Y. The coroutine then
    /// waits the time given in milliseconds: 1500 waits 1.5 seconds. Otherwise it ends at once.
    /// </summary>
    private static IEnumerator Ori(Unit.EquipSkill eSkill, Unit u)
    {
        Skill skill = eSkill.skill;
        string tFX = skill.GetTargetFX((int)eSkill.Lv);
        if (!string.IsNullOrEmpty(tFX) && skill.UniqueFXAnimationTime > 0)
        {
            GameObject uo = UnityEngine.Object.Instantiate(SceneController.GetInstance().GetVFXPrefab(tFX)) as GameObject;
            GameState gs = SceneController.GetInstance().gameState;
            if (!u.dontTurn)
            {
                u.transform.LookAt(new Vector3(gs.CurrentTargetGrid.transform.position.x, u.transform.position.y, gs.CurrentTargetGrid.transform.position.z));
            }
            uo.transform.position = u.transform.position;
            uo.transform.rotation = u.transform.rotation;
            uo.transform.Rotate(new Vector3(0, -90.0f, 0));
            float animT = skill.UniqueFXAnimationTime * 0.001f;
            yield return new WaitForSeconds(animT);
        }
        yield break;
    }

    #region SkillLead
    /// <summary>
    /// Lead skill for the current unit. It plays Atk_0, waits for the hit flag with no time cap and
    /// runs Ori. Then, for each unit on the effected grids, once per unit, it shows the target FX
    /// with a 0.47 second pause and calls BeingLead. The voice line comes from the caster itself.
    /// </summary>
    public static IEnumerator LeadAction()
    {
        UnityEngine.Debug.Log("LeadAction");

		//show GfSkillBoard
		SkillBoard.Show(-1);

		MapContainer mc = MapContainer.GetInstance();
		SceneController sc = SceneController.GetInstance();

		//狀態描述
		FX.DarkScene(0.5f);
		yield return new WaitForSeconds(0.57f);
		
		GameState GameState = sc.gameState;
		Unit CurrentUnit = GameState.CurrentUnit;

        if (!CurrentUnit.dontTurn)
        {
            CurrentUnit.transform.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        }

        sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
		sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5.0f);

		yield return new WaitForSeconds(0.57f);
		
		CurrentUnit.PlayAnimation("Atk_0");
		CurrentUnit.HitFlag = false;

		//攻撃到這個旗標為true
		while (!CurrentUnit.HitFlag) { yield return null; }

		GameState gs = SceneController.GetInstance().gameState;
		IEnumerator oriAct = ActionCutscene.Ori(gs.CurrentSkill, CurrentUnit);
		while (oriAct.MoveNext())
		{
			yield return oriAct.Current;
		}

		CurrentUnit.HitFlag = false;

		IEnumerator oriAct2 = ActionCutscene.Ori(gs.CurrentSkill, CurrentUnit);
		while (oriAct.MoveNext())
		{
			yield return oriAct2.Current;
		}

        List<int> allyID = new List<int>();
        handledUnits.Clear();

        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            // handledUnits keeps a unit spanning several grids from being led twice.
            if (u != null && !handledUnits.Contains(u))
            {
                handledUnits.Add(u);
                string tFX = gs.CurrentSkill.skill.GetTargetFX((int)gs.CurrentSkill.Lv);
                if (!string.IsNullOrEmpty(tFX))
                {
                    GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(tFX)) as GameObject;
                    hit.transform.position = u.transform.position;

                    yield return new WaitForSeconds(0.47f);
                }

                u.BeingLead();

                if (u.Team != (int)GameState.Turn.Enemy)
                {
                    allyID.Add(u.UnitID);
                }
            }
        }

        // The caster speaks the buff line itself; a debuff only starts RandomUnitSpeak for the
        // caster's ID.
        if (gs.CurrentSkill.skill.buffIDs.Count > 0)
        {
            int buffID = gs.CurrentSkill.skill.buffIDs[UnityEngine.Random.Range(0, gs.CurrentSkill.skill.buffIDs.Count)];
            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.buff)
            {
                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit, string.Empty);
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit.UnitID));
            }
            
            if (Buff.GetBuff(buffID) != null && Buff.GetBuff(buffID).effectType == Buff.EffectType.debuff)
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, CurrentUnit.UnitID));
            }
        }


        CurrentUnit.PlayAnimation("Idle");
		
		sc.MainCamera.Zoom(0.0f);

		FX.LightScene(0.6f);
		yield return new WaitForSeconds(0.67f);

		//hide GfSkillBoard
		SkillBoard.Close();
    }
    #endregion

    /// <summary>
    /// Returns a cutscene to wait on only the first time a skill is used. The skill ID is recorded
    /// in the scene's cutscene history before anything else, so a skill with no cutscene or a
    /// missing prefab is also never tried again. The prefab path is "Cutscene/" plus the skill's
    /// cutscene name, for example "Cutscene/Slash". The spawned object's CutsceneAction gets the
    /// unit as its actor, and callers poll IsFinished.
    /// </summary>
    private static CutsceneAction ShowCutscene(Unit u, Skill sk)
    {
        SceneController sc = SceneController.GetInstance();

        if (sc.CutSceneHistory != null && sc.CutSceneHistory.Contains(sk.id))
        {
            return null;
        }

        sc.CutSceneHistory.Add(sk.id);

        if (string.IsNullOrEmpty(sk.cutscene))
        {
            return null;
        }

        UnityEngine.Object prefab = sc.GetVFXPrefab("Cutscene/" + sk.cutscene);
        if (prefab == null)
        {
            Debug.LogError("Skill " + sk.id + ":" + sk.cutscene + " not found!");
            return null;
        }

        GameObject cutsceneObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
        CutsceneAction action = cutsceneObject.GetComponent<CutsceneAction>();
        if (action != null)
        {
            action.SetActor(u.gameObject);
            return action;
        }

        return null;
    }
}
