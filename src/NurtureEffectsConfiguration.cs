/*
 * Holds tuning values for the plant's warm and wet visual effects as an editor-created asset,
 * which Get loads by name from a Resources folder.
 */
using UnityEngine;

[CreateAssetMenu]
public class NurtureEffectsConfiguration : ScriptableObject
{
	public static string RESOURCE_PATH = "NurtureEffectsConfiguration";

	public static NurtureEffectsConfiguration Get ()
	{
		// Resources.Load returns null when no asset of this type exists at this path, so callers
		// get null rather than an exception.
		return Resources.Load<NurtureEffectsConfiguration> (RESOURCE_PATH);
	}

	[Header ("Warm effect")]
	public float maxWarmTintAmount;
	public float greenTintAmountMultiplier;
	public Color warmTintColor;

	[Header ("Wet effect")]
	public AnimationCurve wetFactor;
	public Gradient wetTintColorGradient;
	public AnimationCurve wetnessToScaleCurve;
	public AnimationCurve wetnessScaleAnimationChangeCurve, wetnessScaleAnimationLoopCurve;
}
