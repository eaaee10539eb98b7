/// <summary>
/// The battle board's input lock: while frozen (a menu, a message or a pickup is open) clicks on
/// the board's cells are ignored.
/// </summary>
public class TableCreator {
	private static bool frozen;

	public static bool IsFrozen {
		get { return frozen; }
	}

	public static void Freeze(bool freeze) {
		frozen = freeze;
	}
}
