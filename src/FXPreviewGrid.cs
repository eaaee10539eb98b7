using UnityEngine;

/// <summary>
/// The highlight effect over a cell of the stage preview; the effect object is named after the
/// state it shows (move, skill or effect cell).
/// </summary>
public class FXPreviewGrid : MonoBehaviour {
	private PreviewGrid.FXState state;

	public PreviewGrid.FXState State {
		get { return state; }
		set {
			state = value;
			name = value.ToString();
		}
	}
}
