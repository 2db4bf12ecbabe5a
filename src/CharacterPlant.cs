/*
 * Drives one plant character each frame: it chooses between idle, walking, jumping and flying,
 * turns touch swipes, locomotion orders and physics contacts into a velocity, and resolves that
 * velocity against floors, shelves and walls before moving the transform. Awake finds the
 * subcomponents in the serialized execution-order array; Setup then needs blueprint (and saveData
 * or parentPlant where used) assigned first, and it builds the voice, attachments, material cache,
 * collider, shadow and reactor. Tick runs the state machine, then collisions, speed and rotation,
 * then ticks subcomponents, jiggle bones, attachments and audio. The state, velocity, floorInfo,
 * jumpState and flyingState fields carry data between these steps from one frame to the next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Receives Tick, LateTick and FixedTick from the update manager, so every per-frame step below
/// runs from those calls.
/// </summary>
public class CharacterPlant : UpdateManagedBehaviour, ISetuppable, ITickable, ILateTickable, IFixedTickable
{
	/// <summary>
	/// Signature of postSetupAction, which runs once at the very end of Setup and is then cleared.
	/// </summary>
	public delegate void CharacterPlantAction(CharacterPlant plant);

	/// <summary>
	/// Signature of OnStep, raised on each footstep with the foot position and the current weight.
	/// </summary>
	public delegate void OnFootstepDelegate(Vector3 position, float weight);

	/// <summary>
	/// Per-jump bookkeeping. TransitionToState(Jumping) resets most of it, and bounces in
	/// UpdateCollisions can restart it in mid-air. shouldStart is read by CheckForStateChange and
	/// set by OnTouchEnd or by the locomotion controller.
	/// </summary>
	public class JumpState
	{
		public float startedTime;

		public float fallTime;

		public bool isFalling;

		public bool isJumping;

		public bool jumpUsed;

		public bool shouldStart;

		public bool hasPlayedSound;

		public float shouldStartTime;

		public bool startedInMidAir;

		public bool isWeightedJump;

		public Vector3 jumpForce;

		public Vector3 jumpStartVelocity;

		/// <summary>
		/// Instance ID of a floor collider that UpdateFloorData must skip, so a drop-through jump
		/// does not land back on the shelf it left; -1 means no floor is skipped, and it is reset
		/// to -1 when a jump ends.
		/// </summary>
		public int ignoreFloorID = -1;
	}

	/// <summary>
	/// Flying data kept between frames. When simmulatingSwimming is set, UpdateFlying follows the
	/// target directly and CheckForStateChange never lands the character on the main floor.
	/// </summary>
	public class FlyingState
	{
		public bool flyingUsed;

		public bool shouldStart;

		public float shouldStartTime;

		public float startedTime;

		public Vector3 toTarget;

		public bool startedInMidAir;

		public bool startedInMainFloor;

		public bool hasPlayedSound;

		public bool followingUnityPhysics;

		public bool simmulatingSwimming;

		public Quaternion swimmingRotation;

		public Vector3 swimmingPosition;

		public bool underWater;

		public float underWaterLerp;

		public float waterIntensityWeight;
	}

	/// <summary>
	/// Holds the locomotion order the character is following. reachedTarget starts true, so a new
	/// character stays idle until ShouldStartFollowing says otherwise.
	/// </summary>
	public class LocomotionInfo
	{
		public LocomotionOrder order;

		public bool followingTarget;

		public bool reachedTarget = true;

		private Transform _transform;

		public void SetOrderPosition(Vector3 position)
		{
			if (order != null)
			{
				order.position = position;
			}
		}

		/// <summary>
		/// True only while following and more than 0.2 units from the order position. It reads
		/// order without a null check, so followingTarget must only be true once an order is set,
		/// as Tick does.
		/// </summary>
		public bool ShouldStartFollowing()
		{
			if (followingTarget)
			{
				return Vector3.Distance(order.position, _transform.position) > 0.2f;
			}
			return false;
		}

		public LocomotionInfo(Transform transform)
		{
			_transform = transform;
		}
	}

	/// <summary>
	/// None is not a playable state; both CheckForStateChange and TransitionToState log an error
	/// for it.
	/// </summary>
	public enum State
	{
		None,
		Idle,
		Walking,
		Jumping,
		Flying
	}

	/// <summary>
	/// When false, Tick only updates materials. Movement, subcomponents, jiggle bones and audio all
	/// stop.
	/// </summary>
	public bool shouldUpdate = true;

	/// <summary>
	/// One-shot flag shared by all plants: the first one whose Setup qualifies plays the Hello
	/// reaction and clears it.
	/// </summary>
	public static bool sayHelloOnSceneLoad = false;

	[HideInInspector]
	public string importFileChecksum;

	/// <summary>
	/// When set, Tick skips the state machine and collisions and only ticks lookAt and body.
	/// </summary>
	[NonSerialized]
	public bool ignoreMovementAndCollision;

	[NonSerialized]
	public CharacterPlantAction postSetupAction;

	[NonSerialized]
	public PlantBlueprint blueprint;

	[NonSerialized]
	public PlantSaveData saveData;

	[NonSerialized]
	public CharacterPlant parentPlant;

	public Rigidbody rigidbody;

	[NonSerialized]
	public Animator animator;

	[NonSerialized]
	public CapsuleCollider collider;

	[NonSerialized]
	public Bounds bodyBounds;

	[NonSerialized]
	public Bounds localBounds;

	[NonSerialized]
	public LabCamera labCamera;

	/// <summary>
	/// Renderers whose materials go through the material cache and receive the color set and tint.
	/// </summary>
	public Renderer[] colorSwappingRenderers;

	private Renderer[] _cachedAttachmentColorSwappingRenderers;

	private Material _bubbleInstanceMaterial;

	private float _bubbleOriginalPushZ;

	private MaterialCache _materialCache;

	private SceneController _sceneController;

	private ShadowManager.Shadow _shadow;

	[Header("Parts")]
	[NonSerialized]
	public CharacterBody body;

	[NonSerialized]
	public CharacterEye eye;

	[NonSerialized]
	public CharacterLegs legs;

	[NonSerialized]
	public CharacterLookAt lookAt;

	[NonSerialized]
	public CharacterAnimator characterAnimator;

	[NonSerialized]
	public CharacterReactor characterReactor;

	[NonSerialized]
	public CharacterVoice characterVoice;

	/// <summary>
	/// Order in which subcomponents get their character, run Setup and Tick, and receive jump, fly
	/// and touch events. GetCharacterSubcomponent returns the first entry of each type.
	/// </summary>
	public CharacterSubcomponent[] subcomponentsExecutionOrder;

	private CharacterAnimationCurvesBlueprint _animationCurveBlueprint;

	public CharacterCurveCombiner animationCurveCombiner;

	[NonSerialized]
	public BottleFitter bottleFitter;

	[Header("Movement")]
	public float maxSpeed = 5f;

	public float maxYRotation = 42f;

	[Tooltip("How much the character approaches it's target. Per frame speed")]
	public float toTargetFactor = 10f;

	[Tooltip("How much the speed is reduced each frame. The smaller the number, the more uncontrolled the character will be.")]
	public float damp = 0.8f;

	[Header("Flying")]
	public float flyingDamping = 20f;

	public float flyingToTargetFactor = 10f;

	public float flyingMaxSpeed = 30f;

	[Header("Jump movement")]
	public float gravity = 20f;

	public Vector2 jumpMinMaxHorizontalForce = new Vector2(20f, 40f);

	public Vector2 jumpMinMaxVerticalForce = new Vector2(20f, 40f);

	public Vector2 jumpSpeedClamp = new Vector2(10f, 20f);

	[Tooltip("How much of the force is set as velocity at the start of a jump. The bigger the LESS heavy the character will feel")]
	public Vector2 jumpStartForceFactor = new Vector2(0.2f, 0.4f);

	[Tooltip("How much of the charactervelocity is kept at the start of a jump. The bigger the LESS responsive the character will feel with respect to the jump direction.")]
	public Vector2 jumpStartVelocityFactor = new Vector2(0.2f, 0.4f);

	/// <summary>
	/// Time deceleration began in UpdateWalking; -1 means "not decelerating" and is reset every
	/// frame that has a target.
	/// </summary>
	private float _decelerateStartTime;

	private Vector3 _decelerateStartVelocity;

	/// <summary>
	/// Horizontal swipe offset from OnTouchEnd that UpdateWalking walks toward. It is zeroed once
	/// _pendingFootsteps drops below zero.
	/// </summary>
	private Vector3 _releaseForce;

	/// <summary>
	/// Footsteps left for a swipe; OnFootstep decrements it on every step.
	/// </summary>
	private int _pendingFootsteps;

	/// <summary>
	/// While positive, UpdateJump applies no gravity and counts this down; TransitionToState sets
	/// it to 0.1 for quick flicks.
	/// </summary>
	[NonSerialized]
	public float ignoreGravityTimer;

	private float _idleStartTime;

	private float _lastTouchTime;

	/// <summary>
	/// Set by SmashJumpYiey; a ceiling hit within 0.5 s of it triggers the cistern smash and camera
	/// shake.
	/// </summary>
	private float _smashHitTime;

	/// <summary>
	/// Earliest time the next idle reaction may fire; -1 allows one as soon as UpdateIdle's other
	/// conditions hold.
	/// </summary>
	private float _nextIdleCallTime;

	private LocomotionInfo _locomotionTarget;

	[Header("Attachment points")]
	public CharacterAttachmentPoints attachmentPoints;

	[Header("Nurture Effects")]
	public CharacterNurtureEffects nurtureEffects;

	public float wetnessWeightModifier;

	[Header("Other")]
	public JiggleBone[] jiggleBones;

	private CollisionManager _collisionManager;

	/// <summary>
	/// Current and starting push from a physics collision, played back through _collisionCurve in
	/// UpdateWalking.
	/// </summary>
	private Vector3 _collisionImpactForce;

	private Vector3 _collisionImpartStartForce;

	private bool _applyingCollisionImpact;

	private float _collisionStartTime;

	private float _collisionDuration;

	private AnimationCurve _collisionCurve;

	private float _collisionAnimationSpeed;

	private const float MAX_IMPACT_FORCE = 150f;

	private float _lastImpactTime;

	/// <summary>
	/// Hard in-air impacts counted for the impact sound; when the count is a multiple of five,
	/// including zero, the voice is skipped.
	/// </summary>
	private int _impacts;

	[NonSerialized]
	public FloorInfo floorInfo;

	[NonSerialized]
	private Vector3 _prevVelocity;

	[NonSerialized]
	public Vector3 velocity;

	[NonSerialized]
	public float speed;

	[NonSerialized]
	public Vector3 smoothVelocity;

	[NonSerialized]
	public float smoothSpeed;

	[NonSerialized]
	public float legLengthModifier;

	[NonSerialized]
	public float weight;

	private const float MAX_WEIGHT = 4f;

	/// <summary>
	/// Recomputed every Tick from surface, wetness and extra weight, and not clamped as a sum.
	/// Walking and flying use it to slow and cap movement.
	/// </summary>
	[NonSerialized]
	public float weightModifier;

	[NonSerialized]
	public float surfaceWeightModifier;

	/// <summary>
	/// Seconds the walking position has been held back by the floor edge in x, and separately in z
	/// away from the main floor.
	/// </summary>
	[NonSerialized]
	public float lockedByLedgeTime;

	[NonSerialized]
	public float lockedByLedgeTimeZ;

	[NonSerialized]
	public State state = State.Idle;

	[NonSerialized]
	public JumpState jumpState = new JumpState();

	[NonSerialized]
	public FlyingState flyingState = new FlyingState();

	/// <summary>
	/// Extra height added to the flying target while a touch is held.
	/// </summary>
	private static float FLYING_OFFSET = 1f;

	/// <summary>
	/// Scales walking pull, speed cap and NormalizedSpeed's denominator.
	/// </summary>
	public float speedBoostModifier = 1f;

	[NonSerialized]
	public CharacterLocomotionController locomotion;

	private CharacterSceneController _characterSceneController;

	private StrengthBasedParticleSystem _floorFootstepParticles;

	private StrengthBasedParticleSystem _floorFootstepInWaterParticles;

	private float _setupTime;

	private float _lastFootstepTime;

	private LabStateSoundController _stateSoundController;

	[NonSerialized]
	public VoiceHolder voiceHolder;

	public OnFootstepDelegate OnStep;

	/// <summary>
	/// Last computed value, returned as-is while no target is followed.
	/// </summary>
	private float _distanceToTargetLerp;

	public PlantTypeID GetPlantType()
	{
		return blueprint.type;
	}

	public MaterialCache GetMaterialCache()
	{
		return _materialCache;
	}

	public CharacterAnimationCurvesBlueprint animationCurveBlueprint => _animationCurveBlueprint;

	/// <summary>
	/// Not clamped. For example, speed 2.5 with maxSpeed 5 and boost 1 gives 0.5, but flying speeds
	/// up to flyingMaxSpeed can push it above 1.
	/// </summary>
	public float NormalizedSpeed => speed / (maxSpeed * speedBoostModifier);

	/// <summary>
	/// Maps weight 1..4 onto 0..1; weight 2.5 gives 0.5, and anything at or below 1 gives 0.
	/// </summary>
	public float NormalizedWeight => Mathf.Clamp01((weight - 1f) / 3f);

	/// <summary>
	/// Subcomponents come from the serialized array, so it must be filled in the prefab. An
	/// animator added here is not in that array, which is why its character is set directly; Setup
	/// only assigns character to array entries.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		legs = GetCharacterSubcomponent<CharacterLegs>();
		body = GetCharacterSubcomponent<CharacterBody>();
		eye = GetCharacterSubcomponent<CharacterEye>();
		lookAt = GetCharacterSubcomponent<CharacterLookAt>();
		characterAnimator = GetCharacterSubcomponent<CharacterAnimator>();
		if (characterAnimator == null)
		{
			characterAnimator = base.gameObject.AddComponent<CharacterAnimator>();
			characterAnimator.character = this;
		}
		bottleFitter = GetComponent<BottleFitter>();
	}

	public void Setup()
	{
		_sceneController = GameManager.Instance.currentSceneController;
		// The blueprint's animation curves are merged over the default set, and their lengths are
		// cached before the combiner is built from them.
		_animationCurveBlueprint = CharacterAnimationCurvesBlueprint.MergedBaseCharacterAnimationCurveBlueprint(SingleBehaviour<AnimationCurveManager>.Instance.defaultCharacterAnimationBlueprint, blueprint.animationCurveBlueprint);
		animationCurveBlueprint.CacheCurveLengths();
		animationCurveCombiner = new CharacterCurveCombiner(animationCurveBlueprint);
		collider = GetComponent<CapsuleCollider>();
		// Size before SetupCollider reshapes the capsule, kept for the crossbreed height factor
		// further down.
		Vector3 originalSize = collider.bounds.size;
		// Seedlings speak with their parent's voice at 1.75 times its pitch.
		if (IsSeedling())
		{
			voiceHolder = new VoiceHolder
			{
				pitch = (parentPlant.blueprint.voicePitch * 1.75f),
				voiceHub = parentPlant.blueprint.audioHub,
				uniqueCall = parentPlant.blueprint.uniqueCall
			};
		}
		else
		{
			voiceHolder = new VoiceHolder
			{
				pitch = blueprint.voicePitch,
				voiceHub = blueprint.audioHub,
				uniqueCall = blueprint.uniqueCall
			};
		}
		if (saveData != null && saveData.isCrossBred)
		{
			CrossBreedManager.LoadBreedData(this);
			if (blueprint.type == PlantTypeID.TreeCoconut)
			{
				// Crossbred coconut trees get half the combined curve value.
				animationCurveCombiner.value *= 0.5f;
			}
		}
		if (parentPlant != null)
		{
			CrossBreedManager.SetupBreedCurves(this);
		}
		weight = blueprint.weight;
		weightModifier = 0f;
		animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			// Keeps the animator running even when the plant is off screen.
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
		// Every subcomponent gets its character before any of them runs Setup, so a Setup can
		// reach its siblings through it.
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].character = this;
		}
		if (lookAt == null)
		{
			lookAt = base.gameObject.AddComponent<CharacterLookAt>();
		}
		characterReactor = new CharacterReactor(this);
		UpdateManager.Add(characterReactor);
		_collisionCurve = SingleBehaviour<AnimationCurveManager>.Instance.characterCollisionCurve;
		_collisionDuration = _collisionCurve.Duration();
		_collisionManager = SingleBehaviour<CollisionManager>.Instance;
		// Starting floor is the one below the spawn position; UpdateFloorData refreshes it every
		// frame after this.
		floorInfo = _collisionManager.GetFloorInfoBelowPosition(base.transform.position);
		for (int j = 0; j < subcomponentsExecutionOrder.Length; j++)
		{
			subcomponentsExecutionOrder[j].Setup();
		}
		// The index is taken now but only applied after both material caches exist, so attachment
		// renderers are tinted too.
		int colorSetIndex = GetColorSetIndex();
		attachmentPoints.Setup(this);
		if (saveData != null)
		{
			for (int k = 0; k < saveData.blobAccessories.Count; k++)
			{
				attachmentPoints.Attach(saveData.blobAccessories[k]);
			}
			for (int l = 0; l < saveData.branchAccessories.Count; l++)
			{
				attachmentPoints.Attach(saveData.branchAccessories[l]);
			}
			// An eye or mouth ID of 0 means none was saved.
			if (saveData.eyeID != 0)
			{
				attachmentPoints.AttachAll(saveData.eyeID);
			}
			if (saveData.mouthID != 0)
			{
				attachmentPoints.AttachAll(saveData.mouthID);
			}
		}
		attachmentPoints.AttachPrefilled(blueprint);
		attachmentPoints.SetGlobalConfigurations(blueprint);
		// Color-swap renderers are gathered only after all saved and prefilled accessories are
		// attached, so their materials join the cache.
		_cachedAttachmentColorSwappingRenderers = attachmentPoints.GetActiveColorSwapRenderers();
		SaveAccessoriesInfo();
		InitMaterialCache(colorSwappingRenderers);
		InitMaterialCache(_cachedAttachmentColorSwappingRenderers);
		SetColorSetForIndex(colorSetIndex, blueprint.colorSetIndex);
		_locomotionTarget = new LocomotionInfo(base.transform);
		if (locomotion == null)
		{
			SetLocomotion(new LocomotionIdle());
		}
		localBounds = collider.bounds;
		localBounds.center = Vector3.zero;
		// bodyBounds is the reshaped collider's bounds moved to the origin; ClampPositionToWalls
		// uses it as the character's extent.
		SetupCollider();
		localBounds = collider.bounds;
		localBounds.center = Vector3.zero;
		bodyBounds = localBounds;
		if (saveData.isCrossBred)
		{
			// A crossbreed grown taller gets heavier at twice the rate: a height ratio of 1.2
			// gives 1 - (1 - 1.2) * 2 = 1.4, and 0.8 gives 0.6. The result is clamped to 0.3..3
			// before it multiplies weight.
			float heightFactor = localBounds.size.y / originalSize.y;
			heightFactor = Mathf.Clamp(1f - (1f - heightFactor) * 2f, 0.3f, 3f);
			weight *= heightFactor;
			if (IsMainPlant() && _sceneController is LabController)
			{
				// For the main crossbred plant in the lab, skinned meshes refresh their bounds
				// even when off screen.
				for (int m = 0; m < colorSwappingRenderers.Length; m++)
				{
					SkinnedMeshRenderer skinnedMeshRenderer = colorSwappingRenderers[m] as SkinnedMeshRenderer;
					if (!(skinnedMeshRenderer == null))
					{
						skinnedMeshRenderer.updateWhenOffscreen = true;
					}
				}
			}
		}
		nurtureEffects.Setup(this);
		if (IsMainPlant())
		{
			// Only the main plant re-applies the saved nurture effect.
			nurtureEffects.Add(NurtureEffects.SavedType);
		}
		LabController labController = _sceneController as LabController;
		if (labController != null)
		{
			labCamera = labController.labCameraController.labCamera;
		}
		if (blueprint.group == PlantGroupID.Moss && (labController != null || _sceneController is WaterTankController))
		{
			// Moss in the lab or water tank may sink to just below the scene's lowest bound.
			body.minBodyY = CollisionManager.Instance.sceneBounds.min.y - 0.1f;
		}
		_floorFootstepParticles = _sceneController.particleSystemHub.floorParticleSystem;
		if (_sceneController is WaterTankController)
		{
			_floorFootstepInWaterParticles = _sceneController.particleSystemHub.footstepsInWaterParticleSystem;
			_floorFootstepInWaterParticles.Setup("FootStepInWaterFX");
		}
		if (_characterSceneController != null)
		{
			_characterSceneController.Setup(this);
		}
		CrossBreedManager.ApplyLimits(this);
		// Jiggle bones are advanced by Tick instead of on their own. The bone on the body's first
		// child gets full axis stiffness.
		Transform child = body.transform.GetChild(0);
		for (int n = 0; n < jiggleBones.Length; n++)
		{
			JiggleBone jiggleBone = jiggleBones[n];
			jiggleBone.updateManually = true;
			if (jiggleBone.transform == child)
			{
				jiggleBone.axisStiffness = Vector3.one;
			}
		}
		Transform mouthTransform = attachmentPoints.GetMouthTransform();
		// The voice is placed at the mouth, or at the root when there is no mouth transform. The
		// mouth accessory is passed only when a mouth exists.
		characterVoice = new CharacterVoice(blueprint.personalityType, voiceHolder.pitch, voiceHolder.voiceHub, voiceHolder.uniqueCall, mouthTransform ?? base.transform, blueprint.type, (!mouthTransform) ? null : mouthTransform.GetComponent<MouthAccessory>());
		if (IsSeedling())
		{
			characterVoice.Volume = 0.15f;
			characterVoice.IsSeedling = true;
		}
		_stateSoundController = new LabStateSoundController(this);
		_setupTime = Time.time;
		// Shadow footprint is 80% of the local bounds. Its height is the distance from the root to
		// the body's grandchild, but at least 0.5.
		Vector3 shadowSize = this.localBounds.size * 0.8f;
		Transform shadowTransform = body.transform.GetChild(0).GetChild(0);
		shadowSize.y = Mathf.Max(0.5f, Mathf.Abs(shadowTransform.position.y - base.transform.position.y));
		_shadow = ShadowManager.DoShadowFor(shadowTransform.gameObject, shadowSize);
		// The Hello reaction plays once per scene load, only for an updating plant and never in
		// the chart scene.
		if (shouldUpdate && sayHelloOnSceneLoad && !(_sceneController is ChartController))
		{
			characterReactor.React(ReactionEnum.Hello, 1f, -1f, false);
			sayHelloOnSceneLoad = false;
		}
		// One-shot callback, cleared so a second Setup does not repeat it.
		if (postSetupAction != null)
		{
			postSetupAction(this);
			postSetupAction = null;
		}
	}

	/// <summary>
	/// Seedlings inherit the index recursively from their parent; otherwise the saved index wins
	/// over the blueprint's.
	/// </summary>
	public int GetColorSetIndex()
	{
		if (IsSeedling())
		{
			return parentPlant.GetColorSetIndex();
		}
		if (saveData != null)
		{
			return saveData.colorSetIndex;
		}
		return blueprint.colorSetIndex;
	}

	/// <summary>
	/// Counts blob and branch attachment points and groups their accessories by ID. For example,
	/// three such points holding IDs 7, 7 and nothing give one entry {7, count 2} and a total of 3.
	/// </summary>
	private void SaveAccessoriesInfo()
	{
		List<PlantSaveData.AccessoryInfo> accessoriesInfo = new List<PlantSaveData.AccessoryInfo>();
		AttachmentPoint[] points = attachmentPoints.GetAttachmentPoints();
		int pointCount = 0;
		foreach (AttachmentPoint attachmentPoint in points)
		{
			if (attachmentPoint.type == AttachmentPointType.Blob || attachmentPoint.type == AttachmentPointType.Branch)
			{
				pointCount++;
				if (attachmentPoint.HasAccessory())
				{
					bool found = false;
					foreach (PlantSaveData.AccessoryInfo info in accessoriesInfo)
					{
						if (info.accessoryId == attachmentPoint.accessoryID)
						{
							info.count++;
							found = true;
							break;
						}
					}
					if (!found)
					{
						PlantSaveData.AccessoryInfo accessoryInfo = new PlantSaveData.AccessoryInfo();
						accessoryInfo.accessoryId = attachmentPoint.accessoryID;
						accessoryInfo.count = 1;
						accessoriesInfo.Add(accessoryInfo);
					}
				}
			}
		}
		saveData.accessoriesInfo = accessoriesInfo;
		saveData.totalAttachmentPointsCount = pointCount;
	}

	/// <summary>
	/// Reshapes the capsule to fit the union of all child renderer bounds. The world size is
	/// clamped in x and z, converted to local units by the inverse scale, and the capsule then runs
	/// along the longest local axis.
	/// </summary>
	private void SetupCollider()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		Bounds bounds = default(Bounds);
		bool isFirst = true;
		int i = 0;
		Renderer renderer;
		for (; i < renderers.Length; i++)
		{
			renderer = renderers[i];
			if (isFirst)
			{
				// The first renderer seeds the union; with no renderers the bounds stay zero-sized
				// at the origin.
				bounds = renderer.bounds;
				isFirst = false;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}
		Vector3 inverseScale = new Vector3(1f / base.transform.localScale.x, 1f / base.transform.localScale.y, 1f / base.transform.localScale.z);
		Vector3 size = bounds.size;
		CollisionManager collisionManager = SingleBehaviour<CollisionManager>.Instance;
		// Width and depth are capped at 4 units, or at 80% of the scene's smaller depth or height
		// if that is less.
		float maxWidth = 4f;
		if (collisionManager != null)
		{
			Vector3 sceneSize = collisionManager.sceneBounds.size;
			maxWidth = Mathf.Min(maxWidth, Mathf.Min(sceneSize.z, sceneSize.y) * 0.8f);
		}
		size.x = Mathf.Clamp(size.x, 0f - maxWidth, maxWidth);
		size.z = Mathf.Clamp(size.z, 0f - maxWidth, maxWidth);
		bounds.size = Vector3.Scale(size, inverseScale);
		// The center is made relative to the root position before unscaling, so it ends up in the
		// collider's local space.
		bounds.center -= base.transform.position;
		bounds.center = Vector3.Scale(bounds.center, inverseScale);
		float centerY = 0f;
		// For example, a local size of (3, 1, 2) picks the x axis: height 3, radius max(1, 2) / 2
		// = 1, and the center raised by the radius so the capsule rests on y = 0.
		if (bounds.size.x > bounds.size.y)
		{
			if (bounds.size.x >= bounds.size.z)
			{
				collider.direction = 0;
				collider.height = bounds.size.x;
				collider.radius = Mathf.Max(bounds.size.y, bounds.size.z) / 2f;
			}
			else
			{
				collider.direction = 2;
				collider.height = bounds.size.z;
				collider.radius = Mathf.Max(bounds.size.x, bounds.size.y) / 2f;
			}
			centerY = collider.radius;
		}
		else if (bounds.size.y >= bounds.size.z)
		{
			collider.direction = 1;
			collider.height = bounds.size.y;
			collider.radius = Mathf.Max(bounds.size.x, bounds.size.z) / 2f;
			centerY = collider.height / 2f;
		}
		Vector3 center = bounds.center;
		center.y = centerY;
		collider.center = center;
	}

	/// <summary>
	/// The old controller is torn down before the new one is set up; the argument must not be null
	/// because setup is called on it.
	/// </summary>
	public void SetLocomotion(CharacterLocomotionController locomotion)
	{
		if (this.locomotion != null)
		{
			this.locomotion.LocomotionDestroy();
		}
		this.locomotion = locomotion;
		this.locomotion.LocomotionSetup(this);
	}

	public void SetCharacterSceneController(CharacterSceneController characterSceneController)
	{
		_characterSceneController = characterSceneController;
	}

	public T GetCharacterSceneController<T>() where T : CharacterSceneController
	{
		return _characterSceneController as T;
	}

	/// <summary>
	/// Seedlings always take their parent's personality. A saved value of None falls back to the
	/// blueprint.
	/// </summary>
	public PersonalityType GetPersonality()
	{
		PersonalityType personalityType = saveData.personality;
		if (parentPlant != null)
		{
			personalityType = parentPlant.GetPersonality();
		}
		else if (personalityType == PersonalityType.None)
		{
			personalityType = blueprint.personalityType;
		}
		return personalityType;
	}

	public Transform GetLookAtTransform()
	{
		return attachmentPoints.lookAtTransform;
	}

	public void SetBodyScale(Vector3 scale)
	{
		body.SetScaleModifier(scale);
		if (legs != null)
		{
			legs.OnScaleChange();
		}
	}

	/// <summary>
	/// Reads the saved index directly, without the seedling and blueprint fallbacks of
	/// GetColorSetIndex.
	/// </summary>
	public Color32[] GetColorSet()
	{
		return PlantManager.GetColorSets()[saveData.colorSetIndex];
	}

	private void SetColorSetForIndex(int colorSetIndex, int originalColorSetIndex)
	{
		Color32[] colorSet = PlantManager.GetColorSets()[colorSetIndex];
		Color32[] originalColorSet = PlantManager.GetColorSets()[originalColorSetIndex];
		SetColorSet(colorSet, originalColorSet);
	}

	public Vector3 GetCenterPosition()
	{
		return collider.bounds.center;
	}

	public void DisableAudio()
	{
		if (characterVoice != null)
		{
			characterVoice.Disable();
		}
		if (_stateSoundController != null)
		{
			_stateSoundController.Disable();
		}
	}

	/// <summary>
	/// Swaps each shared material for its cached instance, so tinting affects this plant only.
	/// Bubble and algae-accessory materials get pushZ 0. In the lab they also get render queue 3005
	/// and stencil value 5, and are kept for MaterialsTick. A later call replaces the kept material
	/// if it finds another.
	/// </summary>
	private void InitMaterialCache(Renderer[] renderers)
	{
		if (_materialCache == null)
		{
			_materialCache = new MaterialCache();
		}
		MaterialHub materialHub = SingleBehaviour<MaterialHub>.Instance;
		Shader bubbleShader = materialHub.algaBubbleColorSwap.shader;
		Shader algaeAccessoryShader = materialHub.algaeAccessoryMaterial.shader;
		int pushZ = ShaderIDHub.Instance.pushZ;
		bool isLab = _sceneController is LabController;
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers[i];
			Material[] sharedMaterials = renderer.sharedMaterials;
			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Material material = _materialCache.Get(sharedMaterials[j]);
				if (material.shader == bubbleShader || material.shader == algaeAccessoryShader)
				{
					if (isLab)
					{
						_bubbleInstanceMaterial = material;
						_bubbleOriginalPushZ = 0f;
						material.renderQueue = 3005;
						material.SetFloat("_StencilValue", 5f);
						material.SetFloat(pushZ, 0f);
					}
					else
					{
						material.SetFloat(pushZ, 0f);
					}
				}
				// Willow trees also drop the z push on eye, eyelid and mouth materials.
				if (blueprint.type == PlantTypeID.TreeWillow)
				{
					Shader shader = material.shader;
					if (shader == materialHub.eyeMaterial.shader || shader == materialHub.eyeLidMaterial.shader || shader == materialHub.mouthMaterial.shader || shader == materialHub.mouthKeepOriginalColorsMaterial.shader)
					{
						material.SetFloat(pushZ, 0f);
					}
				}
				sharedMaterials[j] = material;
			}
			renderer.sharedMaterials = sharedMaterials;
		}
	}

	private void SetColorSet(Color32[] colorSet, Color32[] originalColorSet)
	{
		_materialCache.SetColorSet(colorSet, originalColorSet);
	}

	public void SetTint(Color color, float amount, float tintStart = 10f, float greenTintAmountMultiplier = 0f)
	{
		_materialCache.SetTint(color, amount, tintStart, greenTintAmountMultiplier);
	}

	/// <summary>
	/// OverMainFloor is false in the air, so while flying the kept bubble material always gets a
	/// push of -0.1 and is restored otherwise. The cache also gets the body's inverse position and
	/// rotation matrix, without scale, each frame.
	/// </summary>
	private void MaterialsTick()
	{
		if (_bubbleInstanceMaterial != null)
		{
			_bubbleInstanceMaterial.SetFloat(ShaderIDHub.Instance.pushZ, (state != State.Flying || OverMainFloor()) ? _bubbleOriginalPushZ : (-0.1f));
		}
		if (!(body == null))
		{
			Matrix4x4 value = Matrix4x4.TRS(body.transform.position, body.transform.rotation, Vector3.one).inverse;
			_materialCache.SetTRS(value);
		}
	}

	/// <summary>
	/// Releases what Setup registered: the locomotion controller, nurture effects, attachments and
	/// the reactor's update entry.
	/// </summary>
	protected override void Destroy()
	{
		if (locomotion != null)
		{
			locomotion.LocomotionDestroy();
		}
		nurtureEffects.Unsetup();
		attachmentPoints.Unsetup();
		if (characterReactor != null)
		{
			UpdateManager.Remove(characterReactor);
		}
	}

	public void Tick()
	{
		// Materials update even when shouldUpdate is false.
		MaterialsTick();
		if (shouldUpdate)
		{
			// Leg length multiplier 1 gives 0 and 4 gives 1; for example, 2.5 gives 0.5.
			legLengthModifier = Mathf.Lerp(0f, 1f, (legs.legLengthMultiplier - 1f) / 3f);
			// The weight part is 0 at the blueprint weight and 1 at weight 20. Surface and wetness
			// modifiers are added on top, so the sum can exceed 1.
			weightModifier = surfaceWeightModifier + wetnessWeightModifier + Mathf.Lerp(0f, 1f, (weight - blueprint.weight) / (20f - blueprint.weight));
			if (_characterSceneController != null)
			{
				_characterSceneController.Tick();
			}
			// A reactor that locks movement freezes locomotion and the state machine while look-at
			// and body keep animating.
			if (!ignoreMovementAndCollision && !characterReactor.IsLockingMovement())
			{
				locomotion.LocomotionTick();
				if (locomotion.IsControllingPlant())
				{
					// The order is read again every frame, so a controller can swap or move it at
					// any time.
					_locomotionTarget.order = locomotion.GetOrder();
					_locomotionTarget.followingTarget = true;
				}
				else
				{
					_locomotionTarget.followingTarget = false;
				}
				// State changes happen before the state's update, so a newly entered state is
				// simulated in the same frame.
				CheckForStateChange();
				switch (state)
				{
				case State.Walking:
					UpdateWalking();
					break;
				case State.Jumping:
					UpdateJump();
					break;
				case State.Flying:
					UpdateFlying();
					break;
				case State.Idle:
					UpdateIdle();
					break;
				}
				// Even when collisions are ignored, floor data still refreshes so landing checks
				// keep working.
				if (!locomotion.IgnoreCollisions())
				{
					UpdateCollisions();
				}
				else
				{
					UpdateFloorData(base.transform.position);
				}
				UpdateSpeedData();
				UpdateRotation();
				// When the legs move the body themselves, velocity is not applied here.
				if (legs == null || !legs.WantsToUpdatePosition())
				{
					base.transform.position += velocity * Time.deltaTime;
				}
				for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
				{
					subcomponentsExecutionOrder[i].Tick();
				}
			}
			else
			{
				lookAt.Tick();
				if (body != null)
				{
					body.Tick();
				}
			}
			// These run whether or not movement is locked.
			for (int j = 0; j < jiggleBones.Length; j++)
			{
				jiggleBones[j].ManualUpdate();
			}
			attachmentPoints.Tick();
			nurtureEffects.Tick();
			characterVoice.Tick();
			_stateSoundController.Tick();
			// Start requests are refreshed after the state machine has run, so CheckForStateChange
			// sees them on the next Tick.
			locomotion.UpdateShouldStartJump(jumpState);
			locomotion.UpdateShouldStartFlying(flyingState);
		}
	}

	public void FixedTick()
	{
		if (locomotion != null)
		{
			locomotion.LocomotionFixedTick();
		}
	}

	public void LateTick()
	{
		attachmentPoints.LateTick();
		if (_characterSceneController != null)
		{
			_characterSceneController.LateTick();
		}
	}

	/// <summary>
	/// With maxLength 1, a distance of 0.95 gives (0.95 - 0.5) / 0.9 = 0.5; distances of 0.5 or
	/// less give 0 and 1.4 or more give 1.
	/// </summary>
	public float GetDistanceToTargetLerp(float maxLength = 1f)
	{
		if (_locomotionTarget.followingTarget)
		{
			_distanceToTargetLerp = Mathf.Clamp01((Vector3.Distance(_locomotionTarget.order.position, base.transform.position) - maxLength * 0.5f) / (maxLength * 0.9f));
		}
		return _distanceToTargetLerp;
	}

	/// <summary>
	/// Rotation toward the order's local movement direction, or identity when there is no order or
	/// the direction is zero.
	/// </summary>
	public Quaternion GetMovementRotation()
	{
		if (_locomotionTarget != null && _locomotionTarget.order != null && _locomotionTarget.order.localMovementDirection.sqrMagnitude != 0f)
		{
			return Quaternion.LookRotation(_locomotionTarget.order.localMovementDirection);
		}
		return Quaternion.identity;
	}

	public Vector3 GetMovementForward()
	{
		if (_locomotionTarget != null && _locomotionTarget.order != null && _locomotionTarget.order.localMovementDirection.sqrMagnitude != 0f)
		{
			return base.transform.TransformDirection(_locomotionTarget.order.localMovementDirection);
		}
		return base.transform.forward;
	}

	/// <summary>
	/// Turns the character toward its horizontal movement, but only while moving faster than 0.01.
	/// A velocity that points backward is folded forward, because z may never drop below |x| /
	/// tan(maxYRotation).
	/// </summary>
	private void UpdateRotation()
	{
		if (speed > 0.01f)
		{
			Vector3 direction = velocity;
			if (_locomotionTarget != null && _locomotionTarget.order != null)
			{
				direction = GetMovementRotation() * velocity;
			}
			direction.y = 0f;
			direction = direction.normalized;
			if (maxYRotation == 0f)
			{
				direction.z = 1f;
				direction.x = 0f;
			}
			else
			{
				// With maxYRotation 45, a direction of (0.8, 0, 0.6) becomes (0.8, 0, 0.8), the
				// 45° limit. A straight backward direction becomes zero, and the sqrMagnitude
				// check below then leaves rotation unchanged.
				float minZ = Mathf.Abs(direction.x / Mathf.Tan(maxYRotation * ((float)Math.PI / 180f)));
				direction.z = Mathf.Max(minZ, direction.z);
			}
			float turnSpeed;
			Vector3 up;
			if (state == State.Flying)
			{
				// Flying tilts the up vector toward the velocity within tight limits. The tilt
				// fades in as smoothSpeed rises from 20% to 100% of maxSpeed.
				up = velocity;
				up /= speed;
				up.x = Mathf.Clamp(up.x, -0.1f, 0.1f);
				up.z = Mathf.Clamp(up.z, -0.5f, 0.5f);
				up.y = Mathf.Clamp(up.y, 0.5f, 1f);
				up = Vector3.Lerp(Vector3.up, up, (smoothSpeed - maxSpeed * 0.2f) / (maxSpeed * 0.8f));
				turnSpeed = 0.2f;
				// A seedling under cutscene control stays upright and turns toward its look-at
				// point, faster when slow. Without a point it faces world forward.
				if (parentPlant != null && locomotion is CutSceneLocomotion)
				{
					up = Vector3.up;
					Vector3? lookAtPosition = lookAt.GetLookAtPosition();
					if (lookAtPosition.HasValue)
					{
						direction = lookAtPosition.Value - base.transform.position;
						direction.y = 0f;
						turnSpeed = Mathf.Lerp(0.2f, 2f, 1f - NormalizedSpeed);
					}
					else
					{
						direction = Vector3.forward;
					}
				}
				else
				{
					// Turn rate grows with speed: at speed 4, flying turns at 0.8 and walking at
					// 2.0 per second of lerp factor.
					turnSpeed *= speed;
				}
			}
			else
			{
				turnSpeed = 0.5f * speed;
				up = Vector3.up;
			}
			Quaternion rotation = base.transform.rotation;
			if (direction.sqrMagnitude != 0f)
			{
				Quaternion targetRotation = Quaternion.LookRotation(direction, up);
				base.transform.rotation = Quaternion.Lerp(rotation, targetRotation, Time.deltaTime * turnSpeed);
			}
		}
	}

	/// <summary>
	/// The probe is raised 0.5 so a floor at the current height is still found. Rising jumps and
	/// flight only accept the main floor, while grounded or falling states take the floor below
	/// except the ignored one. An invalid result leaves the previous floorInfo in place.
	/// </summary>
	private void UpdateFloorData(Vector3 pos)
	{
		pos.y += 0.5f;
		if ((state == State.Jumping && !jumpState.isFalling) || state == State.Flying)
		{
			FloorInfo floorInfoOnMainFloor = _collisionManager.GetFloorInfoOnMainFloor(pos);
			if (floorInfoOnMainFloor.isValid)
			{
				floorInfo = floorInfoOnMainFloor;
			}
		}
		else
		{
			FloorInfo floorInfoBelowPosition = _collisionManager.GetFloorInfoBelowPosition(pos);
			if (floorInfoBelowPosition.isValid && floorInfoBelowPosition.collider.GetInstanceID() != jumpState.ignoreFloorID)
			{
				floorInfo = floorInfoBelowPosition;
			}
		}
	}

	/// <summary>
	/// Resolves the planned step against floor, shelves and walls, then rebuilds velocity from the
	/// displacement actually allowed. While jumping, it also bounces, plays impact sounds and can
	/// restart the jump.
	/// </summary>
	private void UpdateCollisions()
	{
		Vector3 position = base.transform.position;
		Vector3 nextPosition = position + velocity * Time.deltaTime;
		Vector3 floorProbePosition = nextPosition;
		// The floor probe never goes below the current floor, so a fast downward step does not
		// skip past it.
		floorProbePosition.y = Mathf.Max(floorInfo.point.y, floorProbePosition.y);
		UpdateFloorData(floorProbePosition);
		if (state == State.Walking || state == State.Idle)
		{
			// Grounded characters sink or rise toward the floor at gravity units per second; with
			// gravity 20 and a 0.02 s frame, that is 0.4 per frame.
			nextPosition.y = Mathf.MoveTowards(nextPosition.y, floorInfo.point.y, gravity * Time.deltaTime);
			if (OverMainFloor())
			{
				nextPosition = _collisionManager.SolveShelfCollision(position, nextPosition, false);
			}
		}
		// Kept so the bounce code can tell which axis the floor and walls changed.
		Vector3 preClampPosition = nextPosition;
		nextPosition.y = Mathf.Max(nextPosition.y, floorInfo.point.y);
		if (_collisionManager.ClampPositionToWalls(ref nextPosition, bodyBounds))
		{
			if (state == State.Flying || state == State.Jumping)
			{
				// A ceiling hit, where y was lowered, measures vertical speed; otherwise
				// horizontal x speed. For example, a 0.2 x step in a 0.02 s frame is 10, which is
				// above 8 and plays a sound if 0.2 s have passed since the last one.
				float impactSpeed = ((!(nextPosition.y < preClampPosition.y)) ? Mathf.Abs(preClampPosition.x - position.x) : (preClampPosition.y - position.y)) / Time.deltaTime;
				if (impactSpeed > 8f && Time.time - _lastImpactTime > 0.2f)
				{
					_lastImpactTime = Time.time;
					if (impactSpeed > LabStateSoundController.MIN_FORCE_FOR_HARD_IMPACT)
					{
						_impacts++;
					}
					bool ignoreVoice = _impacts % 5 == 0;
					_stateSoundController.Impacted(impactSpeed, ignoreVoice);
				}
			}
			else
			{
				// A wall contact while grounded restarts the hard-impact count.
				_impacts = 0;
			}
		}
		// Walking keeps the character over its floor collider, with the edge pulled in by a
		// quarter of its half width. Time spent pushed back by that edge accumulates per axis.
		if (state == State.Walking)
		{
			Bounds bounds = floorInfo.collider.bounds;
			Vector3 extents = bounds.extents;
			float halfWidth = collider.bounds.extents.x;
			extents.x -= halfWidth * 0.25f;
			extents.z -= halfWidth * 0.25f;
			Vector3 unclampedPosition = nextPosition;
			nextPosition.x = Utils.SoftClamp(position.x, nextPosition.x, new Vector2(bounds.center.x - extents.x, bounds.center.x + extents.x), halfWidth);
			nextPosition.z = Utils.SoftClamp(position.z, nextPosition.z, new Vector2(bounds.center.z - extents.z, bounds.center.z + extents.z), halfWidth);
			if (Mathf.Abs(unclampedPosition.z - nextPosition.z) > 0.001f && !OverMainFloor())
			{
				lockedByLedgeTimeZ += Time.deltaTime;
			}
			else
			{
				lockedByLedgeTimeZ = 0f;
			}
			if (Mathf.Abs(unclampedPosition.x - nextPosition.x) > 0.001f)
			{
				lockedByLedgeTime += Time.deltaTime;
			}
			else
			{
				lockedByLedgeTime = 0f;
			}
		}
		else
		{
			lockedByLedgeTime = 0f;
			lockedByLedgeTimeZ = 0f;
		}
		Vector3 previousVelocity = velocity;
		// Clamps and floor snaps feed back into velocity here, so a blocked axis loses its speed.
		velocity = (nextPosition - position) / Time.deltaTime;
		if (state != State.Jumping)
		{
			return;
		}
		// Light characters bounce harder: NormalizedWeight 0 reflects at -0.5 and keeps 0.9
		// sideways; weight 1 reflects at -0.1 and keeps 0.5.
		float reflectFactor = 0f - Mathf.Lerp(0.5f, 0.1f, NormalizedWeight);
		float keepFactor = Mathf.Lerp(0.9f, 0.5f, NormalizedWeight);
		bool bounced = false;
		if (nextPosition.y != preClampPosition.y)
		{
			// Only a lowered y, a ceiling hit, reflects vertical speed. A floor pushing y up
			// leaves the already-rebuilt velocity as it is.
			if (preClampPosition.y >= nextPosition.y)
			{
				velocity.y *= reflectFactor;
			}
			velocity.x *= keepFactor;
			jumpState.jumpForce.y *= reflectFactor;
			jumpState.jumpForce.x *= keepFactor;
			bounced = true;
			// A rising, gravity-free jump in the lab that hits the ceiling within 0.5 s of
			// SmashJumpYiey smashes the cistern and shakes the camera.
			if (state == State.Jumping && !jumpState.isFalling && ignoreGravityTimer > 0f && _sceneController is LabController && Time.time - _smashHitTime < 0.5f)
			{
				SingleUpdateManagedBehaviour<ToyManager>.Instance.cistern.CeilingSmashed();
				labCamera.StartCameraShake(10f, velocity);
			}
		}
		if (nextPosition.x != preClampPosition.x)
		{
			velocity.x *= reflectFactor;
			velocity.y *= keepFactor;
			jumpState.jumpForce.x *= reflectFactor;
			jumpState.jumpForce.y *= keepFactor;
			bounced = true;
			float previousSpeed = previousVelocity.magnitude;
			_stateSoundController.Impacted(previousSpeed * weight, previousSpeed > 12f);
		}
		// A bounce can flip a fall into a rise, which starts a fresh jump from the bounced
		// velocity, or turn a rise into a fall, which stamps the fall time.
		if (bounced)
		{
			bool jumpPreviouslyFalling = jumpState.isFalling;
			jumpState.isFalling = velocity.y <= 0f;
			if (!jumpPreviouslyFalling && jumpState.isFalling)
			{
				jumpState.fallTime = Time.time;
			}
			else if (jumpPreviouslyFalling && !jumpState.isFalling)
			{
				jumpState.startedTime = Time.time;
				jumpState.fallTime = Time.time;
				jumpState.jumpStartVelocity = velocity;
				OnJumpStart();
			}
		}
	}

	private void UpdateSpeedData()
	{
		// A NaN velocity is reset to zero so it cannot spread into position and rotation.
		if (Utils.IsNan(velocity))
		{
			velocity = Vector3.zero;
		}
		speed = velocity.magnitude;
		// A sharp change of direction above speed 0.2 triggers a happy reaction. The reference
		// velocity only updates on such a change.
		if (speed > 0.2f && Vector3.Dot(_prevVelocity, velocity) < 0.1f)
		{
			if (!characterAnimator.IsPlaying())
			{
				AnimateHappyReaction();
			}
			_prevVelocity = velocity;
		}
		// The smoothing rate is 30 at maxSpeed 5 or more and 15.5 at 2.5; at 60 fps the smoothed
		// velocity covers about half the gap per frame at rate 30.
		float smoothingRate = Mathf.Lerp(1f, 30f, maxSpeed / 5f);
		smoothVelocity = Vector3.Lerp(smoothVelocity, velocity, Time.smoothDeltaTime * smoothingRate);
		smoothSpeed = smoothVelocity.magnitude;
	}

	/// <summary>
	/// Returns the first entry of the requested type from the execution-order array, or null.
	/// </summary>
	private T GetCharacterSubcomponent<T>() where T : CharacterSubcomponent
	{
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			CharacterSubcomponent characterSubcomponent = subcomponentsExecutionOrder[i];
			if (characterSubcomponent is T)
			{
				return characterSubcomponent as T;
			}
		}
		return null;
	}

	/// <summary>
	/// Safe to call twice; the shadow is freed once and the reference cleared.
	/// </summary>
	public void RemoveShadow()
	{
		if (_shadow != null)
		{
			_shadow.Free();
			_shadow = null;
		}
	}

	/// <summary>
	/// Decides the state for this frame. Checks run in priority order per state, and each branch
	/// makes at most one transition.
	/// </summary>
	private void CheckForStateChange()
	{
		switch (state)
		{
		case State.None:
		default:
			Debug.LogError("Not a valid state");
			break;
		case State.Walking:
			if (jumpState.shouldStart)
			{
				TransitionToState(State.Jumping);
			}
			else if (flyingState.shouldStart)
			{
				TransitionToState(State.Flying);
			}
			else if (_locomotionTarget.reachedTarget)
			{
				// On arrival, the order is pinned to the current position and velocity cleared, so
				// ShouldStartFollowing stays false.
				_locomotionTarget.SetOrderPosition(base.transform.position);
				velocity *= 0f;
				TransitionToState(State.Idle);
			}
			else
			{
				// Arrival is decided one frame before the switch to Idle: the character must be
				// almost still (speed below about 0.045) and within 0.2 of the order.
				_locomotionTarget.reachedTarget = velocity.sqrMagnitude < 0.002f && !_locomotionTarget.ShouldStartFollowing();
			}
			break;
		case State.Idle:
			if (_locomotionTarget.ShouldStartFollowing())
			{
				_locomotionTarget.reachedTarget = false;
				TransitionToState(State.Walking);
			}
			else if (jumpState.shouldStart)
			{
				TransitionToState(State.Jumping);
			}
			else if (flyingState.shouldStart)
			{
				TransitionToState(State.Flying);
			}
			break;
		case State.Jumping:
			// A jump only turns into flight while a target is being followed.
			if (flyingState.shouldStart && _locomotionTarget.followingTarget)
			{
				TransitionToState(State.Flying);
			}
			else
			{
				// Landing is only re-evaluated while falling and not rising faster than 0.1. The
				// character must then be within 0.00001 of the floor height.
				if (jumpState.isFalling && velocity.y <= 0.1f)
				{
					jumpState.isJumping = Mathf.Abs(base.transform.position.y - floorInfo.point.y) >= ((!jumpState.isFalling) ? 0.1f : 1E-05f);
				}
				if (!jumpState.isJumping)
				{
					OnJumpEnd();
					TransitionToState(State.Walking);
					bool ignoreVoice = Mathf.Abs(velocity.y) > 12f;
					_stateSoundController.Landed(Mathf.Abs(velocity.y) * weight, ignoreVoice, NurtureEffects.SavedType == NurtureEffectType.Wet);
					if (ignoreVoice)
					{
						attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeReactWoozyID);
					}
					// Landing keeps some speed: with no leg bonus and no extra weight the velocity
					// is halved, and a weightModifier of 1 keeps only a tenth of that.
					velocity *= Mathf.Lerp(0.5f, 1f, legLengthModifier) * Mathf.Lerp(1f, 0.2f, weightModifier);
				}
			}
			break;
		case State.Flying:
		{
			// The first 0.5 s of flight never lands, so a pickup from the floor does not end at
			// once.
			bool justStarted = Time.time - flyingState.startedTime < 0.5f;
			bool onMainFloor = floorInfo.isMainFloor && Mathf.Abs(base.transform.position.y - floorInfo.point.y) < 0.001f;
			if (!flyingState.simmulatingSwimming && onMainFloor && !justStarted)
			{
				Vector3 pushForce = velocity;
				pushForce *= weight;
				// The push into the body scales with weight and always presses down by at least
				// the weight.
				pushForce.y = Mathf.Min(pushForce.y, 0f - weight);
				if (body != null)
				{
					body.ApplyPushForce(pushForce);
				}
				TransitionToState(State.Walking);
				_stateSoundController.Landed(Mathf.Abs(pushForce.y), hurtLanding: false, NurtureEffects.SavedType == NurtureEffectType.Wet);
			}
			else if (!_locomotionTarget.followingTarget)
			{
				TransitionToState(State.Jumping);
				if (velocity.sqrMagnitude > 50f)
				{
					_stateSoundController.Thrown();
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// First runs the entry steps for the new state, then the exit steps for the current one, and
	/// only then stores the new state. The exit steps can therefore see both.
	/// </summary>
	private void TransitionToState(State state)
	{
		switch (state)
		{
		case State.Idle:
			_idleStartTime = Time.time;
			break;
		case State.Jumping:
			jumpState.startedTime = Time.time;
			jumpState.fallTime = Time.time;
			jumpState.isFalling = false;
			jumpState.isJumping = true;
			jumpState.jumpUsed = true;
			jumpState.hasPlayedSound = false;
			jumpState.startedInMidAir = this.state == State.Flying;
			jumpState.isWeightedJump = true;
			// A jump that leaves a flight begun on the ground within 0.5 s is a flick: velocity is
			// scaled from 1.3 for light to 0.4 for heavy plants, and gravity is paused for 0.1 s.
			if (jumpState.startedInMidAir && !flyingState.startedInMidAir && jumpState.startedTime - flyingState.startedTime < 0.5f)
			{
				float normalizedWeight = NormalizedWeight;
				jumpState.jumpStartVelocity *= Mathf.Lerp(1.3f, 0.4f, normalizedWeight);
				ignoreGravityTimer = 0.1f;
				if (jumpState.jumpStartVelocity.y > 0.1f)
				{
					Vector3 position = base.transform.position;
					Vector3 worldPos = position;
					worldPos.y -= 0.5f;
					// Probes upward from just below the character at a depth 80% of the way toward
					// the scene's back edge, looking for a shelf overhead.
					worldPos.z = _collisionManager.sceneBounds.center.z - _collisionManager.sceneBounds.extents.z * 0.8f;
					FloorInfo floorInfoAbovePosition = _collisionManager.GetFloorInfoAbovePosition(worldPos);
					if (_collisionManager.IsShelfCollider(floorInfoAbovePosition.collider))
					{
						float distanceToShelfTop = Mathf.Abs(position.y - floorInfoAbovePosition.collider.bounds.max.y);
						// Toward a shelf, the jump is sent back at least -10 in z and must rise at
						// least 25 * distance / 5, capped at 25. For example, a shelf top 2 units
						// away gives 10.
						jumpState.jumpStartVelocity.z = Mathf.Min(-10f, jumpState.jumpStartVelocity.z);
						float minRiseSpeed = 25f * Mathf.Lerp(0f, 1f, distanceToShelfTop / 5f);
						if (jumpState.jumpStartVelocity.y < minRiseSpeed)
						{
							jumpState.jumpStartVelocity.y = minRiseSpeed;
						}
						// Plants with NormalizedWeight above 0.75 get up to 20% extra. The jump is
						// then marked unweighted so UpdateJump uses the light gravity factor.
						jumpState.jumpStartVelocity *= Mathf.Lerp(1f, 1.2f, (normalizedWeight - 0.75f) / 0.25f);
						jumpState.isWeightedJump = false;
					}
				}
			}
			_stateSoundController.Jumped();
			OnJumpStart();
			break;
		case State.Flying:
			flyingState.startedTime = Time.time;
			flyingState.flyingUsed = true;
			flyingState.startedInMidAir = jumpState.isJumping;
			flyingState.startedInMainFloor = OverMainFloor();
			flyingState.hasPlayedSound = false;
			_stateSoundController.PickedUp();
			OnFlyStart();
			break;
		default:
			Debug.LogError("Not a valid state");
			break;
		case State.Walking:
			break;
		}
		switch (this.state)
		{
		// Leaving Idle stops a running idle reaction and allows the next one at once. The animator
		// goes back to body-only masking.
		case State.Idle:
			if (characterAnimator.IsIdling())
			{
				characterReactor.StopReaction();
				_nextIdleCallTime = -1f;
			}
			characterAnimator.SetMaskType(CharacterMaskType.BodyOnly);
			break;
		case State.Jumping:
			// Leaving a jump clears the fall flag and the ignored floor; landing into walking also
			// shakes the camera.
			jumpState.isFalling = false;
			jumpState.ignoreFloorID = -1;
			if (state == State.Walking)
			{
				Shake();
			}
			break;
		case State.Flying:
			// Leaving flight for anything but a jump clears the jump flags, so a later landing
			// check does not use stale values.
			if (state != State.Jumping)
			{
				jumpState.isJumping = false;
				jumpState.isFalling = false;
			}
			OnFlyEnd();
			break;
		}
		this.state = state;
	}

	/// <summary>
	/// Only plants heavier than 4 shake the camera: weight 4 gives 0.5, weight 5 gives 0.75, and 6
	/// or more gives 1.
	/// </summary>
	private float GetCameraShakeAmount()
	{
		float excessWeight = weight - 4f;
		if (excessWeight < 0f)
		{
			return 0f;
		}
		return Mathf.Lerp(0.5f, 1f, excessWeight / 2f);
	}

	/// <summary>
	/// Walking steers toward a target: the locomotion order first, then a pending swipe, then a
	/// collision push. With none, it plays the deceleration curve from the speed it had when the
	/// target disappeared.
	/// </summary>
	private void UpdateWalking()
	{
		Vector3 position = base.transform.position;
		Vector3 nextPosition = position + velocity * Time.deltaTime;
		Vector3 targetPosition = Vector3.zero;
		bool hasTarget = false;
		if (_locomotionTarget.followingTarget)
		{
			hasTarget = true;
			Vector3 orderPosition = _locomotionTarget.order.position;
			// A NaN order position is not copied, so the target stays at the zero vector.
			if (!Utils.IsNan(orderPosition))
			{
				targetPosition = orderPosition;
			}
		}
		else if (_releaseForce.sqrMagnitude != 0f)
		{
			hasTarget = true;
			targetPosition = position + _releaseForce;
			if (_pendingFootsteps < 0)
			{
				_releaseForce *= 0f;
			}
		}
		// A collision push only runs while nothing else is steering, and any other target cancels
		// it.
		if (!hasTarget && _applyingCollisionImpact)
		{
			// The curve's clock runs faster for stronger hits; the push ends once the scaled time
			// passes the curve's duration.
			float impactTime = (Time.time - _collisionStartTime) / _collisionAnimationSpeed;
			_collisionImpactForce = _collisionImpartStartForce * _collisionCurve.Evaluate(impactTime);
			targetPosition = position + _collisionImpactForce;
			hasTarget = true;
			if (impactTime > _collisionDuration)
			{
				_applyingCollisionImpact = false;
			}
		}
		else
		{
			_applyingCollisionImpact = false;
		}
		if (hasTarget)
		{
			float distanceToTarget = Vector3.Distance(targetPosition, position);
			// With damp 0.8 and no modifiers, a 0.02 s frame removes 1.6% of velocity. Full extra
			// weight removes all damping, and long legs halve it.
			float damping = damp * Mathf.Lerp(1f, 0.5f, legLengthModifier) * Mathf.Lerp(1f, 0f, weightModifier);
			velocity -= velocity * Mathf.Min(1f, damping * Time.deltaTime);
			float pull = toTargetFactor * Mathf.Lerp(1f, 8f, legLengthModifier) * Mathf.Lerp(1f, 0.05f, weightModifier) * speedBoostModifier;
			// The pull is scaled by leg length (up to 8x), weight (down to 0.05x) and boost. Each
			// frame's added speed is capped at the remaining distance.
			velocity += Vector3.MoveTowards(Vector3.zero, (targetPosition - nextPosition) * pull * Time.deltaTime, distanceToTarget);
			// maxSpeed 5 with weightModifier 0.5 caps walking at 3.75 before the boost.
			float speedCap = maxSpeed * Mathf.Lerp(1f, 0.5f, weightModifier);
			velocity = Vector3.ClampMagnitude(velocity, speedCap * speedBoostModifier);
			// The dampening curve is read by distance. A boost of 2 reads it at 0.75 of the
			// distance; boosts of 1 or less read the raw distance.
			float time = distanceToTarget * Mathf.Lerp(0.5f, 1f, 1f / speedBoostModifier);
			velocity *= animationCurveBlueprint.velocityDampeningAtTargetPosition.Evaluate(time);
			_decelerateStartTime = -1f;
			return;
		}
		if (_decelerateStartTime < 0f)
		{
			_decelerateStartTime = Time.time;
			_decelerateStartVelocity = velocity;
		}
		// Long legs slow the deceleration clock to as little as half speed.
		float decelerationTime = (Time.time - _decelerateStartTime) * Mathf.Lerp(1f, 0.5f, legLengthModifier);
		velocity = _decelerateStartVelocity * animationCurveBlueprint.decelerationCurve.Evaluate(decelerationTime);
	}

	/// <summary>
	/// Every jump start, including bounce restarts, replaces velocity with the stored start
	/// velocity before subcomponents are told.
	/// </summary>
	private void OnJumpStart()
	{
		velocity = jumpState.jumpStartVelocity;
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnJumpStart();
		}
	}

	private void OnJumpEnd()
	{
		nurtureEffects.OnJumpEnd();
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnJumpEnd();
		}
	}

	private void OnFlyStart()
	{
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnFlyStart();
		}
		AnimateHappyReaction();
	}

	private void OnFlyEnd()
	{
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnFlyEnd();
		}
		AnimateHappyReaction();
	}

	/// <summary>
	/// Controls the animation mask and schedules idle reactions. Reactions start only after 1 s
	/// without touch, while no footstep plays and the reactor allows it. The next one is then
	/// scheduled 10 to 20 s later.
	/// </summary>
	private void UpdateIdle()
	{
		bool recentlyTouched = false;
		// In the chart scene, a touch in the last 0.5 s keeps the body-only mask.
		if (_sceneController is ChartController)
		{
			recentlyTouched = Time.time - _lastTouchTime < 0.5f;
			if (recentlyTouched)
			{
				characterAnimator.SetMaskType(CharacterMaskType.BodyOnly);
			}
		}
		if (!legs.IsDoingFootstep() && !recentlyTouched && characterAnimator.GetMaskType() != CharacterMaskType.None)
		{
			characterAnimator.SetMaskType(CharacterMaskType.None);
		}
		if (Time.time - _idleStartTime > 0f && Time.time - _lastTouchTime > 1f && characterReactor.CanIdle() && !legs.IsDoingFootstep() && Time.time > _nextIdleCallTime)
		{
			// A loop is started if none is running; otherwise a one-off idle plays over it.
			bool isLoopingIdle = characterAnimator.IsLoopingIdle() && characterAnimator.IsPlaying();
			_nextIdleCallTime = Time.time + UnityEngine.Random.Range(10f, 20f);
			if (!isLoopingIdle)
			{
				characterReactor.React(ReactionEnum.IdleLoop, 0f, -1f, false);
			}
			else
			{
				characterReactor.React(ReactionEnum.Idle, 0f, -1f, false);
			}
		}
	}

	/// <summary>
	/// Light or unweighted jumps get half gravity and the heaviest get 0.8, so gravity 20 gives 10
	/// to 16. Once falling, gravity ramps to double over 0.5 s.
	/// </summary>
	private void UpdateJump()
	{
		float gravityFactor = Mathf.Lerp(0.5f, 0.8f, jumpState.isWeightedJump ? NormalizedWeight : 0f);
		float currentGravity = ((ignoreGravityTimer > 0f) ? 0f : (gravity * gravityFactor));
		if (jumpState.isFalling)
		{
			currentGravity *= Mathf.Lerp(1f, 2f, (Time.time - jumpState.fallTime) / 0.5f);
		}
		if (ignoreGravityTimer > 0f)
		{
			ignoreGravityTimer -= Time.deltaTime;
		}
		// The stored jump force fades each frame: y by a fraction tied to gravity and x by half
		// the frame time.
		jumpState.jumpForce.y = Mathf.Lerp(jumpState.jumpForce.y, 0f, currentGravity * Time.deltaTime * 0.1f);
		jumpState.jumpForce.x = Mathf.Lerp(jumpState.jumpForce.x, 0f, Time.deltaTime * 0.5f);
		velocity += (jumpState.jumpForce + Vector3.down * currentGravity) * Time.deltaTime;
		// The apex is detected here, where vertical speed reaches zero, and stamps the fall time
		// used by the gravity ramp.
		if (!jumpState.isFalling && velocity.y <= 0f)
		{
			jumpState.isFalling = true;
			jumpState.fallTime = Time.time;
		}
		// The grunt plays once, 0.06 s after the jump starts.
		if (!jumpState.hasPlayedSound && jumpState.startedTime < Time.time - 0.06f)
		{
			jumpState.hasPlayedSound = true;
			characterVoice.PlayVoice(CharacterVoice.VoiceEffect.jumpGrunt);
		}
	}

	/// <summary>
	/// With no target, velocity is left unchanged, so the character keeps drifting until
	/// CheckForStateChange turns the flight into a fall.
	/// </summary>
	private void UpdateFlying()
	{
		Vector3 targetPosition = base.transform.position;
		Vector3 currentPosition = targetPosition;
		float flyingTime = Time.time - flyingState.startedTime;
		bool hasTarget = false;
		if (_locomotionTarget.followingTarget)
		{
			hasTarget = true;
			targetPosition = _locomotionTarget.order.position;
		}
		if (hasTarget)
		{
			float distanceToTarget = Vector3.Distance(targetPosition, currentPosition);
			float startSpeedFactor = (flyingState.startedInMidAir ? 1f : animationCurveBlueprint.flyingStartSpeedFactor.Evaluate(flyingTime));
			float dampening = animationCurveBlueprint.velocityDampeningAtTargetPosition.Evaluate(distanceToTarget);
			if (flyingState.simmulatingSwimming)
			{
				// Swimming blends toward the velocity that would reach the target in one frame, at
				// a rate of 20 per second. It skips the flight pull and cap.
				velocity = Vector3.Lerp(velocity, (targetPosition - currentPosition) / Time.deltaTime, Time.deltaTime * 20f);
				if (flyingTime > 3f && blueprint.likesWater && characterVoice.Available(2f))
				{
					characterVoice.PlayVoice(CharacterVoice.VoiceEffect.singing);
				}
				return;
			}
			if (HasTouch())
			{
				targetPosition.y += FLYING_OFFSET;
			}
			Vector3 nextPosition = base.transform.position + velocity * Time.deltaTime;
			// Damping removes flyingDamping times the frame time, clamped so it can stop but never
			// reverse motion; 20 at 0.02 s removes 40%.
			velocity -= Vector3.ClampMagnitude(velocity * Time.deltaTime * flyingDamping, velocity.magnitude);
			flyingState.toTarget = targetPosition - nextPosition;
			if (flyingTime > 3f && characterVoice.Available(4f) && velocity.sqrMagnitude > 100f)
			{
				characterVoice.PlayVoice(CharacterVoice.VoiceEffect.anticipation);
			}
			float pull = flyingToTargetFactor * Mathf.Lerp(1f, 0.5f, weightModifier);
			float speedCap = flyingMaxSpeed * Mathf.Lerp(1f, 0.5f, weightModifier);
			// Pull is scaled by weight, the dampening curve near the target and the start ramp,
			// and is capped at flyingMaxSpeed. For example, 30 drops to 15 at a weightModifier of
			// 1.
			velocity = Vector3.ClampMagnitude((velocity + flyingState.toTarget * (pull * dampening * Time.deltaTime)) * startSpeedFactor, speedCap);
		}
	}

	/// <summary>
	/// Sets Jumping directly, with no entry or exit steps and no OnJumpStart, so velocity is
	/// untouched. Without playSound the jump grunt is marked as played.
	/// </summary>
	public void ForceJumpState(bool playSound = false)
	{
		state = State.Jumping;
		jumpState.isJumping = true;
		jumpState.startedInMidAir = false;
		jumpState.isWeightedJump = true;
		if (!playSound)
		{
			jumpState.hasPlayedSound = true;
		}
	}

	public bool IsFalling()
	{
		return state == State.Jumping && jumpState.isFalling;
	}

	public bool IsSeedling()
	{
		return parentPlant != null;
	}

	public bool HasTouch()
	{
		if (!(locomotion is TouchLocomotion touchLocomotion))
		{
			return false;
		}
		return touchLocomotion.HasTouch();
	}

	public bool IsMainPlant()
	{
		return _sceneController.currentPlant == this;
	}

	public bool IsInAirState()
	{
		if (state != State.Flying)
		{
			return state == State.Jumping;
		}
		return true;
	}

	/// <summary>
	/// Always false in the air. On the ground, any floor counts as main outside the lab.
	/// </summary>
	public bool OverMainFloor()
	{
		if (!IsInAirState())
		{
			if (!floorInfo.isMainFloor)
			{
				return !(_sceneController is LabController);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moss in body-only mask alternates top and back by impact parity. Others play left on the
	/// first impact and front after that.
	/// </summary>
	public void OnObjectImpact(GameObject go, int airImpactsCount)
	{
		if (blueprint.group == PlantGroupID.Moss && characterAnimator.GetMaskType() == CharacterMaskType.BodyOnly)
		{
			characterAnimator.Play((airImpactsCount % 2 == 0) ? ReactionEnum.AlgaeImpactTop : ReactionEnum.AlgaeImpactBack);
		}
		else
		{
			characterAnimator.Play((airImpactsCount > 1) ? ReactionEnum.AlgaeImpactFront : ReactionEnum.AlgaeImpactLeft);
		}
	}

	/// <summary>
	/// Handles one footstep: it uses up a swipe step, shakes the camera, spawns dust or splash
	/// particles, notifies the lab and OnStep listeners, and plays wet, moist and normal step
	/// sounds.
	/// </summary>
	public void OnFootstep(CharacterLeg leg, FloorInfo floor)
	{
		_pendingFootsteps--;
		Shake(Vector3.down * velocity.magnitude);
		// Dust scales with weight and speed: weight 4 at full speed gives 1, and speed 0.2 gives
		// 0.
		float dustStrength = weight / 4f * ((NormalizedSpeed - 0.2f) / 0.8f);
		StrengthBasedParticleSystem particles;
		WaterTankController waterTankController = GameManager.Instance.GetCurrentSceneController<WaterTankController>();
		// Under the water-tank surface, once its sound has faded in past 0.9, dust is quadrupled
		// and splash particles are used.
		if (waterTankController != null && leg.footPosition.y < waterTankController.waterTank.waterLevelPosition.y && waterTankController.GetFadingSoundLevel() > 0.9f)
		{
			dustStrength *= 4f;
			particles = _floorFootstepInWaterParticles;
			// Wet sounds fade in over 0.3 s since the last counted footstep. They are computed
			// before PlayFootStepSound updates that time.
			float volume = Mathf.InverseLerp(0f, 0.3f, Time.time - _lastFootstepTime) * waterTankController.GetFadingSoundLevel();
			AudioManager.PlayEffect(AudioHub.general.plantFootstepWet, leg.footPosition, NormalizedSpeed * volume, -1f);
		}
		else
		{
			particles = _floorFootstepParticles;
		}
		LabController labController = GameManager.Instance.GetCurrentSceneController<LabController>();
		if (labController)
		{
			labController.OnCharacterFootstep(leg.footPosition, this);
		}
		particles.Play(leg.footPosition, Quaternion.identity, dustStrength);
		if (OnStep != null)
		{
			OnStep(leg.footPosition, weight);
		}
		if (!waterTankController && NurtureEffects.SavedType == NurtureEffectType.Wet && IsMainPlant())
		{
			float volume = Mathf.InverseLerp(0f, 0.3f, Time.time - _lastFootstepTime) * GameManager.Instance.currentSceneController.GetFadingSoundLevel();
			AudioManager.PlayEffect(AudioHub.general.plantFootstepMoist, leg.footPosition, NormalizedSpeed * volume, -1f);
		}
		PlayFootStepSound(leg.footPosition);
	}

	/// <summary>
	/// Weight picks the sound: tiny up to 0.5, light up to 2, medium up to 3, heavy above.
	/// </summary>
	private void PlayFootStepSound(Vector3 position)
	{
		SAEffect footstepSound = ((weight <= 0.5) ? AudioHub.general.plantFootstepTiny : ((weight <= 2f) ? AudioHub.general.plantFootstepLight : ((!(weight <= 3f)) ? AudioHub.general.plantFootstepsHeavy : AudioHub.general.plantFootstepsMedium)));
		float volume = Mathf.Clamp(NormalizedSpeed, 0.15f, 1f);
		// Steps 0.1 s apart after a counted step play at 0.4 and 0.8 volume; the time only moves
		// on when more than 0.25 s have passed, so quick steps stay soft.
		volume *= Mathf.InverseLerp(0f, 0.25f, Time.time - _lastFootstepTime);
		if (IsSeedling())
		{
			volume *= 0.2f;
		}
		if (Time.time - _lastFootstepTime > 0.25)
		{
			_lastFootstepTime = Time.time;
		}
		AudioManager.PlayEffect(footstepSound, position, volume, -1f);
	}

	/// <summary>
	/// Does nothing without a lab camera or while it already shakes. A zero argument falls back to
	/// the current velocity, and the shake is scaled by NormalizedSpeed.
	/// </summary>
	public void Shake(Vector3 velocity = default(Vector3))
	{
		if (!(labCamera == null) && !labCamera.IsShaking())
		{
			if (velocity.sqrMagnitude == 0f)
			{
				velocity = this.velocity;
			}
			float cameraShakeAmount = GetCameraShakeAmount();
			if (cameraShakeAmount > 0f)
			{
				labCamera.StartCameraShake(cameraShakeAmount * NormalizedSpeed, velocity);
			}
		}
	}

	public void AnimateHappyReaction()
	{
		attachmentPoints.AnimateHappyReaction();
	}

	public void SmashJumpYiey()
	{
		_smashHitTime = Time.time;
	}

	/// <summary>
	/// A touch cancels idle timing, notifies subcomponents, forces a step in the chart scene and
	/// voices a call. A voice already playing is only interrupted in the chart scene.
	/// </summary>
	public void OnTouchStart(PanState panState, bool playUniqueCall = false)
	{
		AnimateHappyReaction();
		_lastTouchTime = Time.time;
		_nextIdleCallTime = -1f;
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnTouchStart(panState);
		}
		if (_sceneController is ChartController)
		{
			legs.ForceStep();
		}
		CharacterVoice.VoiceEffect effect = (playUniqueCall ? CharacterVoice.VoiceEffect.uniqueCall : CharacterVoice.VoiceEffect.eating);
		if (!characterVoice.IsPlaying())
		{
			characterVoice.PlayVoice(effect);
		}
		else if (_sceneController is ChartController)
		{
			characterVoice.InterruptPlay(effect);
		}
	}

	public void OnTouchUpdate(PanState panState)
	{
		_lastTouchTime = Time.time;
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnTouchUpdate(panState);
		}
	}

	/// <summary>
	/// A slide that ends on the ground, with no jump pending, turns into a walk toward the release
	/// point; any other release clears the swipe.
	/// </summary>
	public void OnTouchEnd(PanState panState)
	{
		if (panState != null && (panState.Touch.HorizontallySlided || panState.Touch.VerticallySlided) && !jumpState.shouldStart && !IsInAirState())
		{
			int shelfIndex = _collisionManager.IndexOfShelf(floorInfo.collider);
			// A downward slide on a shelf drops through it, jumping with velocity (0, 10, 2) and
			// ignoring that floor. On the bottom shelf, 1.5 units from its front edge, this
			// becomes (0, 20, 6).
			if (panState.Touch.VerticallySlided && panState.Touch.DeltaPosition.y < 0f && shelfIndex >= 0)
			{
				lockedByLedgeTimeZ = 10f;
				jumpState.shouldStart = true;
				Vector3 dropVelocity = new Vector3(0f, 10f, 2f);
				if (_collisionManager.IsShelfIndexBottomShelf(shelfIndex))
				{
					float distanceToShelfEdge = floorInfo.collider.bounds.max.z - base.transform.position.z;
					dropVelocity.z *= distanceToShelfEdge * 2f;
					dropVelocity.y *= 2f;
				}
				jumpState.jumpStartVelocity = dropVelocity;
				jumpState.ignoreFloorID = floorInfo.collider.GetInstanceID();
			}
			Vector3 swipe = panState.CurrentTransformedPosition - base.transform.position;
			swipe.y = 0f;
			// Half of any earlier swipe is kept, so repeated swipes add up.
			_releaseForce = _releaseForce * 0.5f + swipe;
			// A 6-unit swipe with maxSpeed 5 gives 4 * 3 = 12 footsteps before the swipe is
			// dropped.
			_pendingFootsteps = Mathf.RoundToInt(Mathf.Lerp(1f, 4f, swipe.magnitude / 6f) * Mathf.Lerp(1f, 3f, maxSpeed / 5f));
		}
		else
		{
			_releaseForce = Vector3.zero;
			_pendingFootsteps = 0;
		}
		for (int i = 0; i < subcomponentsExecutionOrder.Length; i++)
		{
			subcomponentsExecutionOrder[i].OnTouchEnd(panState);
		}
	}

	public void AllowEnteringIdle(float time)
	{
		_nextIdleCallTime = time;
	}

	/// <summary>
	/// Only reacts to physics hits while not following a target. The horizontal relative velocity
	/// in local space is divided by 10 and capped at 15. A speed of 100 gives a push of 10 played
	/// at about 1.17 times curve speed.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		if (_locomotionTarget == null || !_locomotionTarget.followingTarget)
		{
			if (collision.rigidbody != null && lookAt != null)
			{
				lookAt.LookAtCollider(collision.collider, 1f, -1f);
			}
			_collisionImpactForce = base.transform.InverseTransformVector(collision.relativeVelocity);
			_collisionImpactForce.y = 0f;
			_collisionImpactForce = Vector3.ClampMagnitude(_collisionImpactForce / 10f, 15f);
			_collisionImpartStartForce = _collisionImpactForce;
			_applyingCollisionImpact = true;
			_collisionStartTime = Time.time;
			_collisionAnimationSpeed = Mathf.Lerp(0.5f, 1.5f, _collisionImpactForce.magnitude / 15f);
		}
	}

	/// <summary>
	/// Walks the hierarchy depth first, last child first, for at most 200 transforms, writing one
	/// line per transform with its local position, rotation and scale, plus its jiggle-bone axes
	/// when present.
	/// </summary>
	public string DebugStringsForTransformsAndJiggleBones()
	{
		StringBuilder stringBuilder = new StringBuilder();
		int transformsLeft = 200;
		Stack<Transform> stack = new Stack<Transform>();
		stack.Push(base.transform);
		while (stack.Count > 0 && transformsLeft-- > 0)
		{
			Transform transform = stack.Pop();
			for (int i = 0; i < transform.childCount; i++)
			{
				stack.Push(transform.GetChild(i));
			}
			stringBuilder.Append(transform.name).Append(": ").Append(transform.localPosition)
				.Append(" ")
				.Append(transform.localRotation)
				.Append(" ")
				.Append(transform.localScale);
			JiggleBone jiggleBone = transform.GetComponent<JiggleBone>();
			if (jiggleBone != null)
			{
				stringBuilder.Append(" jiggle: ").Append(jiggleBone.boneUpAxis).Append(" ")
					.Append(jiggleBone.boneAxis)
					.Append(" ")
					.Append(jiggleBone.boneFixRotation);
			}
			stringBuilder.Append("\n");
		}
		return stringBuilder.ToString();
	}
}
