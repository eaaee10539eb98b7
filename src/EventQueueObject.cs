/// <summary>
/// Something the server queued for the player to see, such as a cutscene (type "cutscene", param
/// the event's name).
/// </summary>
public class EventQueueObject {
	public string type { get; set; }
	public string param { get; set; }
}
