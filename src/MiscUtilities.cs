/// <summary>
/// Small helpers shared by the pages.
/// </summary>
public class MiscUtilities {
	/// <summary>
	/// True when any bit of flag is set in value.
	/// </summary>
	public static bool BitFlagAnd(int value, int flag) {
		return (value & flag) != 0;
	}

	/// <summary>
	/// NaN or infinity.
	/// </summary>
	public static bool IsInvalidFloat(float f) {
		return float.IsNaN(f) || float.IsInfinity(f);
	}
}
