/*
 * A draggable ball: touching it starts a pan that pulls the rigidbody toward the finger, and
 * release drops it back into normal physics. Setup must run first, since it caches layers,
 * components, the shadow and the fixed depth used to map touches. ReceiveTouch acquires a retained
 * PanState that FixedTick drives and unretains on release, and Destroy unretains it if still held.
 * Plant collisions push or bounce the ball and feed the squash pulse and volley count.
 */
using UnityEngine;

public class PotatoBall : UpdateManagedBehaviour, ITouchReceiver, ITickable, IFixedTickable, ISetuppable
{
	/// <summary>
	/// Side limits of the play area; a plant hit within 0.5 of either one throws the ball back
	/// inward instead of pushing it.
	/// </summary>
	private const float MIN_X_POS = -16.4f;
	private const float MAX_X_POS = 16.4f;
	
	public Transform graphicsTransform;
	public AnimationCurve bounceScaleCurve;
	public AnimationCurve pickupScaleCurve;
	
	public MeshFilter meshFilter;
	public Mesh[] meshes;
	
	public AnimationCurve shadowScaleBasedOnBallY;

	private int _plantLayer;
	private int _floorLayer;
	
	/// <summary>
	/// Consecutive plant hits since the ball last touched the floor, passed to the plant on each
	/// impact.
	/// </summary>
	private int _volley;
	private Rigidbody _rigidbody;
	private PanState _panState;
	private Collider _collider;
	private float _lastSound;
	private float _zPosition;
	
	private float _draggingTime;
	private float _bounceTime;
	private float _bounceScaleCurveDuration;
	private float _bounceIntensity;
	
	private float _detectCollisionsCooldown;
	
	private ShadowManager.Shadow _shadow;
	private Vector3 _originalShadowSize;

	private float _lookAtBallWeight;
	
	
	public void Setup()
	{
		_plantLayer = LayerMask.NameToLayer("Plant");
		_floorLayer = LayerMask.NameToLayer("Floor");
		_rigidbody = GetComponent<Rigidbody>();
		_collider = GetComponent<Collider>();

		// Cached so IdleTick knows when the bounce curve has finished.
		_bounceScaleCurveDuration = bounceScaleCurve.Duration();

		_originalShadowSize = new Vector3(1.5f, 10.2f, 1.5f);
		_shadow = ShadowManager.DoShadowFor(gameObject, _originalShadowSize);
		_shadow.shadowOffset = Vector3.down * 9.2f;
		
		_zPosition = _rigidbody.position.z;
		
		meshFilter.mesh = meshes[UnityEngine.Random.Range(0, meshes.Length)];

		// Sounds play only once _lastSound is 0.07 s in the past, so collisions stay silent for
		// about 1.07 s after setup.
		_lastSound = Time.time + 1.0f;
	}
	
	
	public void FixedTick()
	{
		if (_detectCollisionsCooldown > 0)
		{
			_detectCollisionsCooldown -= Time.fixedDeltaTime;
			
			if (_detectCollisionsCooldown <= 0)
			{
				_rigidbody.detectCollisions = true;
			}
		}
		
		if (_panState == null)
		{
			IdleTick();
			
			_lookAtBallWeight = 0;
			
			return;
		}
		
		DraggingTick();

		CharacterPlant plant = GameManager.Instance.currentSceneController.currentPlant;

		float dist = Vector3.Distance(transform.position, plant.transform.position);
		// Look duration grows with distance: 2 s at 0 units, 3.5 s at 5, and 5 s from 10 units on,
		// since Lerp clamps.
		float lookTime = Mathf.Lerp(2.0f, 5.0f, dist / 10.0f);
	
		_lookAtBallWeight = Mathf.MoveTowards(_lookAtBallWeight, 0.5f, Time.deltaTime * 0.1f);
		
		if (_panState.IsReleased())
		{
			_panState.Unretain();
			_panState = null;
			
			_rigidbody.useGravity = true;

			_rigidbody.detectCollisions = true;
			
			// Keeps the plant from going idle until it has finished looking, plus half a second.
			plant.AllowEnteringIdle(Time.time + lookTime + 0.5f);
		}
		else 
		{
			if (plant.state == CharacterPlant.State.Idle)
			{
				plant.characterAnimator.FadeOut();
			}

			plant.characterReactor.LookAtThenReact(transform, ReactionEnum.None, 0, 50, _lookAtBallWeight, lookTime);
		}
	}


	public void Tick()
	{
		Vector3 shadowScale = _originalShadowSize;
		// Shadow width runs from 0.9 to the full 1.5 by a curve of the ball's height; unclamped,
		// so curve values outside 0..1 extrapolate.
		float shadowWidth = Mathf.LerpUnclamped(0.9f, _originalShadowSize.x, shadowScaleBasedOnBallY.Evaluate(transform.position.y));
		shadowScale.x = shadowWidth;
		shadowScale.z = shadowWidth;
		_shadow.shadow.transform.localScale = shadowScale;
	}
	
	
	private void IdleTick()
	{
		_bounceTime += Time.deltaTime;

		if (_bounceTime < _bounceScaleCurveDuration)
		{
			// Squash pulse scaled by the last impact strength; after the curve ends the scale
			// eases back to 1.
			graphicsTransform.localScale = Vector3.one * (1 + bounceScaleCurve.Evaluate(_bounceTime) * _bounceIntensity);
		}
		else
		{
			graphicsTransform.localScale = Vector3.Lerp(graphicsTransform.localScale, Vector3.one, Time.deltaTime * 3);
		}
	}
	
	
	private void DraggingTick()
	{		
		_draggingTime += Time.deltaTime;		
		
		graphicsTransform.localScale = Vector3.one * pickupScaleCurve.Evaluate(_draggingTime);
		
		Vector3 target = _panState.CurrentTransformedPosition;
		target.y = Mathf.Clamp(target.y, 0, 300);
		
		Vector3 toTarget = target - _rigidbody.position;
		float distance = toTarget.magnitude;

		// Pull grows as the ball nears the target: 1x at 5 units or more, 7x at 0, e.g. 4x at 2.5.
		float pullStrength = Mathf.Lerp(1.0f, 7.0f, Mathf.InverseLerp(5.0f, 0.0f, distance));
		
		// When velocity points away from the target by more than about 26 degrees, it is steered
		// toward the target.
		if (Vector3.Dot(toTarget.normalized, _rigidbody.velocity.normalized) < 0.9f)
		{
			_rigidbody.velocity = Vector3.Slerp(_rigidbody.velocity, toTarget, Time.fixedDeltaTime * 10);
		}
		
		_rigidbody.AddForce(toTarget * 20.0f * pullStrength);
		
		// Extra damping
		_rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, distance * 7.0f);
	}


	private void OnCollisionEnter(Collision col)
	{
		float volume = 0.5f;
		GameObject other = col.collider.gameObject;
		
		if (other.layer == _plantLayer)
		{
			CharacterPlant plant = col.collider.gameObject.GetComponent<CharacterPlant>();
			
			// Near a wall the ball is thrown back inward at about (±7.5, 7.5) and collisions are
			// suspended for 0.5 s so it can clear the plant.
			if (Mathf.Abs(_rigidbody.position.x - MAX_X_POS) < 0.5f)
			{
				_rigidbody.velocity = new Vector3(-0.5f, 0.5f) * 15.0f;
				_rigidbody.detectCollisions = false;
				_detectCollisionsCooldown = 0.5f;
			}
			else if (Mathf.Abs(_rigidbody.position.x - MIN_X_POS) < 0.5f)
			{
				_rigidbody.velocity = new Vector3(0.5f, 0.5f) * 15.0f;
				_rigidbody.detectCollisions = false;
				_detectCollisionsCooldown = 0.5f;
			}
			else
			{			
				Vector3 push = _rigidbody.position - plant.transform.position;
				push = push.normalized;
				
				// Plant relative stuff
				push.y = 0.7f * plant.NormalizedSpeed;
				// The upward part scales with plant speed before renormalizing, so the impulse
				// runs from 4 at rest to 20 at full speed.
				push = push.normalized * Mathf.Lerp(4.0f, 20.0f, plant.NormalizedSpeed);
			
				_rigidbody.AddForce(push, ForceMode.Impulse);
			}

			volume = 1.1f; // Slightly louder
			
			_volley++;
			
			// Strength is the larger of plant speed and impact speed over 20 clamped to 0.15..1,
			// e.g. 10 units/s at plant speed 0.3 gives 0.5.
			float strength = Mathf.Max(plant.NormalizedSpeed, Mathf.Clamp(col.relativeVelocity.magnitude / 20f, 0.15f, 1f));
			SingleUpdateManagedBehaviour<ToyManager>.Instance.ballHitParticles.Play(col.contacts[0].point, Quaternion.identity, strength);
			
			plant.OnObjectImpact(gameObject, _volley);
		}
		else if (other.layer == _floorLayer)
		{
			_volley = 0;
		}
		
		// Intensity is the larger horizontal or vertical impact speed over 10; a stronger hit, or
		// a finished pulse, restarts the squash curve.
		float force = Mathf.Max(Mathf.Abs(col.relativeVelocity.x), Mathf.Abs(col.relativeVelocity.y)) / 10.0f;
		
		if (force > _bounceIntensity || _bounceTime > _bounceScaleCurveDuration)
		{
			_bounceTime = 0;
			_bounceIntensity = force;
		}
		
		if (_lastSound < Time.time - 0.07f)
		{
			_lastSound = Time.time; // Make sure we don't do this lots of times this game frame
			AudioManager.PlayEffect(AudioHub.lab.labToyCollision, _rigidbody.position, volume);
		}
	}
	
	
	protected override void Destroy()
	{
		if (_panState != null)
		{
			_panState.Unretain();
		}
	}


	public bool ShouldReceiveTouch(STTouch touch)
	{
		RaycastHit hit;
		return _collider.Raycast(touch.ToRay(), out hit, 100);
	}


	public void ReceiveTouch(STTouch touch)
	{
		// Only one drag at a time; further touches are ignored until release.
		if (_panState != null)
		{
			return;
		}
		
		_draggingTime = 0;
			
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		_panState.Setup(touch, TouchToPosition, TouchOffset);
		
		_rigidbody.useGravity = false;	
		_rigidbody.detectCollisions = false;
	}
	
	
	public Vector3 TouchToPosition(STTouch touch)
	{
		// Touches map to the depth captured at setup, so the drag target stays at the ball's
		// starting z.
		return SimplyTouch.PositionAtZPerspective(touch.Position, _zPosition);
	}
	
	
	public Vector3 TouchOffset(Vector3 touchPosition)
	{
		return _rigidbody.position - touchPosition;
	}


	public int GetTouchPriority()
	{
		return int.MaxValue;
	}
}
