/*
 * Runs the evolution chart scene: a set of ChartPlant nodes, a selected node that wobbles and
 * shows lines to the plants it evolves into, and a live character at an attach point that switches
 * when a node is tapped. Setup and LateSetup prepare the cross-breed pose, the tint ids and the
 * first selection. Tick then runs each frame through the scene-exit animation, tint fades,
 * character switching, a small state machine for zoom and the evolution reveal, and touch handling
 * for pinch, pan and tap. Lists carry state between frames: _fading holds animating tints,
 * _releasedPlants holds nodes easing back to rest, _activeLines holds pooled lines, and
 * _evolvableFromCurrent holds locked targets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChartController : SceneController, ITickable, ILateSetuppable, IUpdateManaged
{
	// inspector
	[Header("References")]
	public ChartInfoBox infoBox;
	public ChartPlant[] chartPlants;
	public ChartPlant xBreedChartPlant;
	public LabCamera labCamera;
	public ChartLine linePrefab;
	public Transform floorTransform;
	public Transform groundTransform;
	public Camera screenshotCamera;
	public AnimationCurve selectedUpDownCurve;
	public AnimationCurve selectedRotationCurve;

	[Header("Materials")]
	public Material silhoutteMaterial;
	public Material evolvableMaterial;
	public TintAnimationInfo sceneTransitionTintInfo;
	public AnimationCurve normalTintCurve;
	public AnimationCurve transitionInTintCurve;
	public AnimationCurve silhouetteScaleCurve;
	public AnimationCurve xBreedScaleInCurve;

	private int _tintAmountID;
	private int _tintColorID;
	private Color _tintColor;

	// line rendering
	private ChartPlant _selectedPlant;
	private float _selectionTime;
	private GameObject _cameraFollowObject;
	/// <summary>
	/// Two tilted poses about slightly different axes; Tick slerps between them with a ping-pong
	/// curve so the selected plant rocks between about +20 and -20 degrees.
	/// </summary>
	private Quaternion _selectedRotA = Quaternion.AngleAxis(20f, new Vector3(0.2f, 0.6f, -0.2f));
	private Quaternion _selectedRotB = Quaternion.AngleAxis(-20f, new Vector3(0.3f, 0.6f, -0.1f));

	// input
	private ChartPlant _hoverPlant;
	private ChartInputController _inputController;

	// line pooling
	private ReusePool<ChartLine> _linePool;
	/// <summary>
	/// Set on the first Tick so guiController.AppearGUI runs only once.
	/// </summary>
	private bool _hasGuiAppeared;
	/// <summary>
	/// False only for the first PerformCharacterSwitch, so the character loaded on entry stays
	/// silent and only later switches play the unique call.
	/// </summary>
	private bool _hasFirstSelect;

	// animation
	public CharacterSwitchingInfo characterSwitchingInfo;
	public ZoomStateInfo zoomStateInfo;
	public DelayParticlesStateInfo delayParticlesStateInfo;
	public ParticleStateInfo particleStateInfo;

	/// <summary>
	/// Only duration and curve come from the inspector; the other fields are runtime state written
	/// by StartCharacterSwitch and read by UpdateCharacterSwitch.
	/// </summary>
	[Serializable]
	public class CharacterSwitchingInfo
	{
		[NonSerialized]
		public float startTime;
		[NonSerialized]
		public int newPlantID;
		[NonSerialized]
		public Vector3 characterStartPosition;

		public float duration;
		[NonSerialized]
		public bool isSwitchingPlant;

		public AnimationCurve curve;
	}

	/// <summary>
	/// duration and endZoom come from the inspector for the zoom-in, but LoadScene overwrites them
	/// with loadSceneDelay and 1 for the exit zoom-out.
	/// </summary>
	[Serializable]
	public class ZoomStateInfo
	{
		public float duration;
		[NonSerialized]
		public float startTime;
		[NonSerialized]
		public float startZoom;

		[NonSerialized]
		public Vector3 startPosition;
		[NonSerialized]
		public Vector3 endPosition;

		public float endZoom;

		public AnimationCurve inCurve;
		public AnimationCurve outCurve;
		public AnimationCurve moveCurve;
	}

	[Serializable]
	public class DelayParticlesStateInfo
	{
		public float duration;
		[NonSerialized]
		public float startTime;
	}

	/// <summary>
	/// startTime is also read in the LineAfterEvolution state, which waits duration plus 0.9
	/// seconds measured from this same start.
	/// </summary>
	[Serializable]
	public class ParticleStateInfo
	{
		public float duration;
		[NonSerialized]
		public float startTime;
		public ParticleSystem bigPoofParticles;
		public ParticleSystem smallPoofParticles;
	}

	// camera panning
	public enum CameraState
	{
		Normal,
		Centering
	}

	/// <summary>
	/// SelectPlant sets Centering so idle frames follow the selected plant; any input sets Normal,
	/// where idle frames only apply pan and zoom deceleration.
	/// </summary>
	private CameraState _cameraState = CameraState.Normal;

	// chart plant managing
	private List<ChartPlant> _releasedPlants = new List<ChartPlant>();
	private ChartPlantTouchReceiver _chartPlantTouchReceiver;

	// line drawing
	private List<ChartLine> _activeLines = new List<ChartLine>();

	// evolve points
	private List<ChartPlant> _evolvableFromCurrent = new List<ChartPlant>();

	// fading
	private List<ChartPlant> _fading = new List<ChartPlant>();

	// state 
	public enum State
	{
		Normal,
		ZoomingIn,
		ZoomingInForEvolve,
		DelayParticles,
		EvolutionParticles,
		LineAfterEvolution
	}

	/// <summary>
	/// Stays at the default Normal unless LateSetup finds a chart plant for the saved current
	/// plant.
	/// </summary>
	private State _state;

	public override void Setup()
	{
		base.Setup();

		_chartPlantTouchReceiver = new ChartPlantTouchReceiver();
		_chartPlantTouchReceiver.Setup(this);

		_tintAmountID = Shader.PropertyToID("_TintAmount");
		_tintColorID = Shader.PropertyToID("_TintColor");

		// Starts the entry fade toward a tint of 0, so the chart fades in from its tinted look.
		sceneTransitionTintInfo.StartTintTo(0f, 1f, normalTintCurve);

		_cameraFollowObject = new GameObject("camera follow");
		_inputController = new ChartInputController(labCamera);

		// Lines are created from linePrefab through the pool; Tick calls AttemptRecycle(3) each
		// frame, and UndrawLines unretains lines to hand them back.
		_linePool = new ReusePool<ChartLine>(5, 100,
			() => Instantiate(linePrefab));

		GameObject poseForCrossBreed = PoseManager.GetPoseForCrossBreed();
		if (poseForCrossBreed) // there may be no cross breed yet, so the pose can be null
		{
			Vector2 aspectSize = new Vector2(7, 6);
			// Unparenting and resetting first makes the measured bounds independent of whatever
			// the pose was attached to.
			poseForCrossBreed.transform.parent = null;
			poseForCrossBreed.transform.ResetToPivot();
			Bounds totalBounds = poseForCrossBreed.TotalBounds(true);
			// The pose is scaled to fit a 7 by 6 box and is never enlarged, because the cap is 1.
			// For bounds of 14 x 3.5 the terms are min(0.5, 1.71, 1), which gives 0.5.
			float preferedScale = Mathf.Min(aspectSize.x / totalBounds.size.x, aspectSize.y / totalBounds.size.y, 1f);
			poseForCrossBreed.transform.localScale = Vector3.one * preferedScale;
			poseForCrossBreed.transform.SetParent(xBreedChartPlant.transform, false);
			// Moves the scaled pose so its bounds center sits on the cross-breed node's origin; a
			// center of (2, 1, 0) at scale 0.5 gives a local position of (-1, -0.5, 0).
			poseForCrossBreed.transform.localPosition = -preferedScale * totalBounds.center;
		}
		else
		{
			// With no cross breed saved, the cross-breed node is hidden for the whole scene.
			xBreedChartPlant.transform.gameObject.SetActive(false);
		}

		for (int i = 0; i < chartPlants.Length; i++)
		{
			chartPlants[i].Setup();
		}
	}

	/// <summary>
	/// Uses the silhouette color as the tint color for the shared evolvable material and every
	/// chart plant. LateSetup calls it before the first tint update. FadePlant clones
	/// evolvableMaterial, so clones made afterwards carry this color.
	/// </summary>
	public void SetupTinting()
	{
		// note that the color of the silo also changes for some reason I don't understand... but wait, so do the alpha
		// I think it has something to do with how instancing works, because the only instance of the materials are
		// prefabs and the fading stuff
		_tintColor = silhoutteMaterial.GetColor("_Color");
		evolvableMaterial.SetColor(_tintColorID, _tintColor);

		for (int i = 0; i < chartPlants.Length; i++)
		{
			ChartPlant plant = chartPlants[i];
			plant.SetupTinting(_tintColor, _tintColorID);
		}
	}

	/// <summary>
	/// Must run after the plant manager has initialized, because it reads the current plant id.
	/// When no chart plant matches the saved base type, nothing is selected and the state stays
	/// Normal.
	/// </summary>
	public void LateSetup()
	{
		// set current plant picked (don't actually change the current plant, it would be a waste)
		// the initial solution set the selectedPlant in ChartPlant's Setup function
		// this does not work because plantManager has not initialized by then, and so plantManager does not know the current plant
		int plantID = GameManager.Instance.applicationDataManager.GetCurrentPlantId();

		ApplicationDataManager applicationDataManager = GameManager.Instance.applicationDataManager;
		PlantSaveData currentPlantSaveData = applicationDataManager.GetDataForPlantId(plantID);
		ChartPlant correspondingChartPlant = ChartPlantForID(currentPlantSaveData.baseType);

		if (correspondingChartPlant != null)
		{
			// unlock and select current plant
			GameManager.Instance.applicationDataManager.UnlockPlant(correspondingChartPlant.id, true);
			// A cross-bred current plant is shown on the cross-breed node, and its info box is
			// filled from its base type's blueprint.
			if (currentPlantSaveData.isCrossBred)
			{
				PlantBlueprint correspondingPlantBlueprint =
					GameManager.Instance.plantHub.IDToBlueprint(currentPlantSaveData.baseType, true);
				infoBox.PopulateWithPlantBlueprint(correspondingPlantBlueprint, true);
				correspondingChartPlant = xBreedChartPlant;
			}

			bool openWithEvolvedPlant = ChartBetweenScenesData.openWithEvolvedPlant;
			// When opening after an evolution, lines are not drawn on selection. The plant is
			// shown as a silhouette until the ZoomingInForEvolve, DelayParticles and
			// EvolutionParticles states reveal it and draw its lines.
			SelectPlant(correspondingChartPlant, !openWithEvolvedPlant);
			
			if (openWithEvolvedPlant)
			{
				correspondingChartPlant.SetUniformMaterial(silhoutteMaterial);
				// Cleared so the next time the chart opens it uses the normal zoom-in.
				ChartBetweenScenesData.openWithEvolvedPlant = false;
				TransitionToState(State.ZoomingInForEvolve);
				UndrawLines();
			}
			else
			{
				TransitionToState(State.ZoomingIn);
			}
		}

		SetupTinting();
		UpdateTintAmount(sceneTransitionTintInfo.tintAmount, true);
		// Starts the cross-breed node at zero scale; Tick scales it up with xBreedScaleInCurve
		// while the entry tint is active.
		xBreedChartPlant.transform.localScale = Vector3.zero;
	}

	public override void TransitionTo(string sceneToLoad)
	{
		// The tracking event is sent only when the previously loaded scene was "Lab". It reports
		// the current character's plant type.
		if (SceneController.previousLoadedSceneName == "Lab")
		{
			Tracking.SendEvent("[In-App]-Select Plant", "Plant Name", currentPlant.GetPlantType().ToString());
		}

		LoadScene(sceneToLoad);
	}

	public override void LoadScene(string sceneToLoad)
	{
		base.LoadScene(sceneToLoad);
		// Taken before DropPlant and UndrawLines change the scene, so the saved image shows the
		// chart as the player left it.
		SaveScreenshot();

		ChartBetweenScenesData.shouldMoveUpCurtain = true;
		DropPlant();

		FadeQuad quad = SingleBehaviour<FadeQuad>.Instance;
		quad.FadeOutLoading(false);

		// Sets up the exit zoom from the current zoom and camera position back to zoom 1 and the
		// camera's original position over loadSceneDelay; Tick drives it through UpdateZoomOut
		// while the scene is loading.
		zoomStateInfo.startTime = Time.time;
		zoomStateInfo.duration = loadSceneDelay;
		zoomStateInfo.startZoom = labCamera.GetCurrentZoom();
		zoomStateInfo.endZoom = 1f;
		zoomStateInfo.startPosition = labCamera.transform.localPosition;
		zoomStateInfo.endPosition = labCamera.originalLocalPosition;

		UndrawLines();

		sceneTransitionTintInfo.StartTintTo(1f, -1f, null);

		// Plants still fading are retargeted toward full tint as well, so every node ends tinted.
		for (int i = 0; i < _fading.Count; i++)
		{
			ChartPlant fader = _fading[i];
			fader.tintAnimationInfo.StartTintTo(1f, -1f, null);
		}
	}

	/// <summary>
	/// The chart as it is left, drawn by the screenshot camera into the file that the lab's chart
	/// opener shows.
	/// </summary>
	private void SaveScreenshot()
	{
		Texture2D texture = new Texture2D(512, 512);
		// Width is 512 * width / height in integer math, capped at 512; a 1920x1080 screen gives
		// 512, and a 1080x1920 screen gives 288.
		ScreenshotManager.TakeScreenshot(screenshotCamera, texture, new Vector2i(Mathf.Min(512, 512 * Screen.width / Screen.height), 512));
		System.IO.File.WriteAllBytes(FilePaths.ChartScreenshot(), texture.EncodeToPNG());
	}

	/// <summary>
	/// Maps a chart node to a saved plant id: a normal node uses the plant manager's id for its
	/// type, and the cross-breed node uses the latest cross-breed.
	/// </summary>
	private void SetCurrentPlant(ChartPlant plant)
	{
		NurtureEffects.Reset();

		int currentPlantID = plant.id != PlantTypeID.CrossBreed ? 
			GameManager.Instance.plantManager.GetPlantIdForType(plant.id) : 
			GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed();

		ChangeCurrentPlant(currentPlantID);
	}

	protected override void SetCurrentPlant(int plantId)
	{
		base.SetCurrentPlant(plantId);

		// If a character is on screen, the switch is animated and finished later by
		// UpdateCharacterSwitch; otherwise the new character is created right away.
		if (currentPlant != null)
		{
			StartCharacterSwitch(plantId);
		}
		else
		{
			PerformCharacterSwitch(plantId);
		}
	}

	private void PerformCharacterSwitch(int plantId)
	{
		// destroying the current plant
		if (currentPlant != null)
		{
			if (currentPlant.characterVoice != null)
			{
				currentPlant.characterVoice.FadeOut(0.1f);
			}

			GameObject.Destroy(currentPlant.gameObject);
		}

		currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);

		FollowPositionLocomotion locomotion = new FollowPositionLocomotion();
		currentPlant.SetLocomotion(locomotion);
		// Raises slow plants so maxSpeed times the modifier reaches 15, and never lowers it below
		// 1; a maxSpeed of 5 gives 3, and a maxSpeed of 20 gives 1.
		currentPlant.speedBoostModifier = Mathf.Max(1f, 15f / currentPlant.maxSpeed);

		Vector3 distantPoint = new Vector3(2.5f, 35f, 25f);
		// Only x and z of the target are kept; y is replaced by the floor of the scene bounds, so
		// the 35 is never used.
		distantPoint.y = SingleBehaviour<CollisionManager>.Instance.sceneBounds.min.y;
		locomotion.SetTarget(distantPoint);

		if (_hasFirstSelect)
		{
			currentPlant.postSetupAction = (plant) =>
			{
				plant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.uniqueCall);
			};
		}

		_hasFirstSelect = true;
	}

	private void StartCharacterSwitch(int plantID)
	{
		// A switch already running keeps its timer and start position and only takes the latest
		// id, so rapid taps end on the last tapped plant.
		if (characterSwitchingInfo.isSwitchingPlant)
		{
			characterSwitchingInfo.newPlantID = plantID;
			return;
		}

		characterSwitchingInfo.newPlantID = plantID;
		characterSwitchingInfo.startTime = Time.time;
		characterSwitchingInfo.characterStartPosition = currentPlant.transform.position;
		characterSwitchingInfo.isSwitchingPlant = true;
	}

	private void DropPlant()
	{
		// Lowers floor and ground by 30 units and starts the character's jump as part of leaving
		// the chart.
		floorTransform.localPosition += Vector3.down * 30f;
		groundTransform.localPosition += Vector3.down * 30f;
		currentPlant.jumpState.shouldStart = true;
	}

	private void StartZoomIn()
	{
		// Zoom-in starts from whatever zoom the camera has now; endZoom and duration come from the
		// inspector.
		zoomStateInfo.startZoom = labCamera.GetCurrentZoom();
		zoomStateInfo.startTime = Time.time;
		labCamera.SetOrthographicZoom(zoomStateInfo.startZoom);
	}

	/// <summary>
	/// Sets the state and runs its entry actions. Touch is turned off for ZoomingInForEvolve,
	/// DelayParticles and EvolutionParticles, so the reveal sequence cannot be interrupted.
	/// </summary>
	private void TransitionToState(State newState)
	{
		_state = newState;

		switch (newState)
		{
			case State.Normal:
				_inputController.shouldReceiveTouch = true;
				break;
			case State.ZoomingIn:
				StartZoomIn();
				_inputController.shouldReceiveTouch = true;
				break;
			case State.ZoomingInForEvolve:
				StartZoomIn();
				_inputController.shouldReceiveTouch = false;
				break;
			case State.DelayParticles:
				delayParticlesStateInfo.startTime = Time.time;
				_inputController.shouldReceiveTouch = false;
				break;
			case State.EvolutionParticles:
				AudioManager.PlayEffect(AudioHub.general.evoAddToChart);

				Bounds bounds = _selectedPlant.plantCollider.bounds;
				// A plant taller than 3 units gets the big poof, and any other gets the small one;
				// the effect is placed 2 units forward of the collider center.
				ParticleSystem particleSystem = bounds.size.y > 3f ? particleStateInfo.bigPoofParticles : particleStateInfo.smallPoofParticles;
				particleSystem.transform.position = bounds.center + Vector3.forward * 2f;
				particleSystem.Play();
				particleStateInfo.startTime = Time.time;

				// Swaps the silhouette for the normal material and draws its lines, which also
				// fades in its evolution targets.
				_selectedPlant.SetNormalMaterial();
				DrawLinesForPlant(_selectedPlant);

				_inputController.shouldReceiveTouch = false;
				break;
			case State.LineAfterEvolution:
				_inputController.shouldReceiveTouch = true;
				break;
		}
	}

	/// <summary>
	/// Returns the raw progress, which Tick compares with 1 to end the zoom; LerpUnclamped lets the
	/// curve overshoot the end zoom.
	/// </summary>
	private float UpdateZoomIn()
	{
		float timeRatio = AnimationCurveManager.CurrentProgressFromStartAndDuration(zoomStateInfo.startTime, zoomStateInfo.duration);
		float zoom = Mathf.LerpUnclamped(zoomStateInfo.startZoom, zoomStateInfo.endZoom, zoomStateInfo.inCurve.Evaluate(timeRatio));
		labCamera.ZoomOrthograhicTowards(zoom);
		return timeRatio;
	}

	private void UpdateZoomOut()
	{
		float timeRatio = AnimationCurveManager.CurrentProgressFromStartAndDuration(zoomStateInfo.startTime, zoomStateInfo.duration);
		float zoom = Mathf.LerpUnclamped(zoomStateInfo.startZoom, zoomStateInfo.endZoom, zoomStateInfo.outCurve.Evaluate(timeRatio));
		labCamera.ZoomOrthograhicTowards(zoom);
		// Ambient volume drops 1.2 times as fast as progress: at 0.5 it is 0.4, and it reaches 0
		// at about 0.83.
		SetAmbientVolume(1f - timeRatio * 1.2f);
		labCamera.transform.localPosition = Vector3.LerpUnclamped(zoomStateInfo.startPosition, zoomStateInfo.endPosition, zoomStateInfo.moveCurve.Evaluate(timeRatio));
	}

	private void UpdateLineDrawing()
	{
		for (int i = 0; i < _activeLines.Count; i++)
		{
			ChartLine line = _activeLines[i];
			line.Tick();
		}
	}

	private void UpdateCharacterSwitch()
	{
		if (characterSwitchingInfo.isSwitchingPlant)
		{
			float evaluationTime = AnimationCurveManager.CurrentProgressFromStartAndDuration(characterSwitchingInfo.startTime, characterSwitchingInfo.duration);
			// The curved value moves the old character toward the attach point, while the raw
			// progress decides when the switch completes.
			float timeRatio = characterSwitchingInfo.curve.Evaluate(evaluationTime);
			currentPlant.transform.position = Vector3.LerpUnclamped(characterSwitchingInfo.characterStartPosition, currentCharacterAttachPoint.transform.position, timeRatio);

			if (evaluationTime >= 1f)
			{
				PerformCharacterSwitch(characterSwitchingInfo.newPlantID);
				// complete the character switch
				characterSwitchingInfo.isSwitchingPlant = false;
			}
		}
	}

	/// <summary>
	/// Only unlocked, non-cross-breed plants get the tint; locked plants keep their silhouette or
	/// fade material. Faders are updated only when asked.
	/// </summary>
	private void UpdateTintAmount(float tintAmount, bool shouldUpdateFaders = false)
	{
		PlantManager plantManager = GameManager.Instance.plantManager;

		for (int i = 0; i < chartPlants.Length; i++)
		{
			ChartPlant plant = chartPlants[i];

			if (plant.id == PlantTypeID.CrossBreed)
			{
				continue;
			}

			bool isUnlocked = plantManager.IsPlantTypeUnlocked(plant.id);

			if (isUnlocked)
			{
				plant.SetTintAmount(tintAmount, _tintAmountID);
			}
		}

		if (shouldUpdateFaders)
		{
			for (int i = 0; i < _fading.Count; i++)
			{
				ChartPlant fader = _fading[i];
				fader.evolvableMaterial.SetFloat(_tintAmountID, tintAmount);
			}
		}
	}

    public void Tick()
	{
		// Returns at most 3 lines to the pool per frame.
		_linePool.AttemptRecycle(3);

		if (!_hasGuiAppeared)
		{
			_hasGuiAppeared = true;
			guiController.AppearGUI();
		}

		// While the scene is loading, every other update is skipped by the return at the end of
		// this block.
		if (IsLoadingScene())
		{
			if (ShouldLoadDelayedScene())
			{
				UpdateTintAmount(1f, true);
				xBreedChartPlant.gameObject.SetActive(false);

				// When the delay ends with the zoom not exactly 1, the zoom and position are
				// snapped this frame and the scene is loaded on a later frame.
				if (labCamera.GetCurrentZoom() != 1f)
				{
					labCamera.SetOrthographicZoom(1f);
					labCamera.transform.localPosition = zoomStateInfo.endPosition;
				}
				else
				{
					LoadDelayedScene();
				}
			}
			else
			{
				UpdateZoomOut();

				// The info box animates out after half the delay has passed.
				if (Time.time - _loadSceneStartTime > loadSceneDelay / 2f)
				{
					infoBox.AnimateOut();
				}

				float timeRatio = Mathf.Min(1f, (Time.time - _loadSceneStartTime) / loadSceneDelay);

				for (int i = 0; i < _fading.Count; i++)
				{
					ChartPlant fader = _fading[i];
					fader.tintAnimationInfo.tintAmount = Mathf.Lerp(fader.tintAnimationInfo.startTintAmount, 1f, timeRatio);
					fader.evolvableMaterial.SetFloat(_tintAmountID, fader.tintAnimationInfo.tintAmount);
				}

				sceneTransitionTintInfo.tintAmount = Mathf.Lerp(sceneTransitionTintInfo.startTintAmount, 1f, timeRatio);
				UpdateTintAmount(sceneTransitionTintInfo.tintAmount);
				// Shrinks the cross-breed node from scale 1 to 0.2 as the tint goes from 0 to 1; a
				// tint of 0.5 gives 0.6.
				xBreedChartPlant.transform.localScale = Vector3.one * (1f - sceneTransitionTintInfo.tintAmount * 0.8f);
			}

			return;
		}

		if (sceneTransitionTintInfo.isActive)
		{
			sceneTransitionTintInfo.Update();
			UpdateTintAmount(sceneTransitionTintInfo.tintAmount);

			// Elapsed time is capped at the tint duration, so the scale-in curve is never read
			// past that point.
			float elapsed = Mathf.Min(Time.time - sceneTransitionTintInfo.tintStartTime, sceneTransitionTintInfo.GetTintDuration());
			xBreedChartPlant.transform.localScale = Vector3.one * xBreedScaleInCurve.Evaluate(elapsed);
		}

		for (int i = 0; i < _fading.Count; i++)
		{
			ChartPlant fader = _fading[i];

			if (fader.tintAnimationInfo.isActive)
			{
				fader.tintAnimationInfo.Update();
				fader.evolvableMaterial.SetFloat(_tintAmountID, fader.tintAnimationInfo.tintAmount);

				if (!fader.tintAnimationInfo.isActive)
				{
					// The RemoveAt(i--) call keeps the index on the next fader. The scale below is
					// still set on the frame the fade ends.
					_fading.RemoveAt(i--);
				}

				fader.transform.localScale = Vector3.one * silhouetteScaleCurve.Evaluate(Time.time - fader.tintAnimationInfo.tintStartTime);
			}
		}

		UpdateCharacterSwitch();

		if (_selectedPlant != null)
		{
			// The wobble ramps in over 2 seconds. The height bobs one way every 1.25 seconds, and
			// the rotation sways one way every 4 seconds. One second after selection, both are
			// scaled by 0.5.
			float selectionProgress = Mathf.Clamp01((Time.time - _selectionTime) * 0.5f);
			// extra offset to set it in the proper phase
			float adjustedSelectionTime = (Time.time - _selectionTime) + 0.5f;
			float height = Mathf.Lerp(-0.2f, 0.15f, selectedUpDownCurve.Evaluate(Mathf.PingPong(adjustedSelectionTime * 0.8f, 1f)));
			Quaternion q = Quaternion.Slerp(_selectedRotA, _selectedRotB, selectedRotationCurve.Evaluate(Mathf.PingPong(adjustedSelectionTime * 0.25f, 1f)));
			q = Quaternion.Slerp(Quaternion.identity, q, selectionProgress);
			_selectedPlant.UpdateSelectionWobble(height * selectionProgress, 1.05f, q);
		}

		switch (_state)
		{
			case State.Normal:
				UpdateLineDrawing();
				break;
			case State.ZoomingIn:
				float ratio = UpdateZoomIn();

				// Any touch ends the normal zoom-in early.
				if (ratio >= 1f || _inputController.HasInput())
				{
					TransitionToState(State.Normal);
				}

				UpdateLineDrawing();
				break;
			case State.ZoomingInForEvolve:
				float evolveRatio = UpdateZoomIn();

				if (evolveRatio >= 1f)
				{
					TransitionToState(State.DelayParticles);
				}

				break;
			case State.DelayParticles:
				if (Time.time - delayParticlesStateInfo.startTime > delayParticlesStateInfo.duration)
				{
					TransitionToState(State.EvolutionParticles);
				}

				break;
			case State.EvolutionParticles:
				if (Time.time - particleStateInfo.startTime > particleStateInfo.duration)
				{
					TransitionToState(State.LineAfterEvolution);
				}

				break;
			case State.LineAfterEvolution:
				// Lines keep animating for 0.9 seconds after the particles before the chart
				// returns to Normal and visibility is refreshed.
				if (Time.time - particleStateInfo.startTime > particleStateInfo.duration + 0.9f)
				{
					TransitionToState(State.Normal);
					UpdatePlantVisibility();
				}

				UpdateLineDrawing();
				break;
		}

		bool retainedPlant = false;

		if (_inputController.HasInput())
		{
			_cameraState = CameraState.Normal;

			if (_inputController.IsPinching())
			{
				labCamera.ZoomOrthograhicTowards(_inputController.GetZoom());
			}
			else
			{
				labCamera.UpdateOrthographicZoomDeceleration();
			}

			if (_inputController.IsPanning())
			{
				// The pan translation is relative, so it is added to the camera position to get
				// the target.
				Vector3 panTranslation = _inputController.GetPanTranslation() + labCamera.transform.position;
				labCamera.PanTowardsPosition(panTranslation);
			}

			if (_inputController.IsTapping())
			{
				retainedPlant = true; // continue to show the hover above even if we leave plant colliders (shows targetY position)
				ChartPlant plant = PlantAtPosition(_inputController.GetTapPosition());

				// The cross-breed node is always tappable, while other nodes must be unlocked.
				if (plant != null && ((plant.id == PlantTypeID.CrossBreed) ||
				                     (GameManager.Instance.plantManager.IsPlantTypeUnlocked(plant.id))))
				{
					// A release selects the plant and switches the character; a press only moves
					// the hover highlight.
					if (_inputController.IsTapReleased())
					{
						SelectPlant(plant);
						SetCurrentPlant(plant);
						_hoverPlant = null;

						AudioManager.PlayEffect(AudioHub.chart.chartPlantUp);
					}
					else if (_hoverPlant != plant)
					{
						if (_hoverPlant != null)
						{
							_releasedPlants.Add(_hoverPlant);
							_hoverPlant.Release();
						}

						_hoverPlant = plant;
						AudioManager.PlayEffect(AudioHub.chart.chartPlantDown);
						// Removed from the released list so UpdateHover does not pull it back
						// while it grows as the hover.
						int index = _releasedPlants.IndexOf(_hoverPlant);
						if (index != -1)
							_releasedPlants.RemoveAt(index);
					}
				}
			}

			_inputController.UnretainReleases();
		}
		else
		{
			switch (_cameraState)
			{
				case CameraState.Normal:
					labCamera.UpdateOrthographicZoomDeceleration();
					labCamera.UpdateDeceleration();
					break;

				case CameraState.Centering:
					labCamera.UpdateFollowing();
					break;
			}
		}

		// When no tap kept it this frame, the hovered plant is released to ease back.
		if (!retainedPlant && _hoverPlant != null)
		{
			_releasedPlants.Add(_hoverPlant);
			_hoverPlant.Release();
			_hoverPlant = null;
		}

		UpdateHover();

		// IMPORTANT - LAST THING!!
		labCamera.UpdatePosition();
	}

	/// <summary>
	/// The hovered plant grows toward 1.18 with a lerp scaled by frame time. Released plants ease
	/// back each frame until at rest and are then removed.
	/// </summary>
	private void UpdateHover()
	{
		if (_hoverPlant != null)
		{
			_hoverPlant.transform.localScale = Vector3.one * Mathf.Lerp(_hoverPlant.transform.localScale.x, 1.18f, Time.deltaTime * 16f);
		}

		for (int i = 0; i < _releasedPlants.Count; i++)
		{
			ChartPlant plant = _releasedPlants[i];
			plant.ReturnOriginalValues();

			if (plant.IsAtOriginalPosition())
			{
				_releasedPlants.RemoveAt(i--);
			}
		}
	}

	private void UpdatePlantVisibility()
	{
		PlantManager plantManager = GameManager.Instance.plantManager;

		for (int i = 0; i < chartPlants.Length; i++)
		{
			ChartPlant plant = chartPlants[i];

			// A plant is shown if it has a blueprint and is unlocked, or if it is an evolution
			// target of the selection; && binds before ||. Only unlocked plants get the normal
			// material.
			if (GameManager.Instance.plantHub.IDToBlueprint(plant.id, false) != null && plantManager.IsPlantTypeUnlocked(plant.id) ||
				_evolvableFromCurrent.Contains(plant))
			{
				plant.gameObject.SetActive(true);

				if (plantManager.IsPlantTypeUnlocked(plant.id))
				{
					plant.SetNormalMaterial();
				}
			}
			else if (plant != xBreedChartPlant && !_fading.Contains(plant))
			{
				plant.SetUniformMaterial(silhoutteMaterial);
			}
		}
	}

	/// <summary>
	/// Returns the first node with the id, or null.
	/// </summary>
	private ChartPlant ChartPlantForID(PlantTypeID id)
	{
		foreach (ChartPlant plant in chartPlants)
		{
			if (plant.id == id)
			{
				return plant;
			}
		}

		return null;
	}

	/// <summary>
	/// Each plant is added to _fading once and gets its own material clone on first use. A fade
	/// already running restarts from its current tint so reversing is smooth. Otherwise fade-in
	/// starts at 1 and fade-out at 0. Only locked plants show the fade material.
	/// </summary>
	private void FadePlant(ChartPlant plant, bool fadeIn)
	{
		bool wasContained = _fading.Contains(plant);

		if (!wasContained)
		{
			_fading.Add(plant);
		}

		if (plant.evolvableMaterial == null)
		{
			plant.evolvableMaterial = new Material(evolvableMaterial);
		}

		if (fadeIn)
		{
			plant.tintAnimationInfo.StartTintTo(0f, wasContained ? plant.tintAnimationInfo.tintAmount : 1f, transitionInTintCurve);
		}
		else
		{
			plant.tintAnimationInfo.StartTintTo(1f, wasContained ? plant.tintAnimationInfo.tintAmount : 0f, normalTintCurve);
		}

		plant.evolvableMaterial.SetFloat(_tintAmountID, plant.tintAnimationInfo.tintAmount);

		if (!GameManager.Instance.plantManager.IsPlantTypeUnlocked(plant.id))
		{
			plant.SetUniformMaterial(plant.evolvableMaterial);
		}
	}

	/// <summary>
	/// Returns every active line to the pool and fades out the current evolution targets before
	/// forgetting them.
	/// </summary>
	private void UndrawLines()
	{
		// only one set should be drawn at a time

		for (int i = 0; i < _activeLines.Count; i++)
        {
			_activeLines[i].Unretain();
		}

		_activeLines.Clear();

		for (int i = 0; i < _evolvableFromCurrent.Count; i++)
		{
			ChartPlant endPlant = _evolvableFromCurrent[i];
			FadePlant(endPlant, false);
		}

		_evolvableFromCurrent.Clear();
	}

	/// <summary>
	/// Draws lines and fades in targets for every node without undrawing first.
	/// </summary>
	private void DrawAllLines()
	{
		for (int i = 0; i < chartPlants.Length; i++)
		{
			ChartPlant plant = chartPlants[i];
			DrawLinesForPlant(plant);
		}
	}

	private void SetAsEvolvable(ChartPlant endPlant)
	{
		// Only locked targets are tracked; unlocked ones are already visible. For locked plants,
		// FadePlant then replaces this silhouette with the fade material.
		if (!GameManager.Instance.plantManager.IsPlantTypeUnlocked(endPlant.id))
		{
			// we unconditionally show all plants to show where an evolution point may be
			endPlant.gameObject.SetActive(true);
			endPlant.SetUniformMaterial(silhoutteMaterial);
			_evolvableFromCurrent.Add(endPlant);
		}
	}

	/// <summary>
	/// Returns without change if the plant has no blueprint. Targets come from the blueprint's
	/// evolutions, but the line count comes from the plant's own connection splines.
	/// </summary>
	private void DrawLinesForPlant(ChartPlant plant)
	{
		PlantBlueprint blueprint = GameManager.Instance.plantHub.IDToBlueprint(plant.id, false);

		if (blueprint == null)
		{
			return;
		}

		for (int i = 0; i < blueprint.evolutions.Length; i++)
		{
			EvolutionInfo evolution = blueprint.evolutions[i];
			ChartPlant endPlant = ChartPlantForID(evolution.evolvesTo);

			if (endPlant != null)
			{
				SetAsEvolvable(endPlant);
				FadePlant(endPlant, true);
			}
		}

		for (int i = 0; i < plant.connectionSplines.Length; i++)
		{
			PlaygroundSplines.PlaygroundSpline spline = plant.connectionSplines[i];
			ChartLine line = _linePool.GetRetainedReusable();
			line.SetPositionsFromSpline(spline);
			line.gameObject.SetActive(true);
			_activeLines.Add(line);
		}
	}

	private void SelectPlant(ChartPlant plant, bool drawLines = true)
	{
		// Reselecting the same plant does nothing, so the wobble and camera follow are not
		// restarted.
		if (plant == _selectedPlant)
		{
			return;
		}

		_selectionTime = Time.time;

		// The previous plant gets its normal material back and is handed to UpdateHover to ease
		// back to rest.
		if (_selectedPlant != null)
		{
			_selectedPlant.SetNormalMaterial();
			_selectedPlant.Release();
			_releasedPlants.Add(_selectedPlant);
		}

		if (drawLines)
		{
			UndrawLines();
			DrawLinesForPlant(plant);
		}

		plant.SetSelectedMaterial();
		_selectedPlant = plant;

		bool isCrossBred = plant.isCrossBred;
		PlantBlueprint blueprint;

		if (isCrossBred)
		{
			// Cross-bred nodes show the latest cross-breed's blueprint rather than the node's
			// type.
			blueprint = GameManager.Instance.plantManager.GetBlueprintFromID(GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed());
		}
		else
		{
			blueprint = GameManager.Instance.plantHub.IDToBlueprint(plant.id, true);
		}

		if (!infoBox.IsShowing())
		{
			infoBox.AnimateIn();
		}

		infoBox.PopulateWithPlantBlueprint(blueprint, isCrossBred);
		UpdatePlantVisibility();

		// Places the follow object at the plant, starts a 1.5 follow, and sets Centering so idle
		// frames keep following.
		_cameraFollowObject.transform.position = _selectedPlant.transform.position;
		labCamera.SetCameraFollow(_cameraFollowObject.transform);
		labCamera.StartFollow(1.5f);
		_cameraState = CameraState.Centering;
	}

	/// <summary>
	/// Returns the first node whose collider contains the point, so array order decides overlaps.
	/// </summary>
	private ChartPlant PlantAtPosition(Vector3 position)
	{
		for (int i = 0; i < chartPlants.Length; i++)
		{
			ChartPlant plant = chartPlants[i];

			if (plant.plantCollider.OverlapPoint(position))
			{
				return plant;
			}
		}

		return null;
	}

	protected override void Destroy()
	{
		base.Destroy();

		// The helpers are destroyed only if Setup created them.
		if (_chartPlantTouchReceiver != null) 
			_chartPlantTouchReceiver.Destroy();

		if (_inputController != null) 
			_inputController.Destroy();
	}
}
