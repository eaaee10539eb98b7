/// <summary>
/// One line of an event (a cutscene script): who speaks and what, the face shown (-1 none), a
/// command with its parameter, the music, sound, background and pictures (cg) of the line.
/// </summary>
public class EventNode {
	public string name;
	public string message;
	public int faceID = -1;
	public string command;
	public string param;
	public string music;
	public string sound;
	public string background;
	public string preloadCG;
	public string cg;
}
