using UnityEngine;

public static class AnimationCurveExtensions
{
	/// <summary>
	/// The time of the last key; an empty curve lasts 0.
	/// </summary>
	public static float Duration(this AnimationCurve curve)
	{
		return (curve.length == 0) ? 0f : curve.keys[curve.length - 1].time;
	}
}
