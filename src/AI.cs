/*
 * Plans and carries out turns for computer-controlled units on a tactical grid. Planner methods,
 * picked by the decision tree that SetupAIs stores in TestAI, read the map and the units and write
 * their plan into the shared static note currentNote: a destination, a skill index, a skill target
 * cell, and the weakest enemy seen so far. ExecuteThought then plays that note back as a
 * coroutine, moving first and casting second, and empties it. Reachable cells are found by
 * lighting cells through SceneController and reading their state back, so most planners turn cell
 * effects off around each query. SetupAIs must run before any planner, because it creates
 * currentNote, and before SetupAITargets, because it empties the faction target lists that
 * SetupAITargets fills.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds static decision logic; AIs is its only instance member. The scoring helpers share one sign
/// rule: cells or units on ego's team or friendly to it count against a choice, and any other unit
/// counts for it.
/// </summary>
public class AI
{
    /// <summary>
    /// Decision tree assembled by SetupAIs. It stays null until that method has run once, and each
    /// later call replaces it with a newly built tree.
    /// </summary>
    public static DecisionTree TestAI;

    #region StandardActionDelegate

    /// <summary>
    /// Carries out whatever currentNote holds for ego, then empties it. The move always comes
    /// before the skill, so a skill target chosen from the planned destination is cast from there.
    /// With skipAnims the unit is placed at once and the move is queued as a command. Otherwise the
    /// coroutine yields frame by frame until EnemyAI.unitIsActing becomes false, so whatever
    /// finishes the move or the action must clear that flag, or this coroutine never ends.
    /// </summary>
    public static System.Collections.IEnumerator ExecuteThought(Unit ego, bool skipAnims = false)
    {
        SceneController sc = SceneController.GetInstance();
        
        // Calculate by note and do corresponding responses
        // move?
        if (currentNote.HasMoveTarget())
        {
            // Raised before the move starts so both branches agree on the flag. In the animated
            // branch the wait loop below relies on it staying true until the move completes.
            EnemyAI.unitIsActing = true;
            if (skipAnims)
            {
                // Instant path: the grid position is set directly, and a baked move command
                // stamped with the current turn count is queued so the move is still recorded.
                // FinalizeMoveCmd follows in both branches.
                sc.SetUnitGridPos(ego, currentNote.moveTo);
                sc.EnqueueCommand(
                    StageCommand.BakeMoveCommand(ego.initIdx, ref currentNote.moveTo, sc.gameState.TurnCount));
                sc.FinalizeMoveCmd();
            }
            else
            {
                ego.Move(currentNote.moveTo);
                sc.FinalizeMoveCmd();
                while (EnemyAI.unitIsActing)
                    yield return null;
            }
            // Runs only after the move is over, so lastGridPos matches the cell the unit actually
            // ended on.
            ego.lastGridPos = ego.gridPos;
        }

        // skill?
        if (currentNote.HasSkillTarget())
        {
            // The target grid, the acting unit and the chosen skill are published on the shared
            // game state before PrepareAttack and ActionCoroutine run. skillToUseIndex must be a
            // valid index into ego.Skills at this point.
            sc.gameState.CurrentTargetGrid = MapContainer.GetInstance().GetGrid(currentNote.skillTarget);
            sc.gameState.CurrentUnit = ego;
            sc.gameState.CurrentSkill = ego.Skills[currentNote.skillToUseIndex];

            EnemyAI.unitIsActing = true;

            Grid targetCell = sc.gameState.CurrentTargetGrid;
            // If MapContainer cannot resolve the target cell, nothing is cast. Control falls to
            // the shared reset at the end, which clears the flag and the note; this method does
            // not mark the unit as acted on that path.
            if (targetCell != null)
            {
                ego.PrepareAttack(currentNote.skillTarget);
                // If the game state's effected-grid list is empty once PrepareAttack has run, the
                // unit counts as having acted and the routine stops here. It resets the note and
                // the flag itself, because the normal ending is skipped.
                if (sc.gameState.CurrentEffectedGrids.Count == 0)
                {
                    // No target, skip this skill
                    ego.IsActived = true;
                    currentNote.Clear();
                    EnemyAI.unitIsActing = false;
                    yield break;
                }
                // The action runs as a coroutine on the unit. This routine checks the flag once
                // per frame until the action side clears it.
                ego.StartCoroutine(ego.ActionCoroutine());

                while (EnemyAI.unitIsActing)
                    yield return null;
            }
        }
        else
        {
            // With no skill planned, the unit's turn is marked done right away, whether or not it
            // moved.
            ego.IsActived = true;
        }

        // Both are reset on every normal exit, so the next unit's planners start from an empty
        // note.
        EnemyAI.unitIsActing = false;
        currentNote.Clear();
        yield break;
    }

    /// <summary>
    /// Heuristic value of casting skill skillId from stand at target, used by AttackEnemy for area
    /// skills. The footprint is built per attack pattern, then each footprint cell is scored: -2
    /// for stand itself, -1.8 for a unit on ego's team, -1.2 for another friendly unit, +1 for any
    /// other unit, or +2 when currentNote marks that unit as a target. For example, a blast
    /// covering two enemies, one of them a note target, scores 3. Returns -1 for an off-map target
    /// or for a line that does not run straight from stand.
    /// </summary>
    public static float SkillAOEScore(Unit ego, int skillId, Point stand, Point target)
    {
        List<Point> effectPoints = new List<Point>();
        float score = 0f;
        if (!MapContainer.GetInstance().IsValidGridPos(target))
            return -1f;

        Skill skill = ego.Skills[skillId].skill;
        Point skillRange = skill.GetRange();
        switch (skill.Pattern)
        {
            // A Circle skill hits only the target cell.
            case Skill.AttackPattern.Circle:
                effectPoints.Add(target);
                break;
            // A blast covers every cell within Manhattan distance EffectedRange of target: radius
            // 1 gives the 5-cell plus shape, radius 2 gives 13 cells.
            case Skill.AttackPattern.BombAE:
                {
                    int range = skill.EffectedRange;
                    for (int dx = -range; dx <= range; dx++)
                    {
                        int dyMax = range - Mathf.Abs(dx);
                        for (int dy = -dyMax; dy <= dyMax; dy++)
                        {
                            effectPoints.Add(target + new Point(dx, dy));
                        }
                    }
                }
                break;
            // FlashAE is centred on stand, not on target. It keeps offsets whose Manhattan length
            // runs from skillRange.AbsMin up to skillRange.Max. With AbsMin 1 and Max 2 that is
            // the 12 cells at distance 1 or 2, leaving out the caster's own cell.
            case Skill.AttackPattern.FlashAE:
                {
                    int range = skillRange.Max;
                    Point STAND = new Point(0, 0);
                    for (int dx = -range; dx <= range; dx++)
                    {
                        int dyMax = range - Mathf.Abs(dx);
                        for (int dy = -dyMax; dy <= dyMax; dy++)
                        {
                            Point effectedRange = new Point(dx, dy);
                            if (effectedRange.ManhattanDistance(STAND) < skillRange.AbsMin)
                                continue;
                            effectPoints.Add(stand + effectedRange);
                        }
                    }
                }
                break;
            case Skill.AttackPattern.LineAE:
                {
                    Point delta = target - stand;
                    // A line needs target in the same row or column as stand and distinct from it.
                    // A delta of (0,3) gives direction (0,1), while a delta of (2,2) or (0,0)
                    // returns -1.
                    if (delta.X == delta.Y || (delta.X == 0 && delta.Y == 0) || (delta.X != 0 && delta.Y != 0))
                        return -1f;
                    Point direction = delta.X == 0 ? new Point(0, delta.Y > 0 ? 1 : -1) : new Point(delta.X > 0 ? 1 : -1, 0);
                    // Only the centre line is scored here, from skillRange.Min to skillRange.Max
                    // steps out. Lane width and blocking terrain are not considered, unlike in
                    // GetSkillAOEPosition.
                    for (int step = skillRange.Min; step <= skillRange.Max; step++)
                    {
                        effectPoints.Add(stand + direction * step);
                    }
                }
                break;
        }

        for (int i = 0; i < effectPoints.Count; i++)
        {
            Unit u = SceneController.GetInstance().GetUnit(effectPoints[i]);
            // Each footprint entry equal to stand subtracts 2 before any unit is looked at, so a
            // footprint covering the caster's cell is penalised whether or not a unit reads as
            // present there.
            if (effectPoints[i] == stand)
            {
                score += -2f;
                continue;
            }

            // Empty cells and ego itself add nothing.
            if (u == null || u == ego)
                continue;

            if (ego.Team == u.Team)
                score += -1.8f;
            else if (ego.IsFriendly(u))
                score += -1.2f;
            else
                score += currentNote.IsTargetUnit(u) ? 2 : 1;

            // For a line skill that also moves the caster, scoring stops after the first unit
            // counted. Effect points run outward from the minimum step, so only the nearest
            // occupied cell along the line matters. The stand cell and empty cells do not trigger
            // the stop.
            if (skill.Pattern == Skill.AttackPattern.LineAE && skill.SelfMove != 0)
                break;
        }
        return score;
    }

    /// <summary>
    /// Returns the cells a skill would affect when cast from stand at target. Returns null when
    /// target cannot be resolved or is not passable, and an empty list for a line that is not
    /// straight from stand. Unlike SkillAOEScore, the line case here has width and stops each lane
    /// at blocking terrain. GetUnitInSkillRange and SkillAOEDamage consume this list.
    /// </summary>
    public static List<Point> GetSkillAOEPosition(Skill skill, Point stand, Point target)
    {
        MapContainer mapContainer = MapContainer.GetInstance();
        Grid grid = mapContainer.GetGrid(target);
        if (grid == null)
            return null;
        if (!grid.CanPass)
            return null;

        List<Point> result = new List<Point>();
        Point skillRange = skill.GetRange();
        switch (skill.Pattern)
        {
            case Skill.AttackPattern.Circle:
                result.Add(target);
                break;
            case Skill.AttackPattern.BombAE:
                {
                    int range = skill.EffectedRange;
                    for (int dx = -range; dx <= range; dx++)
                    {
                        int dyMax = range - Mathf.Abs(dx);
                        for (int dy = -dyMax; dy <= dyMax; dy++)
                        {
                            result.Add(target + new Point(dx, dy));
                        }
                    }
                }
                break;
            case Skill.AttackPattern.FlashAE:
                {
                    int range = skillRange.Max;
                    Point STAND = new Point(0, 0);
                    for (int dx = -range; dx <= range; dx++)
                    {
                        int dyMax = range - Mathf.Abs(dx);
                        for (int dy = -dyMax; dy <= dyMax; dy++)
                        {
                            Point effectedRange = new Point(dx, dy);
                            if (effectedRange.ManhattanDistance(STAND) < skillRange.AbsMin)
                                continue;
                            result.Add(stand + effectedRange);
                        }
                    }
                }
                break;
            case Skill.AttackPattern.LineAE:
                {
                    Point delta = target - stand;
                    if (delta.X == delta.Y || (delta.X == 0 && delta.Y == 0) || (delta.X != 0 && delta.Y != 0))
                        break;

                    // direction is the unit step toward target, and side is the perpendicular unit
                    // step used to offset lanes. A column line (delta.X of 0) uses side (1,0).
                    Point direction = delta.X == 0 ? new Point(0, delta.Y > 0 ? 1 : -1) : new Point(delta.X > 0 ? 1 : -1, 0);
                    Point side = delta.X == 0 ? new Point(1, 0) : new Point(0, 1);
                    // The Y of the effect range is the lane width. Lanes beyond the centre are
                    // added in pairs, (width-1)/2 on each side. Width 3 gives lanes 0, 1 and -1;
                    // width 4 gives the same three because of integer division; width 1 or less
                    // gives only the centre.
                    int width = skill.GetEffectRange().Y;

                    // Lanes: center first, then each side pair outward
                    List<int> lanes = new List<int>();
                    lanes.Add(0);
                    for (int w = 1; w <= (width - 1) / 2; w++)
                    {
                        lanes.Add(w);
                        lanes.Add(-w);
                    }

                    // A lane is marked blocked when it meets a cell GetGrid cannot resolve, or an
                    // impassable one when the skill does not ignore terrain. It is then skipped
                    // for every further step, so nothing past the obstacle is added. Steps form
                    // the outer loop and lanes the inner one, so the result lists cells by
                    // distance, with the centre lane first at each distance.
                    Dictionary<int, bool> blocked = new Dictionary<int, bool>();
                    foreach (int lane in lanes)
                    {
                        blocked.Add(lane, false);
                    }

                    for (int step = skillRange.Min; step <= skillRange.Max; step++)
                    {
                        foreach (int lane in lanes)
                        {
                            if (blocked[lane])
                                continue;

                            Point linePos = stand + side * lane + direction * step;
                            // grid is reused for each lane cell. A cell that GetGrid cannot
                            // resolve blocks the lane even when IgnoreGeoLimit is set.
                            grid = mapContainer.GetGrid(linePos);
                            if (grid == null || (!grid.CanPass && !skill.IgnoreGeoLimit))
                            {
                                blocked[lane] = true;
                            }
                            else
                            {
                                result.Add(linePos);
                            }
                        }
                    }
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Net estimated effect of casting from stand at target. Each unit in the footprint that the
    /// skill's usage allows it to hit contributes its probed result value. The value is subtracted
    /// for ego, its team and friendly units, and added for the rest. Returns -1 for an off-map
    /// target.
    /// </summary>
    public static int SkillAOEDamage(Unit ego, int skillId, Point stand, Point target)
    {
        if (!MapContainer.GetInstance().IsValidGridPos(target))
            return -1;

        Skill skill = ego.Skills[skillId].skill;
        List<Point> points = GetSkillAOEPosition(skill, stand, target);
        int totalDamage = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Unit u;
            // The footprint cell at stand is taken to be ego without a lookup. Any other cell that
            // reads as ego is skipped below, so the caster is only counted through stand.
            if (points[i] == stand)
                u = ego;
            else
                u = SceneController.GetInstance().GetUnit(points[i]);

            if (u == null)
                continue;
            if (u == ego && points[i] != stand)
                continue;
            // Usage filters: friendly units are dropped unless the skill can be used on allies,
            // and all others unless it can be used on enemies.
            if (u.IsFriendly(ego) && !Skill.UsageAlly(skill.usage))
                continue;
            if (!u.IsFriendly(ego) && !Skill.UsageEnemy(skill.usage))
                continue;

            // evasionRate = (1000 - ProbeEvasion) / 10, clamped to 0..100, and only a rate of 100
            // zeroes the value. With integer division that requires ProbeEvasion of 0 or less: a
            // probe of 250 gives 75 and a probe of 1 gives 99, and both keep the full value.
            int evasionRate = (1000 - BattleLogic.ProbeEvasion(ego, u, skill)) / 10;
            evasionRate = Mathf.Clamp(evasionRate, 0, 100);
            BattleLogic.BattleInfo info = null;
            // The value is used whole, not weighted by the rate, and the returned battle info is
            // discarded.
            int value = BattleLogic.ProbeResultValue(ego, u, skill, true, out info);
            if (evasionRate == 100)
                value = 0;

            if (points[i] == stand)
            {
                // The caster's share is subtracted here and never reaches the team checks below.
                totalDamage -= value;
                continue;
            }

            if (ego.Team == u.Team)
                totalDamage -= value;
            else if (ego.IsFriendly(u))
                totalDamage -= value;
            else
                totalDamage += value;

            // A line skill that moves the caster stops after the first unit that passed the
            // filters, matching SkillAOEScore.
            if (skill.Pattern == Skill.AttackPattern.LineAE && skill.SelfMove != 0)
                break;
        }
        return totalDamage;
    }

    /// <summary>
    /// Applies the same sign rule as SkillAOEDamage to a ready-made unit list. Each unit's probed
    /// value is subtracted when it is user, on user's team or friendly to user, and added
    /// otherwise. No usage filtering happens here, so callers decide which units the list holds. An
    /// empty list scores 0.
    /// </summary>
    public static int CalculateSkillDamageScore(Unit user, Skill skill, List<Unit> effectedUnits)
    {
        int score = 0;
        for (int i = 0; i < effectedUnits.Count; i++)
        {
            // Same 0..100 rate as in SkillAOEDamage: the value is dropped only when the probe is 0
            // or less.
            int evasionRate = (1000 - BattleLogic.ProbeEvasion(user, effectedUnits[i], skill)) / 10;
            evasionRate = Mathf.Clamp(evasionRate, 0, 100);
            BattleLogic.BattleInfo info = null;
            int value = BattleLogic.ProbeResultValue(user, effectedUnits[i], skill, true, out info);
            if (evasionRate == 100)
                value = 0;

            if (effectedUnits[i] == user)
                score -= value;
            else if (user.Team == effectedUnits[i].Team)
                score -= value;
            else if (user.IsFriendly(effectedUnits[i]))
                score -= value;
            else
                score += value;
        }
        return score;
    }

    #endregion

    #region Enemy Standard DelegateFunction

    #region Escape Combo Get Back

    // attack an enemy and try to escape combo
    public static void AttackToEscapeCombo(Unit ego)
    {
        // Plans a move plus a combo attack for units that try to avoid enemy combos. For every
        // reachable tile it finds, among damaging Circle skills that can trigger combos, the enemy
        // hit that the most allies could join. It also counts the enemies that could trigger a
        // combo on that tile. Tiles whose combo count is at least their threat count are
        // preferred; otherwise the tile with the fewest threats becomes the fallback. Writes
        // moveTo, skillTarget and skillToUseIndex.
        SceneController sc   = SceneController.GetInstance();
        
        // Cells are switched off first so the MoveCell query below sees only this unit's reach.
        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;
        
        
        // bestScore and minCombo rank tiles whose combo count is at least their threat count.
        // Starting bestScore at -1 means the first such tile is always taken, since combo counts
        // start at 0.
        int bestScore = -1;
        // find less combored score
        int minCombo  = 999;
        
        // find most connected tiles
        int bestComboScore = -1;
        // find less combored score
        int minComboScore  = 999;
        
        // Use Temp int to get tiles, otherwise modifying the same list will cause out of index
        int tempMoveIdx    = -1;
        // The ByComboScore fields hold the fallback group: tiles with more threats than combos,
        // ranked by fewest threats and then by most combos.
        int tempMoveIdxByComboScore    = -1;
        int bestSkillIdxByComboScore   = -1;
        Point bestSkillTargetPosByComboScore = new Point();

        // find best target
        int bestSkillIdx   = -1;
        Point bestSkillTargetPos = new Point();

        // Lights every cell within ego.MOV of its position using the unit's move options. Reading
        // back the MoveCell cells gives the reachable tiles.
        sc.LightUpCells(
            ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)(ego.Team),
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);
        
        List<Grid> tempAvailableTiles = null;
        sc.GetCellsOfState(ref tempAvailableTiles, Grid.FXState.MoveCell);
        // Cells held by another unit are dropped. ego's own cell stays, so standing still is a
        // candidate.
        tempAvailableTiles.RemoveAll((g) =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });
        
        // Enemies are all units outside ego's faction. With none, only the move is cleared and the
        // method returns, leaving the skill fields as they were.
        List<Unit> enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        List<Unit> allyList = new List<Unit>();
        // Potential combo partners: units friendly to ego whose game objects are active.
        foreach (Unit u in SceneController.GetInstance().Units)
        {
            if (ego.IsFriendly(u) && u.gameObject.activeSelf)
            {
                allyList.Add(u);
            }
        }
        
        // Turned off before the tile loop because each enemy check relights the board for that
        // enemy.
        sc.TurnOffCells();

        for (int i = 0; i < tempAvailableTiles.Count; ++i)
        {
            Grid tempGridDest = tempAvailableTiles[i];
            
            // Height of the candidate tile, used to reject targets standing more than 0.51 above
            // it.
            float tempHeight = MapContainer.GetInstance().GetGridHeight(tempGridDest.pos);
            
                    
            int maxCombo = 0;
            int bestSkill = -1;
            Point bestSkillTarget = new Point();
            for (int j = 0; j < ego.Skills.Count; ++j)
            {
                Unit.EquipSkill eqS = ego.Skills[j];
                Skill skill = eqS.skill;
                
                // A skill must pass every filter: castable, available, allowed for AI use, not
                // banned, dealing damage, and able to trigger a combo. Only the Circle pattern is
                // searched below; other patterns add nothing.
                if (!ego.CanSkillCast(skill.id))
                    continue;

                if (!eqS.IsAvailable)
                    continue;
                        
                if (!AISkillUsageAllowed(ego, skill.id, j))
                    continue;
                        
                if (ego.SkillIsBanned(skill))
                    continue;

                if (!Skill.UsageDamage(skill.usage))
                    continue;
                
                if (!eqS.skill.CanTriggerCombo)
                    continue;
                
                switch (skill.Pattern)
                {
                    case Skill.AttackPattern.Circle:
                        // Circle scan. Size 3 units gain one step of range and scan the full
                        // square instead of the diamond, skipping their own 3x3 body and the four
                        // (±2,±2) corners. For Range 1 and size 3 that is the 5x5 square minus 9
                        // body cells and 4 corners, which leaves 12 cells.
                        int range = skill.Range;
                        if (ego.size == 3)
                        {
                            range = skill.Range + 1;
                        }
                        for (int dx = -range; dx <= range; ++dx)
                        {
                            int localRange = range - Mathf.Abs(dx);
                            if (ego.size == 3)
                                localRange = range;
                            for (int dy = -localRange; dy <= localRange; ++dy)
                            {
                                if (dx == 0 && dy == 0)
                                    continue;

                                // Skills with IsReduceMelee skip the four orthogonal neighbours at
                                // Manhattan distance 1.
                                if (skill.IsReduceMelee && (Mathf.Abs(dx) + Mathf.Abs(dy) <= 1))
                                    continue;
                                
                                if (ego.size == 3)
                                {
                                    if ((Mathf.Abs(dx) <= 1) && (Mathf.Abs(dy) <= 1))
                                    {
                                        continue;
                                    }

                                    if ((Mathf.Abs(dx) == 2) && (Mathf.Abs(dy) == 2))
                                    {
                                        continue;
                                    }
                                }
                                Point tempPos = new Point(dx, dy);
                                Point tryPos  = tempGridDest.pos + tempPos;
                                if (!skill.IgnoreGeoLimit)
                                {
                                    // Without IgnoreGeoLimit, a target more than 0.51 higher than
                                    // the tile is out of reach. A lower target passes this check.
                                    if ((MapContainer.GetInstance().GetGridHeight(tryPos) - tempHeight) > 0.51f)
                                        continue;
                                }

                                Unit u = sc.GetUnit(tryPos);
                                // Potential Target
                                if (u == null)
                                    continue;
                                        
                                // Don't hit friendly, that's bad
                                if (ego.IsFriendly(u))
                                    continue;
                                                
                                // Counts one for ego's own hit, plus one for each ally for which
                                // ComboTriggered on the target's cell is positive. Only a strictly
                                // greater count replaces the best, so the first skill and target
                                // to reach a count keep it.
                                int numCombo = 1;
                                foreach (Unit ally in allyList)
                                {
                                    if (ActionCutscene.ComboTriggered(ally, ref u.gridPos) > 0)
                                    {
                                        ++numCombo;
                                    }
                                }
                                        
                                if (numCombo > maxCombo)
                                {
                                    maxCombo = numCombo;
                                    bestSkill = j;
                                    bestSkillTarget = u.gridPos;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            
            // calculate escape ~
            int numEscapeCombo = 0;

            // Threat count: an enemy adds one when its reachable list is non-empty and
            // ComboTriggered for that enemy on the candidate tile is positive. The test uses the
            // candidate tile, not the enemy's own destination cell, and the break limits each
            // enemy to one.
            for (int j = 0; j < enemyList.Count; ++j)
            {
                Unit enemyUnit = enemyList[j];
                if (enemyUnit == null)
                {
                    Debug.LogWarning("enemyUnit is null?");
                    continue;
                }
                        
                // Each enemy's reach is found by relighting from its position with its MOV and
                // move options, passing ego's team as the turn value.
                sc.TurnOffCells();
                sc.gameState.CurrentAction = GameState.Actions.Move;
                sc.LightUpCells(enemyUnit.gridPos,
                    new Point(0, enemyUnit.MOV),
                    (GameState.Turn)ego.Team,
                    enemyUnit.GetMoveOptionFlag(),
                    Grid.FXState.MoveCell);
                        
                List<Grid> enemyAvailableTile = null;

                sc.GetCellsOfState(ref enemyAvailableTile, Grid.FXState.MoveCell);
                // This drops every occupied cell whenever enemyUnit is not ego.
                enemyAvailableTile.RemoveAll((g) =>
                {
                    Unit u = sc.GetUnit(g.pos);
                    return u != null && enemyUnit != ego;
                });

                sc.TurnOffCells();
                
                foreach (Grid enemyGridDest in enemyAvailableTile)
                {
                    if (ActionCutscene.ComboTriggered(enemyUnit, ref tempGridDest.pos) > 0)
                    {
                        // Unavoidable
                        ++numEscapeCombo;
                        break;
                    }
                }
            }
                    
            // Worked case: a tile with combo 2 and threat 1 joins the preferred group and beats an
            // earlier preferred tile with combo 1. A tile with combo 0 and threat 2 can only
            // become the fallback, and a later tile with threat 1 would replace it there.
            if (maxCombo >= numEscapeCombo)
            {
                if (maxCombo > bestScore || (maxCombo == bestScore && numEscapeCombo < minCombo))
                {
                    bestScore = maxCombo;
                    minCombo = numEscapeCombo;

                    tempMoveIdx = i;
                    bestSkillIdx = bestSkill;
                    bestSkillTargetPos = bestSkillTarget;
                }
            }
            else if (numEscapeCombo < minComboScore || (numEscapeCombo == minComboScore && maxCombo > bestComboScore))
            {
                bestComboScore = maxCombo;
                minComboScore = numEscapeCombo;
                    
                tempMoveIdxByComboScore = i;
                // Each group keeps its own skill fields, so the skill recorded matches the
                // chosen tile.
                bestSkillIdxByComboScore = bestSkill;
                bestSkillTargetPosByComboScore = bestSkillTarget;
            }
        }

        // The preferred group is used when it has a tile, then the fallback group. The fallback
        // also needs at least one reachable tile.
        if (tempMoveIdx >= 0)
        {
            currentNote.moveTo = tempAvailableTiles[tempMoveIdx].pos;
        }
        else if (tempMoveIdxByComboScore >= 0)
        {
            currentNote.moveTo = tempAvailableTiles[tempMoveIdxByComboScore].pos;
            bestSkillIdx = bestSkillIdxByComboScore;
            bestSkillTargetPos = bestSkillTargetPosByComboScore;
        }
        else
        {
            // Fall back to the first tile (almost dead end)
            Debug.LogWarning("???????????");
            currentNote.moveTo = tempAvailableTiles[0].pos;
        }
        // The skill fields are written whichever group won. If the winning tile had no usable
        // Circle target, the index is -1 and the target is a default Point.
        currentNote.skillTarget = bestSkillTargetPos;
        currentNote.skillToUseIndex = bestSkillIdx;
    }

    /// <summary>
    /// Plans only a move: the reachable tile, excluding cells held by other units, on which the
    /// fewest enemies could trigger a combo. The threat count per tile is computed as in
    /// AttackToEscapeCombo. Ties keep the earliest tile, because only a strictly smaller count
    /// replaces it. With no enemies the move is cleared instead.
    /// </summary>
    public static void MoveToEscapeCombo(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();
        
        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;
        
        // Starts high so the first tile's count replaces it.
        int numMaxEscapeTargets  = 999;
        int tempMoveIdx = -1;
        
        sc.LightUpCells(
            ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)(ego.Team),
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);
        
        List<Grid> tempAvailableTiles = null;
        sc.GetCellsOfState(ref tempAvailableTiles, Grid.FXState.MoveCell);
        tempAvailableTiles.RemoveAll((g) =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });
        
        List<Unit> enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }


        sc.TurnOffCells();

        for (int i = 0; i < tempAvailableTiles.Count; ++i)
        {
            Grid tempGridDest = tempAvailableTiles[i];
            
            int numCombo = 0;
            for (int j = 0; j < enemyList.Count; ++j)
            {
                Unit enemyUnit = enemyList[j];
                if (enemyUnit == null)
                {
                    Debug.LogWarning("enemyUnit is null?");
                    continue;
                }
            
                // The board is relit for each enemy on each tile, so the work grows with tiles
                // times enemies times reach.
                sc.TurnOffCells();
                sc.gameState.CurrentAction = GameState.Actions.Move;
                sc.LightUpCells(enemyUnit.gridPos,
                    new Point(0, enemyUnit.MOV),
                    (GameState.Turn)ego.Team,
                    enemyUnit.GetMoveOptionFlag(),
                    Grid.FXState.MoveCell);
                
                List<Grid> enemyAvailableTile = null;

                sc.GetCellsOfState(ref enemyAvailableTile, Grid.FXState.MoveCell);
                enemyAvailableTile.RemoveAll((g) =>
                {
                    Unit u = sc.GetUnit(g.pos);
                    return u != null && enemyUnit != ego;
                });

                sc.TurnOffCells();
            
                foreach(Grid enemyGridDest in enemyAvailableTile)
                {
                    if (ActionCutscene.ComboTriggered(enemyUnit, ref tempGridDest.pos) > 0)
                    {
                        ++numCombo;
                        break;
                    }
                }
            }

            if (numCombo < numMaxEscapeTargets)
            {
                numMaxEscapeTargets = numCombo;
                tempMoveIdx = i;
            }
        }
        
        currentNote.moveTo = tempAvailableTiles[tempMoveIdx].pos;
    }
    #endregion

    /// <summary>
    /// Returns whichever of two skill indices has the higher Power, and idx2 on a tie. If either
    /// index is negative, the larger index is returned, so (-1, 4) gives 4. Callers use it as a
    /// tie-break: a new skill i replaces the current best unless the current best is strictly
    /// stronger or is the same index, and it always replaces a best of -1.
    /// </summary>
    public static int GetStrongerSkillIdx(Unit u, int idx1, int idx2)
    {
        if (idx1 < 0 || idx2 < 0)
            return Mathf.Max(idx1, idx2);

        if (u.Skills[idx1].skill.Power > u.Skills[idx2].skill.Power)
            return idx1;

        return idx2;
    }

    /// <summary>
    /// Decides whether the AI may use a skill for this unit. A null unit, a null skill list or a
    /// negative id is refused. Units not on the player team may use any skill, and player-team
    /// units may when SceneController.autoUseSkill is set. Otherwise, given an index in range, the
    /// equipped skill's Num must be -2. Without such an index, the unit's data must list skillID in
    /// fixedSkill.
    /// </summary>
    public static bool AISkillUsageAllowed(Unit unit, int skillID, int idx = -1)
    {
        if (unit == null || unit.Skills == null || skillID < 0)
            return false;

        if (unit.Team != (int)GameState.Turn.Player)
            return true;

        if (SceneController.GetInstance().autoUseSkill)
            return true;

        if (idx >= 0 && idx < unit.Skills.Count)
            return unit.Skills[idx].Num == -2;

        UnitDataObject unitData = ClientData.GetUnitData(unit.UnitID);
        if (unitData == null)
            return false;

        if (unitData.fixedSkill == null || !unitData.fixedSkill.Contains(skillID))
            return false;

        return true;
    }

    /// <summary>
    /// Chooses a skill and a target cell from the planned destination, or from the current cell
    /// when no move is planned, without changing the move. Circle skills give each enemy in range a
    /// flat score of 1 and feed the weakest-unit choice. Blast, line and flash skills are scored
    /// with SkillAOEScore. weakestUnit is not reset here, so a value left in the note by an earlier
    /// planner takes part.
    /// </summary>
    public static void AttackEnemy(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();

        // Find which skill will be most effective on best target
        sc.gameState.CurrentAction = GameState.Actions.Skill;

        // find best score
        int bestIndex = -1;
        // find average score
        float maxScoreAvg = -999;

        Point bestSkillTarget = new Point();
        Point bestMoveTile = new Point();

        if (currentNote.HasMoveTarget())
        {
            bestMoveTile = currentNote.moveTo;
        }
        else
        {
            bestMoveTile = ego.gridPos;
        }
        float tempHeight = MapContainer.GetInstance().GetGridHeight(bestMoveTile);

        // maxScoreAvg starts at -999, so the first candidate is taken even with a negative score.
        // Ties then go through GetStrongerSkillIdx.
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Unit.EquipSkill tS = ego.Skills[i];
            Skill skill = tS.skill;
            if (!ego.CanSkillCast(skill.id))
                continue;

            if (!tS.IsAvailable)
                continue;

            if (!AISkillUsageAllowed(ego, skill.id, i))
                continue;

            if (ego.SkillIsBanned(skill))
                continue;

            if (!Skill.UsageDamage(skill.usage))
                continue;

            switch (skill.Pattern)
            {
                case Skill.AttackPattern.Circle:
                    int range = skill.Range;
                    // Circle range is a Manhattan diamond. Size 3 units skip cells inside their
                    // 3x3 body but, unlike in AttackToEscapeCombo, get no extra range here.
                    for (int dx = -range; dx <= range; ++dx)
                    {
                        int localRange = range - Mathf.Abs(dx);
                        for (int dy = -localRange; dy <= localRange; ++dy)
                        {
                            if (dx == 0 && dy == 0)
                                continue;

                            if (skill.IsReduceMelee && (Mathf.Abs(dx) + Mathf.Abs(dy) <= 1))
                                continue;

                            if (ego.size == 3)
                            {
                                if ((Mathf.Abs(dx) <= 1) && (Mathf.Abs(dy) <= 1))
                                {
                                    continue;
                                }
                            }

                            Point tempPos = new Point(dx, dy);
                            Point tryPos = bestMoveTile + tempPos;
                            if (!skill.IgnoreGeoLimit)
                            {
                                if ((MapContainer.GetInstance().GetGridHeight(tryPos) - tempHeight) > 0.51f)
                                    continue;
                            }

                            Unit tempU = sc.GetUnit(tryPos);
                            // Potential Target
                            if (tempU == null)
                                continue;

                            // Don't hit friendly, that's bad
                            if (ego.IsFriendly(tempU))
                                continue;

                            // Weakest-unit rule shared by several planners. A unit the note marks
                            // as a target beats one that is not. Between two units of the same
                            // kind, the lower HP ratio wins when the ratios differ by more than
                            // 0.01; otherwise the lower Deffence wins. For example, 0.40 against
                            // 0.405 differ by 0.005, so defence decides.
                            if (currentNote.weakestUnit == null)
                            {
                                currentNote.weakestUnit = tempU;
                                currentNote.singleTargetSkillIndex = i;
                            }
                            else
                            {
                                bool weakIsTarget = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                bool assailantIsTarget = currentNote.IsTargetUnit(tempU);
                                if (weakIsTarget != assailantIsTarget)
                                {
                                    if (assailantIsTarget)
                                    {
                                        currentNote.weakestUnit = tempU;
                                        currentNote.singleTargetSkillIndex = i;
                                    }
                                    // When exactly one of the two is a target, this continue also
                                    // skips the score update below for this cell.
                                    continue;
                                }

                                float a_hpRate = ((float)currentNote.weakestUnit.HP / (float)currentNote.weakestUnit.MaxHP);
                                float b_hpRate = ((float)tempU.HP / (float)tempU.MaxHP);
                                if ((Mathf.Abs(a_hpRate - b_hpRate) <= 0.01 && currentNote.weakestUnit.Deffence > tempU.Deffence) ||
                                    (Mathf.Abs(a_hpRate - b_hpRate) > 0.01 && a_hpRate > b_hpRate))
                                {
                                    currentNote.weakestUnit = tempU;
                                    currentNote.singleTargetSkillIndex = i;
                                }
                            }

                            // Every Circle hit scores 1, so among Circle skills the choice rests
                            // on GetStrongerSkillIdx. Later cells of the same skill with an equal
                            // score do not replace its first cell.
                            int tempScore = 1;

                            if (tempScore >= maxScoreAvg)
                            {
                                if (tempScore == maxScoreAvg && bestIndex == GetStrongerSkillIdx(ego, bestIndex, i))
                                    continue;
                                bestIndex = i;
                                maxScoreAvg = tempScore;
                                bestSkillTarget = tryPos;
                            }
                        }
                    }

                    break;
                case Skill.AttackPattern.BombAE:
                    {
                        // Blast candidates are every cell in the skill's Range diamond, or the
                        // full square with one extra step for size 3. Ego's own cell is skipped,
                        // and for size 3 so is its body.
                        int range2 = skill.Range;
                        if (ego.size == 3)
                        {
                            range2 = skill.Range + 1;
                        }
                        for (int x = -range2; x <= range2; ++x)
                        {
                            int localRange = range2 - Mathf.Abs(x);
                            if (ego.size == 3)
                            {
                                localRange = range2;
                            }
                            for (int y = -localRange; y <= localRange; ++y)
                            {
                                if ((x == 0) && (y == 0))
                                    continue;

                                if (ego.size == 3)
                                {
                                    if ((Mathf.Abs(x) <= 1) && (Mathf.Abs(y) <= 1))
                                    {
                                        continue;
                                    }
                                }
                                Point tempPos = new Point(x, y);
                                Point tryPos = bestMoveTile + tempPos;
                                float tempScore = SkillAOEScore(ego, i, bestMoveTile, tryPos);
                                if (tempScore >= maxScoreAvg)
                                {
                                    if (tempScore == maxScoreAvg && bestIndex == GetStrongerSkillIdx(ego, bestIndex, i))
                                        continue;
                                    maxScoreAvg = tempScore;
                                    bestIndex = i;
                                    bestSkillTarget = tryPos;
                                }
                            }
                        }
                    }
                    break;
                case Skill.AttackPattern.LineAE:
                    // Line candidates are the cells next to the caster. Diagonal entries in the
                    // size-3 list are not straight from bestMoveTile, so SkillAOEScore gives them
                    // -1.
                    List<Point> tempList = new List<Point>();
                    if (ego.size == 3)
                    {
                        tempList.Add(bestMoveTile + new Point(1, 0));
                        tempList.Add(bestMoveTile + new Point(1, 1));
                        tempList.Add(bestMoveTile + new Point(1, -1));
                        tempList.Add(bestMoveTile + new Point(-1, 0));
                        tempList.Add(bestMoveTile + new Point(-1, 1));
                        tempList.Add(bestMoveTile + new Point(-1, -1));
                        tempList.Add(bestMoveTile + new Point(0, 1));
                        tempList.Add(bestMoveTile + new Point(1, 1));
                        tempList.Add(bestMoveTile + new Point(-1, 1));
                        tempList.Add(bestMoveTile + new Point(0, -1));
                        tempList.Add(bestMoveTile + new Point(1, -1));
                        tempList.Add(bestMoveTile + new Point(-1, -1));
                    }
                    else
                    {
                        tempList.Add(bestMoveTile + new Point(1, 0));
                        tempList.Add(bestMoveTile + new Point(-1, 0));
                        tempList.Add(bestMoveTile + new Point(0, 1));
                        tempList.Add(bestMoveTile + new Point(0, -1));
                    }
                    for (int j = 0; j < tempList.Count; ++j)
                    {
                        float tempScore = SkillAOEScore(ego, i, bestMoveTile, tempList[j]);
                        if (tempScore >= maxScoreAvg)
                        {
                            if (tempScore == maxScoreAvg && bestIndex == GetStrongerSkillIdx(ego, bestIndex, i))
                                continue;
                            maxScoreAvg = tempScore;
                            bestIndex = i;
                            bestSkillTarget = tempList[j];
                        }
                    }
                    break;
                case Skill.AttackPattern.FlashAE:
                    // FlashAE is scored once, with the target set to the stand itself, because its
                    // ring depends only on where the caster stands.
                    float tempScore2 = SkillAOEScore(ego, i, bestMoveTile, bestMoveTile);
                    if (tempScore2 >= maxScoreAvg)
                    {
                        if (tempScore2 == maxScoreAvg && bestIndex == GetStrongerSkillIdx(ego, bestIndex, i))
                            break;
                        maxScoreAvg = tempScore2;
                        bestIndex = i;
                        bestSkillTarget = bestMoveTile;
                    }
                    break;
                default:
                    Debug.LogError("!!!!!!!!!!!!!!!!!!!!");
                    break;
            }
        }
        // With no positive score and no weakest unit, nothing is written, and any skill fields
        // already in the note stay as they were.
        if (maxScoreAvg <= 0 && currentNote.weakestUnit == null)
        {
            sc.TurnOffCells();
            Debug.LogWarning("No target!!");
            return;
        }

        // With a best score of 1 or less, which is the Circle score, and a weakest unit known, the
        // single-target skill is used on that unit only when its Power is strictly higher than the
        // best skill's. Otherwise the best-scoring skill and cell stand.
        if (maxScoreAvg <= 1 && currentNote.weakestUnit != null)
        {
            // Take weakest unit by weakest skill
            Skill a = ego.Skills[currentNote.singleTargetSkillIndex].skill;
            Skill b = ego.Skills[bestIndex].skill;
            // Use stronger skill probably
            if (a.Power > b.Power)
            {
                currentNote.skillTarget = currentNote.weakestUnit.gridPos;
                currentNote.skillToUseIndex = currentNote.singleTargetSkillIndex;
                return;
            }
        }

        currentNote.skillTarget = bestSkillTarget;
        currentNote.skillToUseIndex = bestIndex;
    }
    #region AIType == SkillHP

    /// <summary>
    /// Returns true when the skill window holds a usable summon skill and there is a vacant cell
    /// within its range of the planned destination, and even then only on even turn counts. For
    /// SkillByHPRate units the window is the first 3 skills below an HP ratio of 0.3, the first 2
    /// below 0.7, and the first 1 otherwise; for example, 50/100 gives 0.5 and two skills. The scan
    /// takes the first summon skill, while SummonMinion rotates its scan and may pick a different
    /// one.
    /// </summary>
    public static bool ConditionShouldSummon(Unit ego)
    {
        Unit.EquipSkill target_sk = null;
        int maxSkillNum = ego.Skills.Count;
        if (ego.aiType == AIType.SkillByHPRate)
        {
            float hpRate = ((float)ego.HP / (float)ego.MaxHP);
            if (hpRate < 0.3f)
            {
                maxSkillNum = 3;
            }
            else if (hpRate < 0.7f)
            {
                maxSkillNum = 2;
            }
            else
            {
                maxSkillNum = 1;
            }
            maxSkillNum = Mathf.Min(maxSkillNum, ego.Skills.Count);
        }
        int targetIndex = -1;
        for (int i = 0; i < maxSkillNum; ++i)
        {
            if (ego.Skills[i].skill.skillType == Skill.Type.Summon &&
                AISkillUsageAllowed(ego, ego.Skills[i].skill.id, i) &&
                ego.CanSkillCast(ego.Skills[i].skill.id) &&
                ego.Skills[i].IsAvailable)
            {
                target_sk = ego.Skills[i];
                targetIndex = i;
                break;
            }
        }
        if (target_sk == null)
        {
            return false;
        }

        SceneController sc = SceneController.GetInstance();

        Point moveP = new Point();
        if (currentNote.HasMoveTarget())
        {
            moveP = currentNote.moveTo;
        }
        else
        {
            moveP = ego.gridPos;
        }
        Point sumSkillRange = target_sk.skill.GetRange();

        // Looks for a vacant cell around the destination, passing the range's Max and Min. Finding
        // none means there is no room to summon.
        Grid vacCell = sc.GetVacantCellAroundPos(moveP, sumSkillRange.Max, sumSkillRange.Min);

        if (vacCell == null)
        {
            return false;
        }

        return (sc.gameState.TurnCount % 2 == 0);
    }

    /// <summary>
    /// Writes the summon plan: a summon skill from the same HP-based window as
    /// ConditionShouldSummon, and a vacant cell within its range of the destination as the skill
    /// target. The move is not changed. Returns without writing anything when no summon skill
    /// passes or no vacant cell is found.
    /// </summary>
    public static void SummonMinion(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();

        sc.gameState.CurrentAction = GameState.Actions.Skill;

        Point moveP = new Point();
        if (currentNote.HasMoveTarget())
        {
            moveP = currentNote.moveTo;
        }
        else
        {
            moveP = ego.gridPos;
        }

        int maxSkillNum = ego.Skills.Count;
        if (ego.aiType == AIType.SkillByHPRate)
        {
            float hpRate = ((float)ego.HP / (float)ego.MaxHP);
            if (hpRate < 0.3f)
            {
                maxSkillNum = 3;
            }
            else if (hpRate < 0.7f)
            {
                maxSkillNum = 2;
            }
            else
            {
                maxSkillNum = 1;
            }
            maxSkillNum = Mathf.Min(maxSkillNum, ego.Skills.Count);
        }

        int targetIndex = -1;
        for (int i = 0; i < maxSkillNum; ++i)
        {
            // The scan starts at an index shifted by TurnCount through MiscUtilities.WrapInt, so
            // with several summon skills in the window, the one chosen can change from turn to
            // turn.
            int skillIdx = MiscUtilities.WrapInt(sc.gameState.TurnCount + i, maxSkillNum, 0);
            if (ego.Skills[skillIdx].skill.skillType == Skill.Type.Summon &&
                AISkillUsageAllowed(ego, ego.Skills[skillIdx].skill.id, skillIdx) &&
                ego.CanSkillCast(ego.Skills[skillIdx].skill.id) &&
                ego.Skills[skillIdx].IsAvailable)
            {
                targetIndex = skillIdx;
                break;
            }
        }
        if (targetIndex < 0)
        {
            return;
        }

        Point sumSkillRange = ego.Skills[targetIndex].skill.GetRange();
        Grid vacCell = sc.GetVacantCellAroundPos(moveP, sumSkillRange.Max, sumSkillRange.Min);

        if (vacCell == null)
        {
            return;
        }
        
        currentNote.skillTarget = vacCell.pos;
        currentNote.skillToUseIndex = targetIndex;
    }

    #endregion

    #region Attack By HP Rate

    /// <summary>
    /// Plans move and attack for SkillByHPRate units, using only the damaging skills in the HP
    /// window. Every reachable tile is tried with every such skill through GetUnitInSkillRange, and
    /// the tile, skill and target cell with the highest CalculateSkillDamageScore are kept. If
    /// nothing scores above zero and no weakest unit turned up, the unit approaches enemies along
    /// A* paths instead. Writes moveTo, plus skillTarget and skillToUseIndex unless there is no
    /// target.
    /// </summary>
    public static void MoveTowardEnemyByHPRate(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();
        MapContainer mapContainer = MapContainer.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;


        bool isAOE = false;
        bool isLineAE = false;
        List<int> attackSkills = new List<int>();
        bool containsShortRangedSkill = false;
        
        Point maxRange = new Point(1, 1);
        int maxSkillNum = ego.Skills.Count;
        // Same thresholds as ConditionShouldSummon: three skills below 0.3, two below 0.7, one
        // otherwise, capped at the skill count.
        float hpRate = ((float)ego.HP / (float)ego.MaxHP);
        if (hpRate < 0.3f)
        {
            maxSkillNum = 3;
        }
        else if (hpRate < 0.7f)
        {
            maxSkillNum = 2;
        }
        else
        {
            maxSkillNum = 1;
        }
        maxSkillNum = Mathf.Min(maxSkillNum, ego.Skills.Count);

        for (int i = 0; i < maxSkillNum; ++i)
        {
            Unit.EquipSkill eqS = ego.Skills[i];
            if (!ego.CanSkillCast(eqS.skill.id))
                continue;
            if (!eqS.IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, eqS.skill.id, i))
                continue;
            if (!Skill.UsageDamage(eqS.skill.usage))
                continue;
            
            // A skill with maximum range 1 marks the unit as melee-capable, which later shortens
            // the approach distance to 1.
            if (eqS.skill.GetRange().Max == 1)
            {
                containsShortRangedSkill = true;
            }
            attackSkills.Add(i);
        }
        
        if (attackSkills.Count == 0 || attackSkills.Count > maxSkillNum)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return;
        }

        // Sorting by approaching speed?
        List<Unit> enemyList = new List<Unit>();

        // LightUpCells is called here without an FXState argument, and the tiles are then read
        // back as MoveCell.
        sc.LightUpCells(ego.gridPos,
           new Point(0, ego.MOV),
           (GameState.Turn)ego.Team,
           ego.GetMoveOptionFlag());

        List<Grid> availableTile = null;

        sc.GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        availableTile.RemoveAll((g) =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });

        enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        // Enemies are sorted weakest first: by HP ratio ascending, and by Deffence ascending when
        // two ratios are within 0.05 of each other. enemyList[0] becomes the unit used for the
        // nearest-tile fallback.
        enemyList.Sort((a, b) =>
        {
            float aHpRate = ((float)a.HP / (float)a.MaxHP);
            float bHpRate = ((float)b.HP / (float)b.MaxHP);
            if (Mathf.Abs(aHpRate - bHpRate) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            return aHpRate.CompareTo(bHpRate);
        });
        
        // Record for return
        Grid backup = mapContainer.GetGrid(ego.gridPos);
        sc.TurnOffCells();
        
        // Goal score
        int bestTileIdx = -1;
        // bestEnemyIndex holds a distance, not an index: the smallest Manhattan distance from a
        // tile to enemyList[0] that is still at least the skill's Min range.
        int bestEnemyIndex = int.MaxValue;
        
        // Damage Estimation
        int bestDamageIdx = -1;
        // Starts at 0 and is compared with >=, so a pair scoring exactly 0 is still recorded as a
        // candidate.
        int bestDamageCount = 0;
        
        int bestMoveTileIdx = -1;
        Point bestEffectCell = new Point();

        for (int i = 0; i < availableTile.Count; ++i)
        {
            for (int j = 0; j < attackSkills.Count; ++j)
            {
                List<Grid> tempAvailableTiles = null;
                Skill fitSkill = ego.Skills[attackSkills[j]].skill;

                // maxRange and isLineAE are overwritten for each skill, so after the loops they
                // hold the last attack skill's values, which the approach fallback then uses.
                maxRange = fitSkill.GetRange();
                isAOE = fitSkill.IsAOE;
                isLineAE = (fitSkill.Pattern == Skill.AttackPattern.LineAE);
                if (fitSkill.Pattern == Skill.AttackPattern.BombAE)
                {
                    // A blast reaches its radius beyond the cast range, so the radius is added to
                    // Y.
                    maxRange.Y += fitSkill.EffectedRange;
                }

                Grid tempGridDest = availableTile[i];
                float tempHeight = MapContainer.GetInstance().GetGridHeight(tempGridDest.pos);
        
                int totalDamage = 0;
                
                // Targets this skill can reach from this tile, keyed by target cell. An empty
                // result skips the pair.
                var unitQueue = GetUnitInSkillRange(ego, tempGridDest.pos, fitSkill);

                if (unitQueue == null || unitQueue.Count <= 0)
                    continue;

                foreach (var pair in unitQueue)
                {
                    if (pair.Value == null)
                        continue;
                    // Only Circle targets feed the weakest-unit choice, using the same rule as
                    // AttackEnemy.
                    if (fitSkill.Pattern == Skill.AttackPattern.Circle)
                    {
                        foreach (var tU in pair.Value)
                        {
                            if (ego.IsFriendly(tU))
                                continue;

                            if (currentNote.weakestUnit == null)
                            {
                                currentNote.weakestUnit = tU;
                                currentNote.singleTargetSkillIndex = attackSkills[j];
                            }
                            else
                            {
                                bool weakIsTarget = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                bool assailantIsTarget = currentNote.IsTargetUnit(tU);
                                if (weakIsTarget != assailantIsTarget)
                                {
                                    if (assailantIsTarget)
                                    {
                                        currentNote.weakestUnit = tU;
                                        currentNote.singleTargetSkillIndex = attackSkills[j];
                                    }
                                    continue;
                                }

                                float a_hpRate = ((float)currentNote.weakestUnit.HP / (float)currentNote.weakestUnit.MaxHP);
                                float b_hpRate = ((float)tU.HP / (float)tU.MaxHP);
                                if ((Mathf.Abs(a_hpRate - b_hpRate) <= 0.01 && currentNote.weakestUnit.Deffence > tU.Deffence) ||
                                    (Mathf.Abs(a_hpRate - b_hpRate) > 0.01 && a_hpRate > b_hpRate))
                                {
                                    currentNote.weakestUnit = tU;
                                    currentNote.singleTargetSkillIndex = attackSkills[j];
                                }
                            }
                        }
                    }
                    
                    // Tie handling: an equal score replaces the best only when GetStrongerSkillIdx
                    // does not favour the current skill.
                    totalDamage = CalculateSkillDamageScore(ego, fitSkill, pair.Value);
                    if (totalDamage >= bestDamageCount)
                    {
                        if (totalDamage == bestDamageCount &&
                            bestDamageIdx == GetStrongerSkillIdx(ego, bestDamageIdx, attackSkills[j]))
                            continue;
                        
                        bestDamageIdx = attackSkills[j];
                        bestDamageCount = totalDamage;
                        bestEffectCell = pair.Key;
                        bestMoveTileIdx = i;
                    }
                }

                // Find nearest target
                int tempDistance = tempGridDest.pos.ManhattanDistance(enemyList[0].gridPos);
                // The distance test looks only at the weakest enemy and ignores tiles closer than
                // the skill's minimum range.
                if (tempDistance < bestEnemyIndex && tempDistance >= maxRange.Min)
                {
                    bestEnemyIndex = tempDistance;
                    bestTileIdx = i;
                }
            }
        }

        sc.TurnOffCells();
        // noTarget needs both conditions: no positive damage and no weakest unit.
        bool noTarget = (bestDamageCount <= 0 && currentNote.weakestUnit == null);
        
        // Didn't attack unit in this round, just move to nearest tile
        if (!noTarget && bestMoveTileIdx >= 0 && bestMoveTileIdx < availableTile.Count)
        {

            currentNote.moveTo = availableTile[bestMoveTileIdx].pos;
        }
        else
        {
            // Approach fallback: A* runs from the starting cell to each enemy. For each path
            // found, every reachable tile is scored by EnemyAI, and the lowest score over all
            // enemies wins. Melee-capable units approach to range 1 and drop line scoring.
            SpatialAStar<Grid, Grid> a_star = new SpatialAStar<Grid, Grid>(mapContainer.Grids);
            LinkedList<Grid> path = null;
            int bestTargetIdx = 999;
            
            for (int i = 0; i < enemyList.Count; ++i)
            {
                path = a_star.Search(backup.pos, enemyList[i].gridPos, null, ego);
                if (path != null)
                {
                    int maxRangeEnemy = maxRange.Max;
                    if (containsShortRangedSkill)
                    {
                        maxRangeEnemy = 1;
                        isLineAE = false;
                    }
                    if (isLineAE)
                    {
                        Grid side = null;
                        // Line approach is kept only if, at every offset from 1 to
                        // maxRangeEnemy-1, the four cells around the enemy exist and are passable.
                        // side_direction 0..3 gives (-o,0), (0,-o), (o,0), (0,o), because C# %
                        // keeps the sign of the dividend. Once isLineAE is false, it stays false
                        // for the remaining enemies.
                        for (int offset = 1; offset < maxRangeEnemy && isLineAE; ++offset)
                        {
                            for (int side_direction = 0; side_direction < 4 && isLineAE; ++side_direction)
                            {
                                int dx = (side_direction - 1) % 2 * offset;
                                int dy = (side_direction - 2) % 2 * offset;
                                side = mapContainer.GetGrid(new Point(enemyList[i].gridPos.X + dx, enemyList[i].gridPos.Y + dy));
                                if (side == null)
                                {
                                    isLineAE = false;
                                    continue;
                                }
                                if (!side.CanPass)
                                {
                                    isLineAE = false;
                                }
                            }
                        }
                    }
                    for (int x = 0; x < availableTile.Count; ++x)
                    {
                        int tempEnemyIdx = int.MaxValue;
                        if (isLineAE)
                        {
                            // The EnemyAI scores measure a tile against either the enemy cell
                            // (line) or the path (other skills). Only a strictly lower value
                            // replaces the pick, so a later enemy can override an earlier one.
                            tempEnemyIdx = EnemyAI.CalculateScoreWithLineAE(availableTile[x].pos, enemyList[i].gridPos, maxRangeEnemy);
                        }
                        else
                        {
                            tempEnemyIdx = EnemyAI.CalculateScoreAdvPath(availableTile[x].pos,
                                path,
                                maxRangeEnemy);
                        }

                        if (tempEnemyIdx < bestTargetIdx)
                        {
                            bestTargetIdx = tempEnemyIdx;
                            bestMoveTileIdx = x;
                        }
                    }

                }

            }
            // 999 is the starting value. When no path produced a score, the tile nearest the
            // weakest enemy is used if one was found; otherwise moveTo is left as it was.
            if (bestTargetIdx < 999)
            {
                currentNote.moveTo = availableTile[bestMoveTileIdx].pos;
            }
            else if (bestTileIdx >= 0 && bestTileIdx < availableTile.Count)
            {
                // Back to nearest best enemy
                currentNote.moveTo = availableTile[bestTileIdx].pos;
            }
        }

        // With no target only the move is written, and the skill fields are left untouched.
        if (noTarget)
        {
            sc.TurnOffCells();
            Debug.LogWarning("No target!!");
            return;
        }

        currentNote.skillTarget = bestEffectCell;
        currentNote.skillToUseIndex = bestDamageIdx;
    }

    /// <summary>
    /// Move-only variant for units not limited by HP: every usable damaging skill is tried from
    /// every reachable tile, and cells where WillCollide reports a collision are excluded. Here
    /// bestDamageIdx stores the tile index i, not a skill index, and the A* fallback reuses it as a
    /// tile index. Skill fields are not written; the skill choice is left to a planner such as
    /// AttackEnemyByDamage, which reads moveTo.
    /// </summary>
    public static void MoveTowardEnemyByDamage(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();
        MapContainer mapContainer = MapContainer.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;


        bool isAOE = false;
        bool isLineAE = false;
        List<int> attackSkills = new List<int>();
        bool containsShortRangedSkill = false;
        
        Point maxRange = new Point(1, 1);
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Unit.EquipSkill eqS = ego.Skills[i];
            if (!ego.CanSkillCast(eqS.skill.id))
                continue;
            if (!eqS.IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, eqS.skill.id, i))
                continue;
            if (!Skill.UsageDamage(eqS.skill.usage))
                continue;
            
            if (eqS.skill.GetRange().Max == 1)
            {
                containsShortRangedSkill = true;
            }
            attackSkills.Add(i);
        }
        
        if (attackSkills.Count == 0 || attackSkills.Count > ego.Skills.Count)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return;
        }

        // Sorting by approaching speed?
        List<Unit> enemyList = new List<Unit>();

        sc.LightUpCells(ego.gridPos,
           new Point(0, ego.MOV),
           (GameState.Turn)ego.Team,
           ego.GetMoveOptionFlag());

        List<Grid> availableTile = null;

        sc.GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        // Tiles for which WillCollide returns a positive value for ego are dropped, rather than
        // only the cells occupied by another unit.
        availableTile.RemoveAll((g) => { return sc.WillCollide(g.pos, ego) > 0; });

        enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        enemyList.Sort((a, b) =>
        {
            float aHpRate = ((float)a.HP / (float)a.MaxHP);
            float bHpRate = ((float)b.HP / (float)b.MaxHP);
            if (Mathf.Abs(aHpRate - bHpRate) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            return aHpRate.CompareTo(bHpRate);
        });
        
        // Record for return
        Grid backup = mapContainer.GetGrid(ego.gridPos);
        sc.TurnOffCells();
        
        // Goal score
        int bestTileIdx = -1;
        int bestEnemyIndex = int.MaxValue;
        
        // Damage Estimation
        int bestDamageCount = 0;
        int bestDamageIdx = -1;
        
        for (int i = 0; i < availableTile.Count; ++i)
        {
            for (int j = 0; j < attackSkills.Count; ++j)
            {
                List<Grid> tempAvailableTiles = null;
                Skill fitSkill = ego.Skills[attackSkills[j]].skill;

                maxRange = fitSkill.GetRange();
                isAOE = fitSkill.IsAOE;
                isLineAE = (fitSkill.Pattern == Skill.AttackPattern.LineAE);
                if (fitSkill.Pattern == Skill.AttackPattern.BombAE)
                {
                    maxRange.Y += fitSkill.EffectedRange;
                }

                Grid tempGridDest = availableTile[i];
                float tempHeight = MapContainer.GetInstance().GetGridHeight(tempGridDest.pos);

                int totalDamage = 0;

                var unitQueue = GetUnitInSkillRange(ego, tempGridDest.pos, fitSkill);

                if (unitQueue == null || unitQueue.Count <= 0)
                    continue;

                foreach (var pair in unitQueue)
                {
                    if (pair.Value == null)
                        continue;
                    if (fitSkill.Pattern == Skill.AttackPattern.Circle)
                    {
                        foreach (var tU in pair.Value)
                        {
                            if (ego.IsFriendly(tU))
                                continue;

                            if (currentNote.weakestUnit == null)
                            {
                                currentNote.weakestUnit = tU;
                                currentNote.singleTargetSkillIndex = attackSkills[j];
                            }
                            else
                            {
                                bool weakIsTarget = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                bool assailantIsTarget = currentNote.IsTargetUnit(tU);
                                if (weakIsTarget != assailantIsTarget)
                                {
                                    if (assailantIsTarget)
                                    {
                                        currentNote.weakestUnit = tU;
                                        currentNote.singleTargetSkillIndex = attackSkills[j];
                                    }
                                    continue;
                                }

                                float a_hpRate = ((float)currentNote.weakestUnit.HP / (float)currentNote.weakestUnit.MaxHP);
                                float b_hpRate = ((float)tU.HP / (float)tU.MaxHP);
                                if ((Mathf.Abs(a_hpRate - b_hpRate) <= 0.01 && currentNote.weakestUnit.Deffence > tU.Deffence) ||
                                    (Mathf.Abs(a_hpRate - b_hpRate) > 0.01 && a_hpRate > b_hpRate))
                                {
                                    currentNote.weakestUnit = tU;
                                    currentNote.singleTargetSkillIndex = attackSkills[j];
                                }
                            }
                        }
                    }
                    
                    totalDamage = CalculateSkillDamageScore(ego, fitSkill, pair.Value);
                    // There is no tie-break here: every later pair with an equal or higher score
                    // moves the choice to its own tile.
                    if (totalDamage >= bestDamageCount)
                    {
                        bestDamageCount = totalDamage;
                        bestDamageIdx = i;
                    }
                }

                // Find nearest target
                int tempDistance = tempGridDest.pos.ManhattanDistance(enemyList[0].gridPos);
                if (tempDistance < bestEnemyIndex && tempDistance >= maxRange.Min)
                {
                    bestEnemyIndex = tempDistance;
                    bestTileIdx = i;
                }
            }
        }

        sc.TurnOffCells();
        bool noTarget = (bestDamageCount <= 0 && currentNote.weakestUnit == null);

        // Didn't attack unit in this round, just move to nearest tile
        if (!noTarget && bestDamageIdx >= 0 && bestDamageIdx < availableTile.Count)
        {
            currentNote.moveTo = availableTile[bestDamageIdx].pos;
        }
        else
        {
            SpatialAStar<Grid, Grid> a_star = new SpatialAStar<Grid, Grid>(mapContainer.Grids);
            LinkedList<Grid> path = null;
            int bestTargetIdx = 999;

            for (int i = 0; i < enemyList.Count; ++i)
            {
                path = a_star.Search(backup.pos, enemyList[i].gridPos, null, ego);
                if (path != null)
                {
                    int maxRangeEnemy = maxRange.Max;
                    if (containsShortRangedSkill)
                    {
                        maxRangeEnemy = 1;
                        isLineAE = false;
                    }
                    if (isLineAE)
                    {
                        Grid side = null;
                        for (int offset = 1; offset < maxRangeEnemy && isLineAE; ++offset)
                        {
                            for (int side_direction = 0; side_direction < 4 && isLineAE; ++side_direction)
                            {
                                int dx = (side_direction - 1) % 2 * offset;
                                int dy = (side_direction - 2) % 2 * offset;
                                side = mapContainer.GetGrid(new Point(enemyList[i].gridPos.X + dx, enemyList[i].gridPos.Y + dy));
                                if (side == null)
                                {
                                    isLineAE = false;
                                    continue;
                                }
                                if (!side.CanPass)
                                {
                                    isLineAE = false;
                                }
                            }
                        }
                    }
                    for (int x = 0; x < availableTile.Count; ++x)
                    {
                        int tempEnemyIdx = int.MaxValue;
                        if (isLineAE)
                        {
                            tempEnemyIdx = EnemyAI.CalculateScoreWithLineAE(availableTile[x].pos, enemyList[i].gridPos, maxRangeEnemy);
                        }
                        else
                        {
                            tempEnemyIdx = EnemyAI.CalculateScoreAdvPath(availableTile[x].pos,
                                path,
                                maxRangeEnemy);
                        }

                        if (tempEnemyIdx < bestTargetIdx)
                        {
                            bestTargetIdx = tempEnemyIdx;
                            bestDamageIdx = x;
                        }
                    }
                }
            }
            if (bestTargetIdx < 999)
            {
                currentNote.moveTo = availableTile[bestDamageIdx].pos;
            }
            else if (bestTileIdx >= 0 && bestTileIdx < availableTile.Count)
            {
                // Back to nearest best enemy
                currentNote.moveTo = availableTile[bestTileIdx].pos;
            }
        }
    }
    
    /// <summary>
    /// Chooses a skill and target from the planned destination, or from ego's cell when no move is
    /// planned, without moving. Each usable, allowed, non-banned damaging skill is tried through
    /// GetUnitInSkillRange, and the target cell with the highest CalculateSkillDamageScore wins,
    /// with ties going to the stronger skill. Circle targets also update the weakest unit. Run it
    /// after a move planner so moveTo is already set.
    /// </summary>
    public static void AttackEnemyByDamage(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        bool isAOE = false;
        bool isLineAE = false;
        List<int> attackSkills = new List<int>();
        bool containsShortRangedSkill = false;
        
        Point maxRange = new Point(1, 1);
        
        // Sorting by approaching speed?
        List<Unit> enemyList = new List<Unit>();

        enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        enemyList.Sort((a, b) =>
        {
            float aHpRate = ((float)a.HP / (float)a.MaxHP);
            float bHpRate = ((float)b.HP / (float)b.MaxHP);
            if (Mathf.Abs(aHpRate - bHpRate) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            return aHpRate.CompareTo(bHpRate);
        });
        
        // Goal score
        int bestTileIdx = -1;
        int bestEnemyIndex = int.MaxValue;
        
        // Damage Estimation
        int bestDamageIdx = -1;
        // Starts at 0 and is compared with >=, so bestDamageIdx stays -1 only if no pair was
        // scored at all.
        int bestDamageCount = 0;

        Point bestEffectTarget = new Point();

        // The stand position is fixed for all skills; only the skill and the target cell vary.
        Point moveTarget = ego.gridPos;
        if (currentNote.HasMoveTarget())
        {
            moveTarget = currentNote.moveTo;
        }

        List<Grid> tempAvailableTiles = new List<Grid>();
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Skill fitSkill = ego.Skills[i].skill;
            if (!ego.CanSkillCast(fitSkill.id))
                continue;
            if (!ego.Skills[i].IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, ego.Skills[i].skill.id, i))
                continue;
            if (!Skill.UsageDamage(ego.Skills[i].skill.usage))
                continue;
            if (ego.SkillIsBanned(fitSkill))
                continue;

            if (ego.Skills[i].skill.GetRange().Max == 1)
            {
                containsShortRangedSkill = true;
            }

            maxRange = fitSkill.GetRange();
            isAOE = fitSkill.IsAOE;
            isLineAE = (fitSkill.Pattern == Skill.AttackPattern.LineAE);
            if (fitSkill.Pattern == Skill.AttackPattern.BombAE)
            {
                maxRange.Y += fitSkill.EffectedRange;
            }

            float tempHeight = MapContainer.GetInstance().GetGridHeight(moveTarget);

            // Temporary container list
            tempAvailableTiles.Clear();

            int totalDamage = 0;

            var unitQueue = GetUnitInSkillRange(ego, moveTarget, fitSkill);

            if (unitQueue == null || unitQueue.Count <= 0)
                continue;

            foreach (var pair in unitQueue)
            {
                if (pair.Value == null)
                    continue;
                if (fitSkill.Pattern == Skill.AttackPattern.Circle)
                {
                    foreach (var tU in pair.Value)
                    {
                        if (ego.IsFriendly(tU))
                            continue;

                        if (currentNote.weakestUnit == null)
                        {
                            currentNote.weakestUnit = tU;
                            currentNote.singleTargetSkillIndex = i;
                        }
                        else
                        {
                            bool weakIsTarget = currentNote.IsTargetUnit(currentNote.weakestUnit);
                            bool assailantIsTarget = currentNote.IsTargetUnit(tU);
                            if (weakIsTarget != assailantIsTarget)
                            {
                                if (assailantIsTarget)
                                {
                                    currentNote.weakestUnit = tU;
                                    currentNote.singleTargetSkillIndex = i;
                                }
                                continue;
                            }

                            float a_hpRate = ((float)currentNote.weakestUnit.HP / (float)currentNote.weakestUnit.MaxHP);
                            float b_hpRate = ((float)tU.HP / (float)tU.MaxHP);
                            if ((Mathf.Abs(a_hpRate - b_hpRate) <= 0.01 && currentNote.weakestUnit.Deffence > tU.Deffence) ||
                                (Mathf.Abs(a_hpRate - b_hpRate) > 0.01 && a_hpRate > b_hpRate))
                            {
                                currentNote.weakestUnit = tU;
                                currentNote.singleTargetSkillIndex = i;
                            }
                        }
                    }
                }

                totalDamage = CalculateSkillDamageScore(ego, fitSkill, pair.Value);
                if (totalDamage >= bestDamageCount)
                {
                    if (totalDamage == bestDamageCount &&
                        bestDamageIdx == GetStrongerSkillIdx(ego, bestDamageIdx, i))
                        continue;

                    bestDamageIdx = i;
                    bestDamageCount = totalDamage;
                    bestEffectTarget = pair.Key;
                }
            }
        }

        sc.TurnOffCells();
        // With nothing positive and no weakest unit, the note is left without a skill plan.
        bool noTarget = (bestDamageCount <= 0 && currentNote.weakestUnit == null);
        if (noTarget)
        {
            sc.TurnOffCells();
            Debug.LogWarning("No target!!");
            return;
        }

        // If a weakest unit exists but every pair scored below zero, the index written here is -1
        // and the target is a default Point.
        currentNote.skillTarget = bestEffectTarget;
        currentNote.skillToUseIndex = bestDamageIdx;
    }

    #endregion

    /// <summary>
    /// Maps each possible target cell for a cast from userPos to the units the cast would hit
    /// there. Circle gives one entry per reachable occupied cell holding that single unit, with no
    /// usage filtering. BombAE maps each lit cell to the filtered units in its blast, LineAE maps
    /// each adjacent cell to the filtered units along the line, and FlashAE gives a single entry at
    /// userPos. Cells with no units get no entry. TurnOffCells runs after each lighting, so callers
    /// read their own lit cells beforehand.
    /// </summary>
    public static Dictionary<Point, List<Unit>> GetUnitInSkillRange(Unit user, Point userPos, Skill skill)
    {
        SceneController sc = SceneController.GetInstance();

        List<Grid> tempAvailableTiles = new List<Grid>();
        float tempHeight = MapContainer.GetInstance().GetGridHeight(userPos);

        Dictionary<Point, List<Unit>> result = new Dictionary<Point, List<Unit>>();

        switch (skill.Pattern)
        {
            case Skill.AttackPattern.Circle:
                Point range = skill.GetRange();
                if (user.size == 3)
                {
                    // Size 3 casters reach one step further, and cells within their 3x3 body are
                    // skipped below.
                    range.Y += 1;
                }
                sc.LightUpCells(userPos,
                    range,
                    (GameState.Turn)user.Team,
                    skill.GetOptionFlag(),
                    Grid.FXState.SkillCell);

                sc.GetCellsOfState(ref tempAvailableTiles, Grid.FXState.SkillCell);

                sc.TurnOffCells();
                for (int i = 0; i < tempAvailableTiles.Count; ++i)
                {
                    int x = tempAvailableTiles[i].pos.X;
                    int y = tempAvailableTiles[i].pos.Y;
                    if ((user.size == 3))
                    {
                        if ((Mathf.Abs(x - userPos.X) <= 1) && (Mathf.Abs(y - userPos.Y) <= 1))
                        {
                            continue;
                        }
                    }

                    Point tempPos2 = tempAvailableTiles[i].pos;
                    if (skill.IgnoreGeoLimit == false)
                    {
                        if (MapContainer.GetInstance().GetGridHeight(tempPos2) - tempHeight > 0.51f)
                            continue;
                    }

                    Unit u = sc.GetUnit(tempPos2);
                    if (u == null)
                        continue;


                    // A read of the caster at any cell other than userPos is skipped.
                    if (u == user && tempPos2 != userPos)
                        continue;

                    List<Unit> tempUnit = new List<Unit>();

                    tempUnit.Add(u);

                    result.Add(tempPos2, tempUnit);
                }
                break;
            case Skill.AttackPattern.BombAE:
                Point range2 = skill.GetRange();
                if (user.size == 3)
                {
                    range2.Y += 1;
                }
                sc.LightUpCells(userPos,
                    range2,
                    (GameState.Turn)user.Team,
                    skill.GetOptionFlag(),
                    Grid.FXState.SkillCell);

                sc.GetCellsOfState(ref tempAvailableTiles, Grid.FXState.SkillCell);

                sc.TurnOffCells();
                for (int i = 0; i < tempAvailableTiles.Count; ++i)
                {
                    Point tempPos2 = tempAvailableTiles[i].pos;

                    // Each lit cell is a possible blast centre. ego at userPos is counted without
                    // a lookup, as in SkillAOEDamage.
                    var points = GetSkillAOEPosition(skill,
                        userPos,
                        tempPos2);

                    Unit u;
                    List<Unit> units = null;
                    for (int j = 0; j < points.Count; j++)
                    {
                        if (points[j] == userPos)
                        {
                            u = user;
                        }
                        else
                        {
                            u = SceneController.GetInstance().GetUnit(points[j]);
                        }

                        if (u == null)
                            continue;

                        if (u == user && points[j] != userPos)
                            continue;
                        if (u.IsFriendly(user) && !Skill.UsageAlly(skill.usage))
                            continue;
                        if (!u.IsFriendly(user) && !Skill.UsageEnemy(skill.usage))
                            continue;

                        if (units == null)
                        {
                            units = new List<Unit>();
                        }

                        units.Add(u);

                        if (skill.Pattern == Skill.AttackPattern.LineAE && skill.SelfMove != 0)
                            break;
                    }

                    if (units != null)
                    {
                        result.Add(tempPos2, units);
                    }

                }
                break;
            case Skill.AttackPattern.LineAE:
                List<Point> tempList = new List<Point>();

                // Candidate line targets are the cells next to the caster. GetSkillAOEPosition
                // returns null for unresolved or impassable ones and an empty list for diagonal
                // ones, and neither yields an entry.
                if ((user.size == 3))
                {
                    tempList.Add(userPos + new Point(1, 0));
                    tempList.Add(userPos + new Point(1, 1));
                    tempList.Add(userPos + new Point(1, -1));
                    tempList.Add(userPos + new Point(-1, 0));
                    tempList.Add(userPos + new Point(-1, 1));
                    tempList.Add(userPos + new Point(-1, -1));
                    tempList.Add(userPos + new Point(0, 1));
                    tempList.Add(userPos + new Point(1, 1));
                    tempList.Add(userPos + new Point(-1, 1));
                    tempList.Add(userPos + new Point(0, -1));
                    tempList.Add(userPos + new Point(1, -1));
                    tempList.Add(userPos + new Point(-1, -1));
                }
                else
                {
                    tempList.Add(userPos + new Point(1, 0));
                    tempList.Add(userPos + new Point(-1, 0));
                    tempList.Add(userPos + new Point(0, 1));
                    tempList.Add(userPos + new Point(0, -1));
                }

                for (int i = 0; i < tempList.Count; i++)
                {

                    var points = GetSkillAOEPosition(skill,
                        userPos,

                        tempList[i]);

                    if (points == null)
                        continue;

                    Unit u;
                    List<Unit> units = null;
                    for (int j = 0; j < points.Count; j++)
                    {

                        // Units are looked up directly on every line cell. A line skill that moves
                        // the caster keeps only the first unit that passes the filters.
                        u = SceneController.GetInstance().GetUnit(points[j]);

                        if (u == null)
                            continue;

                        if (u == user && points[j] != userPos)
                            continue;
                        if (u.IsFriendly(user) && !Skill.UsageAlly(skill.usage))
                            continue;
                        if (!u.IsFriendly(user) && !Skill.UsageEnemy(skill.usage))
                            continue;

                        if (units == null)
                        {
                            units = new List<Unit>();
                        }

                        units.Add(u);

                        if (skill.SelfMove != 0)
                            break;
                    }

                    if (units != null)
                    {
                        result.Add(tempList[i], units);
                    }
                }
                break;

            case Skill.AttackPattern.FlashAE:
                // FlashAE has a single footprint, the ring around userPos, stored under userPos. A
                // flash skill that moves the caster keeps only its first filtered unit.
                var points2 = GetSkillAOEPosition(skill,
                    userPos,
                    userPos);

                Unit u2;
                List<Unit> units2 = null;
                for (int j = 0; j < points2.Count; j++)
                {

                    if (points2[j] == userPos)
                    {
                        u2 = user;
                    }
                    else
                    {
                        u2 = SceneController.GetInstance().GetUnit(points2[j]);
                    }

                    if (u2 == null)
                        continue;

                    if (u2 == user && points2[j] != userPos)
                        continue;
                    if (u2.IsFriendly(user) && !Skill.UsageAlly(skill.usage))
                        continue;
                    if (!u2.IsFriendly(user) && !Skill.UsageEnemy(skill.usage))
                        continue;

                    if (units2 == null)
                    {
                        units2 = new List<Unit>();
                    }

                    units2.Add(u2);

                    if (skill.SelfMove != 0)
                        break;
                }

                if (units2 != null)
                {
                    result.Add(userPos, units2);
                }

                break;
            default:
                Debug.LogError("!!!!!!!!!!!!!!!!!!!!");
                break;
        }

        return result;
    }

    /// <summary>
    /// Works as both criterion and planner for healers. It collects usable heal skills that do no
    /// damage, clears currentNote, then goes through active friendly units below 90% HP, lowest HP
    /// ratio first. For the first ally that some reachable tile and heal skill can cover, it plans
    /// the tile, target cell and skill with the highest net heal value, counting friendly units as
    /// positive and others as negative. Returns whether a skill target was planned.
    /// </summary>
    public static bool ConditionShouldHeal(Unit ego)
    {
        int healSkill = -1;
        int damageSkill = -1;

        List<int> healSkills = new List<int>();
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Skill fitSkill = ego.Skills[i].skill;
            
            if (!ego.CanSkillCast(fitSkill.id) ||
                !ego.Skills[i].IsAvailable ||
                !AISkillUsageAllowed(ego, fitSkill.id, i) ||
                ego.SkillIsBanned(fitSkill) ||
                Skill.UsageDamage(fitSkill.usage) ||
                !Skill.UsageHeal(fitSkill.usage))
                continue;
            
            healSkills.Add(i);
        }

        if (healSkills.Count == 0)
            return false;

        // The note is wiped here, after the skill check. A false return before this point keeps
        // the earlier plan; a return after it leaves the note as Clear left it, plus any heal plan
        // found.
        currentNote.Clear();
        List<Unit> allyList = new List<Unit>();

        foreach (Unit u in SceneController.GetInstance().Units)
        {
            if (!ego.IsFriendly(u))
                continue;

            if (!u.gameObject.activeSelf)
                continue;

            // An ally at 90% HP or more is skipped: 90/100 is left out, 89/100 is kept.
            if (((float)u.HP / (float)u.MaxHP) >= 0.9f)
                continue;

            allyList.Add(u);
        }

        if (allyList.Count == 0)
            return false;

        allyList.Sort((a, b) =>
        {
            float a_hpRate = ((float)a.HP / (float)a.MaxHP);
            float b_hpRate = ((float)b.HP / (float)b.MaxHP);
            return a_hpRate.CompareTo(b_hpRate);
        });

        SceneController.GetInstance().LightUpCells(ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        List<Grid> availableTile = null;
        SceneController.GetInstance().GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        // availableTile is read once before the loop, so the TurnOffCells calls inside
        // GetUnitInSkillRange do not change it. Occupied tiles are removed from it the first time
        // they are visited and stay removed for later allies.
        for (int i = 0; i < allyList.Count; ++i)
        {
            Point tempPos = allyList[i].gridPos;
            bool isMatch = false;
            // Reset to -1 for each ally, so the first covering option with a net value of 0 or
            // more is accepted.
            int bestDamageCount = -1;
            for (int j = 0; j < availableTile.Count; j++)
            {
                Point tempPos2 = availableTile[j].pos;
                Unit u = SceneController.GetInstance().GetUnit(tempPos2);
                if (u != null && u != ego)
                {
                    availableTile.RemoveAt(j);
                    --j;
                    continue;
                }
                
                for (int k = 0; k < healSkills.Count; k++)
                {
                    Skill sk = ego.Skills[healSkills[k]].skill;
                    var unitQueue = GetUnitInSkillRange(ego, tempPos2, sk);
                    if (unitQueue == null || unitQueue.Count <= 0)
                        continue;
                
                    foreach (var pair in unitQueue)
                    {
                        int healEffect = 0;
                        bool matching = false;
                        foreach (var unit in pair.Value)
                        {
                            int healValue = 0;
                            BattleLogic.BattleInfo Info = null;
                            healValue = BattleLogic.ProbeResultValue(ego,
                                unit, sk,
                                true,
                                out Info);
                            
                            if (unit.IsFriendly(ego))
                                healEffect += healValue;
                            else
                                healEffect -= healValue;
                            
                            if (unit == allyList[i])
                                matching = true;
                        }
                        
                        // A cast must include the ally being served. Among such casts, only a
                        // strictly higher net value replaces the plan written to the note.
                        if (matching && bestDamageCount < healEffect)
                        {
                            isMatch = true;
                            bestDamageCount = healEffect;
                            currentNote.moveTo = tempPos2;
                            currentNote.skillTarget = pair.Key;
                            currentNote.skillToUseIndex = healSkills[k];
                        }
                    }
                }
            }

            if (isMatch)
                break;
        }

        return currentNote.HasSkillTarget();
    }

    #region Attack By Target
    /// <summary>
    /// A criterion for aggressive units that also plans. It picks the destination the same way as
    /// MoveTowardEnemyByDamage, with the tile index kept in bestDamageIdx, then calls
    /// AttackEnemyByDamage to choose the skill from that destination. Returns true only when a
    /// skill target ends up in the note, so the node's result depends on the plan it wrote.
    /// </summary>
    public static bool EnemyInSightByDamage(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        bool isAOE = false;
        bool isLineAE = false;
        List<int> attackSkills = new List<int>();
        bool containsShortRangedSkill = false;
        
        Point maxRange = new Point(1, 1);
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Unit.EquipSkill eqS = ego.Skills[i];
            if (!ego.CanSkillCast(eqS.skill.id))
                continue;
            if (!eqS.IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, eqS.skill.id, i))
                continue;
            if (!Skill.UsageDamage(eqS.skill.usage))
                continue;
            
            if (eqS.skill.GetRange().Max == 1)
            {
                containsShortRangedSkill = true;
            }
            attackSkills.Add(i);
        }
        
        if (attackSkills.Count == 0 || attackSkills.Count > ego.Skills.Count)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return false;
        }

        // Sorting by approaching speed?
        List<Unit> enemyList = new List<Unit>();

        sc.LightUpCells(ego.gridPos,
           new Point(0, ego.MOV),
           (GameState.Turn)ego.Team,
           ego.GetMoveOptionFlag());

        List<Grid> availableTile = null;

        sc.GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        availableTile.RemoveAll((g) => { return sc.WillCollide(g.pos, ego) > 0; });

        enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return false;
        }

        enemyList.Sort((a, b) =>
        {
            float aHpRate = ((float)a.HP / (float)a.MaxHP);
            float bHpRate = ((float)b.HP / (float)b.MaxHP);
            if (Mathf.Abs(aHpRate - bHpRate) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            return aHpRate.CompareTo(bHpRate);
        });
        
        sc.TurnOffCells();
        
        // Goal score
        int bestTileIdx = -1;
        int bestEnemyIndex = int.MaxValue;
        
        // Damage Estimation
        int bestDamageIdx = -1;
        int bestDamageCount = 0;
        
        for (int i = 0; i < availableTile.Count; ++i)
        {
            for (int j = 0; j < attackSkills.Count; ++j)
            {
                List<Grid> tempAvailableTiles = null;
                Skill fitSkill = ego.Skills[attackSkills[j]].skill;

                maxRange = fitSkill.GetRange();
                isAOE = fitSkill.IsAOE;
                isLineAE = (fitSkill.Pattern == Skill.AttackPattern.LineAE);
                if (fitSkill.Pattern == Skill.AttackPattern.BombAE)
                {
                    maxRange.Y += fitSkill.EffectedRange;
                }

                Grid tempGridDest = availableTile[i];
                float tempHeight = MapContainer.GetInstance().GetGridHeight(tempGridDest.pos);

                int totalDamage = 0;

                var unitQueue = GetUnitInSkillRange(ego, tempGridDest.pos, fitSkill);

                if (unitQueue == null || unitQueue.Count <= 0)
                    continue;

                foreach (var pair in unitQueue)
                {
                    if (pair.Value == null)
                        continue;
                    if (fitSkill.Pattern == Skill.AttackPattern.Circle)
                    {
                        foreach (var tU in pair.Value)
                        {
                            if (ego.IsFriendly(tU))
                                continue;

                            if (currentNote.weakestUnit == null)
                            {
                                currentNote.weakestUnit = tU;
                                currentNote.singleTargetSkillIndex = attackSkills[j];
                            }
                            else
                            {
                                bool weakIsTarget = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                bool assailantIsTarget = currentNote.IsTargetUnit(tU);
                                if (weakIsTarget != assailantIsTarget)
                                {
                                    if (assailantIsTarget)
                                    {
                                        currentNote.weakestUnit = tU;
                                        currentNote.singleTargetSkillIndex = attackSkills[j];
                                    }
                                    continue;
                                }

                                float a_hpRate = ((float)currentNote.weakestUnit.HP / (float)currentNote.weakestUnit.MaxHP);
                                float b_hpRate = ((float)tU.HP / (float)tU.MaxHP);
                                if ((Mathf.Abs(a_hpRate - b_hpRate) <= 0.01 && currentNote.weakestUnit.Deffence > tU.Deffence) ||
                                    (Mathf.Abs(a_hpRate - b_hpRate) > 0.01 && a_hpRate > b_hpRate))
                                {
                                    currentNote.weakestUnit = tU;
                                    currentNote.singleTargetSkillIndex = attackSkills[j];
                                }
                            }
                        }
                    }
                    
                    totalDamage = CalculateSkillDamageScore(ego, fitSkill, pair.Value);
                    // As in MoveTowardEnemyByDamage, bestDamageIdx here is a tile index, and ties
                    // move the choice to the later tile.
                    if (totalDamage >= bestDamageCount)
                    {
                        bestDamageCount = totalDamage;
                        bestDamageIdx = i;
                    }
                }

                // Find nearest target
                int tempDistance = tempGridDest.pos.ManhattanDistance(enemyList[0].gridPos);
                if (tempDistance < bestEnemyIndex && tempDistance >= maxRange.Min)
                {
                    bestEnemyIndex = tempDistance;
                    bestTileIdx = i;
                }
            }
        }

        sc.TurnOffCells();
        
        bool noTarget = (bestDamageCount <= 0 && currentNote.weakestUnit == null);
        
        // moveTo is set only when a target was found. Otherwise AttackEnemyByDamage plans from
        // whatever move is already in the note, or from ego's cell.
        if (!noTarget && bestDamageIdx >= 0 && bestDamageIdx < availableTile.Count)
        {
            currentNote.moveTo = availableTile[bestDamageIdx].pos;
        }
        
        AttackEnemyByDamage(ego);
        return currentNote.HasSkillTarget();
    }

    /// <summary>
    /// A criterion that chooses one attack skill, finds the reachable tile from which that skill
    /// reaches the most promising enemy, sets moveTo there, and lets AttackEnemyByDamage pick the
    /// actual cast. Returns whether a skill target was planned.
    /// </summary>
    public static bool EnemyInSight(Unit ego)
    {
        SceneController sc = SceneController.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        bool isAOE = false;
        int attackSkill = -1;
        bool containsShortRangedSkill = false;
        
        Point maxRange = new Point(1, 1);
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Unit.EquipSkill eqS = ego.Skills[i];
            if (!ego.CanSkillCast(eqS.skill.id))
                continue;
            if (!eqS.IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, eqS.skill.id, i))
                continue;
            if (!Skill.UsageDamage(eqS.skill.usage))
                continue;
            
            Point skRange = eqS.skill.GetRange();
            if (skRange.Max == 1)
            {
                containsShortRangedSkill = true;
            }

            // Skill choice: the first usable damaging skill, replaced by any later one that
            // ignores terrain or is AoE. The scan stops at the first skill that is both.
            if (attackSkill == -1 || eqS.skill.IgnoreGeoLimit || eqS.skill.IsAOE)
            {
                attackSkill = i;
                maxRange = eqS.skill.GetRange();
            }

            if (eqS.skill.IgnoreGeoLimit && eqS.skill.IsAOE)
                break;
        }

        if (attackSkill < 0 || attackSkill >= ego.Skills.Count)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return false;
        }
        
        // The note is cleared only once a skill has been found; when there is none, only the move
        // is cleared.
        currentNote.Clear();
        
        // Sorting by approaching speed?
        List<Unit> enemyList = new List<Unit>();

        sc.LightUpCells(ego.gridPos,
           new Point(0, ego.MOV),
           (GameState.Turn)ego.Team,
           ego.GetMoveOptionFlag());

        List<Grid> availableTile = null;

        sc.GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        availableTile.RemoveAll((g) =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });

        enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return false;
        }

        enemyList.Sort((a, b) =>
        {
            float aHpRate = ((float)a.HP / (float)a.MaxHP);
            float bHpRate = ((float)b.HP / (float)b.MaxHP);
            if (Mathf.Abs(aHpRate - bHpRate) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            return aHpRate.CompareTo(bHpRate);
        });
        
        sc.TurnOffCells();
        
        // Goal score
        int bestTileIdx = -1;
        int bestDamageCount = 0;
        
        List<Grid> tempAvailableTiles = null;
        Skill fitSkill = ego.Skills[attackSkill].skill;

        isAOE = fitSkill.IsAOE;
        
        if (fitSkill.Pattern == Skill.AttackPattern.BombAE)
        {
            maxRange.Y += fitSkill.EffectedRange;
        }

        for (int i = 0; i < availableTile.Count; ++i)
        {
            Grid tempGridDest = availableTile[i];
            Unit tempUnit = null;
            
            sc.TurnOffCells();
            // The board is relit from each candidate tile with the chosen skill's range and option
            // flag, which shows which units the skill can reach from there.
            sc.LightUpCells(tempGridDest.pos,
                maxRange,
                (GameState.Turn)ego.Team,
                fitSkill.GetOptionFlag(),
                Grid.FXState.SkillCell);
            
            sc.GetCellsOfState(ref tempAvailableTiles, Grid.FXState.SkillCell);
            
            int score = 0;
            
            // Per-tile score: for an AoE skill, the count of non-friendly units in the lit range;
            // otherwise the best rank among them, where rank is enemyList.Count minus the unit's
            // index in the weakest-first list. With 3 enemies, reaching the weakest gives 3, and
            // reaching only the strongest gives 1.
            tempAvailableTiles.ForEach((g) =>
            {
                tempUnit = sc.GetUnit(g.pos);
                if (tempUnit == null)
                    return;
                if (ego.IsFriendly(tempUnit))
                    return;
                
                if (isAOE)
                {
                    ++score;
                    return;
                }
                
                int deduct = enemyList.FindIndex((tempU2) =>
                {
                    return tempUnit == tempU2;
                });

                if (score < enemyList.Count - deduct)
                    score = enemyList.Count - deduct;
            });

            // Only a strictly higher score wins, so the first tile keeps a tie and a tile scoring
            // 0 is never chosen. With no winner, moveTo is left as it was after the Clear above.
            if (score > bestDamageCount)
            {
                bestTileIdx = i;
                bestDamageCount = score;
            }
        }

        sc.TurnOffCells();
        
        if (bestTileIdx >= 0 && bestTileIdx < availableTile.Count)
        {
            currentNote.moveTo = availableTile[bestTileIdx].pos;
        }
        
        AttackEnemyByDamage(ego);
        return currentNote.HasSkillTarget();
    }
    #endregion
    /// <summary>
    /// Re-rolls aiType when the unit allows random AI. Random.Range with int bounds excludes the
    /// upper bound, so the roll is 0..AITypeCount-1 (0 to 6) and ForAutoPlay is never drawn.
    /// </summary>
    public static void AIRandom(Unit ego)
    {
        if (ego.GetAIRandom())
        {
            ego.aiType = (AIType)Random.Range(0, AITypeCount);
        }
    }

    /// <summary>
    /// AI behaviours that the decision tree branches on. Values 0 to 6 are the ones AIRandom can
    /// roll; ForAutoPlay stands apart at 99.
    /// </summary>
    public enum AIType
    {
        Aggresive = 0,
        Passive = 1,
        Driven = 2,   // Go for the head
        HealerAttack = 3,
        HealerDefense = 4,
        SkillByHPRate = 5,
        EscapeCombo = 6,

        ForAutoPlay = 99
    }

    /// <summary>
    /// Plans a song cast with the first song skill, if that skill can be used and no song cast by a
    /// unit friendly to ego is under way. The target is the first globally lit skill cell holding a
    /// unit, in the order GetCellsOfState returns them. With no such cell, the skill part of the
    /// note is cleared. The move is not changed.
    /// </summary>
    public static void StartSinging(Unit ego)
    {
        int targetIndex = ego.Skills.FindIndex((es) => { return es.skill.IsSong; });
        if (targetIndex < 0)
            return;
        
        if (!ego.CanSkillCast(ego.Skills[targetIndex].skill.id) ||
            !ego.Skills[targetIndex].IsAvailable ||
            !AISkillUsageAllowed(ego, ego.Skills[targetIndex].skill.id, targetIndex) ||
            ego.SkillIsBanned(ego.Skills[targetIndex].skill))
        {
            return;
        }
        
        SceneController sc = SceneController.GetInstance();
        if (sc.AliveTactics.isSinging &&
            sc.AliveTactics.UseUnit != null && 
            ego.IsFriendly(sc.AliveTactics.UseUnit))
        {
            return;
        }

        List<Grid> moveTile = null;
        Skill fitSkill = ego.Skills[targetIndex].skill;
        currentNote.skillToUseIndex = targetIndex;
        sc.LightUpGlobalCells(fitSkill.usage, ego, Grid.FXState.SkillCell);
        sc.GetCellsOfState(ref moveTile, Grid.FXState.SkillCell);
        Grid furthestUnitGrid = moveTile.Find((g) =>
        {
            return sc.GetUnit(g.pos) != null;
        });

        if (furthestUnitGrid == null)
        {
            // Reset
            currentNote.ClearSkill();
            return;
        }
        currentNote.skillTarget = furthestUnitGrid.pos;
    }
    
    /// <summary>
    /// Moves driven units toward quest goals in currentNote: its target cells, plus empty valid
    /// cells within attack range of each active target unit. Only moveTo is written. The range
    /// comes from usable damaging non-line skills, or from a single line skill when there are none,
    /// in which case candidate cells must share a row or column with the target.
    /// </summary>
    public static void MoveTowardGoal(Unit ego)
    {
        // With nothing to aim for, the note is left untouched, including any earlier move.
        if (currentNote.targetCells.Count == 0 && currentNote.targetUnits.Count == 0)
            return;
        
        currentNote.ClearMove();

        // Find skill range
        bool lineAE = false;
        int longestLoc = -1;
        int minRange = 9999;
        for (int i = 0; i < ego.Skills.Count; ++i)
        {
            Skill s = ego.Skills[i].skill;
            if (!ego.CanSkillCast(s.id))
                continue;
            if (!ego.Skills[i].IsAvailable)
                continue;
            if (!AISkillUsageAllowed(ego, s.id, i))
                continue;
            if (ego.SkillIsBanned(s))
                continue;
            if (s.Pattern == Skill.AttackPattern.LineAE)
                continue;
            if (!Skill.UsageDamage(s.usage))
                continue;
            
            minRange = Mathf.Min(s.Range, minRange);
            longestLoc = Mathf.Max(s.Range, longestLoc);
        }

        // No non-line skill qualified, so the first LineAE skill found is tried, and its Range is
        // used for both bounds.
        if (minRange >= 9999)
        {
            Unit.EquipSkill targetts = null;
            
            int tempLineAEIndex = ego.Skills.FindIndex((eqsk) => { return eqsk.skill.Pattern == Skill.AttackPattern.LineAE; });
            if (tempLineAEIndex >= 0)
            {
                targetts = ego.Skills[tempLineAEIndex];
            }
            if (targetts != null && 
                targetts.IsAvailable &&
                AISkillUsageAllowed(ego, targetts.skill.id, tempLineAEIndex) &&
                !ego.SkillIsBanned(targetts.skill) &&
                Skill.UsageDamage(targetts.skill.usage))
            {
                lineAE = true;
                minRange = targetts.skill.Range;
                longestLoc = targetts.skill.Range;
            }
        }

        SceneController.GetInstance().gameState.CurrentAction = GameState.Actions.Move;
        
        if (currentNote.targetUnits.Count > 0)
        {
            // Target units are sorted by HP ascending, truncated to int. Candidate cells around
            // the lowest-HP target come right after the fixed target cells.
            currentNote.targetUnits.Sort((a, b) =>
            {
                int aHP = (int)a.HP;
                int bHP = (int)b.HP;
                return aHP.CompareTo(bHP);
            });
        }
        
        List<Point> tempList = new List<Point>(currentNote.targetCells);
        int itpMark = tempList.Count;
        
        // Temp calc
        if (currentNote.targetUnits.Count != 0)
        {
            for (int i = 0; i < currentNote.targetUnits.Count; ++i)
            {
                if (!currentNote.targetUnits[i].gameObject.activeSelf)
                    continue;
                Point tryPos = currentNote.targetUnits[i].gridPos;
                // Raw positions around the target come from EnemyAI.GetRawPosInRange, given the
                // longest and shortest ranges. Invalid, occupied and, for line skills, off-axis
                // ones are filtered below.
                var posList = EnemyAI.GetRawPosInRange(tryPos, longestLoc, minRange);
                if (posList == null)
                    continue;
                foreach (var tempPos in posList)
                {
                    if (!MapContainer.GetInstance().IsValidGridPos(tempPos))
                        continue;
                    if (SceneController.GetInstance().GetUnit(tempPos) != null)
                        continue;
                    if (lineAE && (tempPos.X != tryPos.X && tempPos.Y != tryPos.Y))
                        continue;
                    tempList.Add(tempPos);
                }
            }
        }
        
        SpatialAStar<Grid, Grid> a_star = new SpatialAStar<Grid, Grid>(MapContainer.GetInstance().Grids);
        
        SceneController.GetInstance().LightUpCells(ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        List<Grid> availableTile = null;

        SceneController.GetInstance().GetCellsOfState(ref availableTile, Grid.FXState.MoveCell);
        // ego's own cell is put first, so staying put is considered and wins ties, since only a
        // strictly lower score replaces the pick.
        availableTile.Insert(0, MapContainer.GetInstance().Grids[ego.gridPos.X, ego.gridPos.Y]);
        
        // Prevent out because no targetcell, use invalid pos then
        Point targetPos = new Point(Point.Invalid, Point.Invalid);
        // Temp calc
        for (int i = 0; i < tempList.Count; ++i)
        {
            // Search for path (ignore obstacles)
            Point tryPos = tempList[i];
            LinkedList<Grid> currentPath = a_star.Search(ego.gridPos, tryPos, null, null);
            if (currentPath == null)
                continue;
            // Each candidate with a path restarts the search and overwrites targetPos. The final
            // destination therefore comes from the last reachable candidate in tempList, not from
            // the best over all candidates.
            targetPos = tryPos;
            
            // Find nearest possible position
            int currentIdx = 9999;
            foreach(Grid gd in availableTile)
            {
                Unit tempU = SceneController.GetInstance().GetUnit(gd.pos);
                if (tempU != null && tempU != ego)
                    continue;
                int enemyIdx = EnemyAI.CalculateScoreAdvPath(gd.pos, currentPath, 0);
                if (enemyIdx < currentIdx)
                {
                    currentIdx = enemyIdx;
                    targetPos = new Point(gd.pos);
                }
            }
        }

        // If no candidate had a path, the tile that CalculateScoreAdv scores lowest toward
        // tempList[0] is used. With an empty list, targetPos stays invalid.
        if (!targetPos.IsValid() && tempList.Count > 0)
        {
            int currentIdx = 9999;
            foreach (Grid gd in availableTile)
            {
                Unit tempU = SceneController.GetInstance().GetUnit(gd.pos);
                if (tempU != null && tempU != ego)
                    continue;
                int enemyIdx = EnemyAI.CalculateScoreAdv(gd.pos, tempList[0], 0);
                if (enemyIdx < currentIdx)
                {
                    targetPos = gd.pos;
                    currentIdx = enemyIdx;
                }
            }
        }
        
        currentNote.moveTo.Assign(targetPos);
    }
    #endregion
    #region aiDecisionTree

    /// <summary>
    /// Builds the decision tree for every AI type and stores it in TestAI. It also creates
    /// currentNote and its target lists if they are missing, and empties the target lists of the
    /// three faction notes, so SetupAITargets must be called afterwards. Condition nodes test
    /// aiType or run planners that return bool. Action nodes pair an always-true criterion with a
    /// planner. Nearly every path ends at NodeAIRandom, which may re-roll aiType.
    /// </summary>
    public static void SetupAIs()
    {
        DecisionTree aiTest = new DecisionTree();
        if (currentNote == null)
        {
            currentNote = new AINoteToSelf();
        }
        if (currentNote.targetUnits == null)
        {
            currentNote.targetUnits = new List<Unit>();
        }
        if (currentNote.targetCells == null)
        {
            currentNote.targetCells = new List<Point>();
        }

        // Despite its name, this is true when the unit has no skills. The root node uses it to
        // send units without skills straight to NodeAIRandom.
        EvaluationDelegate conditionHasSkill = delegate (Unit ego) {
            return ego.Skills.Count == 0;
        };

        EvaluationDelegate conditionIsRandom = delegate (Unit ego) {
            return ego.GetAIRandom();
        };

        EvaluationDelegate conditionIsAggresive = delegate (Unit ego) {
            return (ego.aiType == AIType.Aggresive);
        };
        EvaluationDelegate conditionIsPassive = delegate (Unit ego) {
            return (ego.aiType == AIType.Passive);
        };
        EvaluationDelegate conditionIsDriven = delegate (Unit ego) {
            return (ego.aiType == AIType.Driven);
        };
        EvaluationDelegate conditionIsEscapeCombo = delegate (Unit ego) {
            return (ego.aiType == AIType.EscapeCombo);
        };
        EvaluationDelegate conditionIsSkillByHpRate = delegate (Unit ego) {
            return (ego.aiType == AIType.SkillByHPRate);
        };
        EvaluationDelegate conditionIsHealer = delegate (Unit ego) {
            return (ego.aiType == AIType.HealerAttack || ego.aiType == AIType.HealerDefense);
        };
        EvaluationDelegate conditionIsHealerDefense = delegate (Unit ego) {
            return (ego.aiType == AIType.HealerDefense);
        };
        EvaluationDelegate conditionIsForAutoPlay = delegate (Unit ego) {
            return (ego.aiType == AIType.ForAutoPlay);
        };

        enemyNote.targetUnits.Clear();
        enemyNote.targetCells.Clear();

        allyNote.targetUnits.Clear();
        allyNote.targetCells.Clear();

        neutralNote.targetUnits.Clear();
        neutralNote.targetCells.Clear();

        DecisionTreeNode NodeAIRandom;
        NodeAIRandom = new DecisionTreeNode();
        // Shared end node: its criterion is whether the unit allows random AI, and its action
        // re-rolls aiType.
        NodeAIRandom.criterion = conditionIsRandom;
        NodeAIRandom.action = new ActionDelegate(AIRandom);
        NodeAIRandom.debugComment = "aiRandom";

        DecisionTreeNode NodeIsAggresive;
        NodeIsAggresive = new DecisionTreeNode();
        NodeIsAggresive.criterion = conditionIsAggresive;
        NodeIsAggresive.debugComment = "conditionIsAggresive";

        DecisionTreeNode NodeIsSkillHPRate;
        NodeIsSkillHPRate = new DecisionTreeNode();
        NodeIsSkillHPRate.criterion = conditionIsSkillByHpRate;
        NodeIsSkillHPRate.debugComment = "conditionIsSkillByHpRate";

        DecisionTreeNode NodeIsForAutoPlay;
        NodeIsForAutoPlay = new DecisionTreeNode();
        NodeIsForAutoPlay.criterion = conditionIsForAutoPlay;
        NodeIsForAutoPlay.debugComment = "conditionIsForAutoPlay";


        DecisionTreeNode NodeShouldSummon;
        DecisionTreeNode NodeSummonMinion;

        NodeShouldSummon = new DecisionTreeNode();
        NodeShouldSummon.criterion = new EvaluationDelegate(ConditionShouldSummon);
        NodeShouldSummon.debugComment = "ConditionShouldSummon";

        NodeSummonMinion = new DecisionTreeNode();
        // An always-true criterion turns a node into a plain action step.
        NodeSummonMinion.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        NodeSummonMinion.action = new ActionDelegate(SummonMinion);
        NodeSummonMinion.debugComment = "SummonMinion";


        /// SUBTREE

        NodeShouldSummon.SetNode(NodeSummonMinion, true);
        // Passive subtree: SummonMinion on the true side of ConditionShouldSummon. On the false
        // side comes EnemyInSightByDamage, which both tests and plans, with StartSinging on its
        // false side.
        NodeSummonMinion.SetNode(NodeAIRandom, true);

        var tempNode = new DecisionTreeNode();

        tempNode.criterion = new EvaluationDelegate(EnemyInSightByDamage);
        tempNode.debugComment = "EnemyInSightByDamage";
        NodeShouldSummon.SetNode(tempNode, false);
        tempNode.SetNode(NodeAIRandom, true);


        var tempNode2 = new DecisionTreeNode();

        tempNode2.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        tempNode2.action = new ActionDelegate(StartSinging);
        tempNode2.debugComment = "StartSinging";
        tempNode.SetNode(tempNode2, false);
        tempNode2.SetNode(NodeAIRandom, true);

        // NodeByPassHp carries MoveTowardEnemyByDamage as its action. It leads to SummonMinion on
        // the true side of ConditionShouldSummon and to AttackEnemyByDamage on the false side. It
        // is attached both under NodeIsAggresive and under the false side of the healer-defense
        // check.
        var NodeByPassHp = new DecisionTreeNode();

        NodeByPassHp.criterion = new EvaluationDelegate(ConditionShouldSummon);
        NodeByPassHp.action = new ActionDelegate(MoveTowardEnemyByDamage);
        NodeByPassHp.debugComment = "MoveTowardEnemyByDamage";

        tempNode = new DecisionTreeNode();
        tempNode.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        tempNode.action = new ActionDelegate(AttackEnemyByDamage);
        tempNode.debugComment = "AttackEnemyByDamage";
        NodeByPassHp.SetNode(tempNode, false);
        tempNode.SetNode(NodeAIRandom, true);

        tempNode = new DecisionTreeNode();
        tempNode.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        tempNode.action = new ActionDelegate(SummonMinion);
        tempNode.debugComment = "SummonMinion";
        NodeByPassHp.SetNode(tempNode, true);
        tempNode.SetNode(NodeAIRandom, true);

        // Used for ForAutoPlay units: EnemyInSightByDamage first. If that plans nothing, the chain
        // tries a summon, then a heal, then MoveTowardEnemyByDamage.
        var Node_Aggresive_EnemyInSight = new DecisionTreeNode();

        Node_Aggresive_EnemyInSight.criterion = new EvaluationDelegate(EnemyInSightByDamage);
        Node_Aggresive_EnemyInSight.debugComment = "EnemyInSightByDamage";
        Node_Aggresive_EnemyInSight.SetNode(NodeAIRandom, true);

        tempNode = new DecisionTreeNode();
        tempNode.criterion = new EvaluationDelegate(ConditionShouldSummon);
        tempNode.debugComment = "ConditionShouldSummon";
        Node_Aggresive_EnemyInSight.SetNode(tempNode, false);

        tempNode2 = new DecisionTreeNode();
        tempNode2.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        tempNode2.action = new ActionDelegate(SummonMinion);
        tempNode2.debugComment = "SummonMinion";
        tempNode.SetNode(tempNode2, true);
        tempNode2.SetNode(NodeAIRandom, true);

        var Node_Healer_ShouldAttack = new DecisionTreeNode();

        Node_Healer_ShouldAttack.criterion = new EvaluationDelegate(ConditionShouldHeal);
        Node_Healer_ShouldAttack.debugComment = "ConditionShouldHeal";
        tempNode.SetNode(Node_Healer_ShouldAttack, false);
        Node_Healer_ShouldAttack.SetNode(NodeAIRandom, true);

        var Node_Healer_MoveTowardEnemy = new DecisionTreeNode();
        Node_Healer_MoveTowardEnemy.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_Healer_MoveTowardEnemy.action = new ActionDelegate(MoveTowardEnemyByDamage);
        Node_Healer_MoveTowardEnemy.debugComment = "MoveTowardEnemyByDamage";
        Node_Healer_ShouldAttack.SetNode(Node_Healer_MoveTowardEnemy, false);
        Node_Healer_MoveTowardEnemy.SetNode(NodeAIRandom, true);

        // SkillByHPRate units: this node has ConditionShouldSummon as its criterion and
        // MoveTowardEnemyByHPRate as its action. The true side leads to a summon step, the false
        // side straight to NodeAIRandom.
        var Node_WillHeal_HPRate = new DecisionTreeNode();
        Node_WillHeal_HPRate.criterion = new EvaluationDelegate(ConditionShouldSummon);
        Node_WillHeal_HPRate.action = new ActionDelegate(MoveTowardEnemyByHPRate);
        Node_WillHeal_HPRate.debugComment = "MoveTowardEnemyByHPRate";
        Node_WillHeal_HPRate.SetNode(NodeAIRandom, false);

        var Node_SummonByHPRate = new DecisionTreeNode();
        Node_SummonByHPRate.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_SummonByHPRate.action = new ActionDelegate(SummonMinion);
        Node_SummonByHPRate.debugComment = "Summon minionByHPRate";
        Node_WillHeal_HPRate.SetNode(Node_SummonByHPRate, true);
        Node_SummonByHPRate.SetNode(NodeAIRandom, true);

        // Driven units: MoveTowardGoal, followed by AttackEnemyByDamage from the goal-ward tile.
        var Node_Driven_MoveToGoal = new DecisionTreeNode();
        Node_Driven_MoveToGoal.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_Driven_MoveToGoal.action = new ActionDelegate(MoveTowardGoal);
        Node_Driven_MoveToGoal.debugComment = "MoveTowardGoal";

        var Node_Driven_AttackEnemy = new DecisionTreeNode();
        Node_Driven_AttackEnemy.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_Driven_AttackEnemy.action = new ActionDelegate(AttackEnemyByDamage);
        Node_Driven_AttackEnemy.debugComment = "AttackEnemyByDamage";
        Node_Driven_MoveToGoal.SetNode(Node_Driven_AttackEnemy, true);
        Node_Driven_AttackEnemy.SetNode(NodeAIRandom, true);

        // EscapeCombo units: when a summon is possible, MoveToEscapeCombo then SummonMinion;
        // otherwise AttackToEscapeCombo, which plans both move and attack.
        var Node_EscapeCombo_WillSummon = new DecisionTreeNode();
        Node_EscapeCombo_WillSummon.criterion = new EvaluationDelegate(ConditionShouldSummon);
        Node_EscapeCombo_WillSummon.debugComment = "MoveToEscapeCombo-ConditionShouldSummon";

        var Node_EscapeCombo_Move = new DecisionTreeNode();
        Node_EscapeCombo_Move.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_EscapeCombo_Move.action = new ActionDelegate(MoveToEscapeCombo);
        Node_EscapeCombo_Move.debugComment = "MoveToEscapeCombo";
        Node_EscapeCombo_WillSummon.SetNode(Node_EscapeCombo_Move, true);

        var Node_EscapeCombo_WillSummon2 = new DecisionTreeNode();
        Node_EscapeCombo_WillSummon2.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_EscapeCombo_WillSummon2.action = new ActionDelegate(SummonMinion);
        Node_EscapeCombo_WillSummon2.debugComment = "SummonMinion";
        Node_EscapeCombo_Move.SetNode(Node_EscapeCombo_WillSummon2, true);
        Node_EscapeCombo_WillSummon2.SetNode(NodeAIRandom, true);

        var Node_EscapeCombo_AttackEnemy = new DecisionTreeNode();
        Node_EscapeCombo_AttackEnemy.criterion = new EvaluationDelegate(delegate (Unit a) { return true; });
        Node_EscapeCombo_AttackEnemy.action = new ActionDelegate(AttackToEscapeCombo);
        Node_EscapeCombo_AttackEnemy.debugComment = "AttackToEscapeCombo";
        Node_EscapeCombo_WillSummon.SetNode(Node_EscapeCombo_AttackEnemy, false);
        Node_EscapeCombo_AttackEnemy.SetNode(NodeAIRandom, true);

        tempNode2 = new DecisionTreeNode();
        tempNode2.criterion = conditionHasSkill;
        tempNode2.debugComment = "conditionEndIfNoSkill";
        // Root. Following the false sides, the checks run: no skills, SkillByHPRate, Passive,
        // healer, Aggresive, Driven, EscapeCombo, ForAutoPlay. A unit that matches none of them
        // ends at NodeAIRandom.
        aiTest.AttachNode(tempNode2, null, true);
        aiTest.AttachNode(NodeAIRandom, tempNode2, true);
        aiTest.AttachNode(NodeIsSkillHPRate, tempNode2, false);
        aiTest.AttachNode(Node_WillHeal_HPRate, NodeIsSkillHPRate, true);

        tempNode = new DecisionTreeNode();
        tempNode.criterion = conditionIsPassive;
        tempNode.debugComment = "conditionIsPassive";
        aiTest.AttachNode(tempNode, NodeIsSkillHPRate, false);

        aiTest.AttachNode(NodeShouldSummon, tempNode, true);

        tempNode2 = new DecisionTreeNode();
        tempNode2.criterion = conditionIsHealer;
        tempNode2.debugComment = "conditionIsHealer";
        aiTest.AttachNode(tempNode2, tempNode, false);
        aiTest.AttachNode(NodeIsAggresive, tempNode2, false);

        // Healer subtree: a true ConditionShouldHeal, which has already written the heal plan,
        // goes straight to NodeAIRandom. Otherwise HealerDefense units go to the summon and
        // passive subtree, and HealerAttack units go to NodeByPassHp.
        tempNode = new DecisionTreeNode();
        tempNode.criterion = new EvaluationDelegate(ConditionShouldHeal);
        tempNode.debugComment = "ConditionShouldHeal";
        aiTest.AttachNode(tempNode, tempNode2, true);
        aiTest.AttachNode(NodeAIRandom, tempNode, true);

        tempNode2 = new DecisionTreeNode();
        tempNode2.criterion = conditionIsHealerDefense;
        tempNode2.debugComment = "conditionIsHealerDefense";
        aiTest.AttachNode(tempNode2, tempNode, false);
        aiTest.AttachNode(NodeByPassHp, tempNode2, false);

        aiTest.AttachNode(NodeShouldSummon, tempNode2, true);

        /// End Healer Sub-Tree
        tempNode = new DecisionTreeNode();
        tempNode.criterion = conditionIsDriven;
        tempNode.debugComment = "conditionIsDriven";
        aiTest.AttachNode(tempNode, NodeIsAggresive, false);

        aiTest.AttachNode(Node_Driven_MoveToGoal, tempNode, true);

        tempNode2 = new DecisionTreeNode();
        tempNode2.criterion = conditionIsEscapeCombo;
        tempNode2.debugComment = "conditionIsEscapeCombo";
        aiTest.AttachNode(tempNode2, tempNode, false);

        aiTest.AttachNode(Node_EscapeCombo_WillSummon, tempNode2, true);
        aiTest.AttachNode(NodeIsForAutoPlay, tempNode2, false);
        aiTest.AttachNode(Node_Aggresive_EnemyInSight, NodeIsForAutoPlay, true);
        aiTest.AttachNode(NodeAIRandom, NodeIsForAutoPlay, false);

        aiTest.AttachNode(NodeByPassHp, NodeIsAggresive, true);



        TestAI = aiTest;
    }

    /// <summary>
    /// Fills the faction notes from quest conditions, reading each condition's list in pairs.
    /// DefendSpot and OccupySpot pairs are x,y cells for enemyNote and allyNote respectively.
    /// DefendVIP and Assassinate take the unit ID at each even index, skip the odd entry, and add
    /// found units to enemyNote or allyNote. For example, a DefendSpot list 3,4,7,1 adds cells
    /// (3,4) and (7,1). Units not found by ID are skipped. Entries are appended without clearing;
    /// SetupAIs does the clearing.
    /// </summary>
    public static void SetupAITargets()
    {
        QuestCondition temp = SceneController.GetInstance().questConditions;
        if (temp == null)
        {
            Debug.LogError("Please setup quest conditions before calling SetupAIs");
            return;
        }
        else
        {
            for (int i = 0; i < temp.conditionCount; ++i)
            {
                if (temp.conditionTypes[i] == QuestConditionType.DefendSpot)
                {
                    for (int j = 0; j < temp.conditions[i].Count; j += 2)
                    {
                        enemyNote.targetCells.Add(new Point(temp.conditions[i][j], temp.conditions[i][j + 1]));
                    }
                }
                else if (temp.conditionTypes[i] == QuestConditionType.DefendVIP)
                {
                    for (int j = 0; j < temp.conditions[i].Count; j += 2)
                    {
                        int unitID = temp.conditions[i][j];
                        Unit tempU = SceneController.GetInstance().GetUnitWithID(unitID);
                        if (tempU != null)
                        {
                            enemyNote.targetUnits.Add(tempU);
                        }
                    }
                }
                else if (temp.conditionTypes[i] == QuestConditionType.Assassinate)
                {
                    for (int j = 0; j < temp.conditions[i].Count; j += 2)
                    {
                        int unitID = temp.conditions[i][j];
                        Unit tempU = SceneController.GetInstance().GetUnitWithID(unitID);
                        if (tempU != null)
                        {
                            allyNote.targetUnits.Add(tempU);
                        }
                    }
                }
                else if (temp.conditionTypes[i] == QuestConditionType.OccupySpot)
                {
                    for (int j = 0; j < temp.conditions[i].Count; j += 2)
                    {
                        allyNote.targetCells.Add(new Point(temp.conditions[i][j], temp.conditions[i][j + 1]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Number of AI types AIRandom rolls from, matching the seven enum values 0 to 6.
    /// </summary>
    private static int AITypeCount = 7;

    public System.Collections.Generic.List<DecisionTree> AIs = new System.Collections.Generic.List<DecisionTree>();

    /// <summary>
    /// Goal notes for each side, filled by SetupAITargets: enemyNote gets cells and units to
    /// defend, and allyNote gets units to assassinate and cells to occupy. neutralNote is emptied
    /// by SetupAIs and not filled in this class.
    /// </summary>
    public static AINoteToSelf enemyNote = new AINoteToSelf();
    public static AINoteToSelf allyNote = new AINoteToSelf();
    public static AINoteToSelf neutralNote = new AINoteToSelf();

    /// <summary>
    /// The note that every planner and ExecuteThought read and write, null until SetupAIs creates
    /// it. It is shared across units, so leftovers from a planner, such as weakestUnit, persist
    /// until something clears them.
    /// </summary>
    public static AINoteToSelf currentNote = null;
    #endregion
}
