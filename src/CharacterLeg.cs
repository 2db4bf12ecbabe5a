using System;
using UnityEngine;

/// <summary>
/// One procedural leg: the foot stays planted on the floor until CharacterProceduralLegs starts a
/// footstep, then arcs to its idle spot under the hip (led forward by the speed), lands there and
/// tells the plant, which plays the step. In the air the foot hangs at its idle spot.
/// </summary>
public class CharacterLeg : MonoBehaviour
{
	public Transform hip;

	public Transform foot;

	/// <summary>
	/// The side of the body the leg is on: 1 or -1.
	/// </summary>
	public float legDirectionSign = 1f;

	[NonSerialized]
	public CharacterPlant character;

	[NonSerialized]
	public CharacterProceduralLegs legs;

	[NonSerialized]
	public Vector3 footPosition;

	[NonSerialized]
	public float legLength;

	[NonSerialized]
	public bool doingFootstep;

	private Vector3 _idleLocalPosition;

	private Vector3 _hipRestLocalPosition;

	private Quaternion _hipRestLocalRotation;

	private Vector3 _footRestLocalPosition;

	private Quaternion _footRestLocalRotation;

	private Vector3 _stepStart;

	private float _stepTime;

	private float _animatedLegLengthWeight;

	private bool _inAir;

	public void Setup()
	{
		_hipRestLocalPosition = hip.localPosition;
		_hipRestLocalRotation = hip.localRotation;
		_footRestLocalPosition = foot.localPosition;
		_footRestLocalRotation = foot.localRotation;
		_idleLocalPosition = character.transform.InverseTransformPoint(foot.position);
		footPosition = IdlePosition();
		RecomputeLegLength();
	}

	public void RecomputeLegLength()
	{
		legLength = Vector3.Distance(hip.position, IdlePosition());
	}

	/// <summary>
	/// Where the foot rests under the hip: its spot from setup, on the plant's floor.
	/// </summary>
	private Vector3 IdlePosition()
	{
		Vector3 position = character.transform.TransformPoint(_idleLocalPosition);
		if (!_inAir && character.floorInfo.isValid)
		{
			position.y = character.floorInfo.point.y;
		}
		return position;
	}

	public float DistanceToIdlePosition()
	{
		Vector3 offset = IdlePosition() - footPosition;
		offset.y = 0f;
		return offset.magnitude;
	}

	/// <summary>
	/// How stretched the leg is: hip to foot over the leg's length, 1 at rest.
	/// </summary>
	public float DeformationFactor()
	{
		return Vector3.Distance(hip.position, footPosition) / legLength;
	}

	public void StartFootstep()
	{
		doingFootstep = true;
		_stepStart = footPosition;
		_stepTime = 0f;
	}

	public void Tick()
	{
		if (_inAir)
		{
			footPosition = IdlePosition();
		}
		else if (doingFootstep)
		{
			CharacterAnimationCurvesBlueprint curves = character.animationCurveBlueprint;
			float speed = character.NormalizedSpeed;
			_stepTime += Time.deltaTime;
			float t = Mathf.Clamp01(_stepTime / (curves.footRaiseCurveDuration * curves.speedFootRaiseDurationModifierCurve.Evaluate(speed)));
			Vector3 lead = character.velocity;
			lead.y = 0f;
			Vector3 target = IdlePosition() + Vector3.ClampMagnitude(lead, 1f) * (curves.speedToFootHorizontalDisplacement.Evaluate(speed) * legLength);
			footPosition = Vector3.Lerp(_stepStart, target, t) + Vector3.up * (character.animationCurveCombiner.GetFootRaise(t) * legLength);
			if (t >= 1f)
			{
				Land();
			}
		}
		if (_animatedLegLengthWeight > 0f)
		{
			// While an animation moves the body, the foot follows the hip at the leg's length.
			footPosition = Vector3.Lerp(footPosition, IdlePosition(), _animatedLegLengthWeight);
			_animatedLegLengthWeight = 0f;
		}
		foot.position = footPosition;
	}

	private void Land()
	{
		doingFootstep = false;
		FloorInfo floor = SingleBehaviour<CollisionManager>.Instance.GetFloorInfoBelowPosition(footPosition + Vector3.up * legLength);
		if (floor.isValid)
		{
			footPosition.y = floor.point.y;
		}
		character.OnFootstep(this, floor);
	}

	public void FixAnimatedLegLength(float animationWeight)
	{
		_animatedLegLengthWeight = animationWeight;
	}

	public void ResetTransforms()
	{
		hip.localPosition = _hipRestLocalPosition;
		hip.localRotation = _hipRestLocalRotation;
		foot.localPosition = _footRestLocalPosition;
		foot.localRotation = _footRestLocalRotation;
		footPosition = foot.position;
		doingFootstep = false;
	}

	public void OnJumpStart()
	{
		_inAir = true;
		doingFootstep = false;
	}

	public void OnJumpEnd()
	{
		_inAir = false;
		footPosition = IdlePosition();
	}

	public void OnFlyStart()
	{
		OnJumpStart();
	}

	public void OnFlyEnd()
	{
		OnJumpEnd();
	}
}
