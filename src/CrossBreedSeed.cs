/*
 * Animates one seed that pops out under a pivot, then either shrinks away or drops onto a rail,
 * rolls along it into the receiver and hops into the bottle. A pool hands seeds out through
 * Retain, which reactivates the object, and treats a seed as free once ReadyForRelease deactivates
 * it. Tick dispatches on the state set by Appear, Release and the receiver's call to
 * SetTargetPosition. Appear must come first, because hiding and the appear curves read the pivot
 * it stores. Movement is applied by hand to the transform; the rigidbody's position stays frozen.
 */
using UnityEngine;

public class CrossBreedSeed : UpdateManagedBehaviour, ITickable, IReusable
{
	private enum StateEnum
	{
		None,
		Appear,
		Hide,
		Fall
	}

	/// <summary>
	/// Seconds a falling seed lives before it is handed back to the pool; the bottle hop resets it
	/// to 1.
	/// </summary>
	private const float LIFETIME = 2f;

	[System.NonSerialized]
	public PlantTypeID plantType;

	public AnimationCurve onAppearOffsetCurve;

	public AnimationCurve pulledOffsetCurve;

	public AnimationCurve pressedOffsetCurve;

	public TranslationXYZAnimationCurves onAppearScaleCurve;

	public TranslationXYZAnimationCurves pulledScaleCurve;

	public TranslationXYZAnimationCurves pressedScaleCurve;

	private Rigidbody _rigidbody;

	private Transform _transform;

	private Transform _appearPivot;

	private Transform _containerTarget;

	private CrossBreedSelector _crossBreedSelector;

	private BoxCollider _railCollider;

	/// <summary>
	/// Plane through the top face of the rail picked at fall start; dropping below it counts as
	/// landing.
	/// </summary>
	private Plane _railPlane;

	private Plane _seedReceiverPlane;

	private StateEnum state;

	private bool _setup;

	private float _lifeTimer;

	private Vector3 _targetPosition;

	private Vector3 _velocity;

	private Vector3 _angularVelocity;

	private bool _collided;

	private Vector3 _fallingVelocity;

	/// <summary>
	/// Time.time when the bottle hop began; drives the blend toward the target between 0.3 and 0.6
	/// seconds later.
	/// </summary>
	private float _goingInsideBottleTime;

	private Vector3 _railDirection;

	private Vector3 _railStartPosition;

	private bool _hasPlayedBottleTapAnimation;

	private Vector3 _hideLocalToPivotPosition;

	private float _appearTime;

	private float _appearDuration;

	private float _appearWeight;

	/// <summary>
	/// Set when a fall is requested before the appear animation has finished, so the fall starts
	/// once it completes.
	/// </summary>
	private bool _fallAfterAppear;

	private bool _pressed;

	private float _pressedDuration;

	/// <summary>
	/// Shared by every seed and measured from the first seed's curves; -1 marks not yet measured.
	/// </summary>
	private static float PRESSED_OFFSET_DURATION = -1f;

	private static float APPEAR_SCALE_DURATION = -1f;

	/// <summary>
	/// Destroys only this component when no cross-breed controller is active; otherwise caches the
	/// components and the selector that supplies rails, receiver and tap animation.
	/// </summary>
	private void Setup()
	{
		CrossBreedController currentSceneController = GameManager.Instance.GetCurrentSceneController<CrossBreedController>();
		if (currentSceneController == null)
		{
			Object.Destroy(this);
			return;
		}
		_rigidbody = GetComponent<Rigidbody>();
		_transform = base.transform;
		if (APPEAR_SCALE_DURATION == -1f)
		{
			APPEAR_SCALE_DURATION = onAppearScaleCurve.Duration();
			PRESSED_OFFSET_DURATION = pressedOffsetCurve.Duration();
		}
		_appearDuration = APPEAR_SCALE_DURATION;
		_pressedDuration = PRESSED_OFFSET_DURATION;
		_crossBreedSelector = currentSceneController.crossBreedSelector;
	}

	private void Enable()
	{
		if (_rigidbody == null)
		{
			Setup();
		}
		// Frozen position means all translation comes from the tick methods, while rigidbody
		// angular velocity can still spin the seed.
		_rigidbody.constraints = RigidbodyConstraints.FreezePosition;
		_fallAfterAppear = false;
		_pressed = false;
		base.gameObject.SetActive(true);
	}

	public void Tick()
	{
		if (!_setup)
		{
			Setup();
		}
		switch (state)
		{
		case StateEnum.Appear:
			AppearTick();
			break;
		case StateEnum.Fall:
			FallTick();
			break;
		case StateEnum.Hide:
			HideTick();
			break;
		}
	}

	public void Appear(Transform pivotTransform, Transform containerTarget)
	{
		_appearPivot = pivotTransform;
		_containerTarget = containerTarget;
		AppearStart();
	}

	public void Release(bool fall = true)
	{
		if (fall)
		{
			FallStart();
		}
		else
		{
			HideStart();
		}
	}

	private void ReadyForRelease()
	{
		base.gameObject.SetActive(value: false);
		state = StateEnum.None;
	}

	public void Pressed()
	{
		_pressed = true;
	}

	private void AppearStart()
	{
		state = StateEnum.Appear;
		_appearTime = Time.time;
		_appearWeight = 0f;
	}

	private void AppearTick()
	{
		if (_fallAfterAppear)
		{
			Appear(0f);
		}
	}

	/// <summary>
	/// Drives scale and position from the appear curves, or the pressed curves after Pressed, plus
	/// the pulled curves weighted by appearWeight. The weight only eases toward the requested value
	/// after the appear phase ends. The seed sits below the pivot along its down axis by the summed
	/// offset.
	/// </summary>
	public void Appear(float appearWeight)
	{
		float elapsed = Time.time - _appearTime;
		if (_fallAfterAppear)
		{
			// A queued fall plays the rest of the animation 2.5 times faster: 0.4 s of real time
			// counts as 1 s of curve.
			elapsed *= 2.5f;
		}
		if (elapsed > ((!_pressed) ? _appearDuration : _pressedDuration))
		{
			_appearWeight = Mathf.Lerp(_appearWeight, appearWeight, Time.deltaTime * 20f);
		}
		_transform.rotation = _appearPivot.rotation;
		_transform.localScale = ((!_pressed) ? onAppearScaleCurve : pressedScaleCurve).Evaluate(elapsed) + pulledScaleCurve.Evaluate(_appearWeight);
		float offset = ((!_pressed) ? onAppearOffsetCurve : pressedOffsetCurve).Evaluate(elapsed) + pulledOffsetCurve.Evaluate(_appearWeight);
		_transform.position = _appearPivot.position + -_appearPivot.up * offset;
		// forceFall skips FallStart's queueing check, which would otherwise queue the fall again.
		if (_fallAfterAppear && elapsed > ((!_pressed) ? _appearDuration : _pressedDuration))
		{
			FallStart(forceFall: true);
		}
	}

	/// <summary>
	/// Shrinks the seed while it drifts toward local y 2 in pivot space, and frees it once the
	/// scale's length drops below about 0.32 (squared 0.1).
	/// </summary>
	private void HideTick()
	{
		Vector3 scale = (_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.zero, Time.deltaTime * 5f));
		_transform.rotation = _appearPivot.rotation;
		_hideLocalToPivotPosition.y = Mathf.Lerp(_hideLocalToPivotPosition.y, 2f, Time.deltaTime * 2f);
		_transform.position = _appearPivot.TransformPoint(_hideLocalToPivotPosition);
		if (scale.sqrMagnitude < 0.1f)
		{
			ReadyForRelease();
		}
	}

	public void HideStart()
	{
		state = StateEnum.Hide;
		// Keeps the current offset in pivot space so the seed follows the pivot while hiding.
		_hideLocalToPivotPosition = _appearPivot.InverseTransformPoint(_transform.position);
	}

	private void FallStart(bool forceFall = false)
	{
		// Still inside the appear animation: only queue the fall; AppearTick completes it.
		if (!forceFall && Time.time - _appearTime < _appearDuration)
		{
			_fallAfterAppear = true;
			return;
		}
		state = StateEnum.Fall;
		_fallAfterAppear = false;
		_appearPivot = null;
		_velocity = Vector3.zero;
		_collided = false;
		_lifeTimer = LIFETIME;
		_rigidbody.isKinematic = false;
		_fallingVelocity = Vector3.down * 20f;
		_rigidbody.maxAngularVelocity = 20f;
		_rigidbody.angularVelocity = new Vector3(5f, 0f, 10f) + Utils.Random0Range(new Vector3(5f, 0f, 10f));
		_angularVelocity.z = Random.Range(10f, 20f);
		_railCollider = _crossBreedSelector.GetRailColliderBellowPosition(base.transform.position);
		Vector3 up = _railCollider.transform.up;
		// Flips the rail's up axis to point upward, so the plane's positive side is above the rail
		// whatever the rail's rotation.
		if (up.y < 0f)
		{
			up *= -1f;
		}
		// Top face: the box center moved half the box height along up.
		_railPlane = new Plane(up, _railCollider.transform.TransformPoint(_railCollider.center) + up * (_railCollider.size.y * 0.5f));
		AudioManager.PlayEffect(AudioHub.crossBreed.breedSeedJumps, base.transform.position);
	}

	private void FallTick()
	{
		_lifeTimer -= Time.deltaTime;
		if (_rigidbody.isKinematic)
		{
			// Stays 1 for 0.3 s into the hop, then falls linearly to 0 at 0.6 s; at 0.45 s it is
			// 0.5. As it drops, x and rotation are pulled onto the target.
			float freeWeight = 1f - Mathf.Clamp01((Time.time - _goingInsideBottleTime - 0.3f) / 0.3f);
			Vector3 nextPosition = _transform.position + _velocity * Time.deltaTime;
			nextPosition.z = Mathf.Lerp(nextPosition.z, _targetPosition.z, Time.deltaTime * 20f);
			nextPosition.x = Mathf.Lerp(_targetPosition.x, nextPosition.x, freeWeight);
			float heightToTarget = _targetPosition.y - nextPosition.y;
			if (_velocity.y < 0f)
			{
				// Height is negative while the seed is above the target: 1.5 above gives factor 0,
				// 1.0 above gives (−1 + 1.5) / 0.5 = 1, so x snaps over that span.
				nextPosition.x = Mathf.Lerp(nextPosition.x, _targetPosition.x, (heightToTarget + 1.5f) / 0.5f);
			}
			if (_velocity.y < 0f && _targetPosition.y - nextPosition.y > -1f && !_hasPlayedBottleTapAnimation)
			{
				_crossBreedSelector.bottleTapAnimation.PlayAnimation();
				_hasPlayedBottleTapAnimation = true;
			}
			_transform.position = nextPosition;
			// _fallingVelocity.y is 10 to 15 from SetTargetPosition, so with negative gravity this
			// pulls down at 10 to 15 times gravity.
			_velocity.y += _fallingVelocity.y * Physics.gravity.y * Time.deltaTime;
			_velocity.x += Time.deltaTime * _fallingVelocity.x;
			_fallingVelocity.x = Mathf.Lerp(_fallingVelocity.x, 0f, Time.deltaTime);
			_angularVelocity = Vector3.Lerp(_angularVelocity, Vector3.zero, Time.deltaTime);
			_transform.Rotate(_angularVelocity * 2f * Time.deltaTime, Space.World);
			_transform.rotation = Quaternion.Lerp(Quaternion.AngleAxis(Time.time * 2000f, Vector3.right), _transform.rotation, freeWeight);
			_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one * 0.6f, Time.deltaTime * 10f);
			// Dropping more than 6 units below the target ends the hop on this tick.
			if (_targetPosition.y - nextPosition.y > 6f)
			{
				_lifeTimer = -1f;
			}
		}
		else
		{
			if (_collided)
			{
				Vector3 toContainer = _containerTarget.position - base.transform.position;
				float containerSide = Mathf.Sign(toContainer.x);
				// Rolling speed eases toward 15, and the seed moves 5 times that per second toward
				// a point 15 units along the rail from where it landed.
				_velocity.x = Mathf.Lerp(_velocity.x, 15f, Time.deltaTime * 5f);
				Vector3 angularVelocity = _rigidbody.angularVelocity;
				angularVelocity.z = _angularVelocity.z;
				_rigidbody.angularVelocity = angularVelocity;
				Vector3 position = base.transform.position;
				Vector3 rolledPosition = Vector3.MoveTowards(position, _railStartPosition + _railDirection * 15f, Time.deltaTime * _velocity.x * 5f);
				bool reachedReceiver = false;
				if (_crossBreedSelector.seedBottleReceiver.receiverCollider.bounds.Contains(rolledPosition))
				{
					reachedReceiver = true;
				}
				else
				{
					Vector3 step = rolledPosition - position;
					// Casting from ten steps back catches a fast step that jumps past the
					// receiver.
					Vector3 origin = position - step * 10f;
					step = rolledPosition - origin;
					Ray ray = new Ray(origin, step);
					if (_crossBreedSelector.seedBottleReceiver.receiverCollider.Raycast(ray, out var hitInfo, step.magnitude))
					{
						rolledPosition = hitInfo.point;
						_rigidbody.velocity *= 0.1f;
						reachedReceiver = true;
						_crossBreedSelector.bottleTapAnimation.PlayAnimation();
					}
				}
				base.transform.position = rolledPosition;
				if (reachedReceiver)
				{
					// The receiver makes the seed kinematic, so later ticks take the hop branch
					// above.
					_crossBreedSelector.seedBottleReceiver.OnSeedImpacted(this);
				}
			}
			else
			{
				// Gravity scaled by mass, starting from the 20 units per second downward set in
				// FallStart.
				_fallingVelocity += Physics.gravity * _rigidbody.mass * Time.deltaTime;
				Vector3 previousPosition = base.transform.position;
				base.transform.Translate(_fallingVelocity * Time.deltaTime, Space.World);
				Vector3 newPosition = base.transform.position;
				// Below the rail plane means landed. The ray starts ten steps back and spans
				// forty, so it crosses the plane; the seed snaps to that point at the rail's
				// depth.
				if (!_railPlane.GetSide(newPosition))
				{
					Vector3 step = newPosition - previousPosition;
					Ray stepRay = new Ray(previousPosition - step * 10f, step * 40f);
					if (_railPlane.Raycast(stepRay, out var enter))
					{
						Vector3 point = stepRay.GetPoint(enter);
						Vector3 railPosition = _railCollider.transform.position;
						point.z = railPosition.z;
						base.transform.position = point;
					}
					OnRailCollision(_railCollider.transform);
				}
			}
			float elapsed = Time.time - _appearTime;
			// Until the appear time has passed the scale keeps following the appear curve;
			// afterwards it settles toward 1.
			if (elapsed < ((!_pressed) ? _appearDuration : _pressedDuration))
			{
				_transform.localScale = onAppearScaleCurve.Evaluate(elapsed);
			}
			else
			{
				_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one, Time.deltaTime * 30f);
			}
		}
		if (_lifeTimer < 0f)
		{
			ReadyForRelease();
		}
	}

	/// <summary>
	/// Starts the hop into the bottle. The kinematic check lets only the first call count.
	/// Horizontal speed is 3.5 per unit of x distance, unclamped: 2 units gives 7 per second.
	/// Upward speed starts at 20, and the hop gets 1 second of life.
	/// </summary>
	public void SetTargetPosition(Vector3 pos)
	{
		if (!_rigidbody.isKinematic)
		{
			_targetPosition = pos;
			_velocity = _rigidbody.velocity;
			Vector3 angularVelocity = _rigidbody.angularVelocity;
			Vector3 position = base.transform.position;
			// Moves to the target's depth first, so the x distance is measured in the same plane.
			position.z = pos.z;
			base.transform.position = position;
			Vector3 toTarget = pos - base.transform.position;
			float direction = Mathf.Sign(toTarget.x);
			float speedScale = Mathf.Lerp(1f, 1.2f, Mathf.Abs(_velocity.x) / 30f);
			_fallingVelocity.x = direction * Random.Range(1f, 3f);
			_fallingVelocity.y = Random.Range(10f, 15f);
			_fallingVelocity.z = 0f;
			_angularVelocity.z *= 0.5f;
			_angularVelocity.x = Random.Range(700f, 800f) * 1.5f;
			_angularVelocity.y = (0f - angularVelocity.y) * 90f;
			_velocity.y = 20f;
			_velocity.z = 0f;
			_velocity.x = direction * Mathf.LerpUnclamped(0f, 3.5f, Mathf.Abs(toTarget.x) / 1f);
			_rigidbody.isKinematic = true;
			_lifeTimer = 1f;
			_goingInsideBottleTime = Time.time;
			_hasPlayedBottleTapAnimation = false;
		}
	}

	public void PrepareForRecycle()
	{
	}

	public void Unretain()
	{
	}

	public void Retain()
	{
		Enable();
	}

	public int GetRetainCount()
	{
		// The pool reads an active object as retained and an inactive one as free.
		return (!base.gameObject.activeSelf) ? 0 : 1;
	}

	public void OnCollisionEnter(Collision collision)
	{
		OnRailCollision(collision.transform);
	}

	/// <summary>
	/// Ignored outside the fall; records the rail's right axis and the landing point as the rolling
	/// path.
	/// </summary>
	public void OnRailCollision(Transform railTrans)
	{
		if (state == StateEnum.Fall)
		{
			_collided = true;
			_railDirection = railTrans.right;
			_railStartPosition = base.transform.position;
		}
	}

	protected override void Destroy()
	{
	}
}
