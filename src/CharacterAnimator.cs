/*
 * Drives a character's Animator components from gameplay requests and blends the animated pose
 * with procedural and look-at motion. Every Animate method, and Play, goes through QueueNextID. It
 * either starts a state at once through AnimateID, or fires the interrupt trigger and holds the
 * request in _nextAnimID. Each frame, LateUpdate polls the first animator to launch held requests,
 * notice finished clips, follow the animator's own transitions and run the fade-out. It also ramps
 * _animationWeight between 0 and 1 and passes it, with the mask weights, to the TransformWeight
 * lists. Setup must run first: until _animators is assigned, LateUpdate and SetMaskType return
 * early.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimator : CharacterSubcomponent
{
    /// <summary>
    /// Static, so shared by every instance. When set, AnimateSeedSpawn always picks the fart state,
    /// and it wins over alwaysSpit.
    /// </summary>
    public static bool alwaysFart;
    public static bool alwaysSpit;
    public AnimatorMetadata animatorMetadata;
    /// <summary>
    /// State queries read only index 0, while play, crossfade, enable, speed and personality
    /// commands go to every animator.
    /// </summary>
    private Animator[] _animators;
    private CharacterProceduralLegs _legs;
    /// <summary>
    /// Static, so the variant counter is shared across characters. Each Setup whose first animator
    /// has the current variant takes it and advances the counter. Successive characters therefore
    /// cycle Jump, JumpB, JumpC and wrap back to 0.
    /// </summary>
    private static int _jumpID = 0;
    private static int _jumpAnimCount = 3; // Jump -> JumpC
    private static int _idleID = 0;
    private static int _idleAnimCount = 3; // Idle -> IdleC
    /// <summary>
    /// Hash of the state last started by AnimateID. It stays nonzero until the first animator
    /// reports that state, and while it does, LateUpdate skips its end-of-clip and state-follow
    /// checks.
    /// </summary>
    private int _crossFadeID = 0;

    private static int _stationDislikeAnimID = Animator.StringToHash("StationDislikeStart");
    private static int _stationLikeAnimID = Animator.StringToHash("StationLikeStart");
    /// <summary>
    /// Target of a fade-out. AnimateID never plays this hash when it is requested directly;
    /// reaching it during a fade starts the weight fade to zero and then StopAnimation.
    /// </summary>
    private static int _stopAnimatorOnReachAnimID = Animator.StringToHash("IdleNeutralLoop");
    /// <summary>
    /// AnimateID replaces this request with the neutral loop state before playing, so it must exist
    /// in layer 0 only to pass the QueueNextID check.
    /// </summary>
    private static int _idleLoopAnimID = Animator.StringToHash("TransitionToIdleLoop");

    private static int _evolutionBuildupAnimID = Animator.StringToHash("EvolutionBuildupStart");
    private static int _eatAnimID = Animator.StringToHash("EatLoop");
    private static int _tasteAnimID = Animator.StringToHash("TasteLoop");
    private static int _evolutionSpitID = Animator.StringToHash("EvolutionSpit");
    private static int _evolutionFartID = Animator.StringToHash("EvolutionFart");
    private static int _jumpBuildupAnimID = Animator.StringToHash("JumpBuildup");

    private static int _tapAnimID = Animator.StringToHash("Tap");
    private static int _helloAnimID = Animator.StringToHash("Hello");
    private static int _lookLeftAnimID = Animator.StringToHash("ReactionLookLeft");
    private static int _lookRightAnimID = Animator.StringToHash("ReactionLookRight");
    private static int _surprisedAnimID = Animator.StringToHash("ReactionSurprised");
    private static int _pukeAnimID = Animator.StringToHash("ReactionPuke");
    private static int _hateAnimID = Animator.StringToHash("ReactionHate");
    private static int _yummyAnimID = Animator.StringToHash("ReactionYummy");
    /// <summary>
    /// Asks the animator to leave the current state early; QueueNextID sets it when a request
    /// cannot start at once.
    /// </summary>
    private static int _interruptTriggerID = Animator.StringToHash("interrupt");
    private static int _personalityID = Animator.StringToHash("personality");

    /// <summary>
    /// Set by AnimateID and cleared only by StopAnimation.
    /// </summary>
    private bool _animating = false;
    /// <summary>
    /// Last frame's weight, compared with the new one to detect entering, leaving or crossing a
    /// transition.
    /// </summary>
    private float _prevAnimationWeight = 0.0f;
    /// <summary>
    /// 0 means fully procedural and 1 fully animated. LateUpdate raises it toward 1 at
    /// 1/_transitionDuration per second while animating.
    /// </summary>
    private float _animationWeight = 0.0f;
    public float animationWeight
    {
        get
        {
            return _animationWeight;
        }
    }
    /// <summary>
    /// Weight captured when a fade-out starts; the fade lerps from it to zero.
    /// </summary>
    private float _animationWeightTransitionStart = 0f;
    /// <summary>
    /// Transforms driven by the inverse weight (1 - _animationWeight). Setup adds the body outside
    /// chart scenes, and AddAnimationWeightedTransform adds more.
    /// </summary>
    private List<TransformWeight> _transformWeights = new List<TransformWeight>();
    /// <summary>
    /// Used for crossfades, for weight ramps and for how early a queued state starts before the
    /// current clip ends; chart scenes shorten it to 0.1.
    /// </summary>
    private float _transitionDuration = 0.3f;
    /// <summary>
    /// Set to 1 on the frame animation weight drops to zero. It then decays at 10 per second, so
    /// look-at takes back control over about 0.1 s.
    /// </summary>
    private float _animationTolookAtWeight = 0;

    /// <summary>
    /// Metadata of the state believed current. It is null after StopAnimation and is read only
    /// while _animating is true.
    /// </summary>
    private AnimatorStateMetadata _currentStateMetadata;
    /// <summary>
    /// Hash of a request waiting for the current state to end; 0 means nothing is queued.
    /// </summary>
    private int _nextAnimID = 0;
    /// <summary>
    /// True after the interrupt trigger fires. LateUpdate then waits for the animator to leave the
    /// current state before starting the queued one.
    /// </summary>
    private bool _waitingForEndAnimation = false;
    private int _fadingOutAnimationGroupID = 0;

    /// <summary>
    /// Defaults that Setup replaces with a B or C variant when the first animator has that state.
    /// </summary>
    private int _jumpAnimID = Animator.StringToHash("Jump");
    private int _idleAnimID = Animator.StringToHash("Idle");
    /// <summary>
    /// Idle breakers left before one is a Hello. Starting at 1 makes the very first breaker a
    /// Hello.
    /// </summary>
    private int _idleBreakerUntilHelloAsIdleBreaker = 1;

    private List<TransformWeight> _animatedTransformWeights;
    private List<TransformWeight> _jiggleBoneTransformWeights;
    private List<TransformWeight> _lookAtTransformWeights;

    // Animation masking
    private MaskWeightContainer[] _maskWeights;
    private CharacterMaskType _maskType;

    /// <summary>
    /// Applied to every animator in Setup, so a value set through SetAnimationSpeedFactor before
    /// Setup still takes effect.
    /// </summary>
    public float animationSpeedBoost = 1.0f;

    /// <summary>
    /// True while the latest request is the neutral loop; queuing anything else clears it.
    /// </summary>
    bool _doingFadeOut = false;
    /// <summary>
    /// Seconds since the fade reached the neutral loop. -1 marks a finished fade, so the next one
    /// restarts the clock and recaptures the weight.
    /// </summary>
    float _doingFadeOutTime = 0.0f;


    public override void Setup()
    {
        _animators = character.GetComponentsInChildren<Animator>();

        Animator firstAnimator = null;
        if (_animators == null)
        {
            _animators = new Animator[0];
        }
        else
        {
            firstAnimator = _animators[0];
        }

        // Personality is written to every animator before any state is played.
        SetPersonality(character.GetPersonality());

        // Chart scenes get faster transitions and, further down, no inverse-weighted body
        // transform.
        if (GameManager.Instance.currentSceneController is ChartController)
        {
            _transitionDuration = 0.1f;
        }

        // Start, loop and end states of a group share the hash of the start name as their group
        // ID. QueueNextID compares that ID with the requested hash, so asking for StationLikeStart
        // while any of the three plays is ignored.
        if (firstAnimator != null)
        {
            if(firstAnimator.HasState(0, _stationLikeAnimID))
            {
                SetAnimationGroup("StationLikeStart", "StationLikeLoop", "StationLikeEnd");
            }
            if(firstAnimator.HasState(0, _stationDislikeAnimID))
            {
                SetAnimationGroup("StationDislikeStart", "StationDislikeLoop", "StationDislikeEnd");
            }
            SetAnimationVariations(firstAnimator);
        }

        // Animated transforms inside the body mask are tagged BodyOnly, so their weight follows
        // the BodyOnly mask container; the others follow plain animation weight.
        MaskInfo mask = MaskInfo.BodyMask();
        List<Transform> allTransforms = character.transform.FindAllMatchingRecursively("_anim", false);
        _animatedTransformWeights = new List<TransformWeight>();
        for (int i = 0; i < allTransforms.Count; i++)
        {
            if (MaskInfo.TransformInMask(mask, allTransforms[i]))
            {
                _animatedTransformWeights.Add(new TransformWeight(allTransforms[i], CharacterMaskType.BodyOnly));
            }
            else
            {
                _animatedTransformWeights.Add(new TransformWeight(allTransforms[i]));
            }
        }

        _lookAtTransformWeights = new List<TransformWeight>();
        foreach(LookAtTransform lookAtTransform in character.lookAt.lookAtTransforms)
        {
            _lookAtTransformWeights.Add(new TransformWeight(lookAtTransform.transform));
        }

        CharacterBody body = character.GetComponent<CharacterBody>();
        Transform bodyTransform = body != null && body.transform != null ? body.transform : null;
        // Capacity reserves a slot per jiggle bone plus one for the body.
        _jiggleBoneTransformWeights = new List<TransformWeight>(character.jiggleBones.Length + (bodyTransform != null ? 1 : 0));

        if (!(GameManager.Instance.currentSceneController is ChartController) && bodyTransform != null)
        {
            _transformWeights.Add(new TransformWeight(bodyTransform, CharacterMaskType.BodyOnly));
        }

        // Starts at index 1, so the first jiggle bone gets no weight entry.
        for (int i = 1; i < character.jiggleBones.Length; i++)
        {
            if (MaskInfo.TransformInMask(mask, character.jiggleBones[i].transform))
            {
                _jiggleBoneTransformWeights.Add(new TransformWeight(character.jiggleBones[i].transform, CharacterMaskType.BodyOnly));
            }
            else
            {
                _jiggleBoneTransformWeights.Add(new TransformWeight(character.jiggleBones[i].transform));
            }
        }

        // The only mask container. LateUpdate eases its currentWeight toward targetWeight and
        // writes it into the "FullBodyBlend" animator float.
        _maskWeights = new MaskWeightContainer[]
        {
            new MaskWeightContainer
            {
                type = CharacterMaskType.BodyOnly,
                animatorParameterName = "FullBodyBlend"
            }
        };

        // The speed boost is applied here; later changes through SetAnimationSpeedFactor set it
        // again.
        for (int i = 0; i < _animators.Length; i++)
        {
            Animator animator = _animators[i];
            animator.speed = animationSpeedBoost;
        }
    }

    private void SetPersonality(PersonalityType personalityType)
    {
        for (int i = 0; i < _animators.Length; i++)
        {
            Animator animator = _animators[i];
            animator.SetFloat(_personalityID, personalityType.AnimatorValue());
        }
    }

    /// <summary>
    /// Picks this character's Jump and Idle variants from the shared counters. For example, with
    /// _idleID 1 it checks "IdleB"; if present, it uses that state and sets the counter to 2. If
    /// absent, the default stays and the counter is not advanced.
    /// </summary>
    private void SetAnimationVariations(Animator animator)
    {
        string jumpAnimationName = "Jump" + IDToSuffix(_jumpID);
        int tempAnimID = Animator.StringToHash(jumpAnimationName);
        if (animator.HasState(0, tempAnimID))
        {
            _jumpID = (_jumpID + 1) % _jumpAnimCount;
            _jumpAnimID = tempAnimID;
        }

        string idleAnimationName = "Idle" + IDToSuffix(_idleID);
        tempAnimID = Animator.StringToHash(idleAnimationName);
        if (animator.HasState(0, tempAnimID))
        {
            _idleID = (_idleID + 1) % _idleAnimCount;
            _idleAnimID = tempAnimID;
        }
    }

    /// <summary>
    /// 0 maps to no suffix, 1 to "B", and any other value to "C".
    /// </summary>
    private string IDToSuffix(int id)
    {
        if (id == 0)
        {
            return string.Empty;
        }

        if (id == 1)
        {
            return "B";
        }

        return "C";
    }
    /// <summary>
    /// The metadata lookups are keyed by state name here and by hash elsewhere, and all three
    /// states get the same group ID.
    /// </summary>
    private void SetAnimationGroup(string start, string loop, string end)
    {
        int hash = Animator.StringToHash(start);
        animatorMetadata.GetAnimatorStateMetadata(start).animGroupID = hash;
        animatorMetadata.GetAnimatorStateMetadata(loop).animGroupID = hash;
        animatorMetadata.GetAnimatorStateMetadata(end).animGroupID = hash;
    }

    /// <summary>
    /// Stores the factor so Setup re-applies it. The null check lets this run before Setup without
    /// touching animators.
    /// </summary>
    public void SetAnimationSpeedFactor(float speed)
    {
        animationSpeedBoost = speed;
        if (_animators != null)
        {
            for (int i = 0; i < _animators.Length; i++)
            {
                _animators[i].speed = speed;
            }
        }
    }

    /// <summary>
    /// Counts both the chosen idle variant and the neutral loop as idling, judged from the first
    /// animator only.
    /// </summary>
    public bool IsIdling()
    {
        int currentShortnameHash = _animators[0].GetCurrentAnimatorStateInfo(0).shortNameHash;
        return currentShortnameHash == _idleAnimID || currentShortnameHash == _stopAnimatorOnReachAnimID;
    }

    public bool IsLoopingIdle()
    {
        return _animators[0].GetCurrentAnimatorStateInfo(0).shortNameHash == _stopAnimatorOnReachAnimID;
    }

    public void AnimateIdleLoop()
    {
        QueueNextID(_idleLoopAnimID);
    }

    /// <summary>
    /// With the counter at 1 it drops to 0 and plays Hello. Hello resets it to a random 4 to 7, so
    /// a Hello replaces one in every 4 to 7 breakers.
    /// </summary>
    public void AnimateIdleBreaker()
    {
        _idleBreakerUntilHelloAsIdleBreaker--;
        if (_idleBreakerUntilHelloAsIdleBreaker == 0)
        {
            AnimateHello();
        }
        else
        {
            AnimateIdle();
        }
    }


    public override void Tick()
    {
    }


    /// <summary>
    /// LateUpdate runs after the animators have posed the bones this frame, so the weights applied
    /// here blend over the animated pose.
    /// </summary>
    private void LateUpdate()
    {
        if (_animators == null)
        {
            // Animation states not initialized yet, don't do anything
            return;
        }

        _prevAnimationWeight = _animationWeight;

        // Two MoveTowards stages, each at 1/_transitionDuration per second: the container weight
        // moves to its target, and the animator float moves to the container weight. At 0.3 s and
        // a 0.016 s frame, each step is about 0.053. MaskWeightContainer is a class, so writing
        // through the local changes the array entry.
        for (int i = 0; i < _maskWeights.Length; i++)
        {
            MaskWeightContainer maskWeightContainer = _maskWeights[i];
            maskWeightContainer.currentWeight = Mathf.MoveTowards(maskWeightContainer.currentWeight, maskWeightContainer.targetWeight, Time.deltaTime / _transitionDuration);
            _animators[0].SetFloat(maskWeightContainer.animatorParameterName, Mathf.MoveTowards(_animators[0].GetFloat(maskWeightContainer.animatorParameterName), maskWeightContainer.currentWeight, Time.deltaTime / _transitionDuration));
        }

        if (_animating)
        {
            AnimatorStateInfo stateInfo = _animators[0].GetCurrentAnimatorStateInfo(0);
            _animationWeight = Mathf.MoveTowards(_animationWeight, 1.0f, Time.deltaTime / _transitionDuration);

            if (stateInfo.shortNameHash == 0)
            {
                Debug.LogError("WTF mate?");
            }
            // The animator now reports the state AnimateID started, so the crossfade wait is over.
            if (stateInfo.shortNameHash == _crossFadeID)
            {
                _crossFadeID = 0;
            }

            // Remaining seconds of the current clip. Length 2 at normalizedTime 0.9 leaves 0.2; a
            // loop past its end clamps to 0.
            float timeLeft = stateInfo.length * Mathf.Clamp01(1 - stateInfo.normalizedTime);

            if (_nextAnimID != 0)
            {
                // After an interrupt, the metadata is synced to whatever the animator moved to
                // before the queued state starts.
                if (_waitingForEndAnimation && stateInfo.shortNameHash != _currentStateMetadata.nameHash)
                {
                    UpdateCurrentState(stateInfo.shortNameHash);
                    _waitingForEndAnimation = false;
                    AnimateID(_nextAnimID);
                    _nextAnimID = 0;
                }
                else if (!_waitingForEndAnimation && timeLeft <= _transitionDuration)
                {
                    AnimateID(_nextAnimID);
                    _nextAnimID = 0;
                }
            }
            else if (timeLeft <= 0.0f && !stateInfo.loop && !_currentStateMetadata.hasAutoTransition && !IsCrossFading())
            {
                StopAnimation();
            }
            else if (stateInfo.shortNameHash != _currentStateMetadata.nameHash && !IsCrossFading())
            {
                UpdateCurrentState(stateInfo.shortNameHash);
            }

            // The fade waits until the first animator is in, or blending into, the neutral loop.
            // It then lerps the weight to zero over one transition duration, overriding the rise
            // toward 1 made earlier this frame.
            if (_doingFadeOut)
            {
                AnimatorStateInfo nextStateInfo = _animators[0].GetNextAnimatorStateInfo(0);

                bool movingToStopLoop = _animators[0].IsInTransition(0) && nextStateInfo.shortNameHash == _stopAnimatorOnReachAnimID;
                if (stateInfo.shortNameHash == _stopAnimatorOnReachAnimID || movingToStopLoop)
                {
                    if (_doingFadeOutTime < 0f)
                    {
                        _doingFadeOutTime = 0f;
                        _animationWeightTransitionStart = _animationWeight;
                    }

                    // Progress is taken before adding this frame's time, so the first frame keeps
                    // the start weight. From 1.0 with a 0.3 s duration, the weight is 0.5 after
                    // 0.15 s and exactly 0 once progress clamps to 1.
                    float progress = _doingFadeOutTime / _transitionDuration;
                    _doingFadeOutTime += Time.deltaTime;
                    _animationWeight = Mathf.Lerp(_animationWeightTransitionStart, 0.0f, Mathf.Clamp01(progress));
                    if (_animationWeight == 0.0f)
                    {
                        _doingFadeOutTime = -1f;
                        StopAnimation();
                    }
                }
            }
        }
        else
        {
            // When not animating, the weight is forced to zero.
            _animationWeight = 0.0f;
        }

        // Inverse-weighted transforms and the leg-length fix run only while some animation shows;
        // the leg fix runs only when no mask is active.
        if (_animationWeight > 0.0f)
        {
            for (int i = 0; i < _transformWeights.Count; i++)
            {
                _transformWeights[i].Update(1.0f - _animationWeight, _maskWeights);
            }

            if (_maskType == CharacterMaskType.Off)
            {
                character.legs.FixAnimatedLegLength(_animationWeight);
            }
        }

        // First frame fully out of animation: look-at resumes from its original values and a short
        // blend-in starts.
        if (_animationWeight == 0.0f && _prevAnimationWeight > 0.0f)
        {
            _animationTolookAtWeight = 1.0f;

            for (int i = 0; i < _lookAtTransformWeights.Count; i++)
            {
                TransformWeight transformWeight = _lookAtTransformWeights[i];
                // We are coming straight out of animation, so just let the lookAt system
                // override the animated weights.
                transformWeight.TurnPrevToOriginal();
            }
        }

        // True while crossing between states. Prev 0.5 to now 0.55 counts, and so does prev 0 to
        // now 0.1; prev 1 to now 1 or prev 0 to now 0 does not.
        if ((_prevAnimationWeight > 0.0f && _animationWeight < 1.0f) || (_prevAnimationWeight == 0.0f && _animationWeight > 0.0f))
        {
            // Transitioning
            if (_animationTolookAtWeight != 0.0f && _animationTolookAtWeight != 1.0f)
            {
                for (int i = 0; i < _lookAtTransformWeights.Count; i++)
                {
                    TransformWeight transformWeight = _lookAtTransformWeights[i];
                    transformWeight.TurnPrevToOriginal();
                }
                _animationTolookAtWeight = 0.0f;
            }

            // While in "transition", we want lookAt prevWeights to be originals, 
            // and thus make the transformWeights original, so while they
            // cross fade between animated weights, they are recorded with the original weights moving. 
            for (int i = 0; i < _animatedTransformWeights.Count; i++)
            {
                _animatedTransformWeights[i].Update(_animationWeight, _maskWeights);
            }

            for (int i = 0; i < _lookAtTransformWeights.Count; i++)
            {
                TransformWeight transformWeight = _lookAtTransformWeights[i];
                transformWeight.Update(_animationWeight, _maskWeights);
            }
        }
        else if (_animationWeight == 0.0f || _animationWeight == 1.0f)
        {
            // Fully animated or fully lookat, take care of the last 100% lookAt blending
            float animationToLookAtWeight = _animationTolookAtWeight;
            // Weight fed to look-at goes from 0 to 1 as the blend value decays. At 10 per second,
            // a start of 1 takes about 0.1 s.
            if (animationToLookAtWeight > 0)
            {
                _animationTolookAtWeight = Mathf.MoveTowards(_animationTolookAtWeight, 0.0f, Time.deltaTime * 10);
                for (int i = 0; i < _lookAtTransformWeights.Count; i++)
                {
                    TransformWeight transformWeight = _lookAtTransformWeights[i];
                    transformWeight.Update(1.0f - _animationTolookAtWeight, _maskWeights);
                }
            }
            else
            {
                // With no blend pending, the current poses are recorded as originals for the next
                // transition.
                for (int i = 0; i < _lookAtTransformWeights.Count; i++)
                {
                    TransformWeight transformWeight = _lookAtTransformWeights[i];
                    transformWeight.UpdateOriginals();
                }
            }
        }
    }

    private bool IsCrossFading()
    {
        return _crossFadeID != 0;
    }

    public bool IsPlaying()
    {
        return _animating;
    }

    /// <summary>
    /// The transform receives the inverse of the animation weight, gated by the given mask type.
    /// </summary>
    public void AddAnimationWeightedTransform(Transform transform, CharacterMaskType maskType)
    {
        _transformWeights.Add(new TransformWeight(transform, maskType));
    }

    public void AddAnimationWeightedTransform(Transform transform)
    {
        _transformWeights.Add(new TransformWeight(transform));
    }
    public void UpdateAnimationWeightedTransform(Transform transform, Vector3 scale)
    {
    }

    /// <summary>
    /// The animators are disabled so they stop posing bones; AnimateID re-enables them on the next
    /// request.
    /// </summary>
    private void StopAnimation()
    {
        _nextAnimID = 0;
        _currentStateMetadata = null;
        _animating = false;
        _doingFadeOut = false;
        _animationWeight = 0.0f;
        if (_animators != null && _animators.Length > 0)
        {
            // Fade out uses many animations, so turn all off
            for (int i = 0; i < _animators.Length; i++)
            {
                _animators[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// A direct neutral-loop request, which comes from a fade-out, is not played here. The
    /// interrupt trigger and LateUpdate handle it.
    /// </summary>
    private void AnimateID(int animID)
    {
        if (animID == _stopAnimatorOnReachAnimID)
        {
            return;
        }

        for (int i = 0; i < _animators.Length; i++)
        {
            Animator animator = _animators[i];
            // IsLoopingIdle reads only the first animator, so every animator makes the same
            // choice.
            bool shouldDefaultBlend = IsLoopingIdle() && IsPlaying();
            if (animID == _idleAnimID && shouldDefaultBlend)
            {
                animator.CrossFadeInFixedTime(animID, _transitionDuration, 0);
            }
            else
            {
                // animID is reassigned inside the loop, so later animators, _crossFadeID and the
                // metadata all use the neutral loop hash.
                if (animID == _idleLoopAnimID)
                {
                    animID = _stopAnimatorOnReachAnimID;
                }

                // From a stopped state the animator jumps straight to the new state. Its weight
                // starts at 0 and ramps up in LateUpdate, so no crossfade is needed.
                if (!IsPlaying())
                {
                    animator.Play(animID);
                }
                else
                {
                    animator.CrossFadeInFixedTime(animID, _transitionDuration, 0);
                }
            }
            animator.enabled = true;
        }
        _animating = true;
        _crossFadeID = animID;
        UpdateCurrentState(animID);
    }

    private string IDToName(int id)
    {
        if (id == _eatAnimID)
        {
            return "eating";
        }
        else if (id == _yummyAnimID)
        {
            return "yummy";
        }
        else if (id == _idleAnimID)
        {
            return "idle";
        }
        else if (id == _idleLoopAnimID)
        {
            return "idle loop";
        }
        else
        {
            return id.ToString();
        }
    }

    /// <summary>
    /// A request is dropped before setup, when its hash equals the playing state's group ID, or
    /// when the first animator lacks the state in layer 0.
    /// </summary>
    private void QueueNextID(int animID)
    {
        if (_animators == null || (_animating && _currentStateMetadata.animGroupID == animID) || !_animators[0].HasState(0, animID))
        {
            return;
        }

        // Entering a fade-out restarts the fade clock and captures the current weight; a repeat
        // fade request keeps the running clock.
        bool DoingFadeOutPreStateChange = _doingFadeOut;
        _doingFadeOut = animID == _stopAnimatorOnReachAnimID;
        if (_doingFadeOut && !DoingFadeOutPreStateChange)
        {
            _doingFadeOutTime = 0f;
            _animationWeightTransitionStart = _animationWeight;
        }

        // The state starts at once when nothing plays, or when the current state has no interrupt
        // transition and nothing is queued. Otherwise the request waits for LateUpdate.
        if (!_animating || (!_currentStateMetadata.hasInterruptTransition && _nextAnimID == 0))
        {
            AnimateID(animID);
        }
        else
        {
            // The trigger fires only for the first queued request, or for a fade-out. Later
            // requests just replace the queued hash, so only the newest one plays.
            if (_nextAnimID == 0 || animID == _stopAnimatorOnReachAnimID) // Fade out always wants to interrupt
            {
                _animators[0].SetTrigger(_interruptTriggerID);
                _waitingForEndAnimation = true;
            }

            // If the transition hasn't been directed to a specific animation, that means
            // Port will stay at the end of the current animation. The code receiving this here
            // has now decided that this has lasted long enough, i.e. we're at an appropriate
            // period where the animation can come to its proper end even in the middle of its 
            // proper play-out.
            _nextAnimID = animID;
        }
    }

    /// <summary>
    /// The metadata is looked up by state hash. Its group ID and nameHash drive the duplicate check
    /// and the state tracking in LateUpdate.
    /// </summary>
    private void UpdateCurrentState(int id)
    {
        _currentStateMetadata = animatorMetadata.GetAnimatorStateMetadata(id);
    }

    // PLAY ANIMATIONS //
    public void Play(ReactionEnum reaction)
    {
        // Jump and HelloJump share one state. Unlisted reactions do nothing, and Idle here does
        // not touch the idle-breaker countdown.
        switch (reaction)
        {
            case ReactionEnum.StationDislike:
                AnimationStationDislike();
                break;
            case ReactionEnum.StationLike:
                AnimateStationLike();
                break;
            case ReactionEnum.EvolutionBuildup:
                AnimateEvolutionBuildup();
                break;
            case ReactionEnum.Eat:
                AnimateEat();
                break;
            case ReactionEnum.Taste:
                AnimateTaste();
                break;
            case ReactionEnum.SpawnSeed:
                AnimateSeedSpawn();
                break;
            case ReactionEnum.Jump:
            case ReactionEnum.HelloJump:
                AnimateJump();
                break;
            case ReactionEnum.JumpBuildup:
                AnimateJumpBuildup();
                break;
            case ReactionEnum.IdleLoop:
                AnimateIdleLoop();
                break;
            case ReactionEnum.Idle:
                AnimateIdle();
                break;
            case ReactionEnum.Tap:
                AnimateTap();
                break;
            case ReactionEnum.Hello:
                AnimateHello();
                break;
            case ReactionEnum.Hate:
                AnimateHate();
                break;
            case ReactionEnum.Puke:
                AnimatePuke();
                break;
            case ReactionEnum.Surprised:
                AnimateSurprised();
                break;
            case ReactionEnum.LookLeft:
                AnimateLookLeft();
                break;
            case ReactionEnum.LookRight:
                AnimateLookRight();
                break;
            case ReactionEnum.Yummy:
                AnimateYummyReaction();
                break;
        }
    }
    public void AnimateStationLike()
    {
        QueueNextID(_stationLikeAnimID);
    }
    public void AnimationStationDislike()
    {
        QueueNextID(_stationDislikeAnimID);
    }
    public void AnimateEat()
    {
        QueueNextID(_eatAnimID);
    }
    public void AnimateTaste()
    {
        QueueNextID(_tasteAnimID);
    }
    public void AnimateEvolutionBuildup()
    {
        QueueNextID(_evolutionBuildupAnimID);
    }
    public void AnimateSeedSpawn(bool fart = false)
    {
        // A fart request or alwaysFart gives 0, which plays the fart. alwaysSpit gives 1, which
        // plays the spit. Otherwise Random.value above 0.5 plays the spit, so both are about
        // equally likely.
        float choice = alwaysFart || fart ? 0f : alwaysSpit ? 1f : Random.value;
        if (choice > 0.5)
        {
            QueueNextID(_evolutionSpitID);
        }
        else
        {
            QueueNextID(_evolutionFartID);
        }
    }
    public void AnimateJump() { QueueNextID(_jumpAnimID); }
    public void AnimateJumpBuildup() { QueueNextID(_jumpBuildupAnimID); }
    public void AnimateIdle() { QueueNextID(_idleAnimID); }
    public void AnimateTap() { QueueNextID(_tapAnimID); }

    public void AnimateHello()
    {
        // Integer Random.Range excludes the upper bound, so the countdown is reset to 4 to 7.
        _idleBreakerUntilHelloAsIdleBreaker = Random.Range(4, 8);
        QueueNextID(_helloAnimID);
    }

    public void AnimateHate()
    {
        QueueNextID(_hateAnimID);
    }
    public void AnimateSurprised()
    {
        QueueNextID(_surprisedAnimID);
    }
    public void AnimatePuke()
    {
        QueueNextID(_pukeAnimID);
    }
    private void AnimateYummyReaction()
    {
        QueueNextID(_yummyAnimID);
    }

    public void AnimateLookRight()
    {
        QueueNextID(_lookRightAnimID);
    }

    public void AnimateLookLeft()
    {
        QueueNextID(_lookLeftAnimID);
    }

    /// <summary>
    /// QueueNextID treats the neutral-loop request as a fade-out and always fires the interrupt for
    /// it. Calling this while idle does nothing.
    /// </summary>
    public void FadeOut()
    {
        if (_animating)
        {
            QueueNextID(_stopAnimatorOnReachAnimID);
        }
    }



    /// <summary>
    /// The type is stored even before setup. Off sets every target to 0; another type sets matching
    /// containers to 1 and leaves the rest at their old targets.
    /// </summary>
    public void SetMaskType(CharacterMaskType type)
    {
        _maskType = type;

        if (_animators == null)
        {
            // Animation states not initialized yet, don't do anything
            return;
        }

        if (type == CharacterMaskType.Off)
        {
            for (int i = 0; i < _maskWeights.Length; i++)
            {
                _maskWeights[i].targetWeight = 0.0f;
            }
        }
        else
        {
            for (int i = 0; i < _maskWeights.Length; i++)
            {
                MaskWeightContainer maskWeightContainer = _maskWeights[i];
                if (maskWeightContainer.type == type)
                {
                    maskWeightContainer.targetWeight = 1.0f;
                }
            }
        }
    }

    public CharacterMaskType GetMaskType()
    {
        return _maskType;
    }
}
/// <summary>
/// Mutable per-mask blend state. LateUpdate eases currentWeight toward targetWeight, and
/// SetMaskType sets the target.
/// </summary>
public class MaskWeightContainer
{
    public CharacterMaskType type;
    public string animatorParameterName;
    public float currentWeight;
    public float targetWeight;
}
/// <summary>
/// Exclusive names match only the transform itself. Inclusive names match the transform or any of
/// its ancestors.
/// </summary>
public struct MaskInfo
{
    public string[] exclusiveMaskedTransforms;
    public string[] inclusiveMaskedTransforms;

    public static MaskInfo BodyMask()
    {
        return new MaskInfo
        {
            exclusiveMaskedTransforms = new string[] { "root_jnt_anim" },
            inclusiveMaskedTransforms = new string[] { "leg_l_jnt_phys", "leg_r_jnt_phys" }
        };
    }

    /// <summary>
    /// "root_jnt_anim" is in the mask but its children are not. Any descendant of "leg_l_jnt_phys"
    /// is in the mask.
    /// </summary>
    public static bool TransformInMask(MaskInfo maskInfo, Transform transform)
    {
        for (int i = 0; i < maskInfo.exclusiveMaskedTransforms.Length; i++)
        {
            if (transform.name == maskInfo.exclusiveMaskedTransforms[i])
            {
                return true;
            }
        }
        return CheckTransformRecursively(maskInfo.inclusiveMaskedTransforms, transform);
    }
    /// <summary>
    /// Walks up the parents until a name matches, and ends with false after the root's null parent.
    /// </summary>
    private static bool CheckTransformRecursively(string[] maskedTransformNames, Transform transform)
    {
        if (transform == null)
        {
            return false;
        }

        for (int i = 0; i < maskedTransformNames.Length; i++)
        {
            if (transform.name == maskedTransformNames[i])
            {
                return true;
            }
        }
        return CheckTransformRecursively(maskedTransformNames, transform.parent);
    }
}
