using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Small helpers shared by the pages.
/// </summary>
public static class MiscUtilities {
	/// <summary>
	/// True when any bit of flag is set in value.
	/// </summary>
	public static bool BitFlagAnd(int value, int flag) {
		return (value & flag) != 0;
	}

	/// <summary>
	/// The one of a and b farther from 0: AbsMax(-5, 3) is -5.
	/// </summary>
	public static int AbsMax(int a, int b) {
		return Mathf.Abs(a) >= Mathf.Abs(b) ? a : b;
	}

	/// <summary>
	/// NaN or infinity.
	/// </summary>
	public static bool IsInvalidFloat(float f) {
		return float.IsNaN(f) || float.IsInfinity(f);
	}

	/// <summary>
	/// Wraps value into min up to (not including) max: WrapInt(3, 3, 0) is 0, WrapInt(-1, 3, 0) is 2.
	/// </summary>
	public static int WrapInt(int value, int max, int min) {
		int range = max - min;
		if (range <= 0) {
			return min;
		}
		return ((value - min) % range + range) % range + min;
	}

	/// <summary>
	/// Puts a transform at its parent's origin, unrotated and unscaled.
	/// </summary>
	public static void ResetLocalTransformation(this Transform t) {
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Waits that many seconds, then calls the action; run it as a coroutine.
	/// </summary>
	public static IEnumerator DelayedLambda0Arg(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>
	/// now within begin and end, given as "yyyy-MM-dd HH:mm:ss"; an empty bound is open.
	/// </summary>
	public static bool IsInTime(DateTime now, string begin, string end) {
		if (!string.IsNullOrEmpty(begin) && now < DateTime.Parse(begin, CultureInfo.InvariantCulture)) {
			return false;
		}
		if (!string.IsNullOrEmpty(end) && now > DateTime.Parse(end, CultureInfo.InvariantCulture)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Swaps the list's items at a and b.
	/// </summary>
	public static void Swap<T>(List<T> list, int a, int b) {
		T item = list[a];
		list[a] = list[b];
		list[b] = item;
	}
}
