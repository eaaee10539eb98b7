using UnityEngine;

/// <summary>
/// The unit preview's unit chooser: steps through the unit models (PreviewMode.unitList), shows
/// the one reached with its name, and the weapon list follows it.
/// </summary>
public class ChangeUnitPanel : MonoBehaviour {
	public UILabel unitLabel;

	/// <param name="step">1 the next unit, -1 the one before.</param>
	public void ChangeUnit(int step) {
		PreviewMode mode = PreviewMode.instance;
		if (mode.unitList.Count == 0) {
			return;
		}
		int index = mode.unitList.IndexOf(mode.SceneRoot.UnitID);
		int unitID = mode.unitList[MiscUtilities.WrapInt(index + step, mode.unitList.Count, 0)];
		mode.SceneRoot.ChangeModel(unitID);
		UnitDataObject data = ClientData.GetUnitData(unitID);
		unitLabel.text = data != null ? data.name : unitID.ToString();
		mode.updateWeapon();
	}
}
