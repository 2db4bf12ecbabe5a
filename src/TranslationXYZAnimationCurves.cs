using System;
using UnityEngine;

/// <summary>
/// A curve for each axis of a translation (or a scale). The sign given to Evaluate turns the axes
/// marked to alternate their sign.
/// </summary>
[Serializable]
public class TranslationXYZAnimationCurves
{
	public AnimationCurve translationX;
	public bool alternateSignOnLegChangeRotationX;
	public AnimationCurve translationY;
	public bool alternateSignOnLegChangeRotationY;
	public AnimationCurve translationZ;
	public bool alternateSignOnLegChangeRotationZ;

	public Vector3 Evaluate(float time, float sign = 1f)
	{
		return new Vector3(translationX.Evaluate(time) * (alternateSignOnLegChangeRotationX ? sign : 1f), translationY.Evaluate(time) * (alternateSignOnLegChangeRotationY ? sign : 1f), translationZ.Evaluate(time) * (alternateSignOnLegChangeRotationZ ? sign : 1f));
	}

	/// <summary>
	/// Evaluates at a fraction (0 to 1) of the duration.
	/// </summary>
	public Vector3 EvaluateNormalized(float normalizedTime, float sign = 1f)
	{
		return Evaluate(normalizedTime * Duration(), sign);
	}

	/// <summary>
	/// The time of the last key of the longest curve.
	/// </summary>
	public float Duration()
	{
		return Mathf.Max(Duration(translationX), Mathf.Max(Duration(translationY), Duration(translationZ)));
	}

	private static float Duration(AnimationCurve curve)
	{
		return curve.length > 0 ? curve.keys[curve.length - 1].time : 0f;
	}
}
