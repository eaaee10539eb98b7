/// <summary>
/// Which caption of a thing: its name or its description.
/// </summary>
public enum CaptionType {
	Name,
	Info,
}
