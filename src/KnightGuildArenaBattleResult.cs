/// <summary>
/// Outcome of one guild arena battle: win flag, enemy and castle attack value.
/// </summary>
public class KnightGuildArenaBattleResult
{
	public bool win;
	public string enemy;
	public int attackCastleValue;
}
