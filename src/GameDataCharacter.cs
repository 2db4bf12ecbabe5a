using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The plain character every plant is made from, its accessories and voice, and the default
/// movement curves that a scene's AnimationCurveManager holds.
/// </summary>
public static partial class GameData
{
	/// <summary>
	/// The states of the character's animator; each plays a blank one second clip.
	/// </summary>
	private static readonly string[] CHARACTER_STATES = { "Idle", "IdleNeutralLoop", "Tap", "Hello", "Jump", "JumpBuildup", "ReactionLookLeft", "ReactionLookRight", "ReactionSurprised", "ReactionPuke", "ReactionHate", "ReactionYummy", "EatLoop", "TasteLoop", "EvolutionBuildupStart", "EvolutionSpit", "EvolutionFart", "StationLikeStart", "StationLikeLoop", "StationLikeEnd", "StationDislikeStart", "StationDislikeLoop", "StationDislikeEnd" };

	/// <summary>
	/// A body a unit wide standing on two legs half a unit long, facing the camera: eyes and a
	/// mouth on its front, a blob point on its top and a branch point on its side.
	/// </summary>
	private static Object Character()
	{
		GameObject root = new GameObject("Character");
		root.layer = LayerMask.NameToLayer("Plant");
		CapsuleCollider collider = root.AddComponent<CapsuleCollider>();
		collider.height = 1f;
		collider.center = new Vector3(0f, 0.5f, 0f);
		Rigidbody rigidbody = root.AddComponent<Rigidbody>();
		rigidbody.isKinematic = true;
		Animator animator = root.AddComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController(Array.ConvertAll(CHARACTER_STATES, state => new AnimationClip { name = state, length = 1f }));
		CharacterPlant plant = root.AddComponent<CharacterPlant>();
		plant.rigidbody = rigidbody;
		plant.attachmentPoints = new CharacterAttachmentPoints();
		plant.nurtureEffects = new CharacterNurtureEffects();
		plant.jiggleBones = new JiggleBone[0];

		Transform body = Child(root.transform, "body", new Vector3(0f, 0.5f, 0f));
		Transform rootJoint = Child(body, "root_jnt_anim", Vector3.zero);
		Transform head = Child(rootJoint, "head_jnt_anim", new Vector3(0f, 0.5f, 0f));
		head.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "body", bounds = new Bounds(Vector3.zero, Vector3.one) };
		MeshRenderer renderer = head.gameObject.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material(Shader.Find("body")) { name = "body" };
		plant.colorSwappingRenderers = new Renderer[] { renderer };
		Point<EyeAttachmentPoint>(head, "eye_l", new Vector3(-0.2f, 0.15f, 0.5f), AttachmentPointType.Eye);
		Point<EyeAttachmentPoint>(head, "eye_r", new Vector3(0.2f, 0.15f, 0.5f), AttachmentPointType.Eye);
		Point<MouthAttachmentPoint>(head, "mouth", new Vector3(0f, -0.15f, 0.5f), AttachmentPointType.Mouth);
		Point<AttachmentPoint>(head, "blob", new Vector3(0f, 0.5f, 0f), AttachmentPointType.Blob);
		Point<AttachmentPoint>(head, "branch", new Vector3(0.5f, 0.2f, 0f), AttachmentPointType.Branch);

		CharacterAnimator characterAnimator = root.AddComponent<CharacterAnimator>();
		characterAnimator.animatorMetadata = ScriptableObject.CreateInstance<AnimatorMetadata>();
		characterAnimator.animatorMetadata.stateMetadata = new List<AnimatorStateMetadata>();
		for (int i = 0; i < CHARACTER_STATES.Length; i++)
		{
			characterAnimator.animatorMetadata.stateMetadata.Add(new AnimatorStateMetadata { nameHash = Animator.StringToHash(CHARACTER_STATES[i]) });
		}
		CharacterLookAt lookAt = root.AddComponent<CharacterLookAt>();
		lookAt.lookAtTransforms = new[] { head.gameObject.AddComponent<LookAtTransform>() };
		CharacterBody characterBody = root.AddComponent<CharacterBody>();
		characterBody.transform = body;
		CharacterProceduralLegs legs = root.AddComponent<CharacterProceduralLegs>();
		legs.legs = new[] { Leg(root.transform, "leg_l_jnt_phys", -0.25f), Leg(root.transform, "leg_r_jnt_phys", 0.25f) };
		// In a cross-breed bottle the head narrows as it nears the bottle's top.
		root.AddComponent<BottleFitter>().fixedTransforms = new[] { new BottleFixedTransform { jointInfo = "head_jnt_anim", maxScaleCorrection = new Vector3(-0.2f, 0f, -0.2f) } };
		plant.subcomponentsExecutionOrder = new CharacterSubcomponent[] { characterAnimator, lookAt, characterBody, legs, root.AddComponent<CharacterEye>() };
		return root;
	}

	private static Transform Child(Transform parent, string name, Vector3 localPosition)
	{
		Transform child = new GameObject(name).transform;
		child.SetParent(parent, false);
		child.localPosition = localPosition;
		return child;
	}

	private static void Point<T>(Transform parent, string name, Vector3 localPosition, AttachmentPointType type) where T : AttachmentPoint
	{
		T point = Child(parent, name, localPosition).gameObject.AddComponent<T>();
		point.type = type;
		point.prefilled = type == AttachmentPointType.Eye || type == AttachmentPointType.Mouth;
	}

	/// <summary>
	/// A hip at the body's height, on the given side, with its foot on the ground below.
	/// </summary>
	private static CharacterLeg Leg(Transform root, string name, float x)
	{
		Transform hip = Child(root, name, new Vector3(x, 0.5f, 0f));
		CharacterLeg leg = hip.gameObject.AddComponent<CharacterLeg>();
		leg.hip = hip;
		leg.foot = Child(hip, "foot", new Vector3(0f, -0.5f, 0f));
		leg.legDirectionSign = Mathf.Sign(x);
		return leg;
	}

	/// <summary>
	/// The eye and the mouth: an animated accessory with a blank animator, the eye's pupil turning
	/// to what it looks at.
	/// </summary>
	private static Accessory AccessoryPrefab(AccessoryID id)
	{
		GameObject go = new GameObject(id.ToString());
		AnimatedAccessory accessory;
		if (AccessoryIDUtil.AccessoryIDToAttachmentPointType(id) == AttachmentPointType.Eye)
		{
			EyeAccessory eye = go.AddComponent<EyeAccessory>();
			Transform pupil = Child(go.transform, "pupil", Vector3.zero);
			eye.lookAtTransforms = new[] { pupil.gameObject.AddComponent<LookAtTransform>() };
			eye.animationRootTransform = go.transform;
			accessory = eye;
		}
		else
		{
			accessory = go.AddComponent<MouthAccessory>();
		}
		accessory.animator = go.AddComponent<Animator>();
		accessory.animator.runtimeAnimatorController = new RuntimeAnimatorController();
		return accessory;
	}

	/// <summary>
	/// The voice every plant speaks with: an effect for each of CharacterAudioHub's fields.
	/// </summary>
	private static CharacterAudioHub Voice()
	{
		CharacterAudioHub hub = new GameObject("CharacterAudioHub").AddComponent<CharacterAudioHub>();
		foreach (FieldInfo field in typeof(CharacterAudioHub).GetFields())
		{
			SAEffect effect = ScriptableObject.CreateInstance<SAEffect>();
			effect.name = field.Name;
			effect.clip = AudioClip.Create(field.Name, 44100, 1, 44100, false);
			field.SetValue(hub, effect);
		}
		return hub;
	}

	/// <summary>
	/// Plain movement: no body offsets or turns, a short foot raise, steps that come faster with
	/// speed, and slowing down near the target and after steering stops.
	/// </summary>
	public static CharacterAnimationCurvesBlueprint DefaultCharacterAnimationCurves()
	{
		CharacterAnimationCurvesBlueprint curves = CharacterAnimationCurves(() => Line(0f, 0f));
		curves.name = "defaultCharacterAnimationBlueprint";
		curves.decelerationCurve = Line(1f, 0f);
		curves.velocityDampeningAtTargetPosition = Line(0f, 1f);
		curves.flyingStartSpeedFactor = Line(1f, 1f);
		curves.fallingStartSpeedFactor = Line(0f, 1f);
		curves.jumpStartAnticipationOffset = Line(0f, 1f);
		curves.footRaiseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.125f, 0.3f), new Keyframe(0.25f, 0f));
		curves.speedFootRaiseDurationModifierCurve = Line(1f, 0.5f);
		curves.footStepCooldownBasedOnSpeed = Line(0.2f, 0.05f);
		curves.distanceToTriggerFootStep = Line(0.5f, 0.5f);
		curves.speedToFootHorizontalDisplacement = Line(0f, 0.5f);
		curves.speedToMaxFootstepStartPerFrame = Line(1f, 1f);
		curves.dominantLegVelocityFactor = Line(1f, 1f);
		curves.nonDominantLegVelocityFactor = Line(1f, 1f);
		curves.heightFromSpeedCurve = Line(0.7f, 0.7f);
		curves.contractionSpeedFromSpeedCurve = Line(1f, 1f);
		curves.contractionEyeScale = Line(1f, 1f);
		curves.heightScaleCurve = Line(1f, 1f);
		return curves;
	}

	/// <summary>
	/// Every curve and every axis of the curve groups made by make: a plant's own blueprint holds
	/// empty curves, so that the default's are used.
	/// </summary>
	private static CharacterAnimationCurvesBlueprint CharacterAnimationCurves(Func<AnimationCurve> make)
	{
		CharacterAnimationCurvesBlueprint curves = ScriptableObject.CreateInstance<CharacterAnimationCurvesBlueprint>();
		foreach (FieldInfo field in typeof(CharacterAnimationCurvesBlueprint).GetFields())
		{
			if (field.FieldType == typeof(AnimationCurve))
			{
				field.SetValue(curves, make());
			}
			else if (field.FieldType == typeof(TranslationXYZAnimationCurves))
			{
				field.SetValue(curves, new TranslationXYZAnimationCurves { translationX = make(), translationY = make(), translationZ = make() });
			}
			else if (field.FieldType == typeof(BodyRotationWhileMovingAnimationCurves))
			{
				field.SetValue(curves, new BodyRotationWhileMovingAnimationCurves { rotationX = make(), rotationY = make(), rotationZ = make() });
			}
		}
		return curves;
	}
}
