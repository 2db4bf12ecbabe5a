using UnityEngine;

/// <summary>
/// Applies a cross-bred plant's breed attributes.
/// </summary>
public static class CrossBreedManager
{
	private const float DEFAULT_MIN_SCALE = 0.5f;
	private const float DEFAULT_MAX_SCALE = 1.5f;

	/// <summary>
	/// The scale that the plant's influence of this type gives: 1 at no influence, minScale at -1
	/// and maxScale at 1; a negative bound takes its default.
	/// </summary>
	public static float GetSizeChangeBasedOnInfluenceType(PlantSaveData saveData, InfluenceType type, float minScale, float maxScale)
	{
		float influence = saveData.breedAttributes.GetInfluenceFactor(type);
		if (influence < 0f)
		{
			return Mathf.Lerp(1f, minScale < 0f ? DEFAULT_MIN_SCALE : minScale, -influence);
		}
		return Mathf.Lerp(1f, maxScale < 0f ? DEFAULT_MAX_SCALE : maxScale, influence);
	}

	/// <summary>
	/// A cross-bred plant takes its saved attributes: the curves and voice of the plants it came
	/// from, its pitch, its size, walking and animation speed, and each joint moved, turned and
	/// scaled by the influences its blueprint lets change it.
	/// </summary>
	public static void LoadBreedData(CharacterPlant plant)
	{
		PlantSaveData saveData = plant.saveData;
		BreedAttributesContainer attributes = saveData.breedAttributes;
		PlantHub plantHub = GameManager.Instance.plantHub;
		if (attributes.plantIdCurves != PlantTypeID.None)
		{
			CharacterAnimationCurvesBlueprint curves = plantHub.IDToBlueprint(attributes.plantIdCurves).animationCurveBlueprint;
			plant.animationCurveCombiner.SetOverrideCurves(CharacterAnimationCurvesBlueprint.MergedBaseCharacterAnimationCurveBlueprint(plant.animationCurveBlueprint, curves));
			plant.animationCurveCombiner.value = attributes.curveCombineValue;
		}
		if (attributes.plantIdVoiceHub != PlantTypeID.None)
		{
			plant.voiceHolder.voiceHub = plantHub.IDToBlueprint(attributes.plantIdVoiceHub).audioHub;
		}
		plant.voiceHolder.pitch = attributes.combinedPitchValue;
		plant.transform.localScale *= GetSizeChangeBasedOnInfluenceType(saveData, InfluenceType.Size, -1f, -1f);
		plant.maxSpeed *= GetSizeChangeBasedOnInfluenceType(saveData, InfluenceType.WalkingSpeed, -1f, -1f);
		plant.characterAnimator.SetAnimationSpeedFactor(GetSizeChangeBasedOnInfluenceType(saveData, InfluenceType.AnimationSpeed, -1f, -1f));
		AttributeModificationInfo[] modifications = plant.blueprint.breedConstraints.attributeModificables;
		for (int i = 0; i < modifications.Length; i++)
		{
			float influence = attributes.GetInfluenceFactor(modifications[i].influence);
			for (int j = 0; j < modifications[i].constraints.Length; j++)
			{
				JointModicationInfo joint = modifications[i].constraints[j];
				Transform jointTransform = plant.transform.FindRecursively(joint.jointName);
				if (jointTransform != null)
				{
					ModifyJoint(jointTransform, joint.constraint, joint.counterModification ? -influence : influence);
				}
			}
		}
	}

	private static void ModifyJoint(Transform joint, JointConstraintContainer constraint, float influence)
	{
		if (constraint.mirrorInfluence)
		{
			influence = Mathf.Abs(influence);
		}
		float offsetInfluence = constraint.offsetSignBasedOnInfluenceSign ? influence : Mathf.Abs(influence);
		joint.localPosition += constraint.offsetConstraints * offsetInfluence;
		joint.localRotation *= Quaternion.Euler(constraint.rotationConstraints * influence);
		float scale = (influence < 0f) ? Mathf.Lerp(1f, constraint.minScaleModifier, -influence) : Mathf.Lerp(1f, constraint.maxScaleModifier, influence);
		Vector3 axes = (influence < 0f) ? constraint.minScaleAxisAffectance : constraint.maxScaleAxisAffectance;
		joint.localScale = Vector3.Scale(joint.localScale, Vector3.one + axes * (scale - 1f));
	}

	/// <summary>
	/// A cross-bred potted plant's segments take its saved size.
	/// </summary>
	public static void LoadPottedPlantBreedData(PottedPlantSegment segment, int segmentIndex, PlantSaveData saveData, PlantBlueprint blueprint)
	{
		segment.MultiplyScale(GetSizeChangeBasedOnInfluenceType(saveData, InfluenceType.Size, -1f, -1f));
	}

	/// <summary>
	/// A plant grown from another (a seedling) moves with its parent's curves.
	/// </summary>
	public static void SetupBreedCurves(CharacterPlant plant)
	{
		plant.animationCurveCombiner.SetOverrideCurves(plant.parentPlant.animationCurveBlueprint);
	}

	/// <summary>
	/// Keeps the joints that the blueprint's limiter names within its offset, rotation and scale
	/// limits, and above or below the joints it names.
	/// </summary>
	public static void ApplyLimits(CharacterPlant plant)
	{
		BreedConstraintsLimiterBlueprint limiter = plant.blueprint.breedConstraintLimiter;
		if (limiter == null)
		{
			return;
		}
		for (int i = 0; i < limiter.jointLimiters.Length; i++)
		{
			JointConstraintLimiter limits = limiter.jointLimiters[i];
			Transform joint = plant.transform.FindRecursively(limits.jointName);
			if (joint == null)
			{
				continue;
			}
			joint.localPosition = Vec3.ComponentClamp(joint.localPosition, limits.offsetLimits);
			Vector3 euler = joint.localEulerAngles;
			joint.localEulerAngles = Vec3.ComponentClamp(new Vector3(Mathf.DeltaAngle(0f, euler.x), Mathf.DeltaAngle(0f, euler.y), Mathf.DeltaAngle(0f, euler.z)), limits.rotationLimits);
			Vector3 scale = joint.localScale;
			joint.localScale = new Vector3(Mathf.Clamp(scale.x, limits.scaleLimits.x, limits.scaleLimits.y), Mathf.Clamp(scale.y, limits.scaleLimits.x, limits.scaleLimits.y), Mathf.Clamp(scale.z, limits.scaleLimits.x, limits.scaleLimits.y));
			Transform above = string.IsNullOrEmpty(limits.atLeastAsHighAsJointName) ? null : plant.transform.FindRecursively(limits.atLeastAsHighAsJointName);
			if (above != null && joint.position.y < above.position.y)
			{
				joint.position = new Vector3(joint.position.x, above.position.y, joint.position.z);
			}
			Transform below = string.IsNullOrEmpty(limits.atLeastAsLowAsJointName) ? null : plant.transform.FindRecursively(limits.atLeastAsLowAsJointName);
			if (below != null && joint.position.y > below.position.y)
			{
				joint.position = new Vector3(joint.position.x, below.position.y, joint.position.z);
			}
		}
	}
}
