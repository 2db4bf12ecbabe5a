using System;
using UnityEngine;

/// <summary>
/// Euler curves, one per axis, in degrees over time. An axis flagged to alternate takes the sign
/// passed in (the stepping leg's side), the others ignore it.
/// </summary>
[Serializable]
public class BodyRotationWhileMovingAnimationCurves
{
	public AnimationCurve rotationX;

	public bool alternateSignOnLegChangeRotationX;

	public AnimationCurve rotationY;

	public bool alternateSignOnLegChangeRotationY;

	public AnimationCurve rotationZ;

	public bool alternateSignOnLegChangeRotationZ;

	public Quaternion Evaluate(float time, float sign)
	{
		return Quaternion.Euler(EvaluateAxis(rotationX, alternateSignOnLegChangeRotationX, time, sign), EvaluateAxis(rotationY, alternateSignOnLegChangeRotationY, time, sign), EvaluateAxis(rotationZ, alternateSignOnLegChangeRotationZ, time, sign));
	}

	public Quaternion EvaluateNormalized(float normalizedTime, float sign)
	{
		return Evaluate(normalizedTime * GetDuration(), sign);
	}

	/// <summary>
	/// The longest of the three curves.
	/// </summary>
	public float GetDuration()
	{
		return Mathf.Max(Duration(rotationX), Duration(rotationY), Duration(rotationZ));
	}

	private static float Duration(AnimationCurve curve)
	{
		return (curve == null) ? 0f : curve.Duration();
	}

	private static float EvaluateAxis(AnimationCurve curve, bool alternateSign, float time, float sign)
	{
		if (curve == null || curve.length == 0)
		{
			return 0f;
		}
		return curve.Evaluate(time) * (alternateSign ? sign : 1f);
	}
}
