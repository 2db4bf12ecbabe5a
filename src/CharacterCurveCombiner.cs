/*
 * Samples a character's movement curves at a normalized time and, when an override blueprint is
 * set, merges its sample into the base sample. Each getter reads the base blueprint given to the
 * constructor and returns that sample alone if overrideCurves is null. Otherwise it passes both
 * samples to the matching Combine overload with combineMode and value.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterCurveCombiner
{
    public CharacterAnimationCurvesBlueprint overrideCurves;
    /// <summary>
    /// Set only by the constructor and never null-checked, and every getter dereferences it.
    /// </summary>
    private CharacterAnimationCurvesBlueprint _curves;

    public CombineModeEnum combineMode;
    /// <summary>
    /// Weight used only by the Addhitive and Blend modes.
    /// </summary>
    public float value = 0.5f; //Blend multiplier

    public CharacterCurveCombiner(CharacterAnimationCurvesBlueprint curves)
    {
        _curves = curves;
    }

    public float GetBodyMovingOffset(float normalizedTime)
    {
        // Each blueprint scales the time by its own duration, so 0.5 with a duration of 2 reads
        // the curve at 1.
        var baseOffset = _curves.movingVerticalOffset.Evaluate(normalizedTime * _curves.movingVerticalOffsetDuration);

        if (overrideCurves == null) return baseOffset;

        return Combine(baseOffset, overrideCurves.movingVerticalOffset.Evaluate(normalizedTime * overrideCurves.movingVerticalOffsetDuration), combineMode, value);
    }

    public float GetFootRaise(float normalizedTime)
    {
        var baseOffset = _curves.footRaiseCurve.Evaluate(normalizedTime * _curves.footRaiseCurveDuration);

        if (overrideCurves == null) return baseOffset;

        return Combine(baseOffset, overrideCurves.footRaiseCurve.Evaluate(normalizedTime * overrideCurves.footRaiseCurveDuration), combineMode, value);
    }

    public Quaternion GetBodyMovingRotationOffset(float time, float sign)
    {
        var baseOffset = _curves.bodyMovingRotationOffset.EvaluateNormalized(time, sign);
        if (overrideCurves == null) return baseOffset;

        return Combine(baseOffset, overrideCurves.bodyMovingRotationOffset.EvaluateNormalized(time, sign), combineMode, value);
    }

    public void SetOverrideCurves(CharacterAnimationCurvesBlueprint curves)
    {
        overrideCurves = curves;
        // A null argument throws here, after the field has already been assigned.
        overrideCurves.CacheCurveLengths();
    }

    public Quaternion Combine(Quaternion a, Quaternion b, CombineModeEnum combineMode, float value)
    {
        switch (combineMode)
        {
            case CombineModeEnum.None: return a;
            case CombineModeEnum.Replace: return b;
            // Scales b's rotation from identity by value, then applies the result on top of a.
            case CombineModeEnum.Addhitive: return a * Quaternion.SlerpUnclamped(Quaternion.identity, b, value);
            case CombineModeEnum.Blend: return Quaternion.SlerpUnclamped(a, b, value);
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// With a of 1, b of 2 and value of 0.5, Addhitive gives 2 and Blend gives 1.5, and a mode
    /// outside the four listed returns 0.
    /// </summary>
    public float Combine(float a, float b, CombineModeEnum combineMode, float value)
    {
        switch (combineMode)
        {
            case CombineModeEnum.None: return a;
            case CombineModeEnum.Replace: return b;
            case CombineModeEnum.Addhitive: return a + b * value;
            case CombineModeEnum.Blend: return Mathf.LerpUnclamped(a, b, value);
        }
        return 0;
    }

    public enum CombineModeEnum
    {
        None,
        Replace,
        Addhitive,
        Blend
    }
}
