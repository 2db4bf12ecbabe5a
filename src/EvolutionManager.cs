/*
 * Runs the evolution sequence as a state machine advanced in LateUpdate. Evolve zooms the camera
 * toward the plant, which then spawns a seed; the seed flies along a spline and idles until
 * touched, flies down and opens, and the evolved plant scales up before either a fade out or an
 * unlock. The public callbacks OnSeedShouldSpawn, SeedWasClicked and SeedWasOpened switch states
 * from outside. SwitchState zeroes the shared _stateTimer, and every per-state update reads that
 * timer as its progress. The manager also registers as a touch receiver that claims touches while
 * _lockInput is set, and it tracks the seed and its particles so Reset can release them.
 */
using System;
using UnityEngine;

public class EvolutionManager : SingleBehaviour<EvolutionManager>, ITouchReceiver
{

	/// <summary>
	/// Durations in seconds read by LateUpdate: the longest wait for a seed after the zoom, the
	/// fade-out length, the extra wait before a locked plant is unlocked, and the hold before the
	/// new plant starts growing.
	/// </summary>
	private const float WAIT_AFTER_ZOOM_TIME = 10f;
	private const float FADE_OUT_TIME = 2f;
	private const float WAIT_FOR_JINGLE_TIME = 1f;
	private const float PAUSE_BEFORE_SCALING_UP_TIME = 0.5f;
	/// <summary>
	/// FadeOutComplete fires on each SeedFlyingDown frame after the landing wait until the state
	/// changes. FadeInComplete fires when the fade out ends. FadeUpdate reports fade progress on
	/// each FadeOut frame.
	/// </summary>
	public OnEvolutionFlowEvent FadeOutComplete, FadeInComplete;
	public OnEvolutionFlowFading FadeUpdate;

	[Header("Camera zoom")]
	public AnimationCurve cameraZoomInY;
	public Transform cameraZoomInTarget;
	public AnimationCurve zoomInCurve, zoomOutCurve;
	public Transform cameraZoomInTargetSeedFlyDown;
	public AnimationCurve zoomInCurveSeedFlyDown;
	public AnimationCurve zoomOutCurvePlantScaleUp;


	[Header("Seed flying defs")]
	public SeedFlyingSpline spitSpline;
	public SeedFlyingSpline fartSpline;
	public SeedFlyingSpline flyDownSpline;
	public AnimationCurve landingBounceX;
	public AnimationCurve landingBounceY;


	[Header("Seed idle curves")]
	public AnimationCurve seedIdleY;
	public AnimationCurve seedIdleX;
	public AnimationCurve seedIdleScale;
	/// <summary>
	/// Cached in Start so the idle curves can be looped with a modulo of the state timer.
	/// </summary>
	private float _seedIdleYDuration;
	private float _seedIdleXDuration;
	private float _seedIdleScaleDuration;


	[Header("Dirt Patch")]
	public Transform dirtPatch;
	public AnimationCurve patchScaleUpCurveX;
	public AnimationCurve patchScaleUpCurveY;
	public AnimationCurve patchScaleDownCurveX;
	public AnimationCurve patchScaleDownCurveY;

	public AnimationCurve plantScaleUpCurveX;
	public AnimationCurve plantScaleUpCurveY;
	public GameObject optionalMaskedObject;

	public GameObject seedPrefab;
	public ParticleSystem seedParticlesPrefab;

	EvolutionInfo _currentEvolution;



	float _stateTimer;
	CharacterPlant _curPlant;
	GameObject _seed;
	Vector3 _originalCameraPosition;
	Transform _cameraTransform;
	CameraMask _cameraMask;
	/// <summary>
	/// Holds the plant's mask type while the seed spawns; it is restored once the seed finishes
	/// flying in.
	/// </summary>
	CharacterMaskType _characterMaskType;
	FlowState _curState;
	bool _hasMaskedPlant;
	CharacterLeg[] _legs;
	SeedFlyingSpline _curSpline;
	/// <summary>
	/// The spin axis and speed are eased toward the spline's values during fly-in and toward a tilt
	/// axis during idle; LateUpdate applies them.
	/// </summary>
	Vector3 _seedRotationAngle;
	float _seedRotationSpeed;
	Vector3 _seedIdleBasePosition;
	Vector3 _seedIdlePreviousPosition;
	StrengthBasedParticleSystem _landingParticles;
	StrengthBasedParticleSystem _seedPoofParticles;
	/// <summary>
	/// While true, ShouldReceiveTouch returns true, so this receiver takes touches and ignores
	/// them.
	/// </summary>
	bool _lockInput;
	bool _touchReceiverRegistered;
	ParticleSystem _seedParticles;
	SASource _seedLooping;
	SASource _powerUpVoice;
	/// <summary>
	/// Seconds between heartbeat pulses; _nextBeat holds the Time.time of the next pulse.
	/// </summary>
	const float SEED_HEARTBEAT_RATE = 1f;
	private float _nextBeat;
	private bool _hasPlayedEvolutionJingle;

	/// <summary>
	/// Read only by CanSpawnSeed and cleared by DisableSeedSpawning; nothing here sets it back to
	/// true.
	/// </summary>
	private bool _canSpawnSeed = true;


	[Header("Other")]
	public float plantScaleUpTime = 1.7f;

	public float zoomInTime = 2.5f;
	public float waitAfterFlyDown = 1.3f;
	public Quaternion seedFlyDownStartRotation = new Quaternion(0, -0.4f, 0.1f, -0.9f);
	/// <summary>
	/// PositiveInfinity means the material's pushZ has not been read yet; the first SetPushZ call
	/// replaces it with the real value.
	/// </summary>
	private float _seedOriginalPushZ = Single.PositiveInfinity;

	/// <summary>
	/// Each curve is evaluated with normalized progress t = state timer / time.
	/// </summary>
	[Serializable]
	public class SeedFlyingSpline
	{
		public Vector3 rotationAngle;
		public AnimationCurve rotationIntensity;
		public AnimationCurve sizeCurve;
		public AnimationCurve splineInterpolationCurve;
		public PlaygroundSplines.PlaygroundSpline spline;
		public float time = 1f;
	}

	public enum EvoSeedSpawnType { Spit, Fart }

	public delegate void OnEvolutionFlowEvent();
	public delegate void OnEvolutionFlowFading(bool isFadingIn, float fade);

	/// <summary>
	/// Zeroing the timer here is what restarts every per-state progress value at 0.
	/// </summary>
	void SwitchState(FlowState newState)
	{
		_curState = newState;
		_stateTimer = 0;
	}


	public void Start()
	{
		_seedIdleXDuration = seedIdleX.Duration();
		_seedIdleYDuration = seedIdleY.Duration();
		_seedIdleScaleDuration = seedIdleScale.Duration();
	}

	/// <summary>
	/// The timer advances before the switch, so on a state's first frame its progress already
	/// includes one deltaTime.
	/// </summary>
	void LateUpdate()
	{
		_stateTimer += Time.deltaTime;

		switch (_curState)
		{
			case FlowState.None:
				//Nothing needed here
				break;
			case FlowState.ZoomIn:
				// t runs from 0 and slightly past 1 on the last zoom frame.
				UpdateZoomIn(_stateTimer / zoomInTime);
				if (_stateTimer > zoomInTime)
				{
					SwitchState(FlowState.SeedSpawning);
					_curPlant.characterReactor.StopReaction();
					_curPlant.characterAnimator.AnimateSeedSpawn();
					// Saves the mask type and then clears it; the SeedFlyingIn branch restores the
					// saved value.
					_characterMaskType = _curPlant.characterAnimator.GetMaskType();
					_curPlant.characterAnimator.SetMaskType(CharacterMaskType.None);
				}
				break;
			case FlowState.SeedSpawning:
				// If OnSeedShouldSpawn hasn't been called within WAIT_AFTER_ZOOM_TIME, the seed is
				// spawned here at the mouth/eye centroid. The state switch inside makes this fire
				// once.
				if (_stateTimer > WAIT_AFTER_ZOOM_TIME)
				{
					OnSeedShouldSpawn(_curPlant.attachmentPoints.CentroidOfMouthAndEyeAttachments());
				}
				break;
			case FlowState.SeedFlyingIn:
				UpdateSeedFlyIn(_stateTimer / _curSpline.time);
				if (_stateTimer > _curSpline.time)
				{
					SwitchState(FlowState.SeedIdle);

					EnableInput();
					_curPlant.characterAnimator.SetMaskType(_characterMaskType);
					_curPlant.characterAnimator.AnimateIdle();

					AudioManager.PlayEffect(AudioHub.general.evoSeedAppears);
					// The first pulse comes 0.25 s after landing, and later pulses follow every
					// SEED_HEARTBEAT_RATE.
					_nextBeat = Time.time + 250f/1000f;
				}
				break;
			case FlowState.SeedIdle:
				UpdateSeedIdle();
				break;

			case FlowState.SeedFlyingDown:
				UpdateSeedFlyDown();
				// With time 1 and waitAfterFlyDown 1.3, this fires every frame after 2.3 s until
				// SeedWasOpened switches to PlantScaling.
				if (_stateTimer > flyDownSpline.time + waitAfterFlyDown)
				{
					_seed.GetComponent<Seed>().Open();
					if (FadeOutComplete != null) FadeOutComplete();
				}
				break;
			case FlowState.PlantScaling:
				// Progress stays at 0 for the first 0.5 s. With plantScaleUpTime 1.7, a timer of
				// 1.35 gives (1.35 − 0.5) / 1.7 = 0.5.
				UpdatePlantScaleUp(Mathf.Max(0, _stateTimer - PAUSE_BEFORE_SCALING_UP_TIME) / plantScaleUpTime);
				if (_stateTimer > plantScaleUpTime + PAUSE_BEFORE_SCALING_UP_TIME)
				{
					// Already unlocked plants fade out and end the run. Locked ones wait a further
					// WAIT_FOR_JINGLE_TIME, then unlock the plant and enter Complete.
					if (_curPlant.saveData.isUnlocked)
					{
						SwitchState(FlowState.FadeOut);
						_cameraMask.FadeOut(FADE_OUT_TIME);
						_curPlant.legs.shouldUpdate = true;
						Destroy(_seed);
						ReleaseSeedParticles();
						RemoveTouchReceiver();
					}
					else if (_stateTimer > plantScaleUpTime + PAUSE_BEFORE_SCALING_UP_TIME + WAIT_FOR_JINGLE_TIME)
					{
						SwitchState(FlowState.Complete);

						GameManager gm = GameManager.Instance;
						gm.applicationDataManager.UnlockPlant(_curPlant.saveData.baseType, true);
						gm.currentSceneController.chartOpener.AnimateDownChart(true);
					}
				}
				break;
			case FlowState.FadeOut:
				// Progress goes from 0 to 1, slightly above 1 on the last frame.
				if (FadeUpdate != null) FadeUpdate(false, _stateTimer / FADE_OUT_TIME);
				if (_stateTimer > FADE_OUT_TIME)
				{
					_lockInput = false;
					if (FadeInComplete != null) FadeInComplete();

					_curPlant.characterAnimator.FadeOut();
					_curPlant.characterVoice.Enable();

					// Reset runs before returning to None, and Evolve only starts a run from None.
					Reset();
					SwitchState(FlowState.None);
					if (dirtPatch)
						dirtPatch.gameObject.SetActive(false);
				}
				break;
			case FlowState.Complete:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		// Spins the seed by the current axis and speed except during fly-down, scaling and fade
		// out, where the spin stops.
		if (_seed && _curState != FlowState.SeedFlyingDown && _curState != FlowState.PlantScaling && _curState != FlowState.FadeOut)
		{
			_seed.transform.Rotate(_seedRotationAngle.normalized * _seedRotationSpeed * Time.deltaTime, Space.Self);
		}

		// Keeps the active particles following the seed.
		if (_seedParticles != null && _seedParticles.gameObject.activeSelf)
			_seedParticles.transform.position = _seed.transform.position;
	}

	/// <summary>
	/// True in every state except None and SeedIdle.
	/// </summary>
	public bool IsEvolving()
	{
		return _curState != FlowState.None && (_curState != FlowState.SeedIdle || _curState == FlowState.Complete);
	}

	/// <summary>
	/// Clears only the per-run references; _curState, _currentEvolution and _canSpawnSeed are left
	/// untouched.
	/// </summary>
	void Reset() {
		if (_seed) Destroy(_seed);
		ReleaseSeedParticles();
		_curPlant = null;
		_seed = null;
		_legs = null;
		_hasMaskedPlant = false;
		_landingParticles = null;
		_seedPoofParticles = null;
		_hasPlayedEvolutionJingle = false;
	}

	void UpdateSeedFlyDown()
	{
		// Clamped so that after landing the flight curves hold their end values while the bounce
		// plays.
		float t = Mathf.Clamp01(_stateTimer / flyDownSpline.time);

		if (dirtPatch)
		{
			dirtPatch.localScale = new Vector3(patchScaleUpCurveX.Evaluate(t), patchScaleUpCurveY.Evaluate(t),
				patchScaleUpCurveX.Evaluate(t));
		}

		MoveCamera(zoomInCurveSeedFlyDown.Evaluate(t), cameraZoomInTargetSeedFlyDown, false);

		//Orient egg
		Quaternion lookAtHome = Quaternion.SlerpUnclamped(
			seedFlyDownStartRotation, Quaternion.identity,
			flyDownSpline.rotationIntensity.Evaluate(t));
		// Slerp's factor t × 3 reaches the target orientation by a third of the flight and then
		// stays clamped.
		_seed.transform.rotation = Quaternion.Slerp(_seed.transform.rotation, lookAtHome, t * 3);


		// The clamped progress is scaled by 0.999, so the sample never reaches the spline's last
		// point.
		_seed.transform.position = flyDownSpline.spline.GetPoint(
			Mathf.Clamp01(flyDownSpline.splineInterpolationCurve.Evaluate(t)) * 0.999f);

		//First do the side flinging/falling down
		if (_stateTimer < flyDownSpline.time)
		{
			// A sizeCurve value of 0 gives full size and 1 shrinks the seed to nothing.
			_seed.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, flyDownSpline.sizeCurve.Evaluate(t));
		}
		else
		{
			// The null checks make the landing burst and the poof setup run once, on the first
			// landed frame; Reset clears them for the next run. The poof itself plays in
			// SeedWasOpened.
			if (_landingParticles == null)
			{
				_landingParticles = GameManager.Instance.currentSceneController.particleSystemHub.landParticles;

				_landingParticles.Setup("landing", false);

				_landingParticles.Play(
					flyDownSpline.spline.GetPoint(0.999f) + Vector3.forward,
					Quaternion.LookRotation(Vector3.up), 1f);
			}

			if (_seedPoofParticles == null)
			{
				_seedPoofParticles = GameManager.Instance.currentSceneController.particleSystemHub.seedPoof;

				_seedPoofParticles.Setup("seed poof", false);
			}

			// t is re-based to the landing wait. With waitAfterFlyDown 1.3, a point 0.65 s after
			// landing gives t = 0.5 for the bounce curves.
			t = (_stateTimer - flyDownSpline.time) / waitAfterFlyDown;

			_seed.transform.localScale = new Vector3(landingBounceX.Evaluate(t), landingBounceY.Evaluate(t),
				landingBounceX.Evaluate(t));
		}
	}

	void UpdateZoomIn(float t)
	{
		MoveCamera(zoomInCurve.Evaluate(t), cameraZoomInTarget);

		_curPlant.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthHappyLoopAnimID);
	}

	void UpdateSeedFlyIn(float t)
	{
		// Easing with a deltaTime factor avoids a jump when a new spline's axis and speed take
		// over.
		_seedRotationAngle = Vector3.Slerp(_seedRotationAngle, _curSpline.rotationAngle, Time.deltaTime * 15);
		_seedRotationSpeed = Mathf.Lerp(_seedRotationSpeed, _curSpline.rotationIntensity.Evaluate(t),
			Time.deltaTime * 20);
		_seed.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, _curSpline.sizeCurve.Evaluate(t));
		_seed.transform.position = _curSpline.spline.GetPoint(Mathf.Clamp01(_curSpline.splineInterpolationCurve.Evaluate(t)) * 0.999f);
		// Stored every frame, so idle starts from wherever the flight ended.
		_seedIdleBasePosition = _seed.transform.position;
		_seed.transform.Rotate(_seedRotationAngle.normalized * _curSpline.rotationIntensity.Evaluate(t) * Time.deltaTime);

		// The returned source is stored and passed back each frame.
		_seedLooping = AudioManager.PlayLoop(AudioHub.general.evoSeedSoaring, _seedLooping, _seed.transform.position);
	}

	void UpdateSeedIdle()
	{
		// Multiplying by 0.2 makes one curve unit last 5 seconds while the camera eases back
		// toward its original position.
		float returnToIdle = zoomOutCurve.Evaluate(_stateTimer * 0.2f);
		MoveCamera(1 - returnToIdle, cameraZoomInTarget, true);

		// As the camera returns, the spline's positionOffset is removed again. The idle wobble,
		// looped by modulo, fades in over the first 2 seconds; at a timer of 1 it has half
		// strength.
		Vector3 offset =
			-_curSpline.spline.positionOffset * Mathf.Clamp01(returnToIdle) +
			new Vector3(seedIdleX.Evaluate(_stateTimer % _seedIdleXDuration), seedIdleY.Evaluate(_stateTimer % _seedIdleYDuration)) * Mathf.Clamp01(_stateTimer/2);

		Vector3 newPosition = _seedIdleBasePosition + offset;
		_seed.transform.position = newPosition;

		// Tilt combines horizontal speed, clamped to ±0.05, with a lean from screen x: x = 0 adds
		// 0, x = 4 adds 0.15 and x = −4 adds −0.15, and Lerp clamps beyond those values.
		float tiltZ = Mathf.Clamp((newPosition.x - _seedIdlePreviousPosition.x) / Time.deltaTime, -.05f, .05f);
		tiltZ += Mathf.Lerp(-.15f, .15f, (newPosition.x / 4) * .5f + .5f);
		_seedIdlePreviousPosition = newPosition;

		_seed.transform.localScale = Vector3.one * seedIdleScale.Evaluate(_stateTimer % _seedIdleScaleDuration);

		// GetSeedParticles returns the particles inactive, so they first appear on the first idle
		// frame.
		if (!_seedParticles.gameObject.activeSelf) _seedParticles.gameObject.SetActive(true);

		// The spin axis slerps from the cross product toward the tilted up axis, weighted by how
		// closely the seed's up already matches it. The result is then eased into
		// _seedRotationAngle.
		Vector3 worldAxis = new Vector3(tiltZ, .8f);
		float alignment = Vector3.Dot(worldAxis, _seed.transform.up);
		Vector3 tiltV = Vector3.Cross(_seed.transform.up, worldAxis);
		worldAxis = Vector3.Slerp(tiltV, worldAxis, alignment);
		_seedRotationAngle = Vector3.Slerp(_seedRotationAngle, worldAxis, Time.deltaTime * 5);

		_seedLooping = AudioManager.PlayLoop(AudioHub.general.evoSeedSoaring, _seedLooping, _seed.transform.position);
		// Adding a fixed step keeps pulses on a steady one-second grid instead of restarting from
		// the current time.
		if (_nextBeat <= Time.time)
		{
			_nextBeat += SEED_HEARTBEAT_RATE;
			AudioManager.PlayEffect(AudioHub.general.evoSeedPulse, _seed.transform.position);
		}
	}

	void UpdatePlantScaleUp(float t)
	{
		// The legs are fetched once per run; Reset nulls the array.
		if (_legs == null)
			_legs = _curPlant.GetComponents<CharacterLeg>();

		for (var i = 0; i < _legs.Length; i++)
		{
			_legs[i].ResetTransforms();
		}
		MoveCamera(1 - zoomOutCurvePlantScaleUp.Evaluate(t), cameraZoomInTargetSeedFlyDown, false);
		// The first 10% of progress only moves the camera.
		if (t < 0.1f) return;


		// One-time setup that hands the new plant to the camera mask.
		if (!_hasMaskedPlant)
		{
			_curPlant.characterVoice.Disable();
			_curPlant.characterAnimator.AnimateIdle();
			_cameraMask.AddObjectToMask(_curPlant.gameObject);
			_hasMaskedPlant = true;
		}

		// Maps 0.1–1 to 0–1, so t = 0.55 gives 0.5.
		float scaleUpT = Mathf.InverseLerp(0.1f, 1, t);
		_curPlant.transform.localScale = new Vector3(plantScaleUpCurveX.Evaluate(scaleUpT), plantScaleUpCurveY.Evaluate(scaleUpT),
			plantScaleUpCurveX.Evaluate(scaleUpT));

		//Scale down patch
		if (dirtPatch)
		{

			// InverseLerp clamps, so the patch shrinks only while t is between 0.6 and 0.9 and
			// holds its end scale afterwards.
			float patchT = Mathf.InverseLerp(0.6f, 0.9f, t);
			dirtPatch.localScale = new Vector3(
				patchScaleDownCurveX.Evaluate(patchT),
				patchScaleDownCurveY.Evaluate(patchT),
				patchScaleDownCurveX.Evaluate(patchT));
		}


		// Plays once past 40%. The voice is enabled just long enough to start the call and is then
		// disabled again.
		if (t > .4f && !_hasPlayedEvolutionJingle)
		{
			_hasPlayedEvolutionJingle = true;
			AudioManager.PlayEffect(AudioHub.general.evoEvolveJingle);
			_curPlant.characterVoice.Enable();
			_curPlant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.uniqueCall);
			_curPlant.characterVoice.Disable();
		}
	}

	/// <summary>
	/// Lerps from the camera position saved in Evolve toward the target. X aims at the plant or at
	/// the target, and Y follows the clamped cameraZoomInY curve. LerpUnclamped lets curves outside
	/// 0–1 overshoot. Nothing moves while a scene load is being prepared.
	/// </summary>
	void MoveCamera(float t, Transform tr, bool centerOnPlant = true)
	{
		if (GameManager.Instance.currentSceneController.IsPreparingSceneLoad()) return;

		_cameraTransform.position = new Vector3(
			Mathf.LerpUnclamped(_originalCameraPosition.x, centerOnPlant ? _curPlant.transform.position.x : tr.position.x,
				t),
			Mathf.LerpUnclamped(_originalCameraPosition.y, tr.position.y, Mathf.Clamp01(cameraZoomInY.Evaluate(t))),
			Mathf.LerpUnclamped(_originalCameraPosition.z, tr.position.z, t));
	}

	public void Evolve(CharacterPlant parent, EvolutionInfo evolutionInfo)
	{
		// Calls made during a run are ignored.
		if (_curState != FlowState.None) return;

		AddTouchReceiver();
		_currentEvolution = evolutionInfo;
		_lockInput = true;
		// Releases touches already in progress so they don't carry on into the sequence.
		SimplyTouch.Instance.ReleaseAll();

		//Plant type setup

		_curPlant = parent;


		SwitchState(FlowState.ZoomIn);
		_cameraTransform = Camera.main.transform;
		_originalCameraPosition = _cameraTransform.position;

		_powerUpVoice = _curPlant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.powerup);

		AudioManager.PlayEffect(AudioHub.general.evoStartAnticipation);

		parent.characterReactor.StopReaction();
		parent.characterAnimator.Play(ReactionEnum.EvolutionBuildup);
	}

	//////////////////////////////////////////////////////////////////////////
	// Spawn seed animations
	//////////////////////////////////////////////////////////////////////////

	public static bool CanSpawnSeed()
	{
		// Returns false when no instance exists.
		return Instance != null && Instance._canSpawnSeed;
	}

	public void DisableSeedSpawning()
	{
		_canSpawnSeed = false;
	}

	public bool HasSpawnedSeed()
	{
		return _seed != null;
	}

	/// <summary>
	/// Creates the particle object once and reuses it afterwards. It is always returned inactive,
	/// and UpdateSeedIdle activates it.
	/// </summary>
	ParticleSystem GetSeedParticles(Vector3 position, Quaternion rotation)
	{
		if (_seedParticles == null)
		{
			_seedParticles = Instantiate(seedParticlesPrefab, position, rotation);
		}
		else
		{
			_seedParticles.gameObject.SetActive(true);
			_seedParticles.transform.position = position;
			_seedParticles.transform.rotation = rotation;
		}
		_seedParticles.gameObject.SetActive(false);
			

		return _seedParticles;
	}

	/// <summary>
	/// Hides the particles and moves them away but keeps the instance for reuse.
	/// </summary>
	void ReleaseSeedParticles()
	{
		if (_seedParticles != null)
		{
			_seedParticles.gameObject.SetActive(false);
			_seedParticles.transform.position = Vector3.down * 666;
		}
	}

	/// <summary>
	/// Does nothing while a seed exists. The spawn type picks both the flight spline and the
	/// emitter.
	/// </summary>
	public void OnSeedShouldSpawn(Vector3 spawnPosition, EvoSeedSpawnType spawnType = EvoSeedSpawnType.Spit)
	{
		if (_seed)
			return;

		SwitchState(FlowState.SeedFlyingIn);

		StrengthBasedParticleSystem emitter = null;

		switch (spawnType)
		{
			case EvoSeedSpawnType.Spit:
				_curSpline = spitSpline;
				emitter = GameManager.Instance.currentSceneController.particleSystemHub.spitParticles;
				break;
			case EvoSeedSpawnType.Fart:
				_curSpline = fartSpline;
				emitter = GameManager.Instance.currentSceneController.particleSystemHub.fartParticles;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		_seed = Instantiate(seedPrefab);
		_seed.transform.position = spawnPosition;
		_seed.AddComponent<SeedTouchReceiver>();
		_seed.GetComponent<Seed>().SetGraphics(_currentEvolution.seed, true);
		_seedParticles = GetSeedParticles(spawnPosition, Quaternion.identity);
		SetPushZ(_seed, _seedOriginalPushZ);

		// _curPlant is re-read here because this method is public and can run outside the zoom
		// flow.
		_curPlant = GameManager.Instance.currentSceneController.currentPlant;

		//HACK: Offset if the curve is wrong... but dunno why

		Vector3 plX = Vector3.right;
		Vector3 ofX = plX * _curPlant.transform.position.x;
		// positionOffset is set to the plant's x on every spawn.
		_curSpline.spline.positionOffset = ofX;
		// UpdateSpline runs after the control point changes and before any GetPoint sampling
		// below.
		_curSpline.spline.SetControlPoint(0, spawnPosition - ofX);
		_curSpline.spline.UpdateSpline();
			

		// Two nearby samples near the start give the direction the emitter faces.
		Vector3 unloadedPosition = _curSpline.spline.GetPoint(0.03f);
		Vector3 facing = (_curSpline.spline.GetPoint(0.04f) - unloadedPosition).normalized;

		emitter.Setup(null, false);
		emitter.Play(unloadedPosition, Quaternion.LookRotation(facing), 1f);

		EnableInput();

		if (_powerUpVoice != null)
		{
			_curPlant.characterVoice.FadeOut(0.1f);
		}
	}

	/// <summary>
	/// Clones the first renderer's material and shares the copy across all of the seed's renderers
	/// before setting pushZ. The first call ever records the material's own value and uses it
	/// instead of z.
	/// </summary>
	void SetPushZ(GameObject seed, float z)
	{
		Renderer[] renderers = seed.GetComponentsInChildren<Renderer>();
		Material offsetMaterial = null;
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer rend = renderers[i];
			if (offsetMaterial == null)
			{
				offsetMaterial = new Material(rend.sharedMaterial);
			}

			if (_seedOriginalPushZ == Single.PositiveInfinity)
			{
				_seedOriginalPushZ = offsetMaterial.GetFloat(ShaderIDHub.Instance.pushZ);
				z = _seedOriginalPushZ;
			}

			rend.sharedMaterial = offsetMaterial;
		}

		offsetMaterial.SetFloat(ShaderIDHub.Instance.pushZ, z);
	}

	//////////////////////////////////////////////////////////////////////////
	// Seed clicked
	//////////////////////////////////////////////////////////////////////////
	public void SeedWasClicked()
	{
		// Switching first restarts the timer the fly-down curves read.
		SwitchState(FlowState.SeedFlyingDown);

		if (!GameManager.Instance.plantManager.IsPlantTypeUnlocked(_currentEvolution.evolvesTo))
		{
			GameManager.Instance.currentSceneController.guiController.DisappearGUI();
		}

		// Control point 0 is moved to the seed's current position, so the fly-down starts where
		// the seed idled.
		flyDownSpline.spline.SetControlPoint(0, _seed.transform.position);

		_lockInput = true;
		SimplyTouch.Instance.ReleaseAll();

		if (dirtPatch)
			dirtPatch.gameObject.SetActive(true);


		// The mask is kept in _cameraMask so the new plant can be added to it later and faded out
		// at the end.
		_cameraMask = CameraMask.Create(Camera.main, 0.3f, Color.white,
			_seed, optionalMaskedObject, dirtPatch == null ? null : dirtPatch.gameObject);
		// Sets pushZ to 0 for the fly-down; the earlier spawn used the recorded original value.
		SetPushZ(_seed, 0f);

		if (_curPlant != null)
		{
			_curPlant.characterVoice.FadeOut(0.3f);
			_curPlant.characterVoice.Disable();

			_curPlant.ignoreMovementAndCollision = true;
		}

		SimplyTouch.Instance.ReleaseAll();

		//Play SFX
		AudioManager.PlayEffect(AudioHub.general.evoSeedClicked, _seed.transform.position);
		AudioManager.PlayEffect(AudioHub.general.evoAnticipation);
	}

	//////////////////////////////////////////////////////////////////////////
	// Transformation time!
	//////////////////////////////////////////////////////////////////////////
	public void SeedWasOpened()
	{
		// Reached through SeedEventReceiver.WasOpened. The poof plays only if the landing frame
		// set it up.
		SwitchState(FlowState.PlantScaling);
		ShowEvolution();

		AudioManager.PlayEffect(AudioHub.general.evoTransform);
		if (_seedPoofParticles != null)
		{
			_seedPoofParticles.Play(
				flyDownSpline.spline.GetPoint(0.999f) + Vector3.forward * -3,
				Quaternion.LookRotation(Vector3.up), 1f);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Scale up of the new plant
	//////////////////////////////////////////////////////////////////////////

	public void ShowEvolution()
	{
		// Swaps the scene's plant for the evolved type and tracks the new one, so the scale-up
		// acts on it.
		NurtureEffects.Reset();

		GameManager.Instance.currentSceneController.ChangeCurrentPlant(GameManager.Instance.plantManager.GetPlantIdForType(_currentEvolution.evolvesTo));
		_curPlant = GameManager.Instance.currentSceneController.currentPlant;
	}

	//////////////////////////////////////////////////////////////////////////
	// Helpers
	//////////////////////////////////////////////////////////////////////////

	public bool CanEvolve()
	{
		// True only before the seed exists, and only in None or ZoomIn.
		return (_curState == FlowState.None || _curState == FlowState.ZoomIn) && _seed == null;
	}

	public bool IsWaitingForSeedSpawn()
	{
		// True in every state other than SeedIdle and SeedFlyingDown, None included.
		return _curState != FlowState.SeedIdle && _curState != FlowState.SeedFlyingDown;
	}

	/////////////////////////////////////////////////////////////////////////
	// TouchReceiver (Input)
	//////////////////////////////////////////////////////////////////////////

	public void EnableInput()
	{
		_lockInput = false;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		return _lockInput;
	}

	public void ReceiveTouch(STTouch touch) { }

	public int GetTouchPriority()
	{
		return 5;
	}

	void AddTouchReceiver()
	{
		// The flag stops Evolve from registering twice. Removal happens when an unlocked plant
		// starts fading out, and in OnDestroy.
		if (_touchReceiverRegistered) return;

		TouchSystem.AddTouchReceiver(this);
		_touchReceiverRegistered = true;
	}

	void RemoveTouchReceiver()
	{
		if (!_touchReceiverRegistered) return;

		TouchSystem.RemoveTouchReceiver(this);
		_touchReceiverRegistered = false;
	}

	private void OnDestroy()
	{
		RemoveTouchReceiver();
	}

	//helpers
	enum FlowState
	{
		None,
		ZoomIn,
		SeedSpawning,
		SeedFlyingIn,
		SeedIdle,
		SeedFlyingDown,
		PlantScaling,
		FadeOut,
		/// <summary>
		/// Complete has no per-frame work; IsEvolving stays true in it, and Evolve is refused.
		/// </summary>
		Complete
	}
}
