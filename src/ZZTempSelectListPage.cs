// TEMPORARY (issue 7 owns SelectListPage): only so that ShopContent compiles until it lands.
public class SelectListPage : UIFramePage {
	public delegate bool Filter(int unitID);
	public Filter FilteUnits;
}
