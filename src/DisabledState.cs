/// <summary>
/// The stage's input while the player can't act (a skill playing, the other sides' turns, a
/// replay): the board takes no clicks.
/// </summary>
public class DisabledState : StageInputState {
	public override void Enter() {
		SceneController.GetInstance().SetGridCallback(null);
	}
}
