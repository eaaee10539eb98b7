/// <summary>
/// The stage preview's input: a tap on a preview cell is marked on the cell, which turns it into a
/// move or skill target at the frame's end; the board takes no taps while frozen.
/// </summary>
public class StagePreviewInputHandler {
	private static StagePreviewInputHandler instance;

	public static StagePreviewInputHandler GetInstance() {
		if (instance == null) {
			instance = new StagePreviewInputHandler();
		}
		return instance;
	}

	public void CellClicked(PreviewGrid g) {
		if (!TableCreator.IsFrozen) {
			g.selected = true;
		}
	}
}
