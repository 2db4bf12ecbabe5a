/*
 * Simulates a tank's water level and drives its visuals and sound. Setup must run first: it caches
 * the tank bounds, the shader property IDs and the scene's particle systems. Each Tick maps
 * waterLevel (0 to 1) onto the water mesh height and scale. It drains the tank unless AddWater was
 * called since the last Tick, and it pushes wave values from the water simulator into global
 * shader properties. FixedTick feeds the resulting surface height back into the simulator, and
 * touches are handed to the sink.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class WaterTank : UpdateManagedBehaviour, ISetuppable, ITickable, IFixedTickable, ITouchReceiver
{
    [Header("Configuration")]
    public float timeToEmptyTank = 10f;
    [NonSerialized]
    public float waterLevel = .5f;
    public float startingWaterLevel = .5f;
    public Transform waterTrans;
    Transform _waterStencilMask;
    public WaterSimmulator waterSimmulator;
    public WaterTankSink sink;
    public Renderer[] overWaterRenderersToPushZ;

    [NonSerialized]
    public StrengthBasedParticleSystem plantSplashFx;
    [NonSerialized]
    public StrengthBasedParticleSystem swimmingSplashFx;
    [NonSerialized]
    public ParticleSystem tankAmbientBubblesFx;
    StrengthBasedParticleSystem _overfillSplashFx;
    int _waterIntensityID;
    int _waterWaveFrequencyID;
    int _waterWaveSpeedID;
    int _waterRotationPivotID;
    int _waterPushZID;

    [NonSerialized]
    public Vector3 waterLevelPosition;
    public AnimationCurve waterIntensityToShaderIntensityValueCurve;

    // local water transform scaled Up/Down based on container shape
    Vector2 _waterLevelMinMax;
    /// <summary>
    /// With the default (1, 1) the min/max heights are the raw bound heights and the y scale in
    /// Tick reduces to waterLevel itself.
    /// </summary>
    Vector2 _waterLevelSize = new Vector2(1f, 1f);

    float _waterMeshScaleToWorldScale;

    /// <summary>
    /// Set by AddWater and cleared at the end of each Tick; while it is set, Tick neither drains
    /// the tank nor ends the fill sound.
    /// </summary>
    bool _addedWater;

    [NonSerialized]
    public Bounds tankBounds;

    public void Setup() {
        waterLevel = startingWaterLevel;

        // Bounds are sampled only here, so the level range, the splash position and the hose
        // clamping all use the world bounds the water renderer had at setup.
        tankBounds = waterTrans.GetComponent<Renderer>().bounds;
        _waterStencilMask = waterTrans.GetChild(0);
        _waterLevelMinMax = new Vector2(tankBounds.min.y * _waterLevelSize.x, tankBounds.max.y * _waterLevelSize.y);
        _waterIntensityID = Shader.PropertyToID("_waveStrength");
        _waterWaveSpeedID = Shader.PropertyToID("_waveSpeed");
        _waterWaveFrequencyID = Shader.PropertyToID("_waveFreq");
        _waterRotationPivotID = Shader.PropertyToID("_waterRotationPivot");
        _waterPushZID = Shader.PropertyToID("_waterPushZ");
        sink.Setup();

        // The active scene controller must be a WaterTankController; otherwise the cast yields
        // null and the next line throws.
        var waterTankController = GameManager.Instance.currentSceneController as WaterTankController;
        var particlesHub = waterTankController.waterTankParticlesHub;
        _overfillSplashFx = particlesHub.overfilldropletsParticles;
        plantSplashFx = particlesHub.plantSplashParticles;
        swimmingSplashFx = particlesHub.swimmingSplashParticles;
        tankAmbientBubblesFx = particlesHub.tankAmbientBubbles;

        // Overflow droplets sit at the top centre of the tank, where Tick emits them once the
        // level reaches 0.9.
        Vector3 splashFxPosition = tankBounds.center;
        splashFxPosition.y = tankBounds.max.y;
        _overfillSplashFx.transform.position = splashFxPosition;

        Material sharedMaterial = null;
        for(int i = 0, count = overWaterRenderersToPushZ.Length; i < count; ++i ) {
            Renderer overWaterRender = overWaterRenderersToPushZ[i];
            // Renderer.material hands back a per-renderer instance; the first one is then shared
            // by every renderer, so the single _PushZ write below reaches them all.
            if(sharedMaterial == null) {
                sharedMaterial = overWaterRender.material;
            }
            overWaterRender.sharedMaterial = sharedMaterial;
        }
        const float default_pushZ = -.2f;
        if(sharedMaterial != null) {
            sharedMaterial.SetFloat("_PushZ", default_pushZ);
        }
        Shader.SetGlobalFloat(_waterPushZID, default_pushZ);
    }

    /// <summary>
    /// Restores the global water shader values that Setup and Tick overwrite, so they do not linger
    /// once the tank is destroyed.
    /// </summary>
    public static void ResetWaterPushZ() {
        Shader.SetGlobalFloat("_waterPushZ", 0f);
        Shader.SetGlobalFloat("_waveStrength", 0f);
        Shader.SetGlobalFloat("_waveFreq", 0f);
        Shader.SetGlobalFloat("_waveSpeed", 100f);
        Shader.SetGlobalFloat("_waterRotationPivot", 0f);
    }

    protected override void Destroy() {
        sink.Destroy();
        ResetWaterPushZ();
    }

    public void Tick() {
        Vector3 localWaterPos = waterTrans.position;
        // Only y follows the level; x and z stay at the water transform's position. FixedTick
        // passes this height to the simulator.
        localWaterPos.y = Utils.Lerp(_waterLevelMinMax, waterLevel);
        waterLevelPosition = localWaterPos;

        // With the default size this is Lerp(0, 1, waterLevel), so a level of 0.4 gives a y scale
        // of 0.4.
        float waterLevelLocalScale = Mathf.Lerp(_waterLevelSize.x - 1f, 1f + _waterLevelSize.y - 1f, waterLevel);
        waterTrans.localScale = new Vector3(1f, waterLevelLocalScale, 1f);
        // The mask width grows from 0 to full over the lowest tenth of scale: a scale of 0.05
        // gives 0.5, and 0.1 or more gives 1.
        _waterStencilMask.localScale = new Vector3(Mathf.Lerp(0, 1, waterLevelLocalScale / 0.1f), 1f, 1f);

        if(!_addedWater) {
            // The rate is drainSpeed / timeToEmptyTank per second. With the default 10 s, an open
            // sink drains 2 per second (full to empty in 0.5 s) and a closed one drains 0.05 per
            // second (20 s).
            float drainSpeed = sink.IsOpen()?20.0f:0.5f;
            waterLevel = Mathf.MoveTowards(waterLevel, 0f, Time.deltaTime * drainSpeed / timeToEmptyTank);
            // The first Tick without added water ends the fill sound; the end effect plays only if
            // more than a tenth of the tank is left.
            if(_playingAudioLoop) {
                _playingAudioLoop = false;
                if(waterLevel > 0.1) {
                    AudioManager.PlayEffect(AudioHub.waterTank.waterBucketFillEnd, _fillPosition);
                }
            }
        }

        if(waterLevel >= 0.9f) {
            _overfillSplashFx.Emit(waterSimmulator.waveIntensity);
        }

        // Bubbles stop below 0.1 and start above it; at exactly 0.1 the current state is kept.
        if(waterLevel < 0.1f && tankAmbientBubblesFx.isPlaying) {
            tankAmbientBubblesFx.Stop(true);
        }else if(waterLevel > 0.1f && !tankAmbientBubblesFx.isPlaying) {
            tankAmbientBubblesFx.Play(true);
        }

        var shaderIntensityValue = waterIntensityToShaderIntensityValueCurve.Evaluate(waterSimmulator.waveIntensity);
        // This equals 0.6 times the curve value, so curve outputs above 1 push the wave strength
        // past 0.6.
        Shader.SetGlobalFloat(_waterIntensityID, Mathf.LerpUnclamped(0f, .6f, shaderIntensityValue));
        Shader.SetGlobalFloat(_waterWaveFrequencyID, .3f);
        Shader.SetGlobalFloat(_waterWaveSpeedID, 100f);
        Shader.SetGlobalFloat(_waterRotationPivotID, -waterSimmulator.waterRotationPivot);
        // The volume ramps from 0 at level 0.1 to full at 0.5 and is scaled by the wave curve
        // value; level 0.3 with a curve value of 0.8 gives 0.5 * 0.8 = 0.4.
        if(!SingleBehaviour<EvolutionManager>.Instance.IsEvolving() &&
            waterLevel > 0.1) {
            _movementLoopSource = AudioManager.PlayLoop(AudioHub.waterTank.watermovement
                , _movementLoopSource, 0f, Mathf.InverseLerp(.1f, .5f, waterLevel)* shaderIntensityValue, 1f);
        }
        // Cleared after the drain check, so one AddWater call suppresses draining for only the
        // next Tick.
        _addedWater = false;
        sink.Tick();
    }

    public void FixedTick() {
        waterSimmulator.Resolve(waterLevelPosition.y);
    }

    SASource _tankFillingLoopSource;
    SASource _movementLoopSource;
    bool _playingAudioLoop;
    Vector3 _fillPosition;

    public void AddWater(float water, Vector3 position) {
        // MoveTowards caps the level at 1 however large water is.
        waterLevel = Mathf.MoveTowards(waterLevel, 1f, water);
        waterSimmulator.AddWaveIntensity(water * 80f);
        _addedWater = true;

        // Pitch rises from 1 when empty to 1.5 when full; volume reaches full once the level is
        // about 0.17 (1/6).
        float pitch = Mathf.Lerp(1f, 1.5f, waterLevel);
        float fillVolume = Mathf.Clamp01(waterLevel * 6f);
        _tankFillingLoopSource = AudioManager.PlayLoop(AudioHub.waterTank.waterBucketFill,
            _tankFillingLoopSource, AudioManager.GetPan(Camera.main.WorldToScreenPoint(position).x),
            fillVolume, pitch);
        _playingAudioLoop = true;

        _fillPosition = position;
    }

    public bool Raycast(Ray r) {
        // A hit counts when the ray crosses the bounds or starts inside them.
        return tankBounds.IntersectRay(r) ||
            tankBounds.Contains(r.origin);
    }

    public int GetTouchPriority() {
        return (int)TouchReceiverTierPriority.Basic;
    }

    public bool ShouldReceiveTouch(STTouch touch) {
        return sink.InterestedInTouch(touch);
    }

    public void ReceiveTouch(STTouch touch) {
        sink.ReceiveTouch(touch);
    }
}
