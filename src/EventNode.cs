/// <summary>
/// One line of an event (a cutscene script): the face shown and the music played.
/// </summary>
public class EventNode {
	public int faceID;
	public string music;
}
