/*
 * A lever the player drags with negative x translation; Tick turns it between -70 and 70 degrees
 * and scales it from _pullLerp. When _pullLerp reaches 1, the lever locks, plays a snap animation
 * and notifies the CrossBreedController. Until any lever is touched, it plays a hint wiggle after
 * 3 seconds idle, waits 15 seconds after the first hint, then waits 3 seconds between later hints.
 * Setup must run before Tick; Reset rearms it.
 */
using System;
using UnityEngine;

public class CrossBreedLever : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver, IUpdateManaged
{
	public Collider touchCollider;

	public AnimationCurve resistanceOverLength;

	public AnimationCurve vibrationOverLength;

	public AnimationCurve scaleOverLength;

	public AnimationCurve holdScaleCurve;

	public AnimationCurve finalSnapCurve;

	public AnimationCurve finalSnapSizeCurve;

	public AnimationCurve interactionHintCurve;

	public Vector3 baseHoldScale;

	public float dragLength = 4f;

	private PanState _panState;

	private float _pullLerp;

	private float _holdLerp;

	private float _finalLerp;

	private float _prevEuler;

	private Transform _transform;

	private Transform _pullTransform;

	private const float DRAG_ROTATION_CLAMP = 70f;

	private const float TIME_TO_DO_LEVER_HINT = 3f;

	private const float PAUSE_AFTER_FIRST_HINT = 15f;

	private bool _pulled;

	private float _interactionHintTime;

	private float _interactionHintLastTime;

	private float _interactionHintDuration;

	private int _interactionHintCount;

	/// <summary>
	/// Static and shared by every lever: once any lever is grabbed, idle hints stop for all of
	/// them, and nothing here sets it back to false.
	/// </summary>
	private static bool _touched;

	public void Setup()
	{
		_transform = base.transform;
		_pullTransform = new GameObject("pull").transform;
		_pullTransform.parent = base.transform;
		_prevEuler = -DRAG_ROTATION_CLAMP;
		_interactionHintDuration = interactionHintCurve.Duration();
		// Any negative value means no hint is running; only the sign is tested.
		_interactionHintTime = -42f;
		_interactionHintLastTime = Time.time;
	}

	protected override void Destroy()
	{
		if (_panState != null)
		{
			_panState.Unretain();
		}
	}

	public void Reset()
	{
		_pulled = false;
		if (_panState != null)
		{
			_panState.Unretain();
			_panState = null;
		}
	}

	public void DoInteractionHint()
	{
		if (_interactionHintTime < 0f && _panState == null)
		{
			_interactionHintTime = 0f;
			_interactionHintCount++;
			AudioManager.PlayEffect(AudioHub.crossBreed.breedLeverGrab, 0f, 0.15f, 1.1f);
		}
	}

	public void Tick()
	{
		if (_interactionHintTime >= 0f)
		{
			_interactionHintTime += Time.deltaTime;
			// During a hint, the curve gives degrees added to the rest angle of -70.
			_prevEuler = -DRAG_ROTATION_CLAMP + interactionHintCurve.Evaluate(_interactionHintTime);
			_transform.localEulerAngles = Vector3.forward * _prevEuler;
			if (_interactionHintTime > _interactionHintDuration)
			{
				_interactionHintTime = -42f;
				_interactionHintLastTime = Time.time;
			}
		}
		else
		{
			if (!_touched)
			{
				float idleTime = Time.time - _interactionHintLastTime;
				float hintDelay = TIME_TO_DO_LEVER_HINT;
				if (_interactionHintCount == 1)
				{
					hintDelay = PAUSE_AFTER_FIRST_HINT;
				}
				if (idleTime > hintDelay)
				{
					DoInteractionHint();
				}
			}
			if (_panState == null && !_pulled)
			{
				// With the lever idle, _pullLerp eases to 0, the angle follows at rate 20 and the
				// scale returns to one.
				_pullLerp = Mathf.Lerp(_pullLerp, 0f, Time.deltaTime * 4f);
				float targetEuler = Mathf.Lerp(-DRAG_ROTATION_CLAMP, DRAG_ROTATION_CLAMP, _pullLerp);
				_prevEuler = Mathf.Lerp(_prevEuler, targetEuler, Time.deltaTime * 20f);
				_transform.localEulerAngles = Vector3.forward * _prevEuler;
				_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one, Time.deltaTime * 10f);
			}
			else if (_pulled)
			{
				// The snap curves are sampled at three units per second.
				_finalLerp += Time.deltaTime * 3f;
				float targetEuler = Mathf.LerpUnclamped(-DRAG_ROTATION_CLAMP, DRAG_ROTATION_CLAMP, finalSnapCurve.Evaluate(_finalLerp));
				_prevEuler = Mathf.Lerp(_prevEuler, targetEuler, Time.deltaTime * 30f);
				_transform.localEulerAngles = Vector3.forward * _prevEuler;
				_transform.localScale = Vector3.Lerp(_transform.localScale, Vector3.one * finalSnapSizeCurve.Evaluate(_finalLerp), Time.deltaTime * 50f);
			}
			else if (_panState != null && !_panState.IsReleased())
			{
				_holdLerp += Time.deltaTime * 3f;
				// Negative x translation raises the pull amount and positive translation lowers
				// it, scaled by dragLength.
				_pullLerp = ((!_pulled) ? (_pullLerp - _panState.GetTranslation().x / dragLength) : 1f);
				float targetEuler = Mathf.Lerp(-DRAG_ROTATION_CLAMP, DRAG_ROTATION_CLAMP, resistanceOverLength.Evaluate(_pullLerp));
				_prevEuler = Mathf.Lerp(_prevEuler, targetEuler, Time.deltaTime * 25f);
				_transform.localEulerAngles = Vector3.forward * _prevEuler;
				// Scale blends from one toward baseHoldScale × scale curve by the hold curve,
				// times up to 2% random jitter weighted by the vibration curve.
				_transform.localScale = Vector3.LerpUnclamped(Vector3.one, baseHoldScale * scaleOverLength.Evaluate(_pullLerp), holdScaleCurve.Evaluate(_holdLerp)) * (1f + UnityEngine.Random.value * 0.02f * vibrationOverLength.Evaluate(_pullLerp));
				if (_pullLerp >= 1f && !_pulled)
				{
					PullComplete();
				}
			}
			else if (_panState != null && _panState.IsReleased())
			{
				_panState.Unretain();
				_panState = null;
				// Remapping through the resistance curve makes the idle branch start from the
				// angle shown while held, so the lever does not jump on release.
				_pullLerp = resistanceOverLength.Evaluate(_pullLerp);
			}
		}
	}

	private void PullComplete()
	{
		_pulled = true;
		_finalLerp = 0f;
		AudioManager.PlayEffect(AudioHub.crossBreed.breedAnimation, 0f, -1f, -1f);
		GameManager.Instance.GetCurrentSceneController<CrossBreedController>().CrossBreedLeverPulled();
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		RaycastHit hitInfo;
		// The hit point is stored so TouchOffset keeps the pan anchored at the grabbed spot.
		if (touchCollider.Raycast(touch.ToRay(null), out hitInfo, 100f))
		{
			_pullTransform.position = hitInfo.point;
			return true;
		}
		return false;
	}

	public void ReceiveTouch(STTouch touch)
	{
		if (_panState == null)
		{
			_touched = true;
			// -1 cancels a running hint without starting the idle countdown again.
			_interactionHintTime = -1f;
			_holdLerp = 0f;
			AudioManager.PlayEffect(AudioHub.crossBreed.breedLeverGrab, 0f, -1f, -1f);
			_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
			_panState.Setup(touch, TouchToPosition, TouchOffset);
		}
	}

	public Vector3 TouchToPosition(STTouch touch)
	{
		return touch.Position.PositionAtZPerspective(0f);
	}

	public Vector3 TouchOffset(Vector3 touchPosition)
	{
		return _pullTransform.position - touchPosition;
	}

	public int GetTouchPriority()
	{
		return 2;
	}
}
