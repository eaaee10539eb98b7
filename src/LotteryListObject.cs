/// <summary>
/// A gacha offer from the server: its caption, what one draw costs (coinNum of coinType: "gold",
/// "gem" or "Item_" and an item id), comboAmount 10 for single or ten draws and -10 for ten only,
/// whether only paid gems count, the daily limit and today's count, and the web page of its
/// details.
/// </summary>
public class LotteryListObject {
	public int lotteryID { get; set; }
	public string caption { get; set; }
	public string coinType { get; set; }
	public int coinNum { get; set; }
	public int comboAmount { get; set; }
	public bool onlyPayment { get; set; }
	public int dailyMax { get; set; }
	public int dailyCount { get; set; }
	public string URL { get; set; }
}
