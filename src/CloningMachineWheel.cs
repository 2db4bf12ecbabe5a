/*
 * Spins a touch-driven wheel whose signed angular speed, in degrees per second, drives the pump,
 * cog, rubber band, blur overlay, the global wave shader speed and the looping audio. Setup must
 * run before Tick because it caches the controller, the shared materials and the shader property
 * IDs that Tick writes every frame. Each Tick first advances the held pan (update, or end and
 * release), then animates everything from _angularSpeed, then decays the speed when no finger is
 * down. ShouldReceiveTouch and ReceiveTouch hold at most one retained PanState at a time.
 * OnTouchUpdate accelerates the wheel while the finger moves and brakes it while the finger stays
 * still.
 */
using System;
using UnityEngine;

public class CloningMachineWheel : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver, IUpdateManaged
{
	[Header("Pump")]
	public AnimationCurve pumpUpAndDownCurve;

	public AnimationCurve pumpWaterUpAndDownCurve;

	public Transform pumpTransform;

	public Transform waterInPumpTransform;

	public Renderer waterInPumpRenderer;

	private Material _waterInPumpMaterial;

	/// <summary>
	/// Depth the water drops to on the current pump stroke; it is rerolled each time the pump phase
	/// wraps.
	/// </summary>
	private float _pumpWaterLevel;

	public Transform waterbubblesPivot;

	public Transform pumpVibratorPivot;

	private Vector3 _pumpVibratorOriginalPos;

	public StrengthBasedParticleSystem waterBubblesParticles;

	/// <summary>
	/// True while the blur overlay is fading in or shown, false while fading out or hidden; Tick
	/// switches it with hysteresis.
	/// </summary>
	private bool _blurring;

	private float _blurAlphaBase;

	public Renderer[] blurredRenderers;

	private Material _blurredMaterial;

	private int _alphaID;

	[Header("Intro")]
	public float introAngularSpeed = 20f;

	[Header("Config")]
	public float breakForce = 20f;

	public float deceleration = 10f;

	public float maxSpeed = 10f;

	public float speed = 10f;

	public AnimationCurve timeToSpeedMultiplierCurve;

	public AnimationCurve timeToBreakForceMultiplierCurve;

	public Transform rotationPivot;

	public Transform cogRotationPivot;

	public float cogRotationFactor = 0.8f;

	public float pumpFactor = 1f;

	[Header("Blurred wheel")]
	public float blurStart = 0.4f;

	[Header("Rubber band")]
	public Transform rubberBandPivot;

	public Renderer[] rubberRenderers;

	private Material _rubberMaterial;

	private int _intensityID;

	private float _maxRubberBandIntensity;

	/// <summary>
	/// The one retained pan on the wheel, null when no finger holds it; it is unretained in Tick on
	/// release and in Destroy.
	/// </summary>
	private PanState _panState;

	/// <summary>
	/// Signed degrees per second around z; touch input clamps it to plus or minus maxSpeed, but the
	/// intro value set in Setup is not clamped.
	/// </summary>
	private float _angularSpeed;

	/// <summary>
	/// Angle in degrees of the last sampled touch point around the wheel centre, so each
	/// PanStateToDeltaAngle call returns only the change since the previous call.
	/// </summary>
	private float _prevAngle;

	private float _movedTouchTime;

	/// <summary>
	/// Grows while the finger is held still and decays quickly while it moves; above 0.2 seconds,
	/// braking starts and the brake sound is kept alive.
	/// </summary>
	private float _notMovedTouchTime;

	/// <summary>
	/// Pump phase in roughly 0..1, advanced by degrees turned and wrapped by one whenever it leaves
	/// that range.
	/// </summary>
	private float _pumpTime;

	/// <summary>
	/// -1 means no blur fade is running; 0 or above makes Tick keep easing the shared alpha toward
	/// its target.
	/// </summary>
	private float _blurFadeTime = -1f;

	private SceneController _controller;

	private const float wheel_radius = 5f;

	[NonSerialized]
	public float wheelSpins;

	/// <summary>
	/// Speed and spin count captured at the last touch acceleration, used as the reference for
	/// winding wheelSpins back in proportion to speed.
	/// </summary>
	private float _maxAngularSpeedAchieved;

	private float _maxWheelSpinsAchieved;

	private SASource _loopingSource;

	private bool _hasPlayedBreakSound;

	private SASource _breakSource;

	public void Setup()
	{
		// Starting at the intro speed makes the wheel already turn; recording it as the peak makes
		// the wind-back ratio start at 1.
		_angularSpeed = introAngularSpeed;
		_maxAngularSpeedAchieved = _angularSpeed;
		_controller = GameManager.Instance.GetCurrentSceneController<CloningMachineController>();
		_alphaID = Shader.PropertyToID("_Alpha");
		_waterInPumpMaterial = waterInPumpRenderer.material;
		Shader.SetGlobalFloat("_waveSpeed", 0.5f);
		Shader.SetGlobalFloat("_waveFreq", 50f);
		Shader.SetGlobalFloat("_waveStrength", 0.05f);
		waterBubblesParticles.Setup(null, false);
		waterBubblesParticles.transform.parent = waterbubblesPivot;
		waterBubblesParticles.transform.ResetToPivot();
		_pumpVibratorOriginalPos = pumpVibratorPivot.localPosition;
		// Every blurred renderer shares one copy of the first renderer's material, starting at
		// alpha 0 and hidden, so Tick fades a single alpha for all of them.
		for (int i = 0; i < blurredRenderers.Length; i++)
		{
			Renderer renderer = blurredRenderers[i];
			if (_blurredMaterial == null)
			{
				_blurredMaterial = new Material(renderer.sharedMaterial);
				_blurredMaterial.SetFloat(_alphaID, 0f);
			}
			renderer.sharedMaterial = _blurredMaterial;
			renderer.enabled = false;
		}
		// Rubber renderers share one material copy the same way; its authored _Intensity becomes
		// the maximum glow and is then zeroed. This needs at least one rubber renderer.
		for (int j = 0; j < rubberRenderers.Length; j++)
		{
			Renderer rubberRenderer = rubberRenderers[j];
			if (_rubberMaterial == null)
			{
				_rubberMaterial = new Material(rubberRenderer.sharedMaterial);
			}
			rubberRenderer.sharedMaterial = _rubberMaterial;
		}
		_intensityID = Shader.PropertyToID("_Intensity");
		_maxRubberBandIntensity = _rubberMaterial.GetFloat(_intensityID);
		_rubberMaterial.SetFloat(_intensityID, 0f);
	}

	public void Tick()
	{
		// Release is checked before update, so a lifted finger gets exactly one OnTouchEnd fling
		// and its pooled state is returned.
		if (_panState != null)
		{
			if (_panState.IsReleased())
			{
				OnTouchEnd(_panState);
				_panState.Unretain();
				_panState = null;
			}
			else
			{
				OnTouchUpdate(_panState);
			}
		}
		float absAngularSpeed = Mathf.Abs(_angularSpeed);
		float normAngularSpeed = GetNormalizedAngularSpeed();
		if (absAngularSpeed > 0f)
		{
			float deltaAngle = _angularSpeed * Time.deltaTime;
			rotationPivot.Rotate(0f, 0f, deltaAngle);
			// Volume rises linearly to full at 500 deg/s, scaled by the controller's fade level.
			// Pitch is speed divided by 600 and clamped, so 300 deg/s gives 0.5 and anything above
			// 660 gives 1.1.
			float volume = Mathf.InverseLerp(0f, 500f, absAngularSpeed) * _controller.GetFadingSoundLevel();
			float pitch = Mathf.Clamp(absAngularSpeed / 600f, 0.45f, 1.1f);
			_loopingSource = AudioManager.PlayLoop(AudioHub.cloningMachine.cloningWheelSpin, _loopingSource, 0f, volume, pitch);
			cogRotationPivot.Rotate(0f, 0f, deltaAngle * cogRotationFactor);
			// The cog's first child bobs up by at most 0.02 at a frequency that rises from 1 to 5
			// with speed; the bob reaches full size at half of maxSpeed, because Lerp clamps
			// norm/0.5.
			cogRotationPivot.GetChild(0).localPosition = Vector3.Lerp(Vector3.zero, Vector3.up * Mathf.Sin(Time.time * Mathf.Lerp(1f, 5f, normAngularSpeed)) * 0.02f, normAngularSpeed / 0.5f);
			// The phase advances by pumpFactor per degree turned, whatever the direction of spin.
			_pumpTime += Mathf.Abs(deltaAngle) * pumpFactor;
			bool pumpCycled = false;
			if (_pumpTime > 1f)
			{
				_pumpTime -= 1f;
				pumpCycled = true;
			}
			else if (_pumpTime < 0f)
			{
				_pumpTime += 1f;
				pumpCycled = true;
			}
			if (pumpCycled)
			{
				// Random.Range with the bounds reversed still returns a value between -0.4 and
				// -0.2.
				_pumpWaterLevel = UnityEngine.Random.Range(-0.2f, -0.4f);
				waterBubblesParticles.Play(normAngularSpeed);
			}
			float t = pumpUpAndDownCurve.Evaluate(_pumpTime);
			// The pump squashes vertically between 0.3 and 1 as the curve is sampled;
			// LerpUnclamped lets curve keys outside 0..1 overshoot.
			pumpTransform.localScale = new Vector3(1f, Mathf.LerpUnclamped(0.3f, 1f, t), 1f);
			float waterLerp = pumpWaterUpAndDownCurve.Evaluate(_pumpTime);
			waterInPumpTransform.localPosition = Vector3.up * Mathf.LerpUnclamped(_pumpWaterLevel, 0f, 1f - waterLerp);
			// Jitter grows to 0.02 as speed passes 10% of maxSpeed; y and z are then restored, so
			// only x shakes.
			Vector3 vibratorTarget = _pumpVibratorOriginalPos + Utils.RandomDirection() * Mathf.Lerp(0f, 0.02f, GetNormalizedAngularSpeed() - 0.1f);
			vibratorTarget.z = _pumpVibratorOriginalPos.z;
			vibratorTarget.y = _pumpVibratorOriginalPos.y;
			pumpVibratorPivot.localPosition = Vector3.Lerp(pumpVibratorPivot.localPosition, vibratorTarget, Time.deltaTime * 10f);
			// y is scaled by 2000 and made positive, so the tilt points almost straight up with a
			// small x/z wobble, blended in with speed.
			Vector3 tilt = Utils.RandomDirection();
			tilt.y *= 2000f;
			tilt.x *= 0.2f;
			tilt.z *= 0.2f;
			tilt.y = Mathf.Abs(tilt.y);
			tilt = Vector3.Lerp(Vector3.up, tilt, normAngularSpeed);
			pumpVibratorPivot.up = Vector3.Lerp(pumpVibratorPivot.up, tilt, Time.deltaTime * 5f);
			float waveSpeed = Shader.GetGlobalFloat("_waveSpeed");
			// Eases the global wave speed, set to 0.5 in Setup, toward 3.5 to 10.5 depending on
			// normalized speed.
			waveSpeed = Mathf.Lerp(waveSpeed, Mathf.Lerp(3.5f, 10.5f, normAngularSpeed), Time.deltaTime * 5f);
			Shader.SetGlobalFloat("_waveSpeed", waveSpeed);
			// Glow is 0 at 6% of maxSpeed and full at 30%. Shake starts at 18% of maxSpeed and is
			// full at 30%. For example, with maxSpeed 1000 and speed 180, the glow is at half and
			// there is no shake; at 300, the glow is full, the jitter is 0.02 and the scale is
			// 0.96.
			float rubberIntensity = absAngularSpeed / (maxSpeed * 0.3f);
			rubberIntensity = (rubberIntensity - 0.2f) / 0.8f;
			_rubberMaterial.SetFloat(_intensityID, Mathf.Lerp(0f, _maxRubberBandIntensity, rubberIntensity));
			float rubberShake = (rubberIntensity - 0.5f) / 0.5f;
			Vector3 rubberOffset = Utils.RandomDirection() * Mathf.Lerp(0f, 0.02f, rubberShake);
			rubberOffset.z = 0f;
			rubberBandPivot.localPosition = rubberOffset;
			rubberBandPivot.localScale = Vector3.one * Mathf.Lerp(1f, 0.96f, rubberShake);
			// Hysteresis: the blur turns on above blurStart but turns off only below 0.9 ×
			// blurStart. With blurStart 0.4, it is on from 0.4 and off below 0.36.
			bool shouldBlur = normAngularSpeed > (_blurring ? 0.9f : 1f) * blurStart;
			if (shouldBlur != _blurring)
			{
				_blurFadeTime = 0f;
				_blurAlphaBase = _blurredMaterial.GetFloat(_alphaID);
				_blurring = shouldBlur;
				// On each switch, renderer 0 and renderer 1 (positive spin) or 2 (otherwise) are
				// enabled so the fade is visible; this needs at least three entries.
				blurredRenderers[0].enabled = true;
				blurredRenderers[(!(_angularSpeed > 0f)) ? 2 : 1].enabled = true;
			}
			if (_blurFadeTime >= 0f)
			{
				float targetAlpha = _blurring ? 1f : 0f;
				float fadeRate = 0.5f;
				// Fade-in always uses rate 0.5; fade-out adds up to 10 more at low speed, so the
				// blur vanishes fast as the wheel nearly stops.
				if (!_blurring)
				{
					fadeRate += Mathf.Lerp(10f, 0f, normAngularSpeed);
				}
				float alpha = Mathf.Lerp(_blurredMaterial.GetFloat(_alphaID), targetAlpha, Time.deltaTime * fadeRate);
				_blurredMaterial.SetFloat(_alphaID, alpha);
				// Within 0.001 of the target the fade ends; after a fade-out, every blurred
				// renderer is hidden.
				if (Mathf.Abs(alpha - targetAlpha) < 0.001f)
				{
					if (!_blurring)
					{
						for (int i = 0; i < blurredRenderers.Length; i++)
						{
							blurredRenderers[i].enabled = false;
						}
					}
					_blurFadeTime = -1f;
				}
			}
			deltaAngle /= 360f;
			wheelSpins += deltaAngle;
			// Untouched, the speed decays exponentially. Below 75% of the peak, spins are set to
			// peak spins × speed/peak, for example peak 800 deg/s with 12 spins gives 6 spins at
			// 400 deg/s.
			if (_panState == null)
			{
				_angularSpeed = Mathf.Lerp(_angularSpeed, 0f, Time.deltaTime * deceleration);
				if (Mathf.Abs(_angularSpeed) < _maxAngularSpeedAchieved * 0.75f)
				{
					wheelSpins = Mathf.Lerp(0f, _maxWheelSpinsAchieved, (!Mathf.Approximately(_maxAngularSpeedAchieved, 0f)) ? (Mathf.Abs(_angularSpeed) / _maxAngularSpeedAchieved) : 0f);
				}
			}
		}
		// While the finger is held still, the brake sound's volume follows speed up to 400 deg/s
		// and is dropped once silent or finished; any finger movement fades it out over 0.1 s.
		if (_breakSource != null)
		{
			if (_notMovedTouchTime > 0.2f)
			{
				float breakVolume = Mathf.Lerp(0f, _breakSource.VolumeMultiplier, Mathf.Abs(_angularSpeed) / 400f);
				_breakSource.Source.volume = breakVolume;
				if (breakVolume <= 0f || (_breakSource.Source != null && !_breakSource.Source.isPlaying))
				{
					_breakSource = null;
				}
			}
			else
			{
				_breakSource.FadeOut(0.1f);
				_breakSource = null;
			}
		}
	}

	private void OnTouchStart(PanState panState)
	{
		Vector3 fromCenter = panState.PreviousTransformedPosition - base.transform.position;
		// Seeds the angle so the first update measures from the touch-down point.
		_prevAngle = Mathf.Atan2(fromCenter.y, fromCenter.x) * 180f / (float)Math.PI;
	}

	private void OnTouchUpdate(PanState panState)
	{
		float deltaAngle = PanStateToDeltaAngle(panState);
		if (panState.GetTranslation().sqrMagnitude > 0f)
		{
			_movedTouchTime += Time.deltaTime;
			// Still-time decays at rate 50, so a brief pause does not brake; the brake sound is
			// rearmed only once still-time is near zero.
			_notMovedTouchTime = Mathf.Lerp(_notMovedTouchTime, 0f, Time.deltaTime * 50f);
			if (_notMovedTouchTime < 0.01)
			{
				_hasPlayedBreakSound = false;
			}
			// Dragging against the current spin counts 1.5 times, which makes reversing quicker.
			if (Mathf.Sign(_angularSpeed) != Mathf.Sign(0f - deltaAngle))
			{
				deltaAngle *= 1.5f;
			}
			// Acceleration is the negated degree step × dt × speed × (1 + curve of moving time),
			// so longer continuous drags add more speed per degree.
			IncreaseAngularSpeed((0f - deltaAngle) * Time.deltaTime * speed * (1f + timeToSpeedMultiplierCurve.Evaluate(_movedTouchTime)));
			_maxWheelSpinsAchieved = wheelSpins;
		}
		else
		{
			_movedTouchTime = Mathf.Lerp(_movedTouchTime, 0f, Time.deltaTime * 50f);
			_notMovedTouchTime += Time.deltaTime;
			// After 0.2 s held still, the wheel brakes toward zero at breakForce scaled by the
			// still-time curve; the brake sound plays once per still spell, and only above 400
			// deg/s.
			if (_notMovedTouchTime > 0.2f)
			{
				if (!_hasPlayedBreakSound && Mathf.Abs(_angularSpeed) > 400f)
				{
					_hasPlayedBreakSound = true;
					_breakSource = AudioManager.PlayEffect(AudioHub.cloningMachine.cloningWheelBreak, 0f, -1f, -1f);
				}
				_angularSpeed = Mathf.MoveTowards(_angularSpeed, 0f, Time.deltaTime * breakForce * (1f + timeToBreakForceMultiplierCurve.Evaluate(_notMovedTouchTime)));
				wheelSpins = Mathf.Lerp(0f, _maxWheelSpinsAchieved, (!Mathf.Approximately(_maxAngularSpeedAchieved, 0f)) ? (Mathf.Abs(_angularSpeed) / _maxAngularSpeedAchieved) : 0f);
			}
		}
	}

	private void OnTouchEnd(PanState panState)
	{
		// A slide release adds a fixed 100 deg/s kick in the direction of the last step, negated
		// like a drag.
		if (panState.Touch.Slided)
		{
			float deltaAngle = PanStateToDeltaAngle(panState);
			IncreaseAngularSpeed(Mathf.Sign(deltaAngle) * -100f);
			_maxWheelSpinsAchieved = wheelSpins;
		}
	}

	private float PanStateToDeltaAngle(PanState panState)
	{
		Vector3 fromCenter = panState.PreviousTransformedPosition - base.transform.position;
		float angle = Mathf.Atan2(fromCenter.y, fromCenter.x) * 180f / (float)Math.PI;
		// This is _prevAngle minus the current angle, shortest way in (-180, 180], so
		// counterclockwise finger motion gives a negative value; callers negate it.
		float result = Mathf.DeltaAngle(angle, _prevAngle);
		_prevAngle = angle;
		return result;
	}

	private void IncreaseAngularSpeed(float deltaAngularSpeed)
	{
		_angularSpeed += deltaAngularSpeed;
		_angularSpeed = Mathf.Clamp(_angularSpeed, 0f - maxSpeed, maxSpeed);
		// The peak is overwritten with the current magnitude on every call, even when the speed
		// fell.
		_maxAngularSpeedAchieved = Mathf.Abs(_angularSpeed);
	}

	public bool HasTouch()
	{
		return _panState != null;
	}

	public float GetAngularSpeed()
	{
		return _angularSpeed;
	}

	public float GetNormalizedAngularSpeed()
	{
		// Can exceed 1 while the unclamped intro speed is above maxSpeed.
		return Mathf.Abs(_angularSpeed) / maxSpeed;
	}

	public int GetTouchPriority()
	{
		return 2;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		// Only one finger at a time; a new touch is taken only if it lands within 5 units of the
		// wheel's position on the z = 0 plane.
		if (_panState != null)
		{
			return false;
		}
		Vector3 touchPosition = TouchToPosition(touch);
		return Vector3.Distance(touchPosition, base.transform.position) < wheel_radius;
	}

	public void ReceiveTouch(STTouch touch)
	{
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		// TouchOffset returns zero, so the pan follows the finger exactly.
		_panState.Setup(touch, TouchToPosition, TouchOffset);
		OnTouchStart(_panState);
	}

	private Vector3 TouchToPosition(STTouch touch)
	{
		return touch.Position.PositionAtZPerspective(0f);
	}

	private Vector3 TouchOffset(Vector3 touchPosition)
	{
		return Vector3.zero;
	}

	protected override void Destroy()
	{
		if (_panState != null)
		{
			_panState.Unretain();
			_panState = null;
		}
	}
}
