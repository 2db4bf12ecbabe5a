/*
 * Slot whose accessory floats around the point's parent: it orbits on a random axis, spins in
 * place and bobs along an idle animation curve. Setup inserts a rotation pivot child, and OnAttach
 * moves the accessory under it. OnAttach also halves the accessory's scale and derives the orbit
 * and bob speeds from blueprint weight, and Tick then advances all three motions.
 */
using UnityEngine;

public class FloatyAttachmentPoint : AttachmentPoint
{
	private Transform _rotationPivot;
	private Vector3 _rotationAxis;
	private float _rotationSpeed;

	private Transform _accessoryRotationPivot;
	private Vector3 _accessoryScale;
	private AnimationCurve _upAndDownCurve;

	private float _upAndDownAnimationSpeed;
	private float _upAndDownDuration;
	private float _upAndDownAnimationTime;
	private Vector3 _originalLocalPosition;
	private Vector3 _upAndDownOffset;

	public override void Setup()
	{
		_rotationPivot = transform.parent;
		_rotationAxis = Utils.RandomDirection();
		
		_accessoryRotationPivot = new GameObject("AccessoryRotationPivot").transform;
		_accessoryRotationPivot.parent = transform;
		_accessoryRotationPivot.ResetToPivot();
		_upAndDownCurve = SingleBehaviour<AnimationCurveManager>.Instance.upAndDownIdle;
		_upAndDownDuration = _upAndDownCurve.Duration();
	}

	public override void OnAttach()
	{
		_accessory.transform.localScale *= 0.5f;
		_accessory.transform.position -= _accessory.transform.up * _accessory.transform.localScale.x;
		AccessoryBlueprint blueprint = _accessory.blueprint;
		_accessory.transform.parent = _accessoryRotationPivot.transform;
		_originalLocalPosition = _accessory.transform.localPosition;

		_accessoryScale = _accessory.transform.lossyScale;
		// Weight is read on a 0 to 100 scale, and Lerp clamps values outside it. Weight 50 gives a
		// factor of 0.5, an orbit speed of 1.1 and a bob speed of 0.95, each before the random 0.8
		// to 1 multiplier.
		float weightFactor = blueprint.weight / 100f;
		float speedMultiplier = Random.Range(0.8f, 1f);
		_rotationSpeed = Mathf.Lerp(0.2f, 2f, weightFactor) * speedMultiplier;

		_upAndDownAnimationSpeed = Mathf.Lerp(1.1f, 0.8f, weightFactor) * speedMultiplier;
	}

	public override void Tick()
	{
		base.Tick();

		if(_accessory != null)
		{
			// Orbiting pauses while the accessory's world x scale differs by 0.01 or more from the
			// value captured at attach.
			if(Mathf.Abs(_accessory.transform.lossyScale.x - _accessoryScale.x) < 0.01f)
			{
				// The orbit speed is in degrees per frame at 60 fps, scaled by deltaTime so it does
				// not depend on frame rate.
				_accessoryRotationPivot.RotateAround(_rotationPivot.position, _rotationAxis, _rotationSpeed * 60f * Time.deltaTime);
			}
			_accessoryRotationPivot.Rotate(_rotationAxis * 30f * Time.deltaTime, Space.Self);

			_upAndDownAnimationTime += _upAndDownAnimationSpeed * Time.deltaTime;
			if(_upAndDownAnimationTime > _upAndDownDuration)
			{
				// Wraps time back into the curve's duration so the bob repeats.
				_upAndDownAnimationTime %= _upAndDownDuration;
			}

			_upAndDownOffset.y = _accessoryScale.y * _upAndDownCurve.Evaluate(_upAndDownAnimationTime);
			_accessory.transform.localPosition = _originalLocalPosition + _upAndDownOffset;
		}
	}
}
