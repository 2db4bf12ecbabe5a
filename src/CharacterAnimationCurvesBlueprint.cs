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
	/// Cached by CacheCurveLengths and not saved with the asset, so it is zero until that call.
	/// </summary>
	[NonSerialized]
	public float movingVerticalOffsetDuration;

	[NonSerialized]
	public float footRaiseCurveDuration;

	/// <summary>
	/// Call this after loading or merging, before reading the two duration fields.
	/// </summary>
	public void CacheCurveLengths()
	{
		this.movingVerticalOffsetDuration = this.movingVerticalOffset.Duration();
		this.footRaiseCurveDuration = this.footRaiseCurve.Duration();
	}

	private AnimationCurve GetCurveForField(FieldInfo fieldInfo)
	{
		return fieldInfo.GetValue(this) as AnimationCurve;
	}

	private void SetCurveForField(FieldInfo FieldInfo, AnimationCurve curve)
	{
		FieldInfo.SetValue(this, curve);
	}

	private static FieldInfo[] GetAllCurveFields()
	{
		// Returns public instance fields only, so any curve added later has to be public to be
		// merged.
		return typeof(CharacterAnimationCurvesBlueprint).GetFields();
	}

	/// <summary>
	/// Builds a new instance field by field: the override curve wins when it has at least one key,
	/// otherwise the default is used.
	/// </summary>
	public static CharacterAnimationCurvesBlueprint MergedBaseCharacterAnimationCurveBlueprint(CharacterAnimationCurvesBlueprint defaultBlueprint, CharacterAnimationCurvesBlueprint overrideBlueprint)
	{
		CharacterAnimationCurvesBlueprint characterAnimationCurvesBlueprint = ScriptableObject.CreateInstance<CharacterAnimationCurvesBlueprint>();
		FieldInfo[] allCurveFields = CharacterAnimationCurvesBlueprint.GetAllCurveFields();
		// Fields of other types are not copied and keep the values a new instance starts with.
		foreach (FieldInfo fieldInfo in allCurveFields)
		{
			Type fieldType = fieldInfo.FieldType;
			if (fieldType == typeof(AnimationCurve))
			{
				AnimationCurve curveForField = overrideBlueprint.GetCurveForField(fieldInfo);
				if (curveForField != null && curveForField.length > 0)
				{
					// Curve objects are shared with the source assets, not copied.
					characterAnimationCurvesBlueprint.SetCurveForField(fieldInfo, curveForField);
				}
				else
				{
					characterAnimationCurvesBlueprint.SetCurveForField(fieldInfo, defaultBlueprint.GetCurveForField(fieldInfo));
				}
			}
			else if (fieldType == typeof(TranslationXYZAnimationCurves))
			{
				// Read from the new instance, creating the holder if it is empty, so the shared
				// sub-curves are written into a separate object.
				TranslationXYZAnimationCurves translationXYZAnimationCurves = fieldInfo.GetValue(characterAnimationCurvesBlueprint) as TranslationXYZAnimationCurves;
				if (translationXYZAnimationCurves == null)
				{
					translationXYZAnimationCurves = new TranslationXYZAnimationCurves();
					fieldInfo.SetValue(characterAnimationCurvesBlueprint, translationXYZAnimationCurves);
				}
				TranslationXYZAnimationCurves translationXYZAnimationCurves2 = fieldInfo.GetValue(defaultBlueprint) as TranslationXYZAnimationCurves;
				TranslationXYZAnimationCurves translationXYZAnimationCurves3 = fieldInfo.GetValue(overrideBlueprint) as TranslationXYZAnimationCurves;
				// Each axis is chosen on its own, and its sign flag comes along with it; e.g.
				// override X plus default Y and Z.
				if (translationXYZAnimationCurves3.translationX != null && translationXYZAnimationCurves3.translationX.length > 0)
				{
					translationXYZAnimationCurves.translationX = translationXYZAnimationCurves3.translationX;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationX = translationXYZAnimationCurves3.alternateSignOnLegChangeRotationX;
				}
				else
				{
					translationXYZAnimationCurves.translationX = translationXYZAnimationCurves2.translationX;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationX = translationXYZAnimationCurves2.alternateSignOnLegChangeRotationX;
				}
				if (translationXYZAnimationCurves3.translationY != null && translationXYZAnimationCurves3.translationY.length > 0)
				{
					translationXYZAnimationCurves.translationY = translationXYZAnimationCurves3.translationY;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationY = translationXYZAnimationCurves3.alternateSignOnLegChangeRotationY;
				}
				else
				{
					translationXYZAnimationCurves.translationY = translationXYZAnimationCurves2.translationY;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationY = translationXYZAnimationCurves2.alternateSignOnLegChangeRotationY;
				}
				if (translationXYZAnimationCurves3.translationZ != null && translationXYZAnimationCurves3.translationZ.length > 0)
				{
					translationXYZAnimationCurves.translationZ = translationXYZAnimationCurves3.translationZ;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationZ = translationXYZAnimationCurves3.alternateSignOnLegChangeRotationZ;
				}
				else
				{
					translationXYZAnimationCurves.translationZ = translationXYZAnimationCurves2.translationZ;
					translationXYZAnimationCurves.alternateSignOnLegChangeRotationZ = translationXYZAnimationCurves2.alternateSignOnLegChangeRotationZ;
				}
			}
			else if (fieldType == typeof(BodyRotationWhileMovingAnimationCurves))
			{
				BodyRotationWhileMovingAnimationCurves bodyRotationWhileMovingAnimationCurves = fieldInfo.GetValue(characterAnimationCurvesBlueprint) as BodyRotationWhileMovingAnimationCurves;
				if (bodyRotationWhileMovingAnimationCurves == null)
				{
					bodyRotationWhileMovingAnimationCurves = new BodyRotationWhileMovingAnimationCurves();
					fieldInfo.SetValue(characterAnimationCurvesBlueprint, bodyRotationWhileMovingAnimationCurves);
				}
				BodyRotationWhileMovingAnimationCurves bodyRotationWhileMovingAnimationCurves2 = fieldInfo.GetValue(defaultBlueprint) as BodyRotationWhileMovingAnimationCurves;
				BodyRotationWhileMovingAnimationCurves bodyRotationWhileMovingAnimationCurves3 = fieldInfo.GetValue(overrideBlueprint) as BodyRotationWhileMovingAnimationCurves;
				// Same per-axis rule as the translation curves above.
				if (bodyRotationWhileMovingAnimationCurves3.rotationX != null && bodyRotationWhileMovingAnimationCurves3.rotationX.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationX = bodyRotationWhileMovingAnimationCurves3.rotationX;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationX = bodyRotationWhileMovingAnimationCurves3.alternateSignOnLegChangeRotationX;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationX = bodyRotationWhileMovingAnimationCurves2.rotationX;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationX = bodyRotationWhileMovingAnimationCurves2.alternateSignOnLegChangeRotationX;
				}
				if (bodyRotationWhileMovingAnimationCurves3.rotationY != null && bodyRotationWhileMovingAnimationCurves3.rotationY.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationY = bodyRotationWhileMovingAnimationCurves3.rotationY;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationY = bodyRotationWhileMovingAnimationCurves3.alternateSignOnLegChangeRotationY;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationY = bodyRotationWhileMovingAnimationCurves2.rotationY;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationY = bodyRotationWhileMovingAnimationCurves2.alternateSignOnLegChangeRotationY;
				}
				if (bodyRotationWhileMovingAnimationCurves3.rotationZ != null && bodyRotationWhileMovingAnimationCurves3.rotationZ.length > 0)
				{
					bodyRotationWhileMovingAnimationCurves.rotationZ = bodyRotationWhileMovingAnimationCurves3.rotationZ;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationZ = bodyRotationWhileMovingAnimationCurves3.alternateSignOnLegChangeRotationZ;
				}
				else
				{
					bodyRotationWhileMovingAnimationCurves.rotationZ = bodyRotationWhileMovingAnimationCurves2.rotationZ;
					bodyRotationWhileMovingAnimationCurves.alternateSignOnLegChangeRotationZ = bodyRotationWhileMovingAnimationCurves2.alternateSignOnLegChangeRotationZ;
				}
			}
		}
		return characterAnimationCurvesBlueprint;
	}
}
