/*
 * Asset holding the animation curves for character movement, body, legs and moss, grouped in the
 * inspector. Groups of curves are either single AnimationCurves or X/Y/Z composites, each axis
 * having its own alternate-sign flag. MergedBaseCharacterAnimationCurveBlueprint builds a new
 * asset from a default and an override. Using reflection, it takes each override curve that has
 * keys and falls back to the default, axis by axis. CacheCurveLengths stores the durations of two
 * curves in non-serialized fields. It must be called on any instance, merged ones included, before
 * those fields are read.
 */
using System;
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(menuName = "Blueprints/Character Animation Curves")]
public class CharacterAnimationCurvesBlueprint : Blueprint
{
	[Header("Movement")]
	public AnimationCurve decelerationCurve;

	public AnimationCurve velocityDampeningAtTargetPosition;

	public AnimationCurve flyingStartSpeedFactor;

	public AnimationCurve fallingStartSpeedFactor;

	/// <summary>
	/// The two stacked headers draw a section title and a subsection title above the same first
	/// field.
	/// </summary>
	[Header("Body")]
	[Header("Due to touch curves")]
	public AnimationCurve onTouchStartVerticalOffset;

	public BodyRotationWhileMovingAnimationCurves onTouchStartRotationOffset;

	[Header("Landing curves")]
	public BodyRotationWhileMovingAnimationCurves landingBodyRotation;

	public TranslationXYZAnimationCurves landingBodyTranslation;

    [Tooltip("How much the body should lean forward due to the body lacking behind its center of mass")]
    public AnimationCurve bodyOffsetToRotation;

	[Header("Due to moving curves")]
	public AnimationCurve movingVerticalOffset;

	public AnimationCurve idleVerticalOffset;

	public BodyRotationWhileMovingAnimationCurves bodyMovingRotationOffset;

	[Header("Jump params")]
	[Tooltip("How to animate off the body compacting when the jump starts")]
	public AnimationCurve jumpStartAnticipationOffset;

	[Tooltip("How much the character compacts when deviating vertically from touch start position")]
	public AnimationCurve jumpPrepareOffset;

	[Header("Due to flying curves")]
	public BodyRotationWhileMovingAnimationCurves flyingBodyRotationStart;

	public TranslationXYZAnimationCurves flyingBodyTranslationStart;

	public BodyRotationWhileMovingAnimationCurves flyingBodyRotationLoop;

	public TranslationXYZAnimationCurves flyingBodyTranslationLoop;

	[Header("Due to swimming curves")]
	public BodyRotationWhileMovingAnimationCurves swimmingBodyRotationLoop;

	public TranslationXYZAnimationCurves swimmingBodyTranslationLoop;

	[Header("Legs")]
	[Header("Leg movement")]
	public AnimationCurve footRaiseCurve;

    public AnimationCurve footForwardOffsetCurve;

	public AnimationCurve hipForwardOffsetCurve;

	[Tooltip("Amount of knee bending based on foot raising. You might want to have bending up until the raising of leg but then not have it at all.")]
    public AnimationCurve kneeBendingBasedOnFootRaiseCurve;

	[Tooltip("How much should the knee bend be stretched horizontal (for value 0) and how for vetical (value at 1)")]
    public AnimationCurve kneeBendingHorizontalAndVerticalOffset;

	[Tooltip("Multiply duration of footRaiseCurve based on the speed to make footsteps happen faster based on speed")]
    public AnimationCurve speedFootRaiseDurationModifierCurve;

	[Tooltip("Time to wait between footsteps based on speed")]
    public AnimationCurve footStepCooldownBasedOnSpeed;

	public AnimationCurve distanceToTriggerFootStep;

	[Tooltip("How much the foot should advance while footsteping due to the normalized speed")]
    public AnimationCurve speedToFootHorizontalDisplacement;

	public AnimationCurve speedToMaxFootstepStartPerFrame;

	[Header("Leg jump movement")]
	public AnimationCurve jumpRaisingRaiseLeg;

	public AnimationCurve jumpFallingLowerLeg;

	[Tooltip("How the start jump position of foot goes to jumping position based on jumping time")]
    public AnimationCurve jumpFootStartPosToJumpPos;

	public AnimationCurve dominantLegVelocityFactor;

	public AnimationCurve nonDominantLegVelocityFactor;

	[Header("Leg flying movement")]
	public BodyRotationWhileMovingAnimationCurves flyingRotation;

	public AnimationCurve flyingNormalizedSpeedToRotationDeltaFactor;

	public AnimationCurve flyingFootStartPosToFlyingPos;

	[Header("Leg swimming movement")]
	public BodyRotationWhileMovingAnimationCurves swimmingLegRotationCurve;

	[Header("Moss")]
	public AnimationCurve contractedCurve;

	public AnimationCurve heightFromSpeedCurve;

	public AnimationCurve contractionSpeedFromSpeedCurve;
	
	public AnimationCurve contractionEyeScale;

	public AnimationCurve heightScaleCurve;

	/// <summary>
	/// Not serialized, so it holds 0 on every loaded or merged instance until CacheCurveLengths
	/// fills it.
	/// </summary>
	[NonSerialized]
	public float movingVerticalOffsetDuration;

	[NonSerialized]
	public float footRaiseCurveDuration;

	/// <summary>
	/// Reads both durations from the curves and stores them. The merge does not copy these float
	/// fields, so a merged asset needs its own call. Both curves must be assigned, or the call
	/// dereferences null.
	/// </summary>
	public void CacheCurveLengths()
	{
		this.movingVerticalOffsetDuration = this.movingVerticalOffset.Duration();
		this.footRaiseCurveDuration = this.footRaiseCurve.Duration();
	}

	/// <summary>
	/// Reflection read of one field on this instance; the result is null when the field holds
	/// something other than an AnimationCurve.
	/// </summary>
	private AnimationCurve GetCurveForField(FieldInfo fieldInfo)
	{
		return fieldInfo.GetValue(this) as AnimationCurve;
	}

	/// <summary>
	/// Reflection write of a curve into the given field on this instance.
	/// </summary>
	private void SetCurveForField(FieldInfo fieldInfo, AnimationCurve curve)
	{
		fieldInfo.SetValue(this, curve);
	}

	/// <summary>
	/// Type.GetFields() with no arguments returns the public fields, so private members are never
	/// visited. The public float cache fields are returned too, but the merge loop ignores them
	/// because their type matches no branch.
	/// </summary>
	private static FieldInfo[] GetAllCurveFields()
	{
		return typeof(CharacterAnimationCurvesBlueprint).GetFields();
	}

	/// <summary>
	/// Builds a fresh in-memory asset rather than changing either input. Curves are assigned by
	/// reference, so the result shares curve objects with its sources. Editing a merged curve
	/// therefore edits the source it came from.
	/// </summary>
	public static CharacterAnimationCurvesBlueprint MergedBaseCharacterAnimationCurveBlueprint(CharacterAnimationCurvesBlueprint defaultBlueprint, CharacterAnimationCurvesBlueprint overrideBlueprint)
	{
		CharacterAnimationCurvesBlueprint characterAnimationCurvesBlueprint = ScriptableObject.CreateInstance<CharacterAnimationCurvesBlueprint>();
		FieldInfo[] allCurveFields = CharacterAnimationCurvesBlueprint.GetAllCurveFields();
		foreach (FieldInfo fieldInfo in allCurveFields)
		{
			Type fieldType = fieldInfo.FieldType;
			// Plain curves use the override only when it exists and has at least one key.
			// Otherwise the default is copied as is, even when it is null.
			if (fieldType == typeof(AnimationCurve))
			{
				AnimationCurve curveForField = overrideBlueprint.GetCurveForField(fieldInfo);
				// An empty override curve counts as missing. For example, an override
				// movingVerticalOffset with 0 keys yields the default blueprint's curve.
				if (curveForField != null && curveForField.length > 0)
				{
					characterAnimationCurvesBlueprint.SetCurveForField(fieldInfo, curveForField);
				}
				else
				{
					characterAnimationCurvesBlueprint.SetCurveForField(fieldInfo, defaultBlueprint.GetCurveForField(fieldInfo));
				}
			}
			else if (fieldType == typeof(TranslationXYZAnimationCurves))
			{
				// Reuses the new asset's translation composite when one is already there, and
				// creates and stores one when the field is null.
				TranslationXYZAnimationCurves translationXYZAnimationCurves = fieldInfo.GetValue(characterAnimationCurvesBlueprint) as TranslationXYZAnimationCurves;
				if (translationXYZAnimationCurves == null)
				{
					translationXYZAnimationCurves = new TranslationXYZAnimationCurves();
					fieldInfo.SetValue(characterAnimationCurvesBlueprint, translationXYZAnimationCurves);
				}
				// Both sources' composites are dereferenced without a null check, so each
				// blueprint must have this field assigned.
				TranslationXYZAnimationCurves defaultTranslationCurves = fieldInfo.GetValue(defaultBlueprint) as TranslationXYZAnimationCurves;
				TranslationXYZAnimationCurves overrideTranslationCurves = fieldInfo.GetValue(overrideBlueprint) as TranslationXYZAnimationCurves;
				// Each axis is chosen independently, and its alternate-sign flag always travels
				// with the curve chosen. For example, an override with a 3-key X and an empty Y
				// gives the override X with its flag and the default Y with the default flag.
				if (overrideTranslationCurves.translationX != null && overrideTranslationCurves.translationX.length > 0)
				{
					translationXYZAnimationCurves.translationX = overrideTranslationCurves.translationX;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationX = overrideTranslationCurves.alternateSignOnLegChangeRotationX;
				}
				else
				{
					translationXYZAnimationCurves.translationX = defaultTranslationCurves.translationX;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationX = defaultTranslationCurves.alternateSignOnLegChangeRotationX;
				}
				if (overrideTranslationCurves.translationY != null && overrideTranslationCurves.translationY.length > 0)
				{
					translationXYZAnimationCurves.translationY = overrideTranslationCurves.translationY;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationY = overrideTranslationCurves.alternateSignOnLegChangeRotationY;
				}
				else
				{
					translationXYZAnimationCurves.translationY = defaultTranslationCurves.translationY;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationY = defaultTranslationCurves.alternateSignOnLegChangeRotationY;
				}
				if (overrideTranslationCurves.translationZ != null && overrideTranslationCurves.translationZ.length > 0)
				{
					translationXYZAnimationCurves.translationZ = overrideTranslationCurves.translationZ;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationZ = overrideTranslationCurves.alternateSignOnLegChangeRotationZ;
				}
				else
				{
					translationXYZAnimationCurves.translationZ = defaultTranslationCurves.translationZ;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationZ = defaultTranslationCurves.alternateSignOnLegChangeRotationZ;
				}
			}
			else if (fieldType == typeof(BodyRotationWhileMovingAnimationCurves))
			{
				// Same reuse-or-create step as for translations, applied to the rotation
				// composite.
				BodyRotationWhileMovingAnimationCurves bodyRotationWhileMovingAnimationCurves = fieldInfo.GetValue(characterAnimationCurvesBlueprint) as BodyRotationWhileMovingAnimationCurves;
				if (bodyRotationWhileMovingAnimationCurves == null)
				{
					bodyRotationWhileMovingAnimationCurves = new BodyRotationWhileMovingAnimationCurves();
					fieldInfo.SetValue(characterAnimationCurvesBlueprint, bodyRotationWhileMovingAnimationCurves);
				}
				BodyRotationWhileMovingAnimationCurves defaultRotationCurves = fieldInfo.GetValue(defaultBlueprint) as BodyRotationWhileMovingAnimationCurves;
				BodyRotationWhileMovingAnimationCurves overrideRotationCurves = fieldInfo.GetValue(overrideBlueprint) as BodyRotationWhileMovingAnimationCurves;
				// Per-axis choice mirrors the translation branch: the override curve and its flag
				// win only when that curve has keys.
				if (overrideRotationCurves.rotationX != null && overrideRotationCurves.rotationX.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationX = overrideRotationCurves.rotationX;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationX = overrideRotationCurves.alternateSignOnLegChangeRotationX;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationX = defaultRotationCurves.rotationX;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationX = defaultRotationCurves.alternateSignOnLegChangeRotationX;
				}
				if (overrideRotationCurves.rotationY != null && overrideRotationCurves.rotationY.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationY = overrideRotationCurves.rotationY;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationY = overrideRotationCurves.alternateSignOnLegChangeRotationY;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationY = defaultRotationCurves.rotationY;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationY = defaultRotationCurves.alternateSignOnLegChangeRotationY;
				}
				if (overrideRotationCurves.rotationZ != null && overrideRotationCurves.rotationZ.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationZ = overrideRotationCurves.rotationZ;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationZ = overrideRotationCurves.alternateSignOnLegChangeRotationZ;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationZ = defaultRotationCurves.rotationZ;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationZ = defaultRotationCurves.alternateSignOnLegChangeRotationZ;
				}
			}
		}
		// Fields of any other type, including the two cached durations, are left at their defaults
		// on the returned asset.
		return characterAnimationCurvesBlueprint;
	}
}
