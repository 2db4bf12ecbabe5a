/*
 * Runs the cross-breed station as a state machine advanced by Tick, using _stateTimer, which
 * SwitchState resets. In Idle, the current plant and its partner react at random, and a lever pull
 * recorded in _pendingCrossBreed starts PerformCrossBreed. ChangeCrossBreedPlant and
 * ToggleCrossBreedPlant only act in Idle. They run SwitchingTargetOut, which shrinks the partner
 * away and replaces it, then SwitchingTargetIn, which grows the new one back. A cross-breed either
 * swaps to the result at once in fast mode, or runs CameraPan, where both plants spin and sink
 * while the camera pans down. RevealResult then spawns the result, which walks a spline in
 * Revealing while the camera eases over and the music and back-button hints start.
 */
using System;
using UnityEngine;
using PlaygroundSplines;

public class CrossBreedController : WorkStationController, ITickable
{
    /// <summary>
    /// The switch animations move a plant 3 units down in local space. The pan moves the camera 28
    /// units down. SWITCH_CHAR_TIME sets the 0.4 s length of each switch animation. CAMERA_PAN_TIME
    /// normalizes the pan curve and bounds the random reaction delays.
    /// </summary>
    private const float SWITCH_OUT_Y_POSITION           = -3.0f;
    private const float CAMERA_PAN_TARGET_Y_REVEAL      = -28f;
    private const float SWITCH_CHAR_TIME                = 0.4f;
    private const float CAMERA_PAN_TIME                 = 10.0f;
    //-----This Class
    [Header("Cross Breed")]
    public CrossBreedMachine      machineHandler;
    public CrossBreedSelector     crossBreedSelector;
    public AnimationCurve         plantScaleUpCurve;
    public AnimationCurve         plantScaleDownCurveX;
    public AnimationCurve         plantScaleDownCurveY;
    public AnimationCurve         spinSpeedCurve;
    public AnimationCurve         plantMoveIn;
    public AnimationCurve         plantMoveOut;

    public Transform              crossBreedCharacterAttachPoint;
    protected CharacterPlant      crossBreedPlant;

    public Transform              resultCharacterAttachPoint;
    protected CharacterPlant      resultPlant;

    public AnimationCurve         CameraPanCurve;

    [Header("Reveal cutscene")]
    public float                  revealDelay;
    public float                  revealWalkTime;
    public PlaygroundSpline       revealWalkingSpline;
    public Transform              cameraWalkingTarget;
    public GameObject             cutsceneColliders;
    public GameObject             controllableColliders;

    // Music source
    private SASource              _musicSource;
    enum State
    {
        Idle,
        SwitchingTargetOut,
        SwitchingTargetIn,
        CameraPan,
        Revealing,
    }

    [Header("Timings")]
    public float                  cameraPanTime     = 10.0f;
    public float                  characterRevealDelay = 1.2f;
    public float                  cameraZoomOutTime = 2.0f;
        
    private State                 _curState;
    private float                 _stateTimer;
    private float                 _nextPlantReaction;
    private float                 _nextHintTime = -1f;

    private PlantTypeID           _targetId;
    private int                   _resultId;
    /// <summary>
    /// Static, so it is shared by every instance. When it is true, PerformCrossBreed swaps to the
    /// result without the pan and reveal.
    /// </summary>
    private static bool           _fastMode = false;
    /// <summary>
    /// Set by the lever and consumed only in the Idle branch of Tick, so a pull made during a
    /// switch waits until Idle.
    /// </summary>
    private bool                  _pendingCrossBreed;
    /// <summary>
    /// The camera position captured in RevealResult, used as the start of the zoom-out lerp in
    /// Revealing.
    /// </summary>
    private Vector3               _camZoomOutFromPosition;

    /// <summary>
    /// Replaces the current plant with a fresh instance and binds it to the container near its
    /// attach point.
    /// </summary>
    protected override void SetCurrentPlant(int plantId)
    {
        base.SetCurrentPlant(plantId);

        if (currentPlant != null)
        {
            Destroy(currentPlant.gameObject);
        }

        currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
        currentPlant.SetCharacterSceneController(new CharacterCrossBreedController());
        currentPlant.ignoreMovementAndCollision = true;

        SetContainerFitter(currentPlant, this.currentCharacterAttachPoint);
    }

    private void SetCrossBreedPlant(int plantId)
    {
        if (crossBreedPlant != null)
        {
            Destroy(crossBreedPlant.gameObject);
        }

        // When called during a switch-out, the attach point is reset to full scale and parked 50
        // units down. It stays hidden there through the first 0.08 s of SwitchingTargetIn, until
        // the switch-in curves take over.
        if (_curState == State.SwitchingTargetOut)
        {
            crossBreedCharacterAttachPoint.localScale =  Vector3.one;
            crossBreedCharacterAttachPoint.localPosition = Vector3.down * 50;
        }
        
        crossBreedCharacterAttachPoint.localEulerAngles = Vector3.zero;
        crossBreedPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, crossBreedCharacterAttachPoint);
        crossBreedPlant.SetCharacterSceneController(new CharacterCrossBreedController());
        crossBreedPlant.ignoreMovementAndCollision = true;
        crossBreedPlant.shouldUpdate = false;

        // Doubles the stiffness of each jiggle bone on the new partner plant.
        for (int i = 0; i < crossBreedPlant.jiggleBones.Length; i++)
        {
            crossBreedPlant.jiggleBones[i].axisStiffness *=  2;
        }

        if (this.currentPlant && this.currentPlant.characterReactor != null && this.currentPlant.bottleFitter == null)
            this.currentPlant.characterAnimator.Play(ReactionEnum.LookLeft);

        // The next idle reaction comes 2 to 10 s from now.
        this._nextPlantReaction = Time.time + UnityEngine.Random.Range(2, CAMERA_PAN_TIME);

        this.SetContainerFitter(crossBreedPlant, this.crossBreedCharacterAttachPoint);

        crossBreedPlant.GetCharacterSceneController<CharacterCrossBreedController>().OnPlantSwitchIn(crossBreedPlant);

        // Coconut trees are raised 0.3 units along their own up axis.
        if (crossBreedPlant.blueprint.type == PlantTypeID.TreeCoconut)
        {
            crossBreedPlant.transform.position += crossBreedPlant.transform.up * 0.3f;
        }

        currentPlant.GetCharacterSceneController<CharacterCrossBreedController>().OnPlantSwitchIn(crossBreedPlant);
    }

    /// <summary>
    /// Looks for a CrossBreedContainer under the attach point's parent. With no container, nothing
    /// changes. With a container, the top mask stays on unless the plant has a BottleFitter, which
    /// is then bound to the container and decides the mask.
    /// </summary>
    private void SetContainerFitter(CharacterPlant plant, Transform spawnTransform)
    {
        var container = spawnTransform.parent.GetComponentInChildren<CrossBreedContainer>();

        bool enableMask = true;
        if (container != null)
        {
            var fitter = plant.GetComponentInChildren<BottleFitter>();
            
            if (fitter != null)
            {
                fitter.SetBottle(container);
                enableMask = fitter.useTopBottleMask;
            }
            
            container.SetTopMaskEnabled(enableMask);
        }
    }

    private void SetResultPlant(int plantId)
    {
        if (resultPlant != null)
        {
            Destroy(resultPlant.gameObject);
        }

        resultPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, resultCharacterAttachPoint);
        resultPlant.SetCharacterSceneController(new CharacterCrossBreedController());

        // Shy results reveal with Puke, Mischievous results with Surprised, and all others with
        // StationLike.
        ReactionEnum reveal = ReactionEnum.StationLike;
        switch (resultPlant.GetPersonality())
        {
            case PersonalityType.Shy: reveal = ReactionEnum.Puke; break;
            case PersonalityType.Mischievous: reveal = ReactionEnum.Surprised; break;
            default: break;// Do Nothing
        }

        var cutSceneLocomotion = new CutSceneLocomotion();
        // Two stages run in order. First, after revealDelay, the plant walks revealWalkingSpline
        // for revealWalkTime while looking at the camera at weight 0.8. Then it plays the reveal
        // reaction for 2 s. On completion, OnRevealWalkComplete runs.
        cutSceneLocomotion.SetCutscene(new TouchLocomotion(), new CutSceneLocomotion.CutsceneSubSet[]
        {
            new CutSceneLocomotion.CutsceneSubSet()
            {
                delay = this.revealDelay,
                walkingTime = this.revealWalkTime,
                reachEndBeforeNext = true,
                lookAt = UnityEngine.Camera.main.transform,
                lookAtWeight = 0.8f,
                spline = this.revealWalkingSpline,
            },
            new CutSceneLocomotion.CutsceneSubSet()
            {
                reaction = reveal,
                reactionTime = 2,
            }
        });

        cutSceneLocomotion.OnComplete += OnRevealWalkComplete;

        resultPlant.SetLocomotion(cutSceneLocomotion);

        this.SetContainerFitter(resultPlant, this.resultCharacterAttachPoint);
    }

    /// <summary>
    /// True in Idle and in both switching states.
    /// </summary>
    public bool IsSelectingPlant()
    {
        return _curState != State.CameraPan && _curState != State.Revealing;
    }

    public void Tick()
    {
        var lastTime = _stateTimer;
        _stateTimer += Time.deltaTime;

        float normalizedState = 0.0f;

        switch(_curState)
        {
            case State.Idle:

                if (currentPlant)
                {
                    this.currentPlant.DisableAudio();
                }
                // Random.value above 0.4 (about 60%) makes the partner react, and otherwise the
                // current plant reacts. A plant with a bottle fitter does not react. Each reaction
                // is a happy one with a 30% chance. The next reaction is then scheduled 3 to 10 s
                // later.
                if (Time.time > this._nextPlantReaction && this.crossBreedPlant)
                {
                    if (UnityEngine.Random.value > SWITCH_CHAR_TIME)
                    {
                        if (this.crossBreedPlant.bottleFitter == null)
                            this.crossBreedPlant.characterReactor.React(UnityEngine.Random.value <= 0.3f ? ReactionEnum.HappyEvent : ReactionEnum.AmorousEvent);
                    }
                    else if (this.currentPlant.bottleFitter == null)
                        this.currentPlant.characterReactor.React(UnityEngine.Random.value <= 0.3f ? ReactionEnum.HappyEvent : ReactionEnum.AmorousEventAlt);

                    this._nextPlantReaction = Time.time + UnityEngine.Random.Range(3, CAMERA_PAN_TIME);
                }

                if (_pendingCrossBreed)
                {
                    PerformCrossBreed();
                }
                break;

            case State.SwitchingTargetOut:
                
                // The partner's progress is the timer over 0.4 s, so at 0.2 s it is 0.5. The
                // partner moves toward -3 on Y along plantMoveOut and scales by the X and Y
                // curves. Past 1, after 0.4 s, the new partner replaces it and the switch-in
                // begins.
                normalizedState = _stateTimer / SWITCH_CHAR_TIME;
                crossBreedCharacterAttachPoint.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.up * SWITCH_OUT_Y_POSITION, plantMoveOut.Evaluate(normalizedState));
                crossBreedCharacterAttachPoint.localScale   = new Vector3(plantScaleDownCurveX.Evaluate(normalizedState), plantScaleDownCurveY.Evaluate(normalizedState) , plantScaleDownCurveX.Evaluate(normalizedState));

                if (normalizedState > 1)
                {
                    var newPlantId = GameManager.Instance.plantManager.GetPlantIdForType(_targetId);

                    SetCrossBreedPlant(newPlantId);
                    SwitchState(State.SwitchingTargetIn);
                    AudioManager.PlayEffect(AudioHub.crossBreed.breedSeedToPlant, crossBreedCharacterAttachPoint.position);
                }
                break;

            case  State.SwitchingTargetIn:

                // Switch-in starts 0.08 s late. At 0.28 s the progress is (0.28 - 0.08) / 0.4 =
                // 0.5. After 0.48 s it exceeds 1, the lever shows a hint and the state returns to
                // Idle.
                var normalizedStateSwitchIn = (_stateTimer - SWITCH_CHAR_TIME * 0.2f) / SWITCH_CHAR_TIME;
                if (normalizedStateSwitchIn > 0)
                {
                    crossBreedCharacterAttachPoint.localPosition = Vector3.LerpUnclamped(Vector3.up * SWITCH_OUT_Y_POSITION, Vector3.zero, plantMoveIn.Evaluate(normalizedStateSwitchIn));
                    crossBreedCharacterAttachPoint.localScale    = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, plantScaleUpCurve.Evaluate(normalizedStateSwitchIn));

                    if (normalizedStateSwitchIn > 1)
                    {
                        machineHandler.lever.DoInteractionHint();
                        SwitchState(State.Idle);
                    }
                }
                break;

            case  State.CameraPan:
                
                // The pan is normalized by the 10 s constant, and CameraPanCurve maps it to the
                // camera's position between 0 and -28 on Y. Vector3.Lerp clamps, so curve values
                // above 1 stay at -28.
                normalizedState = _stateTimer / CAMERA_PAN_TIME;
                var normalizedCamPosition = CameraPanCurve.Evaluate(normalizedState);
                
                // The two plants spin in opposite directions, with the partner's spin curve
                // sampled slightly slower.
                crossBreedCharacterAttachPoint.Rotate(Vector3.up * spinSpeedCurve.Evaluate(_stateTimer / 1.1f) * Time.deltaTime);
                currentCharacterAttachPoint.Rotate(Vector3.up * -spinSpeedCurve.Evaluate(_stateTimer / 1.0f) * Time.deltaTime);
                
                // The current plant sinks and shrinks from 1.5 s and the partner from 1.2 s, each
                // over 0.4 s.
                if (_stateTimer > 1.5)
                {
                    normalizedState = (_stateTimer - 1.5f) / SWITCH_CHAR_TIME;
                    
                    currentCharacterAttachPoint.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.up * SWITCH_OUT_Y_POSITION, plantMoveOut.Evaluate(normalizedState));
                    currentCharacterAttachPoint.localScale = new Vector3(plantScaleDownCurveX.Evaluate(normalizedState), plantScaleDownCurveY.Evaluate(normalizedState), plantScaleDownCurveX.Evaluate(normalizedState));
                }

                if (_stateTimer > 1.2)
                {
                    normalizedState = (_stateTimer - 1.2f) /  SWITCH_CHAR_TIME;
                    
                    crossBreedCharacterAttachPoint.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.up * SWITCH_OUT_Y_POSITION, plantMoveOut.Evaluate(normalizedState));
                    crossBreedCharacterAttachPoint.localScale = new Vector3(plantScaleDownCurveX.Evaluate(normalizedState), plantScaleDownCurveY.Evaluate(normalizedState), plantScaleDownCurveX.Evaluate(normalizedState));
                }

                Camera.main.transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.up * CAMERA_PAN_TARGET_Y_REVEAL, normalizedCamPosition);

                if (_stateTimer > cameraPanTime + characterRevealDelay)
                {
                    RevealResult();
                    SwitchState(State.Revealing);
                }
                break;

            case State.Revealing:
                // The result's voice is muted for the first second of Revealing and enabled after
                // that.
                if (_stateTimer < 1.0f && resultPlant)
                {
                    this.resultPlant.characterVoice.Disable();
                }
                else if (resultPlant)
                {
                    this.resultPlant.characterVoice.Enable();
                }

                // The camera eases from the captured position to cameraWalkingTarget over
                // cameraZoomOutTime, 2 s by default. SmoothStep clamps, so the camera holds at the
                // target afterwards.
                Camera.main.transform.localPosition = Vector3.Lerp(_camZoomOutFromPosition, cameraWalkingTarget.localPosition, Mathf.SmoothStep(0.0f, 1.0f, _stateTimer / cameraZoomOutTime));

                // Delay so that we don't cut off the camera swish with the entry into the background loop
                bool doneCameraTransition = _stateTimer > 5.0f; // wait some period of time before playing sound
                
                if (GetMusicEnabled() && doneCameraTransition && !IsDoingTransition())
                {
                    _musicSource = AudioManager.PlayLoop(AudioHub.crossBreed.musicAfterCrossbreed, _musicSource);
                }

                // After 1 s, the first pass finds _nextHintTime at -1, flips the back button and
                // schedules a hint 10 to 15 s later. When that time passes, the hint plays and the
                // timer stops.
                if (_stateTimer >= 1)
                {
                    if (_nextHintTime < Time.time)
                    {
                        if (_nextHintTime < 0) // seed the random proper
                        {
                            guiController.backButton.gameObject.GetComponent<BackButton>().Flip();
                            _nextHintTime = Time.time + UnityEngine.Random.Range(CAMERA_PAN_TIME, 15);
                        }
                        else
                        {
                            guiController.backButton.DoHint();
                            _nextHintTime = float.PositiveInfinity;
                        }
                    }
                    GameManager.Instance.currentSceneController.guiController.backButton
                        .gameObject.GetComponent<BackButton>().Flip();
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Resetting the timer makes each state's curves start from zero.
    /// </summary>
    private void SwitchState(State targetState)
    {
        _curState = targetState;
        _stateTimer = 0.0f;
    }

    /// <summary>
    /// Picks the plant type after the current partner's type from plantHub. Ignored outside Idle.
    /// </summary>
    public void ToggleCrossBreedPlant()
    {
        if (_curState != State.Idle)
        {
            return;
        }

        _targetId = GameManager.Instance.plantHub.GetNextPlantType(crossBreedPlant.GetPlantType());

        SwitchState(State.SwitchingTargetOut);
    }

    /// <summary>
    /// Tells both plant controllers about the switch-out before the animation starts. Ignored
    /// outside Idle.
    /// </summary>
    public void ChangeCrossBreedPlant(PlantTypeID id)
    {
        if (_curState != State.Idle)
        {
            return;
        }

        _targetId = id;

        if (crossBreedPlant != null)
        {
            crossBreedPlant.GetCharacterSceneController<CharacterCrossBreedController>().OnPlantSwitchOut(crossBreedPlant);
            currentPlant.GetCharacterSceneController<CharacterCrossBreedController>().OnPlantSwitchOut(crossBreedPlant);
        }

        SwitchState(State.SwitchingTargetOut);
    }

    public void CrossBreedLeverPulled()
    {
        _pendingCrossBreed = true;
    }

    /// <summary>
    /// Marks the current plant as cross-bred, saves, reloads the same plant id and resets the
    /// machine.
    /// </summary>
    public void CrossBreedWithBreedAttributes()
    {
        _pendingCrossBreed = false;
        this.currentPlant.saveData.isCrossBred = true;
        GameManager.Instance.applicationDataManager.SaveData();
        this.ChangeCurrentPlant(this.currentPlant.saveData.id);
        if (this.machineHandler != null)
            this.machineHandler.Reset();
    }

    /// <summary>
    /// Creates the result from both plants. The machine animation gets a quarter of each plant's
    /// blueprint weight.
    /// </summary>
    private void PerformCrossBreed()
    {
        _pendingCrossBreed = false;
        _resultId = GameManager.Instance.plantManager.CreateNewCrossBreedFromData(currentPlant, crossBreedPlant);

        if (_fastMode)
        {
            ChangeCurrentPlant(_resultId);

            if (machineHandler != null)
            {
                machineHandler.Reset();
            }
        }
        else
        {
            SwitchState(State.CameraPan);
            machineHandler.StartAnimation(currentPlant.blueprint.weight / 4, crossBreedPlant.blueprint.weight / 4);
            crossBreedPlant.DisableAudio();
        }
    }

    /// <summary>
    /// Sends the tracking event and spawns the result plant. It then saves the result as the
    /// current plant and captures the camera position for the Revealing zoom-out.
    /// </summary>
    public void RevealResult()
    {
        string sourcePlantA = currentPlant.GetPlantType().ToString();
        string sourcePlantB = crossBreedPlant.GetPlantType().ToString();
        string plantName = currentPlant.GetPlantType().ToString();

        Tracking.SendEvent("[In-App]-Plant Crossbreeding Success", new string[]
        {
            "Source A",     sourcePlantA,
            "Source B",     sourcePlantB,
            "Plant Name",   plantName
        });
        
        SetResultPlant(_resultId);
        machineHandler.Reset();
        ChangeSavedCurrentPlant(_resultId);

        _camZoomOutFromPosition = Camera.main.transform.localPosition;
    }

    /// <summary>
    /// Runs when the reveal cutscene finishes. Control returns to the player: the cutscene
    /// colliders give way to the controllable ones, the voice is enabled, the mask is cleared and
    /// collisions are reset.
    /// </summary>
    public void OnRevealWalkComplete()
    {
        this.cutsceneColliders.SetActive(false);
        this.controllableColliders.SetActive(true);
        this.resultPlant.characterVoice.Enable();
        this.resultPlant.characterAnimator.SetMaskType(CharacterMaskType.None);
        SingleBehaviour<CollisionManager>.Instance.Reset();
    }

    /// <summary>
    /// Maps the plant type to an id and reuses the id-based overload.
    /// </summary>
    public void SetCrossBreedPlant(PlantTypeID plantType)
    {
        this.SetCrossBreedPlant(GameManager.Instance.plantManager.GetPlantIdForType(plantType));
    }
}
