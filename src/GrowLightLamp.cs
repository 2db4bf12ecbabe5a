/*
 * Drives a physics-based grow lamp that the player drags by touch. It plays a scripted entry
 * motion first, and restarts that motion whenever the lamp is left high and to the right. Each
 * FixedTick pushes the lamp's rigidbody toward the pan point, or toward the intro path, with a
 * force. It also applies torque so the lamp's down axis turns toward a look-at point. Touch state
 * is held in a retained PanState, which is released when the finger lifts or the object is
 * destroyed. Tick fades the ray material's wiggle settings, which the lever sets through
 * FadeInLightWiggleSettings and SetIntensityLevel.
 */
using UnityEngine;

public class GrowLightLamp : UpdateManagedBehaviour, ISetuppable, ITickable, IFixedTickable, ITouchReceiver
{
	[Header("Base")]
	public Collider lampCollider;
	public Rigidbody lampRigidbody;
	public Transform lampTransform;
	
	public HingeJoint[] lampJoints;
	/// <summary>
	/// Per-joint rest angle about Z, folded into -90..90 by Setup; RotationMultiplier reads the
	/// last entry.
	/// </summary>
	private float[] _restZRotations;
	
	[Header("Lamp rotation")]
	[Tooltip("Stop rotating to character when finger pans below this amount")]
	public float stopRotationThreshold = 0.0001f;
	public float stopDelay = 1f;
	public float rotatonSpeedMultiplier = 200;
	
	private float _stopDuration;
	
	public AnimationCurve dampingCurve;
	
	[Header("cables")]
	public LampCable sideCable;
	private Vector3 _originalCablePosition;
	private float _originalCableDistance;
	public float cableMovementScale = 0.1f;
	
	[Header("Lights On/Off")]
	public GameObject[] lightOnObjects;
	public GameObject[] lightOffObjects;
	
	private PanState _panState;
	private Plane _interactionPlane;
	private bool _isOn;
	
	private GrowLightController _controller;
	
	[Header("Light ray")]
	public Renderer lightRayRenderer;
	private int _tintColorID;
	private int _wiggleFreqID;
	private int _wiggleSpeedID;
	private int _wiggleStrengthID;
	
	private LightWiggleSettings _currentLightWiggleSettings;
	private LightWiggleSettings _targetLightWiggleSettings;
	private float _lightSettingsChangeStartTime = -100;
	private float _lightSettingsChangeDuration = 0.3f;
	
	private bool _fadingLight;

	[Header("Intro")]
	public AnimationCurve introXCurve;
	public AnimationCurve introYCurve;
	public float introDuration;
	public float introDelay;
	private bool _invertIntroYMovement;
	private float _introStartTime;
	private bool _isPlayingIntro;
	private Vector3 _startPosition;
	private float _characterHeight;
	
	private const float MOVE_AUDIO_THRESHOLD_DISTANCE = 2;
	private const float MIN_TIME_BETWEEN_MOVE_AUDIO = 1.2f;
	private int _curIntensityLevel;
	private Vector3 _prevMoveAudioPosition;
	private float _lastMoveSoundTime = -1;
	
	private SASource _lowLoopSource;
	private SASource _mediumLoopSource;
	private SASource _highLoopSource;
	
	private Vector3 _lookAtTarget;
	
	public void Setup()
	{
		// For normal (0,0,-1) this plane is z = transform.position.z, so touches are projected
		// onto the lamp's depth plane.
		_interactionPlane = new Plane(Vector3.back, transform.position.z);
		
		_controller = GameManager.Instance.GetCurrentSceneController<GrowLightController>();
		
		_restZRotations = new float[lampJoints.Length];
		
		for(int i = 0; i < lampJoints.Length; i++)
		{
			var joint = lampJoints[i];
			
			float zRestRotation;
			float rz = joint.transform.localRotation.eulerAngles.z;
			// Folds the Euler angle into -90..90. For example, rz 350 gives (350+360)%180 = 170,
			// which becomes -10. An rz of 30 stays 30. Angles 180 apart fold to the same rest
			// value.
			zRestRotation = (rz + 360) % 180;
			if(zRestRotation > 90) zRestRotation -= 180;
			_restZRotations[i] = zRestRotation;
			
			// Shifts the limits by the rest angle so that they are measured from the joint's
			// starting pose. With rest -10, a max of 45 becomes 55.
			var limits = joint.limits;
			limits.max -= zRestRotation;
			limits.min -= zRestRotation;
			joint.limits = limits;
		}
		
		// Seeds the last move-sound position for MoveToTargetPosition's distance check.
		_prevMoveAudioPosition = lampTransform.position + Vector3.right;
		
		_originalCablePosition = sideCable.GetRootPosition();
		// Baseline distance for the cable block in FixedTick, which slides the cable root sideways
		// as this distance changes.
		_originalCableDistance = (_originalCablePosition - lampTransform.position).magnitude;
		
		SetupLightRayIDs();
		StartIntro();
	}
	
	private void StartIntro()
	{
		_introStartTime = Time.time;
		_isPlayingIntro = true;
		_startPosition = lampTransform.position;
	}
	
	private float IntroProgress()
	{
		// Progress stays 0 until introDelay has passed, then runs linearly to 1 over
		// introDuration. With delay 0.5 and duration 2, it reaches 0.5 at 1.5 s after StartIntro.
		return Mathf.Clamp01((Time.time - (_introStartTime + introDelay))/introDuration);
	}
	
	/// <summary>
	/// Offsets the captured start position by the X and Y curves. The Y curve is mirrored once a
	/// restart has set _invertIntroYMovement.
	/// </summary>
	private Vector3 CurrentIntroPosition()
	{
		var progress = IntroProgress();
		var targetPos = _startPosition;
		targetPos.x += introXCurve.Evaluate(progress);
		targetPos.y += introYCurve.Evaluate(progress)*(_invertIntroYMovement ? -1f : 1f);
		return targetPos;
	}
	
	private void SetupLightRayIDs()
	{
		_tintColorID = Shader.PropertyToID("_TintColor");
		_wiggleFreqID = Shader.PropertyToID("_wiggleFreq");
		_wiggleSpeedID = Shader.PropertyToID("_wiggleSpeed");
		_wiggleStrengthID = Shader.PropertyToID("_wiggleStrength");
	}
	
	private void SwitchLightsOn(bool on)
	{
		// Repeated calls with the same state do nothing, so FixedTick can call this every physics
		// step without re-toggling the objects.
		if(on == _isOn) return;
		_isOn = on;
		
		for(int i = 0; i < lightOnObjects.Length; i++) {
			lightOnObjects[i].SetActive(on);
		}
		
		for(int i = 0; i < lightOffObjects.Length; i++) {
			lightOffObjects[i].SetActive(!on);
		}
	}
	
	public void FixedTick()
	{
		// Nothing moves, and the cable is not adjusted, until the scene's character exists,
		// because the clamps below depend on its height.
		if(!GameManager.Instance.currentSceneController.IsCharacterSetup())
		{
			 return;
		}
	
		// The top of the plant's collider drives both the minimum lamp height (GetYClamp) and the
		// control-mode blend.
		_characterHeight = _controller.currentPlant.collider.bounds.max.y;
		
		if(_panState != null)
		{
			// Any touch ends a running intro for good; it only restarts through the branch that
			// follows a release.
			_isPlayingIntro = false;
			
			if(_panState.IsReleased())
			{
				SwitchLightsOn(false);
				AudioManager.PlayEffect(AudioHub.growLight.lightOff, _panState.Touch);
				_panState.Unretain();
				_panState = null;
			}
			else
			{
				SwitchLightsOn(true);
				PlayRayAudioLoop();
				var clampedPanPosition = _panState.CurrentTransformedPosition;
				// Caps the drag target at y 12.5 so the lamp can't be pulled past that height.
				clampedPanPosition.y = Mathf.Min(clampedPanPosition.y, 12.5f);
				float progress = GetControlModeProgressAtY(clampedPanPosition.y);
				// Vector3.Lerp clamps t to 1, so the lamp is pulled fully to the finger once
				// progress reaches 0.8. Below the character top, progress is 0 and t is 0.2. With
				// character height 5 and a finger at y 6.5, progress is 0.5 and t is 0.7.
				var targetPos = Vector3.Lerp(lampTransform.position, clampedPanPosition, progress + 0.2f);
				MoveToTargetPosition(targetPos);
				UpdateLookAtTarget(clampedPanPosition);
				RotateToPosition(_lookAtTarget);
			}
		}
		else if(_isPlayingIntro)
		{
			MoveToTargetPosition(CurrentIntroPosition());
			// Approximately is used because the clamped progress lands exactly on 1 only after
			// delay plus duration.
			if(Mathf.Approximately(IntroProgress(), 1f))
			{
				_isPlayingIntro = false;
			}
			
			RotateToPosition(Vector3.zero);
		}
		else
		{
			var position = lampTransform.position;
			// When left idle above y 11 and right of x 3, the lamp replays the intro from where it
			// is, with the Y curve inverted.
			if(position.y > 11)
			{
				if(lampTransform.position.x > 3)
				{
					_invertIntroYMovement = true;
					StartIntro();
				}
			}
		}
		
		{
			// The root is moved each step, so the distance is measured from its current position.
			// With scale 0.1, an original distance of 4 and a current distance of 6, the root sits
			// 0.2 right of its original X.
			var curentCableDist = (sideCable.GetRootPosition() - lampTransform.position).magnitude;
			var cablePos = _originalCablePosition;
			cablePos.x += cableMovementScale * (curentCableDist - _originalCableDistance);
			sideCable.SetRootPosition(cablePos);
		}
	}
	
	/// <summary>
	/// The light points along the lamp's local down axis, and it counts as affecting the character
	/// only while a touch holds it on.
	/// </summary>
	public LampInfo GetLampInfo()
	{
		return new LampInfo() {
			affectsCharacter = _isOn,
			position = lampTransform.position,
			lightDirection = -lampTransform.up
		};
	}
	
	public void UpdateLookAtTarget(Vector3 clampedPanPosition)
	{
		// While the finger is held nearly still, _stopDuration grows; any larger pan translation
		// resets it.
		if(_panState != null && _panState.GetTranslation().sqrMagnitude <= stopRotationThreshold)
		{
			_stopDuration += Time.deltaTime;
		}
		else
		{
			_stopDuration = 0;
		}
		
		var progress = GetControlModeProgressAtY(clampedPanPosition.y);
		// Low over the character, the lamp looks straight at the finger. As progress rises, the
		// look point moves up to 5 units below the finger. It is then eased in at 5 times delta
		// time per step.
		var targetLookpoint = Vector3.Lerp(clampedPanPosition, clampedPanPosition + Vector3.down*5f, progress);
		_lookAtTarget = Vector3.Lerp(_lookAtTarget, targetLookpoint, Time.deltaTime*5f);
	}
	
	public void RotateToPosition(Vector3 position)
	{
		// Z is zeroed so the rotation is a signed angle about Z only, from the lamp's down axis to
		// the target in the XY plane.
		var dir = position - lampTransform.position;
		dir.z = 0;
		var rot = Quaternion.FromToRotation(-lampTransform.up, dir);
		
		var zRot = rot.eulerAngles.z;
		// Maps 0..360 to -180..180 so the torque sign picks the shorter turn. For example, 350
		// becomes -10.
		if(zRot > 180) zRot -= 360;
		
		float multiplier = RotationMultiplier(zRot);
		
		// The torque is proportional to the angle error and is scaled down near joint limits by
		// RotationMultiplier.
		lampRigidbody.AddTorque(Vector3.forward*zRot*rotatonSpeedMultiplier*multiplier*Time.fixedDeltaTime);
	}
	
	private float GetYClamp()
	{
		return _characterHeight + 3;
	}
	
	private float GetControlModeChangeY()
	{
		return _characterHeight;
	}
	
	private float GetControlModeProgressAtY(float y)
	{
		// This is 0 at or below the character top and 1 at three units above it. The divisor is
		// always 3, so the ratio is linear in between.
		return Mathf.Clamp01((y - GetControlModeChangeY())/(GetYClamp() - GetControlModeChangeY()));
	}
	
	public void MoveToTargetPosition(Vector3 newPosition)
	{
		// Locks depth to the current plane and never targets below three units over the character.
		newPosition.z = lampTransform.position.z;
		newPosition.y = Mathf.Max(newPosition.y, GetYClamp());
		var diff = newPosition - lampTransform.position;
		
		// A spring-like force that grows with the distance to the target, with no damping term
		// here.
		lampRigidbody.AddForce(diff*4000f*Time.fixedDeltaTime);
		
		// The move sound plays only after 1.2 s since the last one, and after the body has
		// travelled more than 2 units from where that sound played.
		if(_lastMoveSoundTime < Time.time - MIN_TIME_BETWEEN_MOVE_AUDIO && Vector3.SqrMagnitude(lampRigidbody.position - _prevMoveAudioPosition) > MOVE_AUDIO_THRESHOLD_DISTANCE*MOVE_AUDIO_THRESHOLD_DISTANCE)
		{
			_prevMoveAudioPosition = lampRigidbody.position;
			_lastMoveSoundTime = Time.time;
			AudioManager.PlayEffect(AudioHub.growLight.lightMove, lampTransform.position);
		}
	}
	
	/// <summary>
	/// Returns the damping-curve value for the lamp's position within the last joint's shifted
	/// limits, seen from the side it is turning toward.
	/// </summary>
	public float RotationMultiplier(float direction)
	{
		float rest = _restZRotations[_restZRotations.Length - 1];
		JointLimits limits = lampJoints[lampJoints.Length - 1].limits;
		float zRot = lampTransform.localRotation.eulerAngles.z % 180;
		if(zRot > 90) zRot -= 180;
		zRot -= rest;
		float rang = limits.max - limits.min;
		float rcentral = (limits.max + limits.min)/2f;
		// rel is 0.5 at the centre of the range, 0 at max and 1 at min. With limits -30..30 and
		// zRot 15, rel = 0.5 + (0-15)/60 = 0.25.
		float rel = 0.5f + (rcentral - zRot)/rang;
		
		// For positive torque the curve input is 1-rel, and for negative torque it is rel. Either
		// way, 1 means the lamp sits at the limit it is turning toward. In the example above,
		// positive torque evaluates 0.75.
		float multiplier = dampingCurve.Evaluate(direction > 0 ? 1f - rel : rel);
		return multiplier;
	}
	
	public void Tick()
	{
		if(_fadingLight)
		{
			// Both the lamp's ray and the controller's spot-lit material are blended with the same
			// progress, so they stay in step.
			var progress = LightChangeProgress();
			// fade lamp
			LerpLightWiggleSettings(lightRayRenderer.material, _currentLightWiggleSettings, _targetLightWiggleSettings, progress);
			// fade items in sunlight
			LerpLightWiggleSettings(_controller.GetSpotLitMaterial(), _currentLightWiggleSettings, _targetLightWiggleSettings, progress);
			
			if(Mathf.Approximately(progress, 1f))
			{
				// Committing the target as current lets the next fade start from these values.
				_currentLightWiggleSettings = _targetLightWiggleSettings;
				_fadingLight = false;
			}
		}
	}
	
	/// <summary>
	/// The start time of -100 makes progress 1 until a fade is started.
	/// </summary>
	public float LightChangeProgress()
	{
		return Mathf.Clamp01((Time.time - _lightSettingsChangeStartTime)/_lightSettingsChangeDuration);
	}
	
	public void FadeInLightWiggleSettings(LightWiggleSettings wiggleSettings, float duration)
	{
		// While the lamp is off, the new settings are applied at once, so switching it on shows
		// them without a fade.
		if(!_isOn)
		{
			_targetLightWiggleSettings = _currentLightWiggleSettings = wiggleSettings;
			// fade lamp
			LerpLightWiggleSettings(lightRayRenderer.material, _currentLightWiggleSettings, _targetLightWiggleSettings, 1f);
			// fade items in sunlight
			LerpLightWiggleSettings(_controller.GetSpotLitMaterial(), _currentLightWiggleSettings, _targetLightWiggleSettings, 1f);
			
		}
		else
		{
			// A fade started mid-fade keeps the old _currentLightWiggleSettings as its start, so
			// the blend restarts from those values and not from the partly faded ones.
			_lightSettingsChangeDuration = duration;
			_lightSettingsChangeStartTime = Time.time;
			_targetLightWiggleSettings = wiggleSettings;
			_fadingLight = true;
		}
	}
	
	private void LerpLightWiggleSettings(Material material, LightWiggleSettings oldSettings, LightWiggleSettings newSettings, float progress)
	{
		material.SetColor(_tintColorID, Color32.Lerp(oldSettings.color, newSettings.color, progress));
		material.SetFloat(_wiggleFreqID, Mathf.Lerp(oldSettings.frequence, newSettings.frequence, progress));
		material.SetFloat(_wiggleStrengthID, Mathf.Lerp(oldSettings.strength, newSettings.strength, progress));
		material.SetFloat(_wiggleSpeedID, Mathf.Lerp(oldSettings.speed, newSettings.speed, 1f));
	}
	
	public void SetIntensityLevel(int level)
	{	
		_curIntensityLevel = level;
	}
	
	/// <summary>
	/// Only levels 0, 1 and 2 play a loop. Each level passes its own earlier source back in and
	/// stores the returned one, so the three loops are tracked separately.
	/// </summary>
	private void PlayRayAudioLoop()
	{
		switch(_curIntensityLevel)
		{
		case 0:
			// lowest
			_lowLoopSource = AudioManager.PlayLoop(AudioHub.growLight.lightRayLow, _lowLoopSource, lampTransform.position);
			break;
		case 1:
			// middle
			_mediumLoopSource = AudioManager.PlayLoop(AudioHub.growLight.lightRayMedium, _mediumLoopSource, lampTransform.position);
			break;
		case 2:
			// high
			_highLoopSource = AudioManager.PlayLoop(AudioHub.growLight.lightRayHigh, _highLoopSource, lampTransform.position);
			break;
		}
	}
	
	protected override void Destroy() {
		// Releases the retained touch state if the object is destroyed while being dragged.
		if(_panState != null)
		{
			_panState.Unretain();
		}
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		RaycastHit hit;
		// The touch is claimed only if its camera ray hits the lamp's own collider within 100
		// units.
		bool success = lampCollider.Raycast(touch.ToRay(Camera.main), out hit, 100f);
		
		return success;
	}

	public void ReceiveTouch(STTouch touch)
	{
		// Releases a touch already held before acquiring the new one, so one pan state is retained
		// at a time.
		if(_panState != null)
		{
			_panState.Unretain();
		}
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		// Pan positions are converted through TouchToPosition, which puts them on the lamp's depth
		// plane.
		_panState.Setup(touch, TouchToPosition);
		
		AudioManager.PlayEffect(AudioHub.growLight.lightOn, lampTransform.position);
		
		SAEffect loop = null;
		// Picks the switch-on sound for the current intensity; levels other than 0..2 leave it
		// null.
		switch(_curIntensityLevel)
		{
		case 0:
			loop = AudioHub.growLight.lightRayLowOn;
			break;
		case 1:
			loop = AudioHub.growLight.lightRayMediumOn;
			break;
		case 2:
			loop = AudioHub.growLight.lightRayHighOn;
			break;
		}
		
		AudioManager.PlayEffect(loop, lampTransform.position);
	}

	public int GetTouchPriority()
	{
		return 3;
	}
	
	public Vector3 TouchToPosition(STTouch touch)
	{
		return touch.PositionOnPlane(_interactionPlane);
	}
}
