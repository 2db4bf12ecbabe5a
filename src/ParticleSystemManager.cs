/*
 * Wraps a Unity ParticleSystem and its nested systems so they can be played or emitted with scaled
 * rate, speed, size and shape radius. The constructor saves the original start values, picks an
 * emission strategy, and recursively wraps each child whose nearest ancestor system is this one.
 * Play and Emit apply the scaled values, emit unless the system is flagged as a sub-emitter, then
 * recurse. The strategies decide per Emit call whether to fire, from elapsed time or distance
 * travelled.
 */
using System;
using UnityEngine;

/// <summary>
/// A serializable object that points to a prefab and serializes some
/// configuration options.
/// </summary>
[Serializable]
public class ParticleSystemConfiguration {
    public ParticleSystem particleSystemPrefab;

    /// <summary>
    /// Blended into the instance's existing start color through Color.Lerp;
    /// StrengthBasedParticleSystem applies it only when colorBlendAmount is above 0.
    /// </summary>
    public Color customStartColor;

    [Tooltip("Determines how much of the custom start color")]
    public float colorBlendAmount;

    /// <summary>
    /// A curve with at least one key is passed to the wrapper, which then picks a curve-based
    /// emission strategy instead of using the module's rate value.
    /// </summary>
    [Tooltip("Input here the curve you use for rate since its lecture from script is not supported in Unity")]
    public AnimationCurve optionalEmissionRateCurve;
}

/// <summary>
/// A wrapper for a particle system including all its sub emitters (if any)
/// including the functions to work with it.
/// </summary>
class ParticleSystemWrapper
{
    public ParticleSystem particleSystem;

    /// <summary>
    /// Chosen once in the constructor; it supplies the burst size for Play and the yes-or-no
    /// decision for Emit.
    /// </summary>
    EmissionWrapper _emission;
    public MinMaxCurveWrapper startSizeCurve;
    public MinMaxCurveWrapper startSpeedCurve;
    /// <summary>
    /// Stays 0 when the shape module is disabled at construction, so SetValues then writes a radius
    /// of 0 whatever the modifier.
    /// </summary>
    public float startShapeSize;

    /// <summary>
    /// When true, Play and Emit spawn nothing on this system but still apply scaled values and pass
    /// the call to the children.
    /// </summary>
    public bool isSubemitterParticle;
    /// <summary>
    /// Direct child wrappers only; an empty array, not null, when there are none.
    /// </summary>
    ParticleSystemWrapper[] subEmitters;

    #region Constructor

    /// <summary>
    /// Takes a reference of a ParticleSystem and make it into a wrapper
    /// with an emission type.
    /// <summary>
    public ParticleSystemWrapper(ParticleSystem particleSystem, AnimationCurve rateCurve = null, bool isSubEmitterParticleSystem = false)
    {
        this.particleSystem = particleSystem;
        ParticleSystem.MainModule mainModule = particleSystem.main;
        startSizeCurve = new MinMaxCurveWrapper(mainModule.startSize);
        startSpeedCurve = new MinMaxCurveWrapper(mainModule.startSpeed);
        ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
        if (shapeModule.enabled) {
            startShapeSize = shapeModule.radius;
        }
        // Child wrappers receive a null curve, so only the top-level system can use the configured
        // rate curve.
        _emission = EmissionWrapper.ParticleSystemToEmissionWrapper(particleSystem, rateCurve);
        isSubemitterParticle = isSubEmitterParticleSystem;

        // GetComponentsInChildren includes this system itself and every descendant; this system
        // and the descendants of a child system are skipped in the loop below.
        ParticleSystem[] particleSystems = particleSystem.gameObject.GetComponentsInChildren<ParticleSystem>();
        if (particleSystems.Length > 1)
        {
            subEmitters = new ParticleSystemWrapper[particleSystems.Length - 1];
            ParticleSystem.SubEmittersModule subEmitterModule = particleSystem.subEmitters;
            int index = 0;
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem subEmitterParticleSystem = particleSystems[i];
                // The self-test comes first so the root's own parent, which may be null, is never
                // dereferenced; searching upward from the child's parent lets an intervening
                // GameObject without a ParticleSystem still count as direct.
                if (subEmitterParticleSystem != this.particleSystem && subEmitterParticleSystem.transform.parent.GetComponentInParent<ParticleSystem>() == this.particleSystem)
                {
                    // Each child wrapper collects its own children, so a grandchild is wrapped once,
                    // by its nearest parent system.
                    subEmitters[index] = new ParticleSystemWrapper(subEmitterParticleSystem, null, IsSubEmitter(subEmitterModule, subEmitterParticleSystem));
                    index++;
                }
            }
            Array.Resize(ref subEmitters, index);
        }
        else
        {
            subEmitters = new ParticleSystemWrapper[0];
        }
    }

    /// <summary>
    /// Reads the current single start color and writes back a one-color gradient, then repeats the
    /// same blend in every child.
    /// </summary>
    public void SetStartColor(Color color, float blendAmount)
    {
        ParticleSystem.MainModule mainModule = particleSystem.main;
        mainModule.startColor = new ParticleSystem.MinMaxGradient(Color.Lerp(mainModule.startColor.color, color, blendAmount));
        for (int i = 0; i < subEmitters.Length; i++)
        {
            subEmitters[i].SetStartColor(color, blendAmount);
        }
    }

    /// <summary>
    /// colors needs at least one entry: colorMin is always colors[0] and colorMax a random pick
    /// from the rest, since integer Random.Range excludes its upper bound; with three colors,
    /// colors[1] or colors[2], chosen separately per child.
    /// </summary>
    public void SetStartColors(Color[] colors) {
        ParticleSystem.MainModule mainModule = particleSystem.main;
        ParticleSystem.MinMaxGradient colorRandomness = mainModule.startColor;
        colorRandomness.colorMin = colors[0];
        colorRandomness.colorMax = colors.Length > 1 ? colors[UnityEngine.Random.Range(1, colors.Length)] : colors[0];
        mainModule.startColor = colorRandomness;
        
        for (int i = 0; i < subEmitters.Length; i++)
        {
            subEmitters[i].SetStartColors(colors);
        }
    }

    public bool IsSubEmitter(ParticleSystem.SubEmittersModule subEmitterModule,ParticleSystem particleSystem)
    {
        for (int count = subEmitterModule.subEmittersCount, j = 0; j < count; j++)
        {
            if (subEmitterModule.GetSubEmitterSystem(j) == particleSystem)
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Public actions
    /// <summary>
    /// Play the particle system.
    /// <summary>
    public void Play(float rateModifier = 1, float speedModifier = 1, float sizeModifier = 1, float shapeSizeModifier = 1)
    {
        SetValues(speedModifier, sizeModifier, shapeSizeModifier);
        // Burst size is the strategy's rate times rateModifier, rounded with halves to even: rate
        // 10 and modifier 0.25 give 2.5, which becomes 2.
        if (!isSubemitterParticle) particleSystem.Emit(Mathf.RoundToInt(_emission.EmissionRateValue(rateModifier)));

        for (int i = 0; i < this.subEmitters.Length; i++)
        {
            this.subEmitters[i].Play(rateModifier, speedModifier, sizeModifier, shapeSizeModifier);
        }
    }

    /// <summary>
    /// Emit once.
    /// <summary>
    public void Emit(float rateModifier = 1, float speedModifier = 1, float sizeModifier = 1, float shapeSizeModifier = 1)
    {
        // ShouldEmit updates the strategy's timer or distance as a side effect, so each call
        // counts as one check; children still run their own checks either way.
        if(_emission.ShouldEmit(rateModifier))
        {
            SetValues(speedModifier, sizeModifier, shapeSizeModifier);
            if (!isSubemitterParticle) particleSystem.Emit(1);
        }

        for (int i = 0; i < this.subEmitters.Length; i++)
        {
            this.subEmitters[i].Emit(rateModifier, speedModifier, sizeModifier, shapeSizeModifier);
        }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Each Get rescales the values saved at construction, so calls don't compound: start speed 4
    /// with speedModifier 1.5 gives 6 every time.
    /// </summary>
    void SetValues(float speedModifier = 1f, float sizeModifier = 1f, float shapeSizeModifier = 1f)
    {
        ParticleSystem.MainModule mainModule = particleSystem.main;
        mainModule.startSpeed = startSpeedCurve.Get(speedModifier);
        mainModule.startSize = startSizeCurve.Get(sizeModifier);

        ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
        shapeModule.radius = startShapeSize * shapeSizeModifier;
    }

    /// <summary>
    /// Emit at the specified position.
    /// <summary>
    public void Emit(Vector3 position, Quaternion rotation) {
        this.particleSystem.transform.position = position;
        this.particleSystem.transform.rotation = rotation;
        Emit();
    }
    #endregion

    #region MinMaxCurveWrapper

    /// <summary>
    /// A Wrapper for the MinMaxCurves including the control of setting values to it's
    /// value without overriding the outer variable.
    /// <summary>
    public class MinMaxCurveWrapper
    {
        /// <summary>
        /// MinMaxCurve is a struct, so Get edits this copy and returns it; the particle system
        /// changes only when the caller assigns the result.
        /// </summary>
        public ParticleSystem.MinMaxCurve curve;
        float _originalConstant;
        float _originalConstantMax; //used only for constant between curve still uses Constant originalConstant as a min

        public MinMaxCurveWrapper(ParticleSystem.MinMaxCurve curve)
        {
            this.curve = curve;

            switch(curve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    _originalConstant = curve.constant;
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    _originalConstant = curve.constantMin;
                    _originalConstantMax = curve.constantMax;
                    break;
            }
        }

        /// <returns>Processed MinMaxCurve.</returns>
        public ParticleSystem.MinMaxCurve Get(float multiplier = 1)
        {
            // In curve modes the multiplier replaces curveMultiplier outright rather than
            // combining with the prefab's own multiplier.
            switch (curve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    curve.constant = _originalConstant * multiplier;
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    curve.constantMin = _originalConstant * multiplier;
                    curve.constantMax = _originalConstantMax * multiplier;
                    break;
                case ParticleSystemCurveMode.Curve:
                    curve.curveMultiplier = multiplier;
                    break;
                case ParticleSystemCurveMode.TwoCurves:
                    curve.curveMultiplier = multiplier;
                    break;
            }

            return curve;
        }
    }
    #endregion

    #region Emitters

    ///<summary>
    /// A base class for different emission types which stores the reference of
    /// a particle system and has functions to determine whether to emit.
    ///<summary>
    public class EmissionWrapper
    {
        public ParticleSystem particleSystem;
        /// <summary>
        /// Particles per second or per unit distance for the value strategies, and the unscaled
        /// burst size for Play.
        /// </summary>
        public float emissionRateValue;
        public AnimationCurve emissionRateCurve;

        public EmissionWrapper() { }

        public void Init(ParticleSystem particleSystem, float value, AnimationCurve curve)
        {
            this.particleSystem = particleSystem;
            this.emissionRateCurve = curve;
            this.emissionRateValue = value;
        }

        public virtual bool ShouldEmit(float rateModifier = 1) { return false; }
        public virtual float EmissionRateValue(float rateModifier = 1) { return emissionRateValue * rateModifier; }

        public static EmissionWrapper ParticleSystemToEmissionWrapper(ParticleSystem particleSystem, AnimationCurve rateCurve)
        {
            ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
            float emissionValue = 1;

            if (rateCurve == null)
            {
                // Without a curve the base value is the rate's constantMax; when that is 0 and
                // bursts exist, the first burst's mean count, floored, is used: min 10 and max 15
                // give 12.
                ParticleSystem.MinMaxCurve rate = emissionModule.rateOverTime;
                emissionValue = rate.constantMax;

                if (emissionValue == 0 && emissionModule.burstCount > 0)
                {
                    ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[emissionModule.burstCount];
                    emissionModule.GetBursts(bursts);
                    emissionValue = Mathf.FloorToInt((bursts[0].minCount + bursts[0].maxCount) * 0.5f);
                }
            }

            EmissionWrapper emissionWrapper;

            // Any nonzero rate-over-distance multiplier selects distance-based emission, otherwise
            // time-based; a given curve picks the curve subclass in either case.
            if (emissionModule.rateOverDistanceMultiplier != 0)
            {
                if (rateCurve != null)
                {
                    emissionWrapper = new DistanceCurveEmission();
                }
                else
                {
                    emissionWrapper =  new DistanceValueEmission();
                }
            }
            else
            {
                if (rateCurve != null)
                {
                    emissionWrapper = new TimeCurveEmission();
                }
                else
                {
                    emissionWrapper =  new TimeValueEmission();
                }
            }

            emissionWrapper.Init(particleSystem, emissionValue, rateCurve);
            return emissionWrapper;
        }
    }

    ///<summary>
    /// This eimtter class is the most basic instance that emits based on a time interval given.
    /// a particle system and has functions to determine whether to emit.
    ///<summary>
    public class TimeValueEmission : EmissionWrapper
    {
        protected float lastEmitTime;

        public TimeValueEmission() : base() { }

        public override bool ShouldEmit(float rateModifier = 1)
        {
            // Fires when more than 1 / rate seconds have passed: rate 4 with modifier 0.5 gives a
            // 0.5 s interval; a rate of 0 gives an infinite interval, so it never fires.
            if(Time.time - lastEmitTime > 1f/ EmissionRateValue(rateModifier))
            {
                lastEmitTime = Time.time;
                return true;
            }

            return false;
        }
    }

    public class TimeCurveEmission : TimeValueEmission
    {
        public TimeCurveEmission() : base() { }

        public override float EmissionRateValue(float rateModifier = 1)
        {
            // Samples the curve at the fractional part of the time, repeating every second: at
            // Time.time 3.25 it reads curve time 0.25.
            return emissionRateCurve.Evaluate(Time.time % 1) * rateModifier;
        }
    }

    ///<summary>
    /// This eimtter class is the most basic instance that emits based on a distance interval given.
    /// a particle system and has functions to determine whether to emit.
    ///<summary>
    public class DistanceValueEmission : EmissionWrapper
    {
        protected float totalDistance;
        protected float distance;
        protected Vector3 prevPos;

        public DistanceValueEmission() : base() {}

        public override bool ShouldEmit(float rateModifier = 1)
        {
            Vector3 currentPos = particleSystem.transform.position;
            float currentDistance = Vector3.Distance(prevPos, currentPos);
            totalDistance += currentDistance;
            distance += currentDistance;

            prevPos = currentPos;
            // Fires once the distance since the last emission exceeds 1 / rate units; resetting to
            // 0 drops the overshoot, so with rate 2 a 0.7-unit step fires and the extra 0.2 is
            // lost.
            if (distance > 1f / EmissionRateValue(rateModifier))
            {
                distance = 0;
                return true;
            }

            return false;
        }
    }

    public class DistanceCurveEmission : DistanceValueEmission
    {
        public DistanceCurveEmission() : base() { }

        public override float EmissionRateValue(float rateModifier = 1)
        {
            // Samples the curve at the fractional part of the distance since the last emission,
            // which restarts at 0 after each emission.
            return emissionRateCurve.Evaluate(distance % 1) * rateModifier;
        }
    }
    #endregion
}
