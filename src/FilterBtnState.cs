using UnityEngine;

/// <summary>
/// What a filter lets through: how many rarities and types, and the two "don't show" switches.
/// </summary>
public class FilterValue {
	public int rareCount;
	public int typeCount;
	public bool notShowLv;
	public bool notShowDontHave;
}

/// <summary>
/// The filter button's mark: lit while the list's filter hides something, that is, lets fewer
/// rarities or types through than it started with, or has a "don't show" switch on.
/// </summary>
public class FilterBtnState : MonoBehaviour {
	public UISprite filteringSprite;
	private int initRareCount;
	private int initTypeCount;

	public void SetInitRareCount(int count) {
		initRareCount = count;
	}

	public void SetInitTypeCount(int count) {
		initTypeCount = count;
	}

	public void CheckFiltering(FilterValue v) {
		bool filtering = v.rareCount < initRareCount || v.typeCount < initTypeCount || v.notShowLv || v.notShowDontHave;
		filteringSprite.gameObject.SetActive(filtering);
	}
}
