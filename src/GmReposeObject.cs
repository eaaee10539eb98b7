/// <summary>
/// Server reply to a GM command: command name and its result JSON.
/// </summary>
public class GmReposeObject
{
	public string cmd { get; set; }
	public string json { get; set; }
}
