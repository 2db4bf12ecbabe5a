/*
 * Runs a character's feeding behaviour as a state machine. Tick advances a shared state timer and
 * dispatches to the current state's tick, while SwitchState sets reactions, mouth locks and
 * counters on entry. The character follows and looks at the container held in the
 * NutritionController scene, and nutrients arrive through AteNutrient. Tasting and Reacting then
 * judge the last nutrient by the blueprint's likes and dislikes, while liked counts drive the Fast
 * nurture effect and evolution. LateTick animates the pot rotation from footsteps and the shelf
 * shake from container events; sceneController must be set before Setup subscribes to its
 * containers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterNutritionController : CharacterSceneController
{
    /// <summary>
    /// Idle waits for a held container or the Fast effect; Energised is entered only from Idle and
    /// leaves only for Eating.
    /// </summary>
    private enum CharacterState
    {
        Idle,
        Looking,
        Eating,
        Tasting,
        EvolutionBuildup,
        Evolving,
        Reacting,
        Energised
    }

    public NutritionController sceneController;

    private const float EATING_DELAY = 2f;
    /// <summary>
    /// Seconds since the last nutrient (AteNutrient resets the timer) after which Eating moves on
    /// to Tasting.
    /// </summary>
    private const float REACTION_DELAY = 1.5f;
    private const float MAX_LOOK_HEIGHT = 3f;
    /// <summary>
    /// Liked nutrients needed before a liked one can add the Fast effect; also the divisor for the
    /// anticipation ratio in LateTick.
    /// </summary>
    private const int REQUIRED_NUTRIENTS_FOR_NURTURE = 8;
    /// <summary>
    /// Mouthful count at which eating stops: Eating leaves above it, EvolutionBuildup at or above
    /// it.
    /// </summary>
    private const int MAX_NUTRIENTS_EATEN_AT_ONCE = 14;
    /// <summary>
    /// Compared with all nutrients eaten in EvolutionBuildupTick, but with liked ones in
    /// ReactToNutrient.
    /// </summary>
    private const int REQUIRED_NUTRIENTS_FOR_EVOLVE = 12;

    private CharacterState _curState;
    /// <summary>
    /// Seconds in the current state; reset by SwitchState and by every AteNutrient, so eating
    /// timeouts count from the last bite.
    /// </summary>
    private float _curStateTimer;
    private float _reactionCooldown;
    /// <summary>
    /// Current shelf shake force, set by AddShelfShake and eased toward 0 in LateTick.
    /// </summary>
    private float _curShelfShake;
    /// <summary>
    /// Ramp-in factor from 0 to 1, so a new shake fades in instead of jumping.
    /// </summary>
    private float _shelfShakeLerp;
    private List<MouthReceiver> _mouths = new List<MouthReceiver>();

    private int _numNutrientsEaten;
    private int _numLikedNutrientsEaten;
    /// <summary>
    /// Nutrients in the current mouthful; reset to 0 on entering Idle or Tasting.
    /// </summary>
    private int _numNutrientsInMouth;
    private bool _isWaitingForEating;
    private bool _isWaitingForReaction;
    private bool _isLookingAtContainer;
    private bool _pendingPowerup;
    /// <summary>
    /// The last nutrient eaten; only this one is judged when tasting ends.
    /// </summary>
    private NutrientType _nutrientWaitingForReaction;

    private Vector3 _targetLookPosition;
    /// <summary>
    /// Last target FollowTarget committed to; starts at the origin.
    /// </summary>
    private Vector3 _savedTarget = Vector3.zero;
    private Quaternion _targetPotRotation;

    private Vector3 ENERGISED_LOOKTARGET_LEFT = new Vector3(-4, 4, 0);

    private Vector3 ENERGISED_LOOKTARGET_RIGHT = new Vector3(4, 4, 0);


    /// <summary>
    /// Each receiver is locked, unlocked and told to stop chewing as part of the group; a receiver
    /// added twice gets those calls twice.
    /// </summary>
    public void RegisterMouthReceiver(MouthReceiver receiver)
    {
        _mouths.Add(receiver);
    }

    /// <summary>
    /// Runs after the base Setup has stored _character; nothing here removes either subscription.
    /// </summary>
    protected override void Setup()
    {
        _character.OnStep += OnCharacterFootstep;

        // Register on each fridge shelf for shake calculation
        for (int i = 0; i < sceneController.containers.Length; i++)
        {
            sceneController.containers[i].OnShake += AddShelfShake;
        }
    }

    /// <summary>
    /// Tilts the pot by character x and footstep weight: shelfTr = x / 2 · weight, mapped from
    /// −4..4 onto 2..−2 degrees. Example: x 4 and weight 1 give 2, three quarters along, so −1
    /// degree. LateTick eases the pot toward this rotation.
    /// </summary>
    private void OnCharacterFootstep(Vector3 position, float weight)
    {
        float charPos = _character.transform.position.x;
        float shelfTr = charPos / 2 * weight;

        float shelfRotation = Mathf.Lerp(2f, -2f, Mathf.InverseLerp(-4f, 4f, shelfTr));
        _targetPotRotation = Quaternion.Euler(0, 0, shelfRotation);
    }

    /// <summary>
    /// A new shake replaces any current one rather than adding to it, and restarts the ramp-in.
    /// </summary>
    public void AddShelfShake(float force)
    {
        _curShelfShake = force;
        _shelfShakeLerp = 0f;
    }

    /// <summary>
    /// Entering any state other than Looking clears the look target; passing resetTimer as false
    /// keeps the state timer running across the switch.
    /// </summary>
    private void SwitchState(CharacterState newState, bool resetTimer = true)
    {
        CharacterState oldState = _curState;
        _curState = newState;

        if (resetTimer)
        {
            _curStateTimer = 0;
        }

        if (_curState != CharacterState.Looking)
        {
            _character.characterReactor.LookAt(Vector3.zero, 0, 0, -1);
        }

        switch (_curState)
        {
            case CharacterState.Idle:
                // Idle releases the mouths, stops chewing and empties the mouthful.
                LockAllMouths(false);
                StopChewing();
                _numNutrientsInMouth = 0;
                break;
            case CharacterState.Looking:
                _character.characterReactor.StopReaction();

                // The anticipation voice plays only when coming from Idle and no voice is already
                // playing.
                if (oldState == CharacterState.Idle && !_character.characterVoice.IsPlaying())
                {
                    _character.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.anticipation);
                }
                
                break;
            case CharacterState.Eating:
                _character.characterReactor.React(ReactionEnum.Eat);
                break;
            case CharacterState.Tasting:
                // Tasting locks the mouths and empties the mouthful count, while
                // _nutrientWaitingForReaction keeps the last type for TastingTick.
                LockAllMouths(true);
                foreach (var mouth in _mouths)
                {
                    mouth.AnimateTaste();
                }
                _character.characterReactor.React(ReactionEnum.Taste);
                _numNutrientsInMouth = 0;
                break;
            case CharacterState.EvolutionBuildup:
                _character.characterReactor.React(ReactionEnum.EvolutionBuildup);
                break;
            case CharacterState.Evolving:
                StopChewing();
                break;
            case CharacterState.Reacting:
                StopChewing();
                break;
            case CharacterState.Energised:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void IdleTick()
    {
        // check if energising, if so, go to energised state
        // check if container pulled out of shelf, go to eating state
        ShakeableContainer heldContainer = sceneController.GetHeldContainer();
        
        // Fast takes priority, so an energised character ignores a held container here.
        if (_character.nurtureEffects.HasNurtureEffect(NurtureEffectType.Fast))
        {
            SwitchState(CharacterState.Energised);
        }
        else if (heldContainer)
        {
            SwitchState(CharacterState.Looking);
        }
    }

    private void LookingTick()
    {
        // check if container's lifted, if not, go to idle state
        // check if full eaten enough, go to tasting state
        // check if container mouthing distance, go to eating state

        ShakeableContainer heldContainer = sceneController.GetHeldContainer();

        // Anything already in the mouth sends the character to Eating before the container is
        // checked.
        if (_numNutrientsInMouth > 0)
        {
            SwitchState(CharacterState.Eating);
            return;
        }
        else if (!heldContainer)
        {
            SwitchState(CharacterState.Idle);
            return;
        }
        else if (_curStateTimer > 0.3f)
        {
            FollowTarget(heldContainer.transform.position);
        }

        Vector3 containerPos = heldContainer.transform.position;
        // Eating
        if (Mathf.Abs(containerPos.x - _character.transform.position.x) < 1f && _curStateTimer > 0.2f)
        {
            SwitchState(CharacterState.Eating);
            return;
        }

        // Looking
        containerPos = heldContainer.transform.position;
        // Gaze height is clamped to 0..3 and the look target is eased at a rate of 2 per second;
        // the look weight ramps from 0 at entry to 1 after 0.5 s.
        containerPos.y = Mathf.Clamp(containerPos.y, 0, MAX_LOOK_HEIGHT);
        _targetLookPosition = Vector3.Lerp(_targetLookPosition, containerPos, Time.deltaTime * 2f);
        _character.characterReactor.LookAt(_targetLookPosition + Vector3.forward, 0,
            1f * Mathf.InverseLerp(0, 0.5f, _curStateTimer), -1);
    }

    private void EnergisedTick()
    {
        if (_numNutrientsInMouth > 0)
        {
            SwitchState(CharacterState.Eating);
            return;
        }

        Vector3 targetLookInEnergyState = ENERGISED_LOOKTARGET_LEFT;

        // Alternates sides every 1.1 s: at timer 1.5, 1.5 % 2.2 is 1.5, so the target is right; at
        // 2.5 it is 0.3, so left. FollowTarget then walks toward x −3.5 or 4.5.
        if (_curStateTimer % 2.2f > 1.1f)
        {
            targetLookInEnergyState = ENERGISED_LOOKTARGET_RIGHT;
        }

        FollowTarget(targetLookInEnergyState);
    }

    private void EatingTick()
    {
        //check if container gone too far, if so go to looking state (i.e. go back to container)
        //check if nutrient(s) has been eaten long enough, if so go to tasting state
        
        ShakeableContainer heldContainer = sceneController.GetHeldContainer();

        // A held container, more than 2 nutrients in the mouth and a pending Fast evolution lead
        // to the buildup state.
        if (heldContainer && _numNutrientsInMouth > 2 && EvolvesFrom(_nutrientWaitingForReaction))
        {
            SwitchState(CharacterState.EvolutionBuildup);
        }
        else if ((!heldContainer && _numNutrientsInMouth > 0) ||
                 (_curStateTimer > REACTION_DELAY && _numNutrientsInMouth > 0) ||
                 _numNutrientsInMouth > MAX_NUTRIENTS_EATEN_AT_ONCE)
        {
            SwitchState(CharacterState.Tasting);
        }
        else if (!heldContainer)
        {
            SwitchState(CharacterState.Looking);
        }
        else if (_numNutrientsInMouth == 0)
        {
            // With an empty mouth, the character goes back to Looking once the container is more
            // than 2.5 away in x, after 0.3 s.
            Vector3 containerPos = heldContainer.transform.position;
            if (Mathf.Abs(containerPos.x - _character.transform.position.x) > 2.5f && _curStateTimer > 0.3f)
            {
                SwitchState(CharacterState.Looking);
            }
        }
    }

    private void TastingTick()
    {
        float timeToShowTasting = 1f;

        // Reacts after 1 s of tasting; until then the eating voice replays whenever no voice is
        // playing, and the character is held in place.
        if (_curStateTimer > timeToShowTasting)
        {
            ReactToNutrient(_nutrientWaitingForReaction);
            
            // get state result from reaction
            SwitchState(CharacterState.Reacting);
            return;
        }
        else
        {
            if (!_character.characterVoice.IsPlaying())
                _character.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.eating);
        }

        StandStill();
    }

    private void EvolutionBuildupTick()
    {
        ShakeableContainer heldContainer = sceneController.GetHeldContainer();
        
        // && binds tighter than ||, so the state ends when the container is gone, when the mouth
        // holds 14 or more, or after 2 s with anything in it.
        if (!heldContainer || _numNutrientsInMouth >= MAX_NUTRIENTS_EATEN_AT_ONCE || 
            _curStateTimer > 2 && _numNutrientsInMouth > 0)
        {
            // Evolving needs 12 nutrients eaten in total, of any type; fewer fall back to Tasting.
            if (_numNutrientsEaten >= REQUIRED_NUTRIENTS_FOR_EVOLVE)
            {
                SwitchState(CharacterState.Evolving);
                _character.nurtureEffects.CheckForEvolution(NurtureEffectType.Fast);
            }
            else
            {
                SwitchState(CharacterState.Tasting);
            }
        }

        StandStill();
    }

    private void EvolvingTick()
    {
        // Stays in Evolving until EvolutionManager stops waiting for the seed to spawn.
        if (!SingleBehaviour<EvolutionManager>.Instance.IsWaitingForSeedSpawn())
        {
            SwitchState(CharacterState.Idle);
        }
    }

    private void ReactingTick()
    {
        // Gives the reaction 3 s before returning to Idle.
        if (_curStateTimer > 3)
        {
            SwitchState(CharacterState.Idle);
        }
    }

    public override void Tick()
    {
        // The timer advances before dispatch, so a state's first tick already sees one frame's
        // deltaTime.
        _curStateTimer += Time.deltaTime;

        switch (_curState)
        {
            case CharacterState.Idle:
                IdleTick();
                break;
            case CharacterState.Looking:
                LookingTick();
                break;
            case CharacterState.Eating:
                EatingTick();
                break;
            case CharacterState.Tasting:
                TastingTick();
                break;
            case CharacterState.EvolutionBuildup:
                EvolutionBuildupTick();
                break;
            case CharacterState.Evolving:
                EvolvingTick();
                break;
            case CharacterState.Reacting:
                ReactingTick();
                break;
            case CharacterState.Energised:
                EnergisedTick();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void StandStill()
    {
        // Holds the character in place by targeting its own position each frame.
        TouchLocomotion locomotion = (TouchLocomotion)_character.locomotion;
        locomotion.SetTarget(_character.transform.position, Vector3.forward, true);
    }

    private void FollowTarget(Vector3 target)
    {
        // Make character walk to container
        // Only let character follow container it in reachable plane 
        // (only follow position on x, clamp y, set z to 0)
        target.y = _character.transform.position.y;
        target.z = 0;

        // offset by 0.5 meter to the right to simulate arm reach
        target.x += 0.5f;

        // deadlock it for a tiny bit, to prevent seizures
        if (Mathf.Abs(target.x - _savedTarget.x) < 1f)
        {
            // Example: a saved x of 2.5 and a new x of 3.2 keep 2.5; a new x of 3.6 is saved and
            // used. The whole saved vector is reused, not only its x.
            target = _savedTarget;
        }
        else
        {
            _savedTarget = target;
        }

        TouchLocomotion locomotion = (TouchLocomotion)_character.locomotion;
        locomotion.SetTarget(target, Vector3.forward);
    }

    public override void LateTick()
    {
        // The anticipation ratio is liked nutrients over 8, so 4 liked give 0.5; it is not
        // clamped, and 12 liked give 1.5.
        _character.nurtureEffects
            .CheckForEvolutionAnticipation(NurtureEffectType.Fast, _numLikedNutrientsEaten / (float)REQUIRED_NUTRIENTS_FOR_NURTURE);
        
        // Update rotation of pot light to follow character's movements
        sceneController.potTransform.rotation = Quaternion.Slerp(sceneController.potTransform.rotation,
            _targetPotRotation, Time.deltaTime * 2f);

        // Update the fridge shelf shake
        _shelfShakeLerp = Mathf.Lerp(_shelfShakeLerp, 1, Time.smoothDeltaTime * 30f);
        // Both values ease every frame: the ramp-in rises toward 1 quickly and the force decays
        // toward 0 more slowly.
        _curShelfShake = Mathf.Lerp(_curShelfShake, 0, Time.smoothDeltaTime * 12f);

        // Perlin noise at time·17 is mapped to about −1..1 for the x and z offsets, −2..2 degrees
        // for the x and y angles and −15..5 for z, with the angles then doubled. Everything scales
        // by shake force and ramp, so at rest the shelf has zero offset and angles.
        float sample = Time.time * 17f;
        sceneController.shelfTransform.localPosition =
            new Vector3(
                -1f + Mathf.PerlinNoise(sample, sample - 0.2f) * 2f,
                0f,
                -1f + Mathf.PerlinNoise(sample + 0.2f, sample + 0.4f) * 2f
            ) * _curShelfShake * _shelfShakeLerp;

        sceneController.shelfTransform.localEulerAngles = new Vector3(
            -2f + Mathf.PerlinNoise(sample, sample - 0.1f) * 4f,
            -2f + Mathf.PerlinNoise(sample + 0.1f, sample + 0.3f) * 4f,
            -15f + Mathf.PerlinNoise(sample + 0.5f, sample + 0.7f) * 20f
        ) * 2f * _curShelfShake * _shelfShakeLerp;
    }

    private void LockAllMouths(bool lockOn)
    {
        for (int i = 0; i < _mouths.Count; i++)
        {
            _mouths[i].SetLock(lockOn);
        }
    }

    /// <summary>
    /// Called for each nutrient eaten: counts it, remembers it as the one to judge, and restarts
    /// the state timer.
    /// </summary>
    public void AteNutrient(NutrientType type)
    {
        if (Likes(type))
        {
            _numLikedNutrientsEaten++;
        }

        _curStateTimer = 0;
        _nutrientWaitingForReaction = type;
        _numNutrientsInMouth++;
        _numNutrientsEaten++;
    }

    public bool WillEvolve(NutrientType type)
    {
        // Requires a liked type, at least 8 liked nutrients eaten and a pending Fast evolution.
        return Likes(type) && _numLikedNutrientsEaten >= REQUIRED_NUTRIENTS_FOR_NURTURE &&
               _character.nurtureEffects.WillEvolve(NurtureEffectType.Fast);
    }
    
    public bool EvolvesFrom(NutrientType type)
    {
        return _character.nurtureEffects.WillEvolve(NurtureEffectType.Fast);
    }

    public void StopChewing()
    {
        for (int i = 0; i < _mouths.Count; i++)
        {
            _mouths[i].StopChewing();
        }
    }

    /// <summary>
    /// Without an animator nothing happens. For a liked type, once 8 liked are eaten the Fast
    /// effect is added with its trigger, unless a Fast evolution is already pending or Fast is the
    /// saved type; at 12 liked it also checks for evolution. Yummy plays unless the trigger did. A
    /// disliked type plays Puke, and a type that is neither stops the current reaction.
    /// </summary>
    public void ReactToNutrient(NutrientType type)
    {
        if (!_character.characterAnimator)
        {
            return;
        }

        bool hasReacted = false;

        if (Likes(type))
        {
            if (_numLikedNutrientsEaten >= REQUIRED_NUTRIENTS_FOR_NURTURE)
            {
                if (!_character.nurtureEffects.WillEvolve(NurtureEffectType.Fast) && NurtureEffects.SavedType != NurtureEffectType.Fast)
                {
                    _character.nurtureEffects.PlayTrigger();
                    _character.nurtureEffects.Add(NurtureEffectType.Fast);
                    
                    hasReacted = true;
                }

                if (_numLikedNutrientsEaten >= REQUIRED_NUTRIENTS_FOR_EVOLVE)
                {
                    _character.nurtureEffects.CheckForEvolution(NurtureEffectType.Fast);
                }
            }

            if (!hasReacted)
            {
                _character.characterReactor.React(ReactionEnum.Yummy);
            }

            return;
        }

        if (Dislikes(type))
        {
            _character.characterReactor.React(ReactionEnum.Puke);
            return;
        }

        _character.characterReactor.StopReaction();
    }

    /// <summary>
    /// A type can be neither liked nor disliked, and ReactToNutrient treats that as neutral.
    /// </summary>
    public bool Likes(NutrientType type)
    {
        return _character.blueprint.LikesNutrient(type);
    }

    public bool Dislikes(NutrientType type)
    {
        return _character.blueprint.DislikesNutrient(type);
    }
}
