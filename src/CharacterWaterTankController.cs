/*
 * Drives a plant's reaction to water in the water tank scene. Setup caches the tank, hose and sink
 * from the scene controller and the wetness curves from the character's nurture configuration, so
 * it must run before Tick. Each Tick first updates wetness and tint, then the look-at and like or
 * dislike reactions, then the mouth bubbles. Wetness builds while the hose hits the plant or the
 * water covers it. Full wetness adds the Wet nurture effect, and soak time combined with wetness
 * decides when evolution is checked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterWaterTankController : CharacterSceneController
{
    private UnderWaterMouthBubbles _underWaterBubbles;
    private NurtureEffectsConfiguration _nurtureConfig;

    private WaterTank _waterTank;
    private WaterTankHose _hose;
    private WaterTankSink _sink;

    //Wet effect
    private AnimationCurve _wetEffectScaleChangeAnimationCurve;
    private AnimationCurve _wetEffectScaleChangeLoopAnimationCurve;
    private float _wetEffectScaleChangeDuration;
    private float _wetEffectScaleChangeLoopDuration;
    /// <summary>
    /// The value -1 means the wet effect has not started; it is replaced once, when wetFactor first
    /// reaches 1.
    /// </summary>
    private float _wetEffectStartTime = -1F;
    /// <summary>
    /// Wetness in the range 0 to 1, raised or lowered each frame by WetPlant.
    /// </summary>
    public float wetFactor = 0;
    private bool _plantLikesWater;
    /// <summary>
    /// How far up the plant the wet tint reaches, eased toward 1.1 times the water height above the
    /// plant's base.
    /// </summary>
    private float _tintLevel;
    private float _wetLoopTime = 0;

    //Reactions
    private bool _sinkIsOpen = false;
    private float _lookAtHoseTime = 0;
    private float _initialLookAtDelay = 0;
    /// <summary>
    /// Seconds of weighted hose soaking needed for full evolution progress.
    /// </summary>
    static float REQUIRED_TIME_GETTING_SOAKED = 10F;
    public float _timeGettingSoaked = 0;

    /// <summary>
    /// Progress is the smaller of soak time over 10 s and wetness, so both must reach 1; for
    /// example, 6 s soaked with wetFactor 1 gives 0.6.
    /// </summary>
    private float EvolutionProgress()
    {
        return Mathf.Min(_timeGettingSoaked / REQUIRED_TIME_GETTING_SOAKED, wetFactor);
    }

    protected override void Setup()
    {
        _underWaterBubbles = new UnderWaterMouthBubbles();

        WaterTankController waterTankController = GameManager.Instance.GetCurrentSceneController<WaterTankController>();
        _waterTank = waterTankController.waterTank;
        _hose = waterTankController.hose;

        _sink = waterTankController.waterTank.sink;
        // Seeds the last known sink state so that UpdateWaterReaction reacts only to later
        // changes.
        _sinkIsOpen = _sink.IsOpen();

        _plantLikesWater = _character.blueprint.likesWater;

        _wetEffectScaleChangeAnimationCurve = _character.nurtureEffects.nurtureConfiguration.wetnessScaleAnimationChangeCurve;
        _wetEffectScaleChangeDuration       = _wetEffectScaleChangeAnimationCurve.Duration();

        _wetEffectScaleChangeLoopAnimationCurve = _character.nurtureEffects.nurtureConfiguration.wetnessScaleAnimationLoopCurve;
        _wetEffectScaleChangeLoopDuration       = _wetEffectScaleChangeLoopAnimationCurve.Duration();

        _nurtureConfig = _character.nurtureEffects.nurtureConfiguration;
    }

    public override void Tick()
    {
        UpdateWetness();
        UpdateWaterReaction();
        _underWaterBubbles.Tick();
    }

    public override void LateTick()
    {
        _character.nurtureEffects.CheckForEvolutionAnticipation(NurtureEffectType.Wet, wetFactor);
    }
    public void UpdateWaterReaction()
    {
        if (_character.characterAnimator == null)
            return;

        // Only the x gap to the hose decides between the close and far behaviour.
        Vector3 plantToHose = _character.transform.position - _hose.transform.position;
        float distanceXToHose = Mathf.Abs(plantToHose.x);

        // Wave towards hose if spraying
        if (_hose.IsMoving())
        {
            var hosePosition = _hose.transform.position;
            hosePosition.z = hosePosition.z + 5;
                   
            if (_hose.HasTouch())
            {
                if (_character.nurtureEffects.WillEvolve(NurtureEffectType.Wet))
                {
                    // Soak time grows faster as the plant gets wetter; at wetFactor 1, each second
                    // counts as two.
                    _timeGettingSoaked += Time.deltaTime * (wetFactor + 1);
                    Animate(_plantLikesWater, hosePosition);
                }
                
                if (distanceXToHose < 2)
                {
                    // Near the hose, the look timer drains toward 0, and once it is empty the
                    // plant reacts instead of only looking.
                    _lookAtHoseTime = Mathf.MoveTowards(_lookAtHoseTime, 0, Time.deltaTime);
                    if (_lookAtHoseTime == 0)
                    {
                        _initialLookAtDelay = 0;
                        Animate(_plantLikesWater, hosePosition);
                    }
                    else
                        _character.characterReactor.LookAt(
                            hosePosition
                            , _initialLookAtDelay
                            , 0.5f
                            , 20.5f); // all weight

                }
                else
                {
                    // go facing hose
                    float t = (hosePosition.y - 8) / (13 - 8);
                    // t maps hose height 8 to 13 onto 0 to 1, and Lerp clamps it; the look height
                    // blends from 2.5 below the water surface up to the hose. For example, hose y
                    // 10.5 gives t 0.5.
                    hosePosition.y = Mathf.Lerp(_waterTank.waterLevelPosition.y - 2.5f, hosePosition.y, t);

                    _lookAtHoseTime = Mathf.MoveTowards(_lookAtHoseTime, 1, Time.deltaTime);
                    
                    _character.characterReactor.LookAt(
                            hosePosition
                            , _initialLookAtDelay
                            , Mathf.Lerp(0.6f, 0.2f, distanceXToHose / 1f)
                            , 20.5f); //max weight

                }
            }
            else
            {
                // When the hose moves without a touch, the plant only looks. The third argument
                // falls from 0.6 at zero x gap to 0.2 at a gap of 1 or more, because Lerp clamps.
                _character.characterReactor.LookAt(
                       hosePosition
                       , _initialLookAtDelay
                       , Mathf.Lerp(0.6f, 0.2f, distanceXToHose  / 1f)
                       , 3.5f);
            }
        }
        else
        {
            // With the hose still, the next look starts after a 0.2 s delay and the look timer
            // restarts.
            _initialLookAtDelay = .2f;
            _lookAtHoseTime = 0;
        }

        // sink
        bool isOpen = _sink.IsOpen();
        // Reacts only on the frame the sink state changes, and only if the tank holds more than
        // 0.1 water; closing the sink just records the new state.
        if (isOpen != _sinkIsOpen)
        {
            if (_waterTank.waterLevel > .1f)
            {
                // Flow starts
                if (isOpen)
                {
                    // With isOpen true, like equals !likesWater, so a water-loving plant shows
                    // dislike when the sink opens; the reaction lasts up to 8 s.
                    Animate(!(_plantLikesWater == isOpen), _sink.sinkCollider.transform.position, 8f);
                }
            }
            _sinkIsOpen = isOpen;
        }
    }

    /// <summary>
    /// Until a seed has spawned, a plant that will evolve from wetness plays the evolution build-up
    /// reaction instead of like or dislike, with a 0.1 look delay and no reaction delay.
    /// </summary>
    void Animate(bool like, Vector3 position, float autoStopInXSeconds = 1f)
    {
        if (!SingleBehaviour<EvolutionManager>.Instance.HasSpawnedSeed() && _character.nurtureEffects.WillEvolve(NurtureEffectType.Wet))
        {
            _character.characterReactor.LookAtThenReact(
                position
                , ReactionEnum.EvolutionBuildup
                , 0.1f
                , 0
                , 0.4f
                , autoStopInXSeconds
                , lockMovement: false);    
            return;
        }

        ReactionEnum reaction = like ? ReactionEnum.Like : ReactionEnum.Dislike;

        _character.characterReactor.LookAtThenReact(
               position
               , reaction
               , 0.5f // must be long enough to pass delay of each reaction
               , 0.5f
               , 0.4f
               , autoStopInXSeconds
               , lockMovement: false);
    }

    public void UpdateWetness()
    {
        // Tint colour and strength come from the configuration curves at the current wetness, and
        // _tintLevel sets how high up the plant the tint reaches.
        _character.SetTint(
                _nurtureConfig.wetTintColorGradient.Evaluate(wetFactor)
                , _nurtureConfig.wetFactor.Evaluate(wetFactor)
                , _tintLevel);
        #region Wetness

        //Wetness
        float waterPlantPos;

        var isImpactingPlant = false;
        
        // A hose hit counts as water up to the top of the plant's collider; otherwise only the
        // tank surface counts.
        if (_hose.IsImpactingPlant())
        {
            isImpactingPlant = true;
            waterPlantPos = _character.collider.bounds.max.y;
        }
        else
        {
            waterPlantPos = _waterTank.waterLevelPosition.y;
        }

        var heightDifference = waterPlantPos - _character.transform.position.y;

        var moveTo = .2f;

        // Wetting needs water above the plant base, plus either a level above the tank's starting
        // level or a hose hit. Otherwise the plant dries at a tenth of the wetting rate.
        if (heightDifference > 0 && (_waterTank.waterLevel > _waterTank.startingWaterLevel || isImpactingPlant))
        {
            WetPlant();
            // The tint climbs ten times faster, 2 instead of 0.2 per second, while the water is
            // above the current tint level.
            moveTo = heightDifference > _tintLevel ? 2f : .2f;
        }
        else
        {
            WetPlant(-.1f);
            moveTo = .2f;
        }

        // For example, water 1 unit above the base targets a tint level of 1.1; water below the
        // base targets 0.
        _tintLevel = Mathf.MoveTowards(_tintLevel, Mathf.Max(0, heightDifference) * 1.1f,   Time.deltaTime * moveTo);

        // The sentinel check makes this fire once, so the Wet effect is added a single time.
        if (wetFactor >= 1 && _wetEffectStartTime == -1)
        {
            _wetEffectStartTime = Time.time;
            _character.nurtureEffects.Add(NurtureEffectType.Wet);
        }

        if (EvolutionProgress() >= 1)
        {
            _character.nurtureEffects.CheckForEvolution(NurtureEffectType.Wet);
        }

        if (_wetEffectStartTime > 0)
        {
            float time = Time.time - _wetEffectStartTime;
            // The scale factor is the one-shot change curve at the elapsed time plus the loop
            // curve at the loop clock.
            float newWetness = _wetEffectScaleChangeAnimationCurve.Evaluate(time) + _wetEffectScaleChangeLoopAnimationCurve.Evaluate(_wetLoopTime);
            // The loop clock advances only after the change curve has finished and while the hose
            // keeps hitting; it wraps at the loop duration.
            if (time > _wetEffectScaleChangeDuration && _hose.IsImpactingPlant())
            {
                _wetLoopTime += Time.deltaTime;

                if (_wetLoopTime > _wetEffectScaleChangeLoopDuration)
                {
                    _wetLoopTime %= _wetEffectScaleChangeLoopDuration;
                }
            }

            // This is a static field on NurtureEffects, so the value is shared rather than stored
            // per character.
            NurtureEffects.factor = newWetness;
        }
        #endregion
    }

    public void WetPlant(float direction = 1)
    {
        // Moves wetness toward 1 by direction per second; a negative direction moves it away from
        // 1, and Max keeps it at 0 or above. For example, direction -0.1 dries 1.0 to 0 in 10 s.
        wetFactor = Mathf.Max(0f, Mathf.MoveTowards(wetFactor, 1, direction * Time.deltaTime));
    }
}
