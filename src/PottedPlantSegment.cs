/*
 * Runs one segment of a potted plant. Awake gathers the attachment points and Animation,
 * randomizes the start rotation and this segment's look factors, and records its first child's
 * resting offset. Setup binds the plant, stamps the plant type on the attachment points and
 * installs clips under fixed names. SetParentPivot must come before Tick, which follows that
 * pivot, ticks attachments, fires a delayed poke and lets _movementRef decay. LookAtPos, the poke
 * methods and the grow methods drive rotation, offsets and clips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telvelix;

public class PottedPlantSegment : MonoBehaviour
{
	private static string SIDEWAYS_TRANSFORMS_PATTERN = "(leaf.*_mesh|leaf.*_jnt_phys|branch.*_jnt_attach.*)";

	[HideInInspector]
	public string importFileChecksum;

	[System.NonSerialized]
	public PottedPlantSegmentBlueprint segmentBlueprint;
	
	[Header("Config")]
	public Vector3 startRotation;

	[Header("Refs")]
	public Transform growingPivot;
	private Transform _parentPivot;
	
	[System.NonSerialized]
	public PottedPlant pottedPlant;

	float _animateDelayed = -1;

	#region private
	AttachmentPoint[] _attachmentPoints;
	int[] _shuffledAttachmentIndices;

	Transform _growingPivotParent;
	Vector3 _growingPivotlocalPos;

	Animation _animation;

	enum ReactionState {
		None,
		Poke
	}
	ReactionState _pendingAnimation;
	float _pendingAnimationSpeed;

	Vector3 _idleLocalPosition;
	float _uniqueRandToTarget;
	float _uniqueRandRotSpeed;
	float _movementRef;

	const string _growAnimation = "Grow";
	const string _pokeAnimation = "Poke";

	bool _isNull;
	SidewaysTransform[] _sidewaysTransforms;
	#endregion

	/// <summary>
	/// Built on first read; AnimateSillhouete reads the backing field, so it skips these transforms
	/// until something has read this property.
	/// </summary>
	public SidewaysTransform[] sidewaysTransforms {
		get {
			if (_sidewaysTransforms == null) {
				CacheSidewaysTransforms();
			}
			return _sidewaysTransforms;
		}
	}
	
	[System.NonSerialized]
	public SidewaysTransform originalTransformInfo;
	private void CacheSidewaysTransforms() {
		List<Transform> transforms = transform.FindAllMatchingRecursively(SIDEWAYS_TRANSFORMS_PATTERN);
		_sidewaysTransforms = new SidewaysTransform[transforms.Count];

		for (int i = 0; i < _sidewaysTransforms.Length; i++) {
			_sidewaysTransforms[i] = new SidewaysTransform(transforms[i]);
		}
	}

	public void Awake() {
		_attachmentPoints = GetComponentsInChildren<AttachmentPoint>();
		_animation = GetComponentInChildren<Animation>();
		_shuffledAttachmentIndices = Utils.PopulateIndexArray(_attachmentPoints.Length);

		transform.rotation = Quaternion.Euler(startRotation.RandomRange());

		// A segment with no children skips LookAtPos, which moves its first child.
		_isNull = transform.childCount == 0;
		if (!_isNull) {
			_idleLocalPosition = transform.GetChild(0).localPosition;
		}

		originalTransformInfo = new SidewaysTransform(transform);
		// Forced to true after the constructor's test, so a segment root always takes the left
		// silhouette curve.
		originalTransformInfo.leftSide = true;
		_uniqueRandToTarget = Random.Range(1f, 3f);
		_uniqueRandRotSpeed = Random.Range(0.8f, 1.2f);

		if (growingPivot == null) {
			growingPivot = transform.FindMatchingRecursively("locator.*|zz");
		}
	}
	public void Setup(
		PottedPlant pottedPlant,
		PottedPlantSegmentAnimationOverride animations
	) {
		this.pottedPlant = pottedPlant;

		// Without an Animation, Setup returns here and the attachment points are not stamped
		// either.
		if (_animation == null) {
			return;
		}

		for (int i = 0; i < _attachmentPoints.Length; i++) {
			var point = _attachmentPoints[i];
			point.plantTypeID = pottedPlant.GetPottedPlantTypeID();
		}
		
		animations.AddToAnimation(_animation);
	}

	public float GetMovementRef() {
		return _movementRef;
	}

	public virtual void Tick() {
		if (_animateDelayed > 0) {
			_animateDelayed -= Time.deltaTime;
			// _animateDelayed at -1 means nothing is pending; a positive value counts down and
			// fires the stored poke once it passes zero.
			if (_animateDelayed < 0 && _pendingAnimation == ReactionState.Poke) {
				AnimatePoke(_pendingAnimationSpeed);
			}
		}

		transform.position = _parentPivot.position;

		for (int i = 0; i < _attachmentPoints.Length; i++) {
			_attachmentPoints[i].Tick();
		}

		// Decays toward zero at a rate of 3 per second; at 60 frames a second it loses about 5%
		// each frame.
		_movementRef = Mathf.Lerp(_movementRef, 0, Time.deltaTime * 3);
	}

	#region attachments
	public void SetParentPivot(Transform pivot) {
		transform.position = pivot.position;
		_parentPivot = pivot;
	}
	public int AttachmentPointsCount() {
		return _attachmentPoints.Length;
	}
	public AttachmentPoint GetAttachmentPoint(int i) {
		return _attachmentPoints[i];
	}
	public int GetAttachmentPointsTypeMask() {
		int mask = 0;

		for (int i = 0; i < _attachmentPoints.Length; i++) {
			// One bit per type value, so type 2 sets bit 4; type values must stay under 32.
			mask |= 1 << (int)_attachmentPoints[i].type;
		}

		return mask;
	}
	public AttachmentPoint GetRandomAvailableAttachmentPoint() {
		for (int i = 0; i < _attachmentPoints.Length; i++) {
			// Walks the order left by the last shuffle for the first point without an accessory;
			// returns null when all are taken.
			AttachmentPoint attachmentPoint = _attachmentPoints[_shuffledAttachmentIndices[i]];
			if (!attachmentPoint.HasAccessory())
				return attachmentPoint;
		}
		return null;
	}
	public AttachmentPoint GetRandomAvailableAttachmentPointForAccessory(AccessoryID accessoryID, System.Random random) {
		// Resets the order before shuffling, so the result depends only on the given Random's
		// state.
		for (int i = 0; i < _shuffledAttachmentIndices.Length; i++) {
			_shuffledAttachmentIndices[i] = i;
		}

		Utils.ShuffleArray(_shuffledAttachmentIndices, random);

		for (int i = 0; i < _attachmentPoints.Length; i++) {
			AttachmentPoint attachmentPoint = _attachmentPoints[_shuffledAttachmentIndices[i]];
			if (!attachmentPoint.HasAccessory() && attachmentPoint.InterestedIn(accessoryID))
				return attachmentPoint;
		}
		return null;
	}
	#endregion

	public Vector3 GetTopPosition() {
		return growingPivot.position;
	}
	public Vector3 GetCenterPosition() {
		// Midpoint between the base and the top pivot.
		return Vector3.Lerp(growingPivot.position, transform.position, 0.5f);
	}
	public Vector3 GetBasePosition() {
		return transform.position;
	}

	public void MultiplyScale(float scale) {
		// Scales the stored original and target too, so later silhouette passes start from the new
		// size.
		transform.localScale *= scale;
		originalTransformInfo.originalScale *= scale;
		originalTransformInfo.targetScale *= scale;
	}

	#region animation
	public void LookAtPos(Vector3 position, float weight = 1f) {
		if (_isNull) {
			return;
		}
		PottedPlantBlueprint blueprint = pottedPlant._blueprint;

		// The turn is capped between 1 degree at weight 0 and the blueprint's maximum at weight 1.
		float maxAngle = Mathf.Lerp(1f, blueprint.maxLookAtRotation, weight);

		Vector3 toTarget = position - transform.position;
		// Sideways distance is stretched by this segment's random 1 to 3 factor.
		toTarget.x *= _uniqueRandToTarget;

		Quaternion rotation = Quaternion.LookRotation(toTarget, Vector3.up);
		rotation = Quaternion.RotateTowards(Quaternion.identity, rotation, maxAngle);

		float lookingSpeed = blueprint.lookAtRotationSpeed * Mathf.Lerp(0.5f, 1f, weight);
		transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * lookingSpeed * _uniqueRandRotSpeed);

		//reaction
		Vector3 maxReactionOffset = blueprint.maxLookAtOffset;
		if (maxReactionOffset.sqrMagnitude > 0) {
			Transform node = transform.GetChild(0);

			// The offset grows with weight squared: weight 0.5 gives 0.25 * 0.4 = 0.1 of the unit
			// direction, scaled per axis by maxLookAtOffset.
			Vector3 stalkReaction = transform.InverseTransformDirection(toTarget.normalized * Mathf.Pow(weight, 2) * 0.4f);
			stalkReaction = Vector3.Scale(stalkReaction, maxReactionOffset);

			float lookingOffsetSpeed = blueprint.lookAtOffsetSpeed * Mathf.Lerp(0.5f, 1f, weight);
			node.localPosition = Vector3.Lerp(node.localPosition, _idleLocalPosition + stalkReaction, Time.deltaTime * lookingOffsetSpeed);
		}
		//update child looker
		for (int i = 0; i < _attachmentPoints.Length; i++) {
			EyeAccessory eye = _attachmentPoints[i].GetAccessory<EyeAccessory>();
			if (eye != null) {
				eye.UpdateLookAtPosition(true, position);
			}
		}
	}

	public void AnimateSillhouete(float lerp) {
		if (_sidewaysTransforms != null) {
			for (int i = 0; i < _sidewaysTransforms.Length; i++) {
				SidewaysTransform sidewaysTransform = _sidewaysTransforms[i];
				if (sidewaysTransform.hasScaleChange) {
					// lerp 0 gives the scale at the start of the blend and 1 the target.
					sidewaysTransform.transform.localScale = Vector3.Slerp(sidewaysTransform.onAnimationStartScale, sidewaysTransform.targetScale, lerp);
				}
			}
		}

		if (originalTransformInfo != null && originalTransformInfo.hasScaleChange) {
			originalTransformInfo.transform.localScale = Vector3.Slerp(originalTransformInfo.onAnimationStartScale, originalTransformInfo.targetScale , lerp);
		}
	}


	public void PropagatePoke(int levels, float delay, float increaseFactor = 1f) {
		AnimatePoke();

		// Delays add up: with delay 0.1 and factor 1 the levels wait 0.2, 0.3 and so on, and speed
		// rises from 1 to 1.5 at the last level. With levels 0 only this segment is poked.
		float pokeDelay = delay;
		for (int i = 1; i <= levels; i++) {
			pokeDelay += delay;
			pokeDelay *= increaseFactor;
			float pokeSpeed = Mathf.Lerp(1f, 1.5f, (float)i / levels);
			pottedPlant.GetSegment(this, i).AnimatePoke(pokeSpeed, pokeDelay);
			pottedPlant.GetSegment(this, -i).AnimatePoke(pokeSpeed, pokeDelay);
		}
	}
	public void AnimatePoke(float speed = 1f, float delay = 0) {
		if (_animation == null) {
			return;
		}

		// While Grow plays the poke is dropped, though _movementRef is still set.
		if (!_animation.IsPlaying(_growAnimation)) {
			if (delay == 0f) {
				// An immediate poke cancels any pending delayed one.
				_animateDelayed = -1;
				AnimateHappyReaction();
				if (_animation != null) {
					_animation[_pokeAnimation].speed = speed;
					_animation.Play(_pokeAnimation);
				}
			} else {
				_animateDelayed = delay;
				_pendingAnimation = ReactionState.Poke;
				_pendingAnimationSpeed = speed;
			}
		}

		_movementRef = 1f;
	}

	public void AnimateHappyReaction() {
		for (int i = 0; i < _attachmentPoints.Length; i++) {
			AnimatedAccessory animatedAccessory = _attachmentPoints[i].GetAccessory<AnimatedAccessory>();
			if (animatedAccessory != null) {
				animatedAccessory.AnimateHappyReaction();
			}
		}
	}

	public bool IsGrowing() {
		return _animation.IsPlaying(_growAnimation);
	}

	public void Grow() {
		if (_animation != null) {
			_animation.Play(_growAnimation);
		}
	}

	public void PrepareGrow() {
		if (_animation != null) {
			_animation.Play("PrepareGrowStart");
			// Plays the start clip, then loops once it ends.
			_animation.PlayQueued("PrepareGrowLoop");
		}
	}

	public void PrepareGrowEnd() {
		if (_animation != null) {
			_animation["GrowReaction"].speed = 1.5f;
			_animation.CrossFade("GrowReaction", 0.05f);
		}
	}

	public IEnumerator PlayGrowReaction(float waitTime, float speed) {
		if (_animation != null) {
			yield return new WaitForSeconds(waitTime);
			// Checked again because the Animation may be destroyed during the wait.
			if (_animation != null) {
				_animation["GrowReaction"].speed = speed;
				_animation.Play("GrowReaction");
			}
		}
	}
	#endregion

}

public class SidewaysTransform
{
    public Transform transform;

    public Vector3 originalScale;
    public Vector3 onAnimationStartScale;
    public Vector3 targetScale;
    public bool hasScaleChange;

    public bool leftSide = true;

    public SidewaysTransform(Transform transform)
    {
        this.transform = transform;
        originalScale = transform.localScale;
        // The side is taken from the world up direction at construction.
        leftSide = transform.up.x > 0;
    }
}
