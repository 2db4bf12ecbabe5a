using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The data assets that Resources.Load returns, in their plainest working form: plain values
/// and blank art, each placeholder named after the field it fills. The start registers them.
/// </summary>
public static partial class GameData
{
	public static Dictionary<string, Func<Object>> Resources()
	{
		Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>();
		resources[VoiceToMouthAnimationBlueprint.RESOURCE_PATH] = VoiceToMouthAnimations;
		resources[NurtureEffectsConfiguration.RESOURCE_PATH] = NurtureEffects;
		resources[Telvelix.Locale.TABLE_PATH] = Localization;
		resources["ChartPoseHub"] = ChartPoses;
		AddPlants(resources);
		return resources;
	}

	/// <summary>
	/// The voice clips, named after CharacterAudioHub's fields; each opens the mouth.
	/// </summary>
	private static Object VoiceToMouthAnimations()
	{
		VoiceToMouthAnimationBlueprint blueprint = ScriptableObject.CreateInstance<VoiceToMouthAnimationBlueprint>();
		blueprint.mapping = new List<VoiceToMouthAnimation>();
		foreach (FieldInfo field in typeof(CharacterAudioHub).GetFields())
		{
			blueprint.mapping.Add(new VoiceToMouthAnimation { voiceClipName = field.Name, mouthAnimation = 1 });
		}
		return blueprint;
	}

	private static Object NurtureEffects()
	{
		NurtureEffectsConfiguration configuration = ScriptableObject.CreateInstance<NurtureEffectsConfiguration>();
		configuration.maxWarmTintAmount = 0.5f;
		configuration.greenTintAmountMultiplier = 1f;
		configuration.warmTintColor = new Color(1f, 0.5f, 0f, 1f);
		configuration.wetFactor = Line(0f, 1f);
		configuration.wetTintColorGradient = new Gradient();
		configuration.wetnessToScaleCurve = Line(1f, 1.2f);
		configuration.wetnessScaleAnimationChangeCurve = Line(0f, 1f);
		configuration.wetnessScaleAnimationLoopCurve = Line(1f, 1f);
		return configuration;
	}

	/// <summary>
	/// A straight line over one second.
	/// </summary>
	private static AnimationCurve Line(float from, float to)
	{
		return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
	}
}
