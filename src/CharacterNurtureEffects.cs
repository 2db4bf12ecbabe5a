/*
 * Applies one nurture effect at a time (fast, warm or wet) to a plant character. Add switches the
 * effect, resets the speed boost and tint, sets up shared particle systems from the scene's
 * particle hub, and installs a per-effect delegate that Tick calls each frame. Those delegates
 * emit particles, play looping sounds and spawn puddles and toys; the wet one also scales the body
 * from the shared wetness factor. Particle systems parented to the character are recorded so
 * Unsetup can free them. Setup must run first, because most methods read the character and scene
 * controller it stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterNurtureEffects
{
    private CharacterPlant _character;

    private SceneController _controller;

    [NonSerialized]
    public NurtureEffectsConfiguration nurtureConfiguration;

    /// <summary>
    /// Upper bound for the wet body scale, although LerpUnclamped lets curve values above 1 go past
    /// it.
    /// </summary>
    public Vector3 maxScale = new Vector3(1.5f, 1.5f, 1.5f);

    /// <summary>
    /// Per-effect callback installed by Add; it is null when no effect is active.
    /// </summary>
    private Action _nurtureTick;

    private NurtureEffectType _nurtureEffect;

    /// <summary>
    /// Last wetness factor applied, so the body scale is recomputed only when NurtureEffects.factor
    /// changes.
    /// </summary>
    private float _nurtureFactor;

    private List<StrengthBasedParticleSystem> _characterParentedParticles = new List<StrengthBasedParticleSystem>();

    /// <summary>
    /// Velocity direction from the previous WetTick, used to spot reversals.
    /// </summary>
    private Vector3 _prevDirection;

    /// <summary>
    /// Controls the spacing of puddles while the character stands still.
    /// </summary>
    private float _lastPuddleSpawnTime;

    /// <summary>
    /// Where the last toy spawned from wetness, used to keep new ones more than 1 unit apart.
    /// </summary>
    private Vector3 _lastMushroomSpawnPosition;

    /// <summary>
    /// Loop sources are stored and passed back to PlayLoop on each tick.
    /// </summary>
    private SASource _speedLoop;

    private SASource _warmFlyingLoop;

    /// <summary>
    /// Set on entering flight or a jump while warm, so the start sound plays once per airborne
    /// stretch.
    /// </summary>
    private bool _isWarmAndFlying;

    public CharacterNurtureEffects()
    {
    }

    public void Setup(CharacterPlant character)
    {
        this._character = character;
        // The scene controller supplies the particle hub that every effect uses.
        this._controller = GameManager.Instance.GetCurrentSceneController<SceneController>();
        this.nurtureConfiguration = NurtureEffectsConfiguration.Get();
    }

    public void Unsetup()
    {
        // Frees every system recorded by ParentParticlesToTransform.
        for (int i = 0; i < this._characterParentedParticles.Count; i++)
        {
            this._characterParentedParticles[i].Free();
        }
    }

    public void Tick()
    {
        if (this._nurtureTick != null)
        {
            this._nurtureTick();
        }
    }

    public void CheckForEvolution(NurtureEffectType type)
    {
        // Does nothing when there is no evolution manager or a seed has already been spawned.
        if (!SingleBehaviour<EvolutionManager>.Instance || SingleBehaviour<EvolutionManager>.Instance.HasSpawnedSeed())
        {
            return;
        }
        for (int i = 0; i < this._character.blueprint.evolutions.Length; i++)
        {
            // Only the first evolution whose trigger matches is used.
            if (this._character.blueprint.evolutions[i].trigger == type)
            {
                this._character.characterReactor.React(ReactionEnum.EvolutionBuildup, 0f, -1f, false);
                SingleBehaviour<EvolutionManager>.Instance.Evolve(this._character, this._character.blueprint.evolutions[i]);
                break;
            }
        }
    }

    public void CheckForEvolutionAnticipation(NurtureEffectType type, float anticipationValue)
    {
        anticipationValue = Mathf.Clamp01(anticipationValue);
        bool willEvolve = false;
        if (this._character.blueprint.WillEvolveFromEffectType(type))
        {
            willEvolve = true;
        }
        if (willEvolve)
        {
        }
    }

    public bool WillEvolve(NurtureEffectType type)
    {
        // Checks that the manager allows evolution before checking the blueprint.
        if (!SingleBehaviour<EvolutionManager>.Instance.CanEvolve())
        {
            return false;
        }
        return this._character.blueprint.WillEvolveFromEffectType(type);
    }

    public bool HasNurtureEffect(NurtureEffectType type)
    {
        // Only one effect is held at a time, so this is true for the current effect alone.
        return type == this._nurtureEffect;
    }

    public void PlayTrigger()
    {
        AudioManager.PlayEffect(AudioHub.general.plantLandsHard, 0f, -1f, -1f);
        StrengthBasedParticleSystem triggerParticles = this._controller.particleSystemHub.nutritionTriggerParticles;
        triggerParticles.Setup("SpeedPoof", false);
        // Plays a one-shot poof and sound at the main attachment point, plus a surprised reaction.
        triggerParticles.Play(this._character.attachmentPoints.mainParticleSystemAttachTransform.position, Quaternion.identity, 1f);
        this._character.characterReactor.React(ReactionEnum.Surprised, 0f, -1f, false);
    }

    public void Add(NurtureEffectType type)
    {
        // Re-adding the same type is ignored, so particles are not set up or parented twice.
        // Switching type first clears the previous effect's tick, speed boost and tint; its
        // particles stay parented but are no longer emitted.
        if (type == this._nurtureEffect)
        {
            return;
        }
        this._nurtureEffect = type;
        NurtureEffects.SavedType = type;
        this._nurtureTick = null;
        this._character.speedBoostModifier = 1f;
        this._character.SetTint(Color.white, 0f);
        switch (type)
        {
            case NurtureEffectType.None:
                {
                    break;
                }
            case NurtureEffectType.Fast:
                {
                    // Triples the character's speed; SpeedTick then keeps the trail emitting from
                    // the main attachment point.
                    this._character.speedBoostModifier = 3f;
                    StrengthBasedParticleSystem strengthBasedParticleSystem = this._controller.particleSystemHub.speedParticleSystem;
                    strengthBasedParticleSystem.Setup("SpeedTrail", false);
                    this.ParentParticlesToTransform(strengthBasedParticleSystem, this._character.attachmentPoints.mainParticleSystemAttachTransform);
                    strengthBasedParticleSystem.transform.localPosition = Vector3.zero;
                    strengthBasedParticleSystem.Emit(1f);
                    this._nurtureTick = new Action(this.SpeedTick);
                    break;
                }
            case NurtureEffectType.Warm:
                {
                    this.InitWarmParticleSystem();
                    this.InitWarmTrailParticleSystem();
                    this._nurtureTick = new Action(this.WarmTick);
                    this._character.SetTint(this.nurtureConfiguration.warmTintColor, this.nurtureConfiguration.maxWarmTintAmount, 10f, this.nurtureConfiguration.greenTintAmountMultiplier);
                    break;
                }
            case NurtureEffectType.Wet:
                {
                    StrengthBasedParticleSystem drippingParticles = this._controller.particleSystemHub.drippingParticleSystem;
                    drippingParticles.Setup("wetParticleSystem", false);
                    this.ParentParticlesToTransform(drippingParticles, this._character.body.transform);
                    drippingParticles.Play(this._character.body.transform.position, this._character.attachmentPoints.mainParticleSystemAttachTransform.transform.rotation, 1f);
                    StrengthBasedParticleSystem dripTurnParticles = this._controller.particleSystemHub.drippingTurnParticleSystem;
                    dripTurnParticles.Setup("dripTurnFx", false);
                    this.ParentParticlesToTransform(dripTurnParticles, this._character.body.transform);
                    dripTurnParticles.transform.ResetToPivot();
                    // The puddle and splash systems are set up but not parented, because WetTick
                    // and OnJumpEnd place them at floor points.
                    StrengthBasedParticleSystem puddleParticles = this._controller.particleSystemHub.puddlesParticleSystem;
                    puddleParticles.Setup("puddleFx", false);
                    StrengthBasedParticleSystem bounceSplashParticles = this._controller.particleSystemHub.bounceSplashParticleSystem;
                    bounceSplashParticles.Setup("bounceSplashFx", false);
                    // The wet tint is skipped when the current scene controller is a
                    // WaterTankController; otherwise it uses the midpoints of the gradient and of
                    // the wetness curve.
                    if (GameManager.Instance.GetCurrentSceneController<WaterTankController>() == null)
                    {
                        this._character.SetTint(this.nurtureConfiguration.wetTintColorGradient.Evaluate(0.5f), this.nurtureConfiguration.wetFactor.Evaluate(0.5f), 1.5f, 0f);
                    }
                    this._nurtureTick = new Action(this.WetTick);
                    break;
                }
        }
    }

    public StrengthBasedParticleSystem InitWarmParticleSystem()
    {
        StrengthBasedParticleSystem strengthBasedParticleSystem = this._controller.particleSystemHub.warmParticleSystem;
        // Index 1 of the character's colour set is written as the start colour of each
        // configuration before Setup is called.
        Color32 startColor = this._character.GetColorSet()[1];
        for (int i = 0; i < strengthBasedParticleSystem.particleConfigurations.Length; i++)
        {
            ParticleSystemConfiguration particleSystemConfiguration = strengthBasedParticleSystem.particleConfigurations[i];
            particleSystemConfiguration.customStartColor = startColor;
        }
        strengthBasedParticleSystem.Setup("WarmParticleSystem", false);
        this.ParentParticlesToTransform(strengthBasedParticleSystem, this._character.attachmentPoints.topParticleSystemAttachmentTransform);
        strengthBasedParticleSystem.transform.ResetToPivot();
        return strengthBasedParticleSystem;
    }

    public StrengthBasedParticleSystem InitWarmTrailParticleSystem()
    {
        StrengthBasedParticleSystem strengthBasedParticleSystem = this._controller.particleSystemHub.warmTrailParticleSystem;
        Color32 startColor = this._character.GetColorSet()[1];
        for (int i = 0; i < strengthBasedParticleSystem.particleConfigurations.Length; i++)
        {
            ParticleSystemConfiguration particleSystemConfiguration = strengthBasedParticleSystem.particleConfigurations[i];
            particleSystemConfiguration.customStartColor = startColor;
        }
        strengthBasedParticleSystem.Setup("WarmTrailParticleSystem", false);
        // Shares the top attachment point with the warm system.
        this.ParentParticlesToTransform(strengthBasedParticleSystem, this._character.attachmentPoints.topParticleSystemAttachmentTransform);
        strengthBasedParticleSystem.transform.ResetToPivot();
        return strengthBasedParticleSystem;
    }

    public void WarmTick()
    {
        // Airborne, the start sound plays once, then a loop whose volume and pitch follow speed
        // over flying max speed; at half speed, volume is 0.55 and pitch 0.8.
        if (this._character.state == CharacterPlant.State.Flying || this._character.state == CharacterPlant.State.Jumping)
        {
            if (!this._isWarmAndFlying)
            {
                this._isWarmAndFlying = true;
                AudioManager.PlayEffect(AudioHub.general.plantWarmthStart, this._character.transform.position, -1f, -1f);
            }
            float speedFactor = Mathf.Clamp01(this._character.velocity.magnitude / this._character.flyingMaxSpeed);
            float volume = Mathf.Lerp(0.1f, 1f, speedFactor);
            float pitch = Mathf.Lerp(0.5f, 1.1f, speedFactor);
            this._warmFlyingLoop = AudioManager.PlayLoop(AudioHub.general.plantWarmthLoop, this._warmFlyingLoop, this._character.transform.position, volume, pitch);
            this._controller.particleSystemHub.warmTrailParticleSystem.Play(this._character.NormalizedSpeed);
        }
        else
        {
            // On the ground the glow emits instead and the flag resets, so the next take-off plays
            // the start sound again.
            this._controller.particleSystemHub.warmParticleSystem.Emit(1f);
            this._isWarmAndFlying = false;
        }
    }

    public void OnJumpEnd()
    {
        if (this._nurtureEffect == NurtureEffectType.Wet)
        {
            // The splash sits one unit ahead of the floor contact, pushed 0.3 in z, with strength
            // equal to the jump's start speed divided by 5; speed 10 gives 2.
            Vector3 point = this._character.floorInfo.point + this._character.transform.forward;
            point.z = point.z + 0.3f;
            this._controller.particleSystemHub.bounceSplashParticleSystem.Play(point, Quaternion.identity, this._character.jumpState.jumpStartVelocity.magnitude / 5f);
        }
    }

    public void WetTick()
    {
        float halfWidth = this._character.collider.bounds.extents.x;
        Vector3 right = this._character.transform.right;
        // Random sideways offset within half the collider's half-width; a half-width of 1 gives
        // −0.5 to 0.5.
        Vector3 randomOffset = right * (UnityEngine.Random.Range(-halfWidth, halfWidth) * 0.5f);
        if (this._nurtureFactor != NurtureEffects.factor)
        {
            // Body scale and extra weight change only when the shared factor changes; the weight
            // is 0.7 of the factor, so 0.5 gives 0.35.
            Vector3 bodyScale = Vector3.LerpUnclamped(Vector3.one, this.maxScale, this.nurtureConfiguration.wetnessToScaleCurve.Evaluate(NurtureEffects.factor));
            this._character.SetBodyScale(bodyScale);
            this._character.wetnessWeightModifier = NurtureEffects.factor * 0.7f;
            this._nurtureFactor = NurtureEffects.factor;
        }
        StrengthBasedParticleSystem drippingParticles = this._controller.particleSystemHub.drippingParticleSystem;
        drippingParticles.Emit(drippingParticles.transform.parent.position + randomOffset, drippingParticles.transform.rotation, NurtureEffects.factor);
        Vector3 direction = this._character.velocity.normalized;
        // A negative dot product means the direction flipped since the last tick; the turn splash
        // goes on the side of the old x direction.
        if (this._character.NormalizedSpeed > 0.1f && Vector3.Dot(direction, this._prevDirection) < 0f)
        {
            StrengthBasedParticleSystem dripTurnParticles = this._controller.particleSystemHub.drippingTurnParticleSystem;
            dripTurnParticles.Play(dripTurnParticles.transform.parent.position + right * (halfWidth * Mathf.Sign(this._prevDirection.x) * 0.5f), dripTurnParticles.transform.rotation, this._character.NormalizedSpeed);
        }
        this._prevDirection = direction;
        // Puddles appear only over the main floor, within 5.5 units vertically.
        if (this._character.floorInfo.isMainFloor && Mathf.Abs(this._character.transform.position.y - this._character.floorInfo.point.y) < 5.5f)
        {
            float puddleSize = halfWidth * 1.8f;
            Vector3 point = this._character.floorInfo.point + randomOffset;
            if (this._character.NormalizedSpeed >= 0.1f)
            {
                // Moving puddles shrink with speed and reach zero at speed 2; half-width 1 and
                // speed 1 give 1.8 × 0.5 = 0.9.
                puddleSize = puddleSize * (1f - Mathf.Clamp01(this._character.speed / 2f));
                // Backdating by 1.5 s makes the first still puddle after stopping appear about 0.5
                // s later.
                this._lastPuddleSpawnTime = Time.time - 1.5f;
                this._controller.particleSystemHub.puddlesParticleSystem.Emit(point, Quaternion.identity, puddleSize);
                // A toy can spawn only more than 1 unit from the last one in the XZ plane, with a
                // 5% chance per tick.
                if (SingleUpdateManagedBehaviour<ToyManager>.Instance && Vector3.SqrMagnitude(Vector3Extensions.XZ(point) - Vector3Extensions.XZ(this._lastMushroomSpawnPosition)) > 1f && UnityEngine.Random.value > 0.95)
                {
                    SingleUpdateManagedBehaviour<ToyManager>.Instance.AddToyFromWetness(point);
                    this._lastMushroomSpawnPosition = point;
                }
            }
            else if (Time.time - this._lastPuddleSpawnTime > 2f)
            {
                // Backdating by a random 0 to 1.5 s spaces still puddles 0.5 to 2 s apart.
                this._lastPuddleSpawnTime = Time.time - UnityEngine.Random.Range(0f, 1.5f);
                this._controller.particleSystemHub.puddlesParticleSystem.Play(point, Quaternion.identity, puddleSize);
            }
        }
    }

    public void SpeedTick()
    {
        // The trail emits on every tick, even in the air; only the swish loop needs the ground,
        // with volume equal to normalized speed and pitch from 0.7 to 1.1.
        this._controller.particleSystemHub.speedParticleSystem.Emit(1f);
        if (this._character.state == CharacterPlant.State.Flying || this._character.state == CharacterPlant.State.Jumping)
        {
            return;
        }
        this._speedLoop = AudioManager.PlayLoop(AudioHub.general.plantSpeedSwish, this._speedLoop, this._character.transform.position, this._character.NormalizedSpeed, Mathf.Lerp(0.7f, 1.1f, this._character.NormalizedSpeed));
    }

    private void ParentParticlesToTransform(StrengthBasedParticleSystem particles, Transform parent)
    {
        // Recorded so that Unsetup frees it later.
        this._characterParentedParticles.Add(particles);
        particles.transform.parent = parent;
    }
}
