using System.Collections.Generic;

/// <summary>
/// A stage's win and lose conditions: for each its type and its values in pairs (x, y for a cell;
/// a unit id and an unused value for a unit).
/// </summary>
public class QuestCondition {
	public List<QuestConditionType> conditionTypes = new List<QuestConditionType>();
	public List<List<int>> conditions = new List<List<int>>();

	public int conditionCount {
		get { return conditionTypes.Count; }
	}

	public QuestCondition(QuestObject quest) {
		if (quest.conditionTypes == null) {
			return;
		}
		for (int i = 0; i < quest.conditionTypes.Count; i++) {
			conditionTypes.Add((QuestConditionType)quest.conditionTypes[i]);
			conditions.Add(quest.conditions != null && i < quest.conditions.Count ? quest.conditions[i] : new List<int>());
		}
	}

	/// <summary>
	/// 1 when the stage is won, -1 when it is lost, 0 while it goes on. A lose condition is checked
	/// first, so a turn that meets both loses.
	/// </summary>
	public int Check(SceneController sc) {
		List<Unit> players = sc.Units.FindAll(u => u.GetFaction() == Unit.Faction.Player);
		if (players.Count == 0 || sc.gameState.TurnCount > sc.gameState.TurnLimit) {
			return -1;
		}
		bool won = false;
		for (int i = 0; i < conditionCount; i++) {
			List<int> c = conditions[i];
			switch (conditionTypes[i]) {
			case QuestConditionType.Annihilate:
				won |= sc.GetUnitsExcluFac(Unit.Faction.Player).FindAll(u => u.GetFaction() == Unit.Faction.Enemy).Count == 0;
				break;
			case QuestConditionType.Assassinate:
				bool allDown = true;
				for (int j = 0; j < c.Count; j += 2) {
					allDown &= sc.GetUnitWithID(c[j]) == null;
				}
				won |= allDown;
				break;
			case QuestConditionType.OccupySpot:
				for (int j = 0; j + 1 < c.Count; j += 2) {
					Unit u = sc.GetUnit(new Point(c[j], c[j + 1]));
					won |= u != null && u.GetFaction() == Unit.Faction.Player;
				}
				break;
			case QuestConditionType.DefendSpot:
				for (int j = 0; j + 1 < c.Count; j += 2) {
					Unit u = sc.GetUnit(new Point(c[j], c[j + 1]));
					if (u != null && u.GetFaction() == Unit.Faction.Enemy) {
						return -1;
					}
				}
				break;
			case QuestConditionType.DefendVIP:
				for (int j = 0; j < c.Count; j += 2) {
					if (sc.GetUnitWithID(c[j]) == null) {
						return -1;
					}
				}
				break;
			}
		}
		return won ? 1 : 0;
	}
}
