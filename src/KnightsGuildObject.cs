/// <summary>
/// A knights guild as the server lists it.
/// </summary>
public class KnightsGuildObject {
}
