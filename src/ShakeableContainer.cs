/*
 * A draggable container that is picked up by touch, shaken to spray pooled nutrient pieces, and
 * sent back to its home spot on release. ReceiveTouch acquires a PanState, and Tick then picks one
 * of three modes each frame: dragging while the pan is held, a curve-driven return while
 * _returnTimer is at most 1, and otherwise a stationary intro wobble. Shake strength builds from
 * vertical drag speed and spawns a nutrient once it passes shakeThreshold. The z-push value eased
 * by each mode is written to every renderer's _PushZ shader property every frame.
 */
using System;
using UnityEngine;
public class ShakeableContainer : UpdateManagedBehaviour, ISetuppable, ITickable, IFixedTickable, ITouchReceiver, IUpdateManaged
{
	public delegate void OnShakeEvent(float force);

	public NutrientType nutrientType;

	[Header("Object fields")]
	public Collider touchCollider;

	public Transform[] nutrientSpawnPositions;

	public Transform meshTransform;

	public GameObject nutrientPrefab;

	public SquashAndStretch scaler;

	[Header("Return curves")]
	public AnimationCurve xReturnCurve;

	[Header("Return curves")]
	public AnimationCurve yReturnCurve;

	[Header("Return curves")]
	public AnimationCurve yReturnCurveWhenAboveTarget;

	public AnimationCurve xIntroMove;

	public AnimationCurve yIntroMove;

	[Header("Z-pushing")]
	public float maxZ;

	public Renderer[] zPushRenderers;

	[NonSerialized]
	public PanState panState;

	/// <summary>
	/// The tilt the container leans toward while dragged, and the starting tilt that the return
	/// blends away from.
	/// </summary>
	private Vector3 _shakeLookDirection = new Vector3(0.08f, -0.93f, 0f);

	[Header("Floats")]
	public float shakeThreshold = 2f;
	public float dragSpeed = 25f;
        public float flipSpeed = 10f;
        public float returnSpeed = 10f;
        public float scaleUpWhenDraggingSpeed = 5f;
        public float dragSize = 1.08f;

	public float shelfShakeWhenReturn = 0.2f;

	private Vector3 _originalPosition;
	private Vector3 _originalUp;
	private Vector3 _releasePosition;
	private Vector3 _prevFrameShakeVector;

	private float _shakeValue;
	private float _squashValue;
	private float _shakeCooldown;
	/// <summary>
	/// Starting above 1 keeps the container out of ReturnTick until its first release.
	/// </summary>
	private float _returnTimer = 1.1f;
	private float _returnTime;
	private const float DRAGGING_Z_POSITION = 4.5f;
	private float _curZPush;

	private int _zPushParam;

	[Header("Intro wobbles")]
	public float positionOffsetForIntro = 1.5f;
	public float introWobbleTime = 1.2f;
	public float introWobbleDelay = 0.8f;
	private float _introAnimTimer = 1.1f;

	private Transform _transform;
	private Animator _animator;
	private ReusePool<NutrientPiece> _nutrientPool;
	private float _targetMeshRotation;

	/// <summary>
	/// Invoked with shelfShakeWhenReturn when a return finishes.
	/// </summary>
	public ShakeableContainer.OnShakeEvent OnShake;

	[Header("Audio")]
	public int audioIndex = 1;

	private float _lastShakeAudioTime;

	public void Setup()
	{
		_transform = base.transform;
		_originalPosition = _transform.position;
		_originalUp = _transform.up;
		// Pieces are built from nutrientPrefab whenever the pool has to create one.
		_nutrientPool = new ReusePool<NutrientPiece>(10, 50, () => Instantiate(nutrientPrefab).GetComponent<NutrientPiece>());
		_animator = GetComponentInChildren<Animator>();
		IntroWobble(introWobbleDelay);

		_zPushParam = Shader.PropertyToID("_PushZ");
	}

	protected override void Destroy()
	{
		if (panState != null)
		{
			panState.Unretain();
		}
	}

	public void Tick()
	{
		// Release handling runs before the mode choice below, so the same frame already moves into
		// ReturnTick. The return lasts the x/y distance divided by returnSpeed, clamped to 0.3–0.5
		// s; for example, 8 units at speed 10 gives 0.8, which is clamped to 0.5. Setting
		// _introAnimTimer to 1.1 stops an unfinished intro wobble from resuming afterwards.
		if (panState != null && panState.IsReleased())
		{
			panState.Unretain();
			panState = null;
			_shakeValue = 0f;
			_returnTimer = 0f;
			_releasePosition = _transform.position;
			_returnTime = Mathf.Clamp(Vector2.Distance(_releasePosition, _originalPosition) / returnSpeed, 0.3f, 0.5f);
			_introAnimTimer = 1.1f;
			_animator.SetBool("active", false);
		}

		bool isHeld = panState != null && panState.IsHeld();

		if (isHeld)
		{
			DraggingTick();
		}
		else if (_returnTimer <= 1f)
		{
			ReturnTick();
		}
		else
		{
			StationaryTick();
		}

		for (int i = 0; i < zPushRenderers.Length; i++)
		{
			zPushRenderers[i].material.SetFloat(_zPushParam, _curZPush);
		}
	}

	private void DraggingTick()
	{
		// The grab offset is kept so the container does not jump, and the depth is pinned at 4.5
		// while dragging.
		Vector3 targetPosition = panState.CurrentTransformedPosition - panState.StartOffset;
		targetPosition.z = DRAGGING_Z_POSITION;
		targetPosition = Vector3.Lerp(_transform.position, targetPosition, Time.deltaTime * dragSpeed);
		Vector3 frameMove = targetPosition - base.transform.position;
		if (_shakeCooldown < 0f)
		{
			// Shake eases toward vertical speed in units per second. It only builds after the 0.25
			// s cooldown from ReceiveTouch, so the pickup motion itself spawns nothing.
			_shakeValue = Mathf.Lerp(_shakeValue, Mathf.Abs(frameMove.y) / Time.deltaTime, Time.deltaTime * 2f);
		}
		// A reversal of more than 120 degrees between frames (dot below -0.5) doubles the shake,
		// so quick up-down strokes spill sooner than a steady drag.
		if (Vector3.Dot(_prevFrameShakeVector.normalized, frameMove.normalized) < -0.5)
		{
			_shakeValue *= 2f;
		}
		// SpawnNutrient zeroes _shakeValue, so the shake has to build past the threshold again
		// before the next piece.
		if (_shakeValue > shakeThreshold)
		{
			SpawnNutrient();
		}
		_prevFrameShakeVector = frameMove;
		_shakeCooldown -= Time.deltaTime;
		Vector3 lookDirection = _shakeLookDirection;
		// Horizontal drag speed leans the container sideways, limited to ±0.07 in x.
		lookDirection.x += Mathf.Clamp((targetPosition - _transform.position).x / Time.smoothDeltaTime * 0.01f, -0.07f, 0.07f);
		_transform.up = Vector3.Slerp(_transform.up, lookDirection, Time.deltaTime * flipSpeed);
		_transform.position = targetPosition;
		_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one * dragSize, Time.deltaTime * scaleUpWhenDraggingSpeed);
		meshTransform.localEulerAngles = Vector3.Slerp(meshTransform.localEulerAngles, Vector3.up * _targetMeshRotation, Time.deltaTime * 7f);
		_curZPush = Mathf.Lerp(_curZPush, maxZ, Time.deltaTime * 4f);
	}

	private void ReturnTick()
	{
		// _returnTimer climbs from 0 to 1 over _returnTime seconds. The x and y curves are sampled
		// by that fraction, and LerpUnclamped lets their values overshoot the home position.
		_returnTimer += Time.deltaTime / _returnTime;
		// A separate y curve is used when the container was released above its home position.
		float yLerp = (!(_releasePosition.y > _originalPosition.y)) ? yReturnCurve.Evaluate(_returnTimer) : yReturnCurveWhenAboveTarget.Evaluate(_returnTimer);
		float x = Mathf.LerpUnclamped(_releasePosition.x, _originalPosition.x, xReturnCurve.Evaluate(_returnTimer));
		float y = Mathf.LerpUnclamped(_releasePosition.y, _originalPosition.y, yLerp);
		_transform.position = new Vector3(x, y, Mathf.Lerp(_releasePosition.z, _originalPosition.z, _returnTimer));
		// Tilt holds the shake direction for the first half of the return, then blends to the
		// original up over the second half; for example, a timer of 0.75 gives a blend of 0.5, and
		// Slerp clamps the negative values.
		_transform.up = Vector3.Slerp(_shakeLookDirection, _originalUp, (_returnTimer - 0.5f) * 2f);
		_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one, _returnTimer * 2f);
		meshTransform.localEulerAngles = Vector3.Slerp(meshTransform.localEulerAngles, Vector3.zero, _returnTimer);
		// Fires when the timer reaches 1; once the timer exceeds 1, Tick switches to
		// StationaryTick.
		if (_returnTimer >= 1f && OnShake != null)
		{
			OnShake.Invoke(shelfShakeWhenReturn);
			PlayReturnAudio();
		}
		_curZPush = Mathf.Lerp(_curZPush, 0f, _returnTimer * 1.5f);
	}

	private void StationaryTick()
	{
		if (_introAnimTimer <= 1f)
		{
			_introAnimTimer += Time.deltaTime / introWobbleTime;
			// x slides from positionOffsetForIntro back to 0, while y comes straight from
			// yIntroMove as an offset from the home position.
			float x = Mathf.Lerp(positionOffsetForIntro, 0f, xIntroMove.Evaluate(_introAnimTimer));
			float y = yIntroMove.Evaluate(_introAnimTimer);
			_transform.position = _originalPosition + new Vector3(x, y, 0f);
			// SlerpUnclamped with twice the y curve value tilts toward world up and can pass it.
			_transform.up = Vector3.SlerpUnclamped(_originalUp, Vector3.up, yIntroMove.Evaluate(_introAnimTimer) * 2f);
		}
	}

	public void IntroWobble(float delay = 0f)
	{
		// A negative start delays the wobble: delay 0.8 with wobble time 1.2 gives -0.667, which
		// reaches 0 after 0.8 seconds and 1 about 1.2 seconds later.
		_introAnimTimer = 0f - delay / introWobbleTime;
	}

	private void SpawnNutrient()
	{
		PlayShakeAudio();
		// The integer Random.Range excludes its upper bound, so the pick is a valid index covering
		// every spawn point.
		Transform spawnPoint = nutrientSpawnPositions[UnityEngine.Random.Range(0, nutrientSpawnPositions.Length)];
		NutrientPiece piece = _nutrientPool.GetRetainedReusable();
		piece.transform.position = spawnPoint.position;
		Rigidbody rigidbody = piece.GetRigidbody();
		// The piece ignores the container's touch collider so it is not blocked on the way out.
		Physics.IgnoreCollision(touchCollider, piece.GetComponent<Collider>());
		// The impulse runs along the spawn point's up and is at least twice shakeThreshold; for
		// example, shake 3 with threshold 2 gives 6.
		rigidbody.AddForce(spawnPoint.up * Mathf.Max(_shakeValue, shakeThreshold) * 2f, ForceMode.Impulse);
		piece.type = nutrientType;
		_shakeValue = 0f;
	}

	public void FixedTick()
	{
	}

	public bool IsHeldNoCooldown()
	{
		return panState != null && panState.IsHeld();
	}

	public bool IsHeld()
	{
		return panState != null && panState.IsHeld();
	}

	private void PlayPickupAudio()
	{
		SAEffect effect = null;
		// audioIndex 1 to 3 selects one of three grab sounds.
		switch (audioIndex)
		{
		case 1:
			effect = AudioHub.nutrition.nutritionGrabCan_01;
			break;
		case 2:
			effect = AudioHub.nutrition.nutritionGrabCan_02;
			break;
		case 3:
			effect = AudioHub.nutrition.nutritionGrabCan_03;
			break;
		}
		AudioManager.PlayEffect(effect, _transform.position, -1f, -1f);
	}

	private void PlayShakeAudio()
	{
		// Limits the sprinkle sound to once per 0.06 s so rapid spawns do not stack.
		if (!(_lastShakeAudioTime > Time.time - 0.06f))
		{
			_lastShakeAudioTime = Time.time;
			switch (audioIndex)
			{
			case 1:
				AudioManager.PlayEffect(AudioHub.nutrition.nutritionSprinkle_01, _transform.position, -1f, -1f);
				break;
			case 2:
				AudioManager.PlayEffect(AudioHub.nutrition.nutritionSprinkle_02, _transform.position, -1f, -1f);
				break;
			case 3:
				AudioManager.PlayEffect(AudioHub.nutrition.nutritionLiquidShake, _transform.position, -1f, -1f);
				break;
			}
		}
	}

	private void PlayReturnAudio()
	{
		SAEffect effect = null;
		switch (audioIndex)
		{
		case 1:
			effect = AudioHub.nutrition.nutritionPutDownCan_01;
			break;
		case 2:
			effect = AudioHub.nutrition.nutritionPutDownCan_02;
			break;
		case 3:
			effect = AudioHub.nutrition.nutritionPutDownCan_03;
			break;
		}
		AudioManager.PlayEffect(effect, _transform.position, -1f, -1f);
	}

	public int GetTouchPriority()
	{
		return 2;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		RaycastHit raycastHit;
		// Hit test against touchCollider, up to 100 units.
		return touchCollider.Raycast(touch.ToRay(null), out raycastHit, 100f);
	}

	public void ReceiveTouch(STTouch touch)
	{
		// The cooldown holds back shake spawning right after pickup, and the scaler warmup softens
		// the squash at the same moment.
		_shakeCooldown = 0.25f;
		_animator.SetBool("active", value: true);
		if ((bool)scaler)
		{
			scaler.SetWarmup();
		}
		// The PanState is retained here and unretained on release in Tick, or in Destroy.
		panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		panState.Setup(touch, TouchToPosition, TouchOffset);
		PlayPickupAudio();
	}

	public Vector3 TouchToPosition(STTouch touch)
	{
		// Pan positions are touches projected onto the z = 0 plane.
		return SimplyTouch.PositionAtZPerspective(touch.Position, 0f, null) ;
	}

	public Vector3 TouchOffset(Vector3 touchPosition)
	{
		return _transform.position - touchPosition;
	}
}
