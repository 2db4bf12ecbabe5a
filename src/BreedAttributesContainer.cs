/*
 * Holds a plant's crossbreeding traits, each kept in -1..1, and derives a child's traits from two
 * parent plants. Combine reads the base plant's saved traits and the cross plant's saved or
 * blueprint traits. It adds them with a random weight, clamps the result, and picks the curve id,
 * voice id and pitch. GetInfluenceFactor maps an InfluenceType to its field, and GetHash sums
 * those values over every enum value.
 */
using System;
using UnityEngine;
using Colossus.Animation;

[Serializable]
public class BreedAttributesContainer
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

    public static BreedAttributesContainer Combine(CharacterPlant basePlant, CharacterPlant crossBreedPlant, System.Random rand)
    {
		PlantSaveData basePlantSave = basePlant.saveData;
		PlantSaveData crossPlantSave = crossBreedPlant.saveData;

		BreedAttributesContainer baseAttributes = basePlant.saveData.breedAttributes;

		BreedAttributesContainer crossBreedAttributes;

		if (crossBreedPlant.saveData.isCrossBred) 
		{
			crossBreedAttributes = crossPlantSave.breedAttributes;
		} 
		else 
		{
			crossBreedAttributes = crossBreedPlant.blueprint.breedAttributes;
		}

		// An id above 666 is overwritten in place with the cross plant's base type. This changes
		// the cross plant's saved or blueprint container itself, not just the result.
		if ((int)crossBreedAttributes.plantIdCurves > 666)
			crossBreedAttributes.plantIdCurves = crossPlantSave.baseType;
		
		if((int)crossBreedAttributes.plantIdVoiceHub > 666)
			crossBreedAttributes.plantIdVoiceHub = crossPlantSave.baseType;

		float originalPlantSpecificVariance = 1f;

		// When the base plant is not itself cross-bred, its own traits drop out, and the child's
		// traits come only from the cross plant.
		if(!basePlantSave.isCrossBred)
			originalPlantSpecificVariance = 0f;
        
		// Grows by 0.1 per generation and is held in 0.5..1. For example, 0.5 becomes 0.6, and
		// from 0.9 onward it stays at 1.
		float combineValue = Mathf.Clamp(baseAttributes.curveCombineValue + 0.1f, 0.5f, 1f);

		// A single random weight in 0.5..2 is shared by every cross trait, so all of them are
		// scaled together.
		float influenceDouble = Mathf.Lerp(0.5f, 2f, (float)rand.NextDouble());

		// Even chance to keep the base voice hub; otherwise a voice hub id of 0 falls back to the
		// cross plant's base type.
		PlantTypeID voiceCombinedHubID = rand.NextDouble() <= 0.5 ? baseAttributes.plantIdVoiceHub : ((int)crossBreedAttributes.plantIdVoiceHub == 0) ? crossPlantSave.baseType : crossBreedAttributes.plantIdVoiceHub;

		// The pitch is a random point between the two parents' current voice pitches.
		float combinedPitch = Mathf.Lerp(basePlant.characterVoice.GetPitch(), crossBreedPlant.characterVoice.GetPitch(),(float)rand.NextDouble());

        BreedAttributesContainer combined = new BreedAttributesContainer();

		// Example: a cross-bred base with size 0.4, a cross size of 0.3 and weight 2 gives 0.4 +
		// 0.6 = 1.0. A base that is not cross-bred with weight 0.5 gives 0.15.
		combined.size = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.size + crossBreedAttributes.size * influenceDouble, -1f, 1f);
		combined.crookedness = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.crookedness + crossBreedAttributes.crookedness * influenceDouble, -1f, 1f);
		combined.bodySize = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.bodySize + crossBreedAttributes.bodySize * influenceDouble, -1f, 1f);
		combined.branchiness = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.branchiness + crossBreedAttributes.branchiness * influenceDouble, -1f, 1f);
		combined.blobbiness = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.blobbiness + crossBreedAttributes.blobbiness * influenceDouble, -1f, 1f);
		combined.headSize = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.headSize + crossBreedAttributes.headSize * influenceDouble, -1f, 1f);
		combined.mouthSize = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.mouthSize + crossBreedAttributes.mouthSize * influenceDouble, -1f, 1f);
		combined.animationSpeed = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.animationSpeed + crossBreedAttributes.animationSpeed * influenceDouble, -1f, 1f);
		combined.walkingSpeed = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.walkingSpeed + crossBreedAttributes.walkingSpeed * influenceDouble, -1f, 1f);
		combined.eyeSize = Mathf.Clamp(originalPlantSpecificVariance * baseAttributes.eyeSize + crossBreedAttributes.eyeSize * influenceDouble, -1f, 1f);
		// A curve id of 0 falls back to the cross plant's base type.
		combined.plantIdCurves = ((int)crossBreedAttributes.plantIdCurves == 0) ? crossPlantSave.baseType : crossBreedAttributes.plantIdCurves;

		combined.curveCombineValue = combineValue;
		combined.plantIdVoiceHub = voiceCombinedHubID;

		combined.combinedPitchValue = combinedPitch;

        return combined;
    }

	/// <summary>
	/// The sum ignores which trait holds which value, so different trait sets can produce the same
	/// result. Any enum value the switch lacks adds 666.
	/// </summary>
	public float GetHash()
	{
		Array enumVals = Enum.GetValues(typeof(InfluenceType));
		float sum = 0f;

		for(int i = 0; i < enumVals.Length; ++i)
		{
			sum += GetInfluenceFactor((InfluenceType)enumVals.GetValue(i));
		}

		return sum;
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
			return 666f;
		}
	}

    private static float ADDED_CROOKEDNESS_PER_COMBINE = 0.3f;
}
