/*
 * Drives a character in the grow-light scene each frame. Tick reads the lamp state from the
 * scene's GrowLightController and measures how far the character stands from the light ray. From
 * that it accumulates cooking time, plays voice lines, moves the character toward or away from the
 * light, and aims its gaze. Cooking time feeds the warm tint, the evolution or threshold triggers
 * and the warm particle strength. Two timers shared across methods, _lightOnDuration and
 * _wantsToMoveDuration, gate looking, animating and moving against the controller's delays, and
 * Setup must run before Tick because Tick reads _controller.
 */
using UnityEngine;

public class CharacterGrowLightController : CharacterSceneController
{
    /// <summary>
    /// Distance-weighted cooking time after which ShouldEvolve turns true; it is below
    /// REQUIRED_TIME_IN_LIGHT, so evolution can fire before progress reaches 1.
    /// </summary>
    private static float REQUIRED_TIME_IN_LIGHT_FOR_EVOLVE = 4.5f;
    /// <summary>
    /// Weighted cooking time that maps to a CookedProgress of 1.
    /// </summary>
    private static float REQUIRED_TIME_IN_LIGHT = 5.5f;
    /// <summary>
    /// Half-width of the zone around the light's ground hit in which a light-avoiding character
    /// keeps wanting to move, and the base of the buffer for its escape target.
    /// </summary>
    private static float LIGHT_PUSH_RANGE = 1.8f;
    /// <summary>
    /// Radius around the origin that movement targets are kept within: MoveToLight clamps to it and
    /// AvoidLight checks escape positions against plus or minus this value in x.
    /// </summary>
    private static float MOVEMENT_RANGE = 3f;
    /// <summary>
    /// Distance from the light ray within which the character cooks; UpdateCookingProgress relies
    /// on distances below this to keep its lerp factor between 0.3 and 1.
    /// </summary>
    private static float LIGHT_COOK_RANGE = 2f;

    [SerializeField] private LampInfo _lampInfo;
    /// <summary>
    /// Set once, when CookedProgress first reaches 1 without an evolution; afterwards warm
    /// particles keep emitting even outside the light.
    /// </summary>
    [SerializeField] private bool _hasReachedThreshold;
    
    /// <summary>
    /// Distance-weighted seconds spent in cooking range; nothing here lowers it, so progress only
    /// grows.
    /// </summary>
    private float _inLightTotal;
    private StrengthBasedParticleSystem _warmParticleSystem;
    /// <summary>
    /// Seconds the character has continuously wanted to move, grown and reset by MoveToLight or
    /// AvoidLight and compared with the controller's moveDelay.
    /// </summary>
    private float _wantsToMoveDuration;
    /// <summary>
    /// Seconds the lamp has affected the character without pause; reset to 0 in any frame it does
    /// not.
    /// </summary>
    private float _lightOnDuration;
    private GrowLightController _controller;

    public bool ShouldEvolve()
    {
        return _inLightTotal > REQUIRED_TIME_IN_LIGHT_FOR_EVOLVE; 
    }

    /// <summary>
    /// Fraction of the cook done, clamped to 0..1: 2.75 weighted seconds gives 0.5, and anything
    /// from 5.5 up gives 1.
    /// </summary>
    public float CookedProgress()
    {
        return Mathf.Clamp01(_inLightTotal / REQUIRED_TIME_IN_LIGHT);
    }

    /// <summary>
    /// Creates the warm particle system through nurtureEffects on first request and reuses it
    /// afterwards.
    /// </summary>
    public StrengthBasedParticleSystem GetWarmParticleSystem()
    {
        if (_warmParticleSystem == null)
        {
            _warmParticleSystem = _character.nurtureEffects.InitWarmParticleSystem();
        }

        return _warmParticleSystem;
    }

    /// <summary>
    /// Projects the offset from the lamp onto the normalized light direction, removes that
    /// component (scaled by lightDirection) and returns the length of what remains, measuring
    /// across the line through the lamp rather than along it. A point behind the lamp is measured
    /// against the same infinite line.
    /// </summary>
    public float PointDistanceToLightRay(Vector3 point)
    {
        Vector3 offset = point - _lampInfo.position;
        float along = Vector3.Dot(offset, _lampInfo.lightDirection.normalized);
        return (offset - along * _lampInfo.lightDirection).magnitude;
    }

    /// <summary>
    /// True once the light has been on for lookAtDelay, unless ShouldAnimate holds; since
    /// ShouldAnimate itself yields to ShouldMove, a character that is due to move can still look.
    /// </summary>
    public bool ShouldLookAt()
    {
        return _lightOnDuration >= _controller.lookAtDelay && !ShouldAnimate();
    }

    public bool ShouldMove()
    {
        return _wantsToMoveDuration >= _controller.moveDelay;
    }

    /// <summary>
    /// True once the light has been on for animationDelay, unless the character is due to move.
    /// </summary>
    public bool ShouldAnimate()
    {
        return _lightOnDuration >= _controller.animationDelay && !ShouldMove();
    }

    /// <summary>
    /// Tick depends on this lookup, so the GrowLightController must be the current scene controller
    /// when Setup runs.
    /// </summary>
    protected override void Setup()
    {
        _controller = GameManager.Instance.GetCurrentSceneController<GrowLightController>();
    }

    public override void Tick()
    {
        // --- Global ---
        _lampInfo = _controller.GetLampInfo();

        bool likesLight = _character.blueprint.likesLight;
        bool isInWarmRange = false;

        // _lampInfo is refreshed from the controller at the start of every Tick. When the lamp
        // does not reach the character, only the light-on timer resets, and no cooking, moving or
        // looking happens this frame.
        if (_lampInfo.affectsCharacter)
        {
            _lightOnDuration += Time.deltaTime;
            
            Vector3 lookAtPosition = _character.GetLookAtTransform().position;
            Vector3 characterPos = _character.transform.position;
            // Horizontal plane at the character's height; the light ray's hit on it stands for
            // where the light lands around the character.
            Plane characterPlane = new Plane(Vector3.up, new Vector3(0, characterPos.y, 0));
            Ray lightRay = new Ray(_lampInfo.position, _lampInfo.lightDirection);
            float distToPlaneProjection;
            
            // A ray parallel to this plane or pointing away from it misses; then nothing below
            // runs for the frame, though the light-on timer has already advanced.
            if (characterPlane.Raycast(lightRay, out distToPlaneProjection))
            {
                Vector3 planeHitPos = lightRay.GetPoint(distToPlaneProjection);
                float distToLight = PointDistanceToLightRay(characterPos);

                // Cooking uses the distance from the ray itself, not from the plane hit point.
                if (distToLight < LIGHT_COOK_RANGE)
                {
                    isInWarmRange = true;
                    UpdateCookingProgress(distToLight);
                    
                    // Voice lines are gated by characterVoice.Available(1f); a pending warm
                    // evolution takes priority over the like or dislike line.
                    if (_character.characterVoice.Available(1f))
                    {
                        if (_character.nurtureEffects.WillEvolve(NurtureEffectType.Warm))
                        {
                            _character.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.happyEvolution);
                        }
                        else if (likesLight)
                        {
                            _character.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.feelNice);
                        }
                        else
                        {
                            _character.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.annoyedGrunt);
                        }
                    }
                }

                // Offset from the light's landing point to the character, in world axes.
                Vector3 lightToCharacter = characterPos - planeHitPos;
                // y is zero on the character's plane and takes the z offset, so AvoidLight's
                // Vector2 magnitude is the distance in x and z.
                lightToCharacter.y = lightToCharacter.z;

                if (likesLight)
                {
                    MoveToLight(characterPos);
                }
                else
                {
                    AvoidLight(characterPos, planeHitPos, lightToCharacter);
                }
                
                UpdateLookAt(likesLight, characterPos, lookAtPosition, lightToCharacter);
            }
        }
        else
        {
            _lightOnDuration = 0f;
        }

        // --- Animation ---
        if (_character.characterAnimator != null)
        {
            UpdateAnimations();
        }
        
        // --- Particle FX ---
        if (isInWarmRange || _hasReachedThreshold)
        {
            // Warm range adds 0.5 on top of progress: at progress 0.4 in range the strength is
            // 0.9. Out of range after the threshold it is the progress alone, which is 1 by then
            // since _inLightTotal never falls.
            float emitStrength = CookedProgress() + (isInWarmRange ? 0.5f : 0);
            GetWarmParticleSystem().Emit(emitStrength);
        }
    }

    /// <summary>
    /// Light-liking characters tilt their up vector toward the lamp and look 10 units past their
    /// look-at point along their forward axis. Characters that avoid light look to the side away
    /// from it and forward, with the sideways offset bounded by the bend angles.
    /// </summary>
    private void UpdateLookAt(bool likesLight, Vector3 characterPos, Vector3 characterLookAtPos, Vector3 lightToCharacter)
    {
        if (_character.lookAt == null) return;
        
        if (likesLight)
        {
            _character.lookAt.upVector = _lampInfo.position - characterPos;
            
            Vector3 lookAtTarget = characterLookAtPos + _character.transform.forward * 10;
            _character.characterReactor.LookAt(lookAtTarget, 0.2f, 0.5f, 0.5f, false);
        }
        else
        {
            // The sideways offset comes from a bend angle over the top of the collider's bounds in
            // world y: a bend of θ over height h reaches tan(90°−θ)·h sideways, so the larger
            // maxAvoidBendAngle gives the smaller distance. Example with height 2 and bend angles
            // 45 and 63.4: the minimum is about 1 and the maximum 2.
            Bounds characterBounds = _character.collider.bounds;
            float height = characterBounds.max.y;

            float minAvoidDistance =
                Mathf.Tan((90f - _controller.maxAvoidBendAngle) * Mathf.Deg2Rad) * height;
            float maxAvoidDistance =
                Mathf.Tan((90f - _controller.minAvoidBendAngle) * Mathf.Deg2Rad) * height;

            // The target x is the character x plus the clamped offset, on the side away from the
            // light. With lightToCharacter.x at 0.5 and limits 1..2, x is −0.5, the clamp gives 1
            // and the target sits 1 to the right; z then moves 1.5 forward.
            float x = -lightToCharacter.x;
            Vector3 lookAtTarget = new Vector3();
            lookAtTarget.x = characterPos.x - Mathf.Clamp(Mathf.Abs(x), minAvoidDistance, maxAvoidDistance) *
                Mathf.Sign(x);
            lookAtTarget.y = 0;
            lookAtTarget.z = characterPos.z + Mathf.Abs(characterPos.x - lookAtTarget.x) * 1.5f;
            _character.characterReactor.LookAt(lookAtTarget, 0, 0.8f, 2f, false);
        }
    }

    /// <summary>
    /// Cooking rate falls with distance: dimFactor goes from 1 at the ray to 0.3 at
    /// LIGHT_COOK_RANGE, so one second at distance 1 adds 0.65 to _inLightTotal.
    /// </summary>
    private void UpdateCookingProgress(float distanceToLight)
    {
        float lastCookedProgress = CookedProgress();

        float dimFactor = Mathf.Lerp(0.3f, 1f, 1 - distanceToLight / LIGHT_COOK_RANGE);
        _inLightTotal += Time.deltaTime * dimFactor;
        
        float cookedProgress = CookedProgress();

        // The tint is reapplied only while progress changes, so once progress is clamped at 1 the
        // per-frame SetTint calls stop.
        if (!Mathf.Approximately(lastCookedProgress, cookedProgress))
        {
            NurtureEffectsConfiguration nurtureConfiguration = _character.nurtureEffects.nurtureConfiguration;
            _character.SetTint(_character.nurtureEffects.nurtureConfiguration.warmTintColor,
                CookedProgress() * nurtureConfiguration.maxWarmTintAmount, 10,
                nurtureConfiguration.greenTintAmountMultiplier);
        }
        _character.nurtureEffects.CheckForEvolutionAnticipation(NurtureEffectType.Warm, CookedProgress());
        
        // With a pending warm evolution, evolution starts at 4.5 weighted seconds, before progress
        // hits 1. Otherwise the threshold trigger fires once at progress 1 and records Warm as the
        // saved nurture type.
        if (ShouldEvolve() && _character.nurtureEffects.WillEvolve(NurtureEffectType.Warm))
        {
            _character.characterReactor.React(ReactionEnum.EvolutionBuildup, 0, -1);
            _character.nurtureEffects.CheckForEvolution(NurtureEffectType.Warm);
        }
        else if (!_hasReachedThreshold && Mathf.Approximately(CookedProgress(), 1))
        {
            _hasReachedThreshold = true;
            NurtureEffects.SavedType = NurtureEffectType.Warm;
            _character.nurtureEffects.PlayTrigger();
        }
    }

    /// <summary>
    /// Waves for a light-liking character, otherwise plays the No reaction, stopping it after
    /// autoStopInXSeconds.
    /// </summary>
    private void Animate(bool like, Vector3 position, float autoStopInXSeconds = 1f)
    {
        ReactionEnum reaction = like ? ReactionEnum.Wave : ReactionEnum.No;
        _character.characterReactor.React(reaction, 0.5f, autoStopInXSeconds);
    }

    /// <summary>
    /// A pending warm evolution overrides normal animation. The buildup reaction plays once the
    /// light has been on for animationDelay; before that, the reaction is stopped unless the
    /// threshold was already reached.
    /// </summary>
    private void UpdateAnimations()
    {
        bool likesLight = _character.blueprint.likesLight;

        if (_character.nurtureEffects.WillEvolve(NurtureEffectType.Warm))
        {
            if (_lightOnDuration >= _controller.animationDelay)
            {
                _character.characterReactor.React(ReactionEnum.EvolutionBuildup, 0.4f, -1);
            }
            else if (!_hasReachedThreshold)
            {
                _character.characterReactor.StopReaction();
            }
        }
        else if (ShouldAnimate())
        {
            Animate(likesLight, _lampInfo.position);
        }
    }

    public Vector3 LightLookAt(Vector3 lampVelocity)
    {
        Vector3 characterPos = _character.transform.position;
        return characterPos;
    }

    public void MoveToLight(Vector3 characterPos)
    {
        // Only the x distance to the lamp counts; within 0.2 the character is treated as under the
        // light and the move timer resets.
        float distanceX = Mathf.Abs((characterPos - _lampInfo.position).x);

        if (distanceX > 0.2f)
        {
            _wantsToMoveDuration += Time.deltaTime;
        }
        else
        {
            _wantsToMoveDuration = 0;
        }

        if (ShouldMove())
        {
            // Lamp dropped to the ground plane; for example, a lamp at (5, 2, 1) becomes (5, 0, 1)
            // and is then clamped to about (2.94, 0, 0.59).
            Vector3 projectedLightPos = _lampInfo.position;
            projectedLightPos.y = 0;

            // The target is the lamp's ground position limited to radius MOVEMENT_RANGE.
            Vector3 targetPos = Vector3.ClampMagnitude(projectedLightPos, MOVEMENT_RANGE);
            
            // The character's locomotion must be a TouchLocomotion; the cast throws otherwise.
            TouchLocomotion locomotion = (TouchLocomotion)_character.locomotion;
            locomotion.SetTarget(targetPos, Vector3.forward);
        }
    }

    public void AvoidLight(Vector3 characterPos, Vector3 lightPosition, Vector3 lightToCharacter)
    {
        float distanceXZ = ((Vector2)lightToCharacter).magnitude;

        // The move timer grows only while the character is within LIGHT_PUSH_RANGE of the light's
        // landing point.
        if (distanceXZ < LIGHT_PUSH_RANGE)
        {
            _wantsToMoveDuration += Time.deltaTime;
        }
        else
        {
            _wantsToMoveDuration = 0;
        }

        // Debug outlines: blue for the movement area, red for the push zone around the light.
        DebugDraw.Rect(RectExtensions.RectWithCenterAndSize(
            Vector2.zero, Vector2.one * MOVEMENT_RANGE * 2),
            Color.blue);

        DebugDraw.Rect(RectExtensions.RectWithCenterAndSize(
            lightPosition, Vector2.one * LIGHT_PUSH_RANGE * 2),
            Color.red);

        if (ShouldMove())
        {
            // Escape targets sit LIGHT_PUSH_RANGE plus 0.5 to either side of the light in x, at z
            // 0.
            float avoidBuffer = LIGHT_PUSH_RANGE + 0.5f;

            Vector3 velocity = _character.velocity;
            float moveSpeed = _character.speed;
            bool moveSpeedIsSignificant = moveSpeed > 0.5f;


            float leftPushPosition = lightPosition.x - avoidBuffer;
            float rightPushPosition = lightPosition.x + avoidBuffer;

            // inDanger is true when the left escape point lies inside the movement area, and
            // isSafeToRight is true when the right one does.
            bool inDanger = leftPushPosition > -MOVEMENT_RANGE;
            bool isSafeToRight = rightPushPosition < MOVEMENT_RANGE;

            Vector3 targetPos = Vector3.zero;

            // A side outside the area is ruled out first; after that, a noticeably moving
            // character keeps its x direction, and otherwise it flees to the side it already
            // stands on. Example: light at x 1 gives left −1.3 and right 3.3; right is past 3, so
            // the target is −1.3.
            if (!inDanger)
            {
                targetPos.x = rightPushPosition;
            }
            else if (!isSafeToRight)
            {
                targetPos.x = leftPushPosition;
            }
            else if (moveSpeedIsSignificant)
            {
                if (velocity.x < 0)
                {
                    targetPos.x = leftPushPosition;
                }
                else
                {
                    targetPos.x = rightPushPosition;
                }
            }
            else
            {
                if (lightToCharacter.x < 0)
                {
                    targetPos.x = leftPushPosition;
                }
                else
                {
                    targetPos.x = rightPushPosition;
                }
            }

            TouchLocomotion locomotion = (TouchLocomotion)_character.locomotion;
            // Faces Vector3.back while escaping, unlike MoveToLight, which faces forward.
            locomotion.SetTarget(targetPos, Vector3.back);
        }
    }
}
