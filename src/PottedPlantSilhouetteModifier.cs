/*
 * Reshapes a plant by scaling its sideways parts along a bottom-to-top curve. Apply runs only when
 * the left curve has keys and reuses it for the right side when the right curve has none. For each
 * segment it scales either the segment root or its leaf and branch transforms, maps each one's
 * height to 0 to 1, and sets the target scale to multiplier times original scale times curve
 * value, applying it at once and keeping the prior scale so AnimateSillhouete can blend.
 * GetApproxScaleFactor estimates the average effect without a plant.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PottedPlantSilhouetteModifier : PottedPlantModifier
{
    [Tooltip("Set left and right values if you want different curves for each side of the plant.\n Otherwise if you set one of them it will apply simmetrically. Or do not set if you don't want any scale modification")]
    public bool info;
    public AnimationCurve basedOnSegmentCountScaleMultiplier;
    
    [Header("Tree type curve")]
    public bool applyCurveOncePerSegment;
    
    [Header("Apply curves in world units")]
    public bool applyCurveInWorldSpace;
    
    public SilhouetteCurve leftSilhouette;
    public SilhouetteCurve rightSilhouette;
    public float curveUnitLengthInWorldSpace = 1f;
    
    public override void Apply(PottedPlant pottedPlant)
    {
        if (leftSilhouette.HasValidCurve())
        {
            leftSilhouette.silouetteCurveToApply = leftSilhouette.bottomToTopSilhouette;
            if (!rightSilhouette.HasValidCurve())
            {
                rightSilhouette.silouetteCurveToApply = leftSilhouette.bottomToTopSilhouette;
            }
            else
            {
                rightSilhouette.silouetteCurveToApply = rightSilhouette.bottomToTopSilhouette;
            }

            List<PottedPlantSegment> segments = pottedPlant.segments;


            // The span runs from the first segment's base to the top pivot when there is one
            // segment, otherwise to the last segment's base.
            float segementsEndingY, topY, segmentStartingY = segments[0].GetBasePosition().y;
            if (segments.Count <= 1)
            {
                topY = segementsEndingY = segments[segments.Count - 1].GetTopPosition().y;
            }
            else
            {
                segementsEndingY = topY = segments[segments.Count - 1].transform.position.y;
            }

            // Apply Scale Multiplier based on number segmenets
            float scaleMultiplier = 1f;

            if (basedOnSegmentCountScaleMultiplier.Duration() > 0)
            {
                // Example: 3 segments with a maximum height of 6 read the curve at 0.5.
                scaleMultiplier = basedOnSegmentCountScaleMultiplier.Evaluate((float) segments.Count / pottedPlant.maxPottedPlantGrowHeight);
            }
            

            // One reused array lets the root-only case share the loop below.
            SidewaysTransform[] segmentRootOnly = new SidewaysTransform[1];
            for (int i = 0; i < segments.Count; i++)
            {
                PottedPlantSegment segment = segments[i];
                SidewaysTransform[] sidewaysTransforms;
                if (applyCurveOncePerSegment)
                {
                    segmentRootOnly[0] = segment.originalTransformInfo;
                    sidewaysTransforms = segmentRootOnly;
                }
                else
                {
                    sidewaysTransforms = segment.sidewaysTransforms;
                }
                for (int j = 0; j < sidewaysTransforms.Length; j++)
                {
                    SidewaysTransform sidewaysTransform = sidewaysTransforms[j];
                    var currentSilhouette = sidewaysTransform.leftSide ? leftSilhouette : rightSilhouette;
                    // Distance below the top of the span, so after flipping, the top maps to 1 and
                    // the bottom to 0.
                    var localY = segementsEndingY - sidewaysTransform.transform.position.y;
                    if (!applyCurveInWorldSpace)
                    {
                        // Example: span 0 to 10 and a transform at 7.5 give 0.25, flipped to 0.75.
                        localY = localY / (segementsEndingY - segmentStartingY);
                    }
                    else
                    {
                        localY /= curveUnitLengthInWorldSpace;
                        // World mode repeats every curveUnitLengthInWorldSpace: a distance of 2.3
                        // with unit 1 becomes 0.3, flipped to 0.7. Transforms above the top clamp
                        // to 1.
                        localY %= 1f;
                    }

                    localY = 1 - Mathf.Clamp01(localY);

                    sidewaysTransform.onAnimationStartScale = sidewaysTransform.transform.localScale;
                    sidewaysTransform.targetScale = scaleMultiplier * sidewaysTransform.originalScale * currentSilhouette.ComputeScale(localY);
                    sidewaysTransform.transform.localScale = sidewaysTransform.targetScale;

                    sidewaysTransform.hasScaleChange = true;
                }
            }
        }
    }

    public float GetApproxScaleFactor()
    {
        // Only the root-only mode gets an estimate; it reads the count curve at 1 and averages ten
        // samples of the raw curve from 0 to 1, without tilling or offset.
        if (applyCurveOncePerSegment)
        {
            var scaleMultiplier = basedOnSegmentCountScaleMultiplier.length <= 0f ? 1f : basedOnSegmentCountScaleMultiplier.Evaluate(1);

            var someSilhouete = leftSilhouette.HasValidCurve()
                ? leftSilhouette
                : (rightSilhouette.HasValidCurve() ? rightSilhouette : null);

            var averageSilhouetteScaleFactor = 1f;
            if (someSilhouete != null)
            {
                const float howManyTimesToMeasure = 10;
                averageSilhouetteScaleFactor = 0f;
                for (int i = 0; i < howManyTimesToMeasure; i++)
                {
                    averageSilhouetteScaleFactor += someSilhouete.bottomToTopSilhouette.Evaluate(i / (howManyTimesToMeasure - 1f));
                }

                averageSilhouetteScaleFactor /= howManyTimesToMeasure;
            }
            return scaleMultiplier * averageSilhouetteScaleFactor;
        }
        else
        {
            return 1f;
        }
    }
}

/// <summary>
/// Curve with tilling and offset; Apply must fill silouetteCurveToApply before ComputeScale reads
/// it.
/// </summary>
[System.Serializable]
public class SilhouetteCurve
{
    public AnimationCurve bottomToTopSilhouette;

    public float offset;
    [System.NonSerialized]
    public AnimationCurve silouetteCurveToApply;
    public float tilling = 1f;

    public bool HasValidCurve()
    {
        return bottomToTopSilhouette != null && bottomToTopSilhouette.length > 0;
    }

    public float ComputeScale(float position)
    {
        // Wraps into 0–1, so tilling 2 repeats the curve twice along the plant. A whole number
        // above 0 is the curve's top, so the plant's top (1) does not wrap to its bottom.
        var tillingPosition = position * tilling + offset;
        tillingPosition = tillingPosition > 0 && tillingPosition % 1 == 0 ? 1 : tillingPosition % 1;
        return silouetteCurveToApply.Evaluate(tillingPosition);
    }
}
