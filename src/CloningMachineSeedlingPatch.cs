/*
 * Drives one seedling in a row of patches. Watering adds up until the seedling grows one of five
 * steps, and each step is animated between positions and scales taken from the parent manager's
 * curves. The fifth step pops the seedling out and reports the pop to the manager. Each frame,
 * Tick runs one of three phases: exiting once ExitScene has run, popped-out once the last step's
 * animation has finished, and otherwise growing plus the watered wobble and leg animation. Water
 * has to be called every frame that watering lasts, because each growing tick clears the watered
 * flag.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class CloningMachineSeedlingPatch : UpdateManagedBehaviour, ISetuppable, ITickable {
    public Transform inTransform;
    public Transform outTransform;
    public Transform legGrowingTransform;

    private CharacterPlant _plant;
    private CloningMachineSeedlingPatchManager _patchManager;
    private Transform _plantPivot;
    private Animation _legAnimation;

    /// <summary>
    /// Read by the manager to build this seedling's exit cutscene.
    /// </summary>
    public PlaygroundSplines.PlaygroundSpline exitPath;
    /// <summary>
    /// Per-patch value from the manager. It phase-shifts the watered scale loop and scales the look
    /// and react timings, so the seedlings do not move in unison.
    /// </summary>
    private float _startTimeOffset;

    private Vector3 _growBaseOffset, _growTargetOffset;
    private Vector3 _growBaseScale, _growTargetScale;
    /// <summary>
    /// A negative value means no step animation is running. The initial value keeps Tick from
    /// animating before the first Grow. -1 marks a finished step, which together with the top level
    /// switches Tick to the popped-out phase.
    /// </summary>
    private float _growTime = -42;
    private float _growDuration;

    private string _growAnimationName = "seedlings_legs_grow";
    private string _appearAnimationName = "seedlings_legs_appear";
    private string _disappearAnimationName = "seedlings_legs_disappear";
    private string _tickleAnimationName = "seedlings_legs_tickle";
    private string _idleAnimationName = "seedlings_legs_idle";

    private Vector3 _hiddenPosition, _outPosition;
    private Vector3 _localScale;
    private int _growLevel = 0;
    /// <summary>
    /// Kept as a float so that the level divided by it gives a fraction: level 2 gives 0.4. The int
    /// level is still compared with it for equality.
    /// </summary>
    private float _totalGrowLevels = 5;

    /// <summary>
    /// Accumulates strength times frame time from Water. Once it passes 1, the seedling grows a
    /// step and the value resets to 0.
    /// </summary>
    private float _wateredLevel = 0;
    private float _wateredTime = 0;
    private bool _watered;
    private float _wateredScaleLoopDuration;

    private float _lastInteractionTime = 0;

    /// <summary>
    /// Stays at -1 until ExitScene sets it to 0. From then on it counts seconds, and Tick runs only
    /// the exiting phase.
    /// </summary>
    private float _exitingTime = -1;
    private float _poppedOutTime;
    private bool _hasPopped;

    private float _legBlendWeight;

    public void Setup() {
        _patchManager = GetComponentInParent<CloningMachineSeedlingPatchManager>();
        // A step animation lasts as long as the longer of the scale and translation step curves.
        _growDuration = _patchManager.scaleStepByStepAppearCurve.Duration();
        _growDuration = Mathf.Max(_growDuration, _patchManager.translationStepByStepAppearCurve.Duration());
        _wateredScaleLoopDuration = _patchManager.wateredScaleLoopCurve.Duration();

        _hiddenPosition = inTransform.position;
        _outPosition = outTransform.position;

        // The legs are instantiated under legGrowingTransform and placed at its origin.
        _legAnimation = Instantiate(_patchManager.legsPrefab.gameObject, legGrowingTransform).GetComponent<Animation>();
        _legAnimation.transform.localPosition = Vector3.zero;

        // These random per-patch values vary how strongly, where and to which side each seedling
        // looks.
        _lookAtWeightRand = Random.Range(0.5f, 1f);
        _lookAtPosRand = Random.Range(0.8f, 1.2f);
        _lookAtSign = Utils.RandomSign();
    }

    public void Tick() {
        // There is nothing to animate until SetPlant has supplied a plant.
        if (_plantPivot == null)
            return;

        if (_exitingTime >= 0) {
            ExitingTick();
        } else if (_growTime == -1 && _growLevel == _totalGrowLevels) {
            PopedOutTick();
        } else {
            GrowAnimationTick();
            TickleAnimationTick();
        }
    }

    private float _exitingStartLookingToTheSideDelay;

    private void ExitingTick() {
        var oldExitingTime = _exitingTime;
        _exitingTime += Time.deltaTime;

        // Fires once, on the frame the exit timer crosses the delay passed to ExitScene. The
        // seedling looks at a point 5 units ahead in z and 5 to the left in x, then taps.
        if (oldExitingTime < _exitingStartLookingToTheSideDelay && _exitingTime >= _exitingStartLookingToTheSideDelay) {
            var lookPos = _plant.transform.position;
            lookPos.z += 5;
            lookPos.x -= 5;
            _plant.characterReactor.LookAtThenReact(lookPos, ReactionEnum.Tap, 0, 5, Random.Range(0.6f, 1f));
        }
    }

    private void GrowAnimationTick() {
        if (_growTime >= 0) {
            _growTime += Time.deltaTime;

            // Step curves are evaluated in seconds and give a blend between the step's start and
            // target. LerpUnclamped lets a curve overshoot the target.
            var trans01 = _patchManager.translationStepByStepAppearCurve.Evaluate(_growTime);
            _plantPivot.position = Vector3.LerpUnclamped(_growBaseOffset, _growTargetOffset, trans01);

            var scale01 = _patchManager.scaleStepByStepAppearCurve.Evaluate(_growTime);
            _localScale = Vector3Extensions.MemberWiseLerpUnclamped(_growBaseScale, _growTargetScale, scale01);

            if (_growTime > _growDuration) {
                _growTime = -1;
            }
        }
    }

    private void TickleAnimationTick() {
        // Without water this frame, the loop time eases to its end at twice real speed and the
        // tickle weight decays. While watered, the loop time wraps around so the scale keeps
        // pulsing.
        if (!_watered) {
            _wateredTime = Mathf.MoveTowards(_wateredTime, _wateredScaleLoopDuration, Time.deltaTime * 2);
            _legBlendWeight = Mathf.Lerp(_legBlendWeight, 0, Time.deltaTime * 2);
        } else {
            _wateredTime += Time.deltaTime;
            if (_wateredTime > _wateredScaleLoopDuration) {
                _wateredTime -= _wateredScaleLoopDuration;
            }
        }

        // Once the loop time sits at its end, the wobble is no longer applied. The offset shifts
        // each patch's phase: with a 2 s loop and offset 0.5, time 0.3 is evaluated at 1.3.
        if (_wateredTime < _wateredScaleLoopDuration) {
            _plantPivot.localScale =
                Vector3.Scale(_localScale, _patchManager.wateredScaleLoopCurve.Evaluate((_wateredTime + _startTimeOffset * _wateredScaleLoopDuration) % _wateredScaleLoopDuration));
        }

        // Legs respond only at levels 1 to 4. When the decaying weight drops below 0.1, it snaps
        // to 0 and the legs cross-fade to idle. Otherwise the seedling gets a jump-buildup
        // reaction, and while it is watered during the grow clip, the tickle clip is blended in at
        // the current weight.
        if (_growLevel >= 1 && _growLevel < _totalGrowLevels) {
            if (_legBlendWeight < 0.1f && _legBlendWeight > 0) {
                _legBlendWeight = 0;
                _legAnimation.CrossFade(_idleAnimationName, 0.2f, PlayMode.StopAll);
            } else {
                _plant.characterReactor.React(ReactionEnum.JumpBuildup);
                if (_watered && _legAnimation.IsPlaying(_growAnimationName)) {
                    _legAnimation.Blend(_tickleAnimationName, _legBlendWeight);
                }
            }
        }

        // Cleared on every growing tick, so only a Water call in each frame keeps watering
        // continuous.
        _watered = false;
    }

    private void PopedOutTick() {
        var oldTime = _poppedOutTime;
        _poppedOutTime += Time.deltaTime;
        // Set here rather than in PopOutSeedling, so HasPopped becomes true only after the final
        // grow animation is over.
        _hasPopped = true;

        // Each reaction fires once, on the frame the timer crosses 1 s or 2 s after the pop.
        if (oldTime < 1 && _poppedOutTime >= 1) {
            _plant.characterReactor.React(ReactionEnum.Hello, 0.5f);
        }

        if (oldTime < 2 && _poppedOutTime >= 2) {
            _plant.characterReactor.React(ReactionEnum.Idle, 0.5f);
        }
    }

    private void PopOutSeedling() {
        // The manager learns of the pop at the fifth Grow, before the final step animation plays.
        _patchManager.OnSeedlingPop(_plant);

        _plant.characterReactor.React(ReactionEnum.Jump);
        _poppedOutTime = 0;
    }

    private bool _hasPlayedAppearSound;

    public void Grow() {
        // Calls beyond the fifth level are ignored.
        if (_growLevel < _totalGrowLevels) {
            if (!_hasPlayedAppearSound) {
                _hasPlayedAppearSound = true;
                AudioManager.PlayEffect(AudioHub.cloningMachine.cloningSeedlingAppear);
            }

            _growTime = 0;
            // Each step starts and ends at cumulative fractions of the overall curves. The third
            // Grow (level 2) blends from 0.4 to 0.6 along the hidden-to-out path and along
            // zero-to-full scale.
            var baseScaleFactor = _growLevel / _totalGrowLevels;
            var targetScaleFactor = (_growLevel + 1) / _totalGrowLevels;

            _growBaseOffset = Vector3.Lerp(_hiddenPosition, _outPosition,
                _patchManager.translationOverallAppearCurve.Evaluate(baseScaleFactor));
            _growTargetOffset = Vector3.Lerp(_hiddenPosition, _outPosition,
                _patchManager.translationOverallAppearCurve.Evaluate(targetScaleFactor));

            _growBaseScale = Vector3.Lerp(Vector3.zero, Vector3.one,
                _patchManager.scaleOverallAppearCurve.Evaluate(baseScaleFactor));
            _growTargetScale = Vector3.Lerp(Vector3.zero, Vector3.one,
                _patchManager.scaleOverallAppearCurve.Evaluate(targetScaleFactor));

            _growLevel++;
            _lastInteractionTime = Time.time;

            // The leg clip follows the new level: appear at 1; disappear, the finish sound and the
            // pop at 5; the grow clip in between.
            if (_growLevel == 1) {
                _legAnimation.Play(_appearAnimationName);
            } else if (_growLevel == _totalGrowLevels) {
                _legAnimation.CrossFade(_disappearAnimationName, 0.1f, PlayMode.StopAll);
                AudioManager.PlayEffect(AudioHub.cloningMachine.cloningSeedlingFinish);

                PopOutSeedling();
            } else {
                _legAnimation.CrossFade(_growAnimationName, 0.1f, PlayMode.StopAll);
            }
        }
    }

    public void ExitScene(float lookToTheSideDelay, CutSceneLocomotion exitLocomotion) {
        // ExitingTick compares this delay against the exit timer. Collision is switched back on,
        // clearing the flag the manager set when it spawned the seedling.
        _exitingStartLookingToTheSideDelay = lookToTheSideDelay;
        _plant.SetLocomotion(exitLocomotion);
        _plant.ignoreMovementAndCollision = false;

        _exitingTime = 0;
    }

    public void SetPlant(CharacterPlant plant) {
        _plant = plant;
        // The plant is parked far below until the first Grow moves its pivot onto the
        // hidden-to-out path. Its own scale becomes the base that step scales and the wobble
        // multiply.
        _plant.transform.position = Vector3.down * 666;
        _plant.transform.parent = transform;
        _plantPivot = _plant.transform;

        _localScale = _plantPivot.localScale;
    }

    public CharacterPlant GetPlant() {
        return _plant;
    }

    public bool IsInterestedInTouchRay(Ray r) {
        return _plant.collider.bounds.IntersectRay(r);
    }

    public void SetLookAtSignAndStartOffset(float lookAtSign, float offset) {
        // Zero, which middle patches receive, keeps the random sign picked in Setup.
        if (lookAtSign != 0) {
            _lookAtSign = lookAtSign;
        }

        _startTimeOffset = offset;
    }

    public void Water(float strength) {
        _watered = true;
        // Scaling by frame time makes the rate frame-rate independent: strength 2 reaches the
        // threshold of 1 after about half a second of continuous watering.
        _wateredLevel += strength * Time.deltaTime;

        // The tickle weight climbs toward 1 much faster than it decays when not watered.
        _legBlendWeight = Mathf.Lerp(_legBlendWeight, 1, Time.deltaTime * 8);

        if (_wateredLevel > 1) {
            Grow();
            _wateredLevel = 0;
        }
    }

    public float LastInteractionTime() {
        return _lastInteractionTime;
    }

    public bool HasPopped() {
        return _hasPopped;
    }

    private float _lookAtWeightRand;
    private float _lookAtPosRand;
    private float _lookAtSign;

    public void LookAt(Vector3 position, float lastInteractedTime = -1, float interactionStartTime = -1) {
        // A random per-patch sideways shift of the look target.
        position.x += _lookAtPosRand;
        // && binds tighter than ||. With no interaction time given, the seedling follows the
        // position. Otherwise it follows only if the last interaction is recent (under 2 + 3 ×
        // offset seconds, 3.5 s at offset 0.5) and, when a start time is given, more than offset
        // seconds have passed since it. Failing that, it looks ahead to its own side and says
        // hello after a staggered delay.
        if (lastInteractedTime == -1 || (Time.time - lastInteractedTime < 2 + 3 * _startTimeOffset) &&
            (interactionStartTime < 0 || (Time.time - interactionStartTime > _startTimeOffset))) {
            _plant.characterReactor.LookAtThenReact(position, ReactionEnum.None, totalLookAtWeight: _lookAtWeightRand);
        } else {
            var lookPos = transform.position;
            lookPos.x += 5 * _lookAtSign;
            lookPos.z += 5;
            _plant.characterReactor.LookAtThenReact(lookPos, ReactionEnum.Hello, _startTimeOffset * 0.5f,
                0.5f + 2 * _startTimeOffset);
        }
    }

    public void React(ReactionEnum reaction) {
        _plant.characterReactor.React(reaction, _startTimeOffset);
    }

    protected override void Destroy() { }
}
