/// <summary>
/// What a draw gave, numbered as ObjectType.
/// </summary>
public enum LotteryType {
	Unit = 0,
}
