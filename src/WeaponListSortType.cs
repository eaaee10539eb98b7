/// <summary>
/// The keys a weapon list is sorted by, named as the sorting page's keys; Seniority keeps the
/// order of getting them, NONE leaves the list as it is.
/// </summary>
public enum WeaponListSortType {
	NONE,
	Seniority,
	ID,
	Level,
	Rare,
	WeaponType,
}
