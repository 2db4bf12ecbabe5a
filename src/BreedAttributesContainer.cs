using System;
using UnityEngine;
using Colossus.Animation;

[Serializable]
// Combine, which takes two CharacterPlants, is in BreedAttributesContainerCombine.cs, kept out of
// the build until CharacterPlant enters it.
public partial class BreedAttributesContainer
{
    [NonSerialized]
    public PlantTypeID plantIdCurves;
	[NonSerialized]
	public PlantTypeID plantIdVoiceHub;

	[Range(-1,1)]
	public float size = 0.5f;
	[Range(-1,1)]
	public float crookedness = 0.1f;
	[Range(-1,1)]
	public float bodySize = 0.1f;
	[Range(-1,1)]
	public float headSize = 0.5f;
	[Range(-1,1)]
	public float mouthSize = 0.5f;
	[Range(-1,1)]
	public float eyeSize = 0.5f;
	[Range(-1,1)]
	public float branchiness = 0.5f;
	[Range(-1,1)]
	public float blobbiness = 0.5f;
	[Range(-1,1)]
	public float animationSpeed = 0.5f;
	[Range(-1,1)]
	public float walkingSpeed = 0.5f;
    
    [NonSerialized]
    public float curveCombineValue = 0.5f;

	[NonSerialized]
	public float combinedPitchValue = 0.5f;

	/// <summary>
	/// Sum of all trait values, with 666 added for any enum value not handled in
	/// GetInfluenceFactor.
	/// </summary>
	public float GetHash()
	{
		Array enumVals = Enum.GetValues(typeof(InfluenceType));
		float val = 0f;

		for(int i = 0; i < enumVals.Length; ++i)
		{
			val += GetInfluenceFactor((InfluenceType)enumVals.GetValue(i));
		}

		return val;
	}

	public float GetInfluenceFactor(InfluenceType influence)
	{
		switch(influence)
		{
		case InfluenceType.AnimationSpeed:
			return animationSpeed;
		case InfluenceType.Blobbiness:
			return blobbiness;
		case InfluenceType.BodySize:
			return bodySize;
		case InfluenceType.Branchiness:
			return branchiness;
		case InfluenceType.Crookedness:
			return crookedness;
		case InfluenceType.EyeSize:
			return eyeSize;
		case InfluenceType.HeadSize:
			return headSize;
		case InfluenceType.MouthSize:
			return mouthSize;
		case InfluenceType.Size:
			return size;
		case InfluenceType.WalkingSpeed:
			return walkingSpeed;
		default:
			// Marker value returned for unhandled influence types.
			return 666f;
		}
	}

    private static float ADDED_CROOKEDNESS_PER_COMBINE = 0.3f;
}
