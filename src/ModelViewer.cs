using UnityEngine;

/// <summary>
/// Shows the 3D model of a unit or a weapon inside a frame of the UI through its own camera. The
/// models' art is not here: a model is a blank object named after it, with a unit's two hands.
/// </summary>
public class ModelViewer : MonoBehaviour {
	/// <summary>
	/// The model made last, and the unit model when it is a unit's.
	/// </summary>
	public GameObject Maker;
	public GameObject charModel;
	private Camera uiCamera;
	private UIWidget frame;
	private bool rotatable;

	public void SetupCamera(Camera cam, UIWidget modelFrame) {
		uiCamera = cam;
		frame = modelFrame;
	}

	public void SetVisibility(bool visible) {
		gameObject.SetActive(visible);
	}

	/// <param name="id">The unit's id, or the weapon's design id.</param>
	/// <param name="isUnit">A unit's model (with its hands), else a weapon's.</param>
	/// <param name="canRotate">The player may turn the model.</param>
	public void Setup(int id, bool isUnit, bool canRotate) {
		rotatable = canRotate;
		if (Maker != null) {
			Destroy(Maker);
		}
		Maker = new GameObject((isUnit ? "unit_" : "weapon_") + id);
		Maker.transform.parent = transform;
		charModel = isUnit ? Maker : null;
		if (isUnit) {
			foreach (bool main in new bool[] { true, false }) {
				GameObject hand = new GameObject(main ? "MainHand" : "OffHand");
				hand.transform.parent = Maker.transform;
				hand.AddComponent<WeaponSlot>().isMainHand = main;
			}
		}
	}
}
