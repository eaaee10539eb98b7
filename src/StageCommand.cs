/// <summary>
/// One step of a battle as it was played, kept so the battle can be played again: a unit (by its
/// index on the field) moved to a cell, used a skill on a cell, or ended its action, in a turn.
/// </summary>
public class StageCommand {
	public enum Type {
		Move,
		Skill,
		Activated,
	}

	public Type type;
	public int unitIdx;
	public int turn;
	public int x;
	public int y;
	public int skillID = -1;

	private static StageCommand Bake(Type type, int unitIdx, int turn) {
		StageCommand c = new StageCommand();
		c.type = type;
		c.unitIdx = unitIdx;
		c.turn = turn;
		return c;
	}

	public static StageCommand BakeActivatedCommand(int unitIdx, int turn) {
		return Bake(Type.Activated, unitIdx, turn);
	}

	public static StageCommand BakeMoveCommand(int unitIdx, ref Point target, int turn) {
		StageCommand c = Bake(Type.Move, unitIdx, turn);
		c.x = target.X;
		c.y = target.Y;
		return c;
	}

	public static StageCommand BakeSkillCommand(int unitIdx, ref Point target, int skillID, int turn) {
		StageCommand c = Bake(Type.Skill, unitIdx, turn);
		c.x = target.X;
		c.y = target.Y;
		c.skillID = skillID;
		return c;
	}
}
