/*
 * Turns the wheel's spin into water spread over the seedling patches. The larger the spin value,
 * the more watering points light up in order, each one watering the patch with the same index and
 * playing its spray particles and a looping tone. A touched point is blocked, and its share moves
 * on to the next open point. HosePath runs bulges along a spline, feeds their positions to the
 * hose shader and nudges the watering points when a bulge passes near. Setup caches the scene
 * controller's wheel and patch manager, which Tick reads every frame.
 */
using System;
using UnityEngine;

public class CloningMachineWateringHose : UpdateManagedBehaviour, ISetuppable, ITouchReceiver, ITickable {
    public Transform[] wateringPoints;

    private InteractiveWateringPoint[] _wateringPoints;
    private CloningMachineWheel _wheel;
    private CloningMachineSeedlingPatchManager _patchManager;
    private CloningMachineController _controller;
    public float wateringSeedlingsSrength;

    public StrengthBasedParticleSystem wateringParticles;
    private StrengthBasedParticleSystem[] _particleSystem;

    public AnimationCurve normalizedWheelSpinsToWaterLevelCurve;

    public float spinsForMaxStrength = 200;
    private Vector3 originalPos;
    public Transform vibrationPivot;

    [Header("Hose path")]
    public HosePath hosePath;

    [Header("Audio")]
    public AnimationCurve strengthToVolumeModifier;
    private float _startTime;

    public void Setup() {
        _controller = GameManager.Instance.GetCurrentSceneController<CloningMachineController>();
        _wheel = _controller.wheel;
        _patchManager = _controller.patchManager;

        _startTime = Time.time;

        _wateringPoints = new InteractiveWateringPoint[wateringPoints.Length];
        for (var index = 0; index < wateringPoints.Length; index++) {
            var t = wateringPoints[index];
            var point = new InteractiveWateringPoint(t);
            point.particleSystem = InstantiateParticleSystem(t);
            _wateringPoints[index] = point;
            // Pitch rises two equal-tempered semitones per point, since 1.05946 is the twelfth
            // root of 2. Index 3 therefore plays at about 1.414.
            point.tonePitch = index == 0 ? 1 : Mathf.Pow(1.05946f, index * 2);
        }

        // The path needs this back-reference to read the wheel's spin direction when it spawns
        // bulges.
        hosePath.Setup();
        hosePath.hose = this;
    
        originalPos = vibrationPivot.localPosition;
    }

    public void Tick() {
        // Nothing happens for the first half second after Setup.
        if (Time.time - _startTime < 0.5f) {
            return;
        }

        // Shake grows with normalized wheel speed above 0.1, up to 0.015 units, and only along x.
        // Lerp clamps, so slower wheels do not shake. The pivot eases toward the target.
        var targetPos = originalPos + Utils.RandomDirection() * Mathf.Lerp(0, 0.015f, _wheel.GetNormalizedAngularSpeed() - 0.1f);
        targetPos.z = originalPos.z;
        targetPos.y = originalPos.y;
        vibrationPivot.localPosition = Vector3.Lerp(vibrationPivot.localPosition, targetPos, Time.deltaTime * 15);
        
        var wheelAngularSpeed = _wheel.wheelSpins;
        // Spin magnitude relative to spinsForMaxStrength, mapped through the curve to an overall
        // water level.
        var wheelNormalized = Mathf.Abs(wheelAngularSpeed) / spinsForMaxStrength;
        var waterStrength = normalizedWheelSpinsToWaterLevelCurve.Evaluate(wheelNormalized);

        if (wheelNormalized > 0.01f) {
            var wateringPointPortion = 1f / wateringPoints.Length;
            float pushStrength = 0;
            for (var i = 0; i < wateringPoints.Length; i++) {
                var waterThreshold = waterStrength * wateringPointPortion;
                // Each point owns an equal slice of the normalized range. It fills in proportion
                // to where the water level lies between the curve values at its slice borders.
                // With 4 points, a linear curve and level 0.6, points 0 and 1 are full, point 2
                // gets 0.4 and point 3 gets nothing.
                var lowerBorder = wateringPointPortion * (i);
                var upperBorder = wateringPointPortion * (i + 1);
                var lowerWaterLevel = normalizedWheelSpinsToWaterLevelCurve.Evaluate(lowerBorder);
                var higherWaterLevel = normalizedWheelSpinsToWaterLevelCurve.Evaluate(upperBorder);

                var percentageBetweenValues =
                    Mathf.Clamp01((waterStrength - lowerWaterLevel) / (higherWaterLevel - lowerWaterLevel));

                var index = i;
                // Spinning the other way fills the points from the far end.
                if (Mathf.Sign(wheelAngularSpeed) < 0) {
                    index = wateringPoints.Length - 1 - index;
                }

                var point = _wateringPoints[index];
                // A tapped point sprays nothing. Its share is carried to the next untapped point
                // in fill order, so covering a point shifts water along instead of losing it.
                if (!point.tapped) {
                    percentageBetweenValues += pushStrength;
                    pushStrength = 0;
                    // Amounts of 0.05 or less neither water nor spray.
                    if (percentageBetweenValues > 0.05f) {
                        _patchManager.WaterSeedling(index, percentageBetweenValues * wateringSeedlingsSrength);
                        point.particleSystem.Play(percentageBetweenValues);
                        point.loopingSource = AudioManager.PlayLoop(AudioHub.cloningMachine.cloningWaterSpray, point.loopingSource,
                            pan: 0f, volumeMultiplier: strengthToVolumeModifier.Evaluate(percentageBetweenValues) *
                                    _controller.GetFadingSoundLevel(), pitch: point.tonePitch);
                    }
                } else {
                    pushStrength += percentageBetweenValues;
                }
            }
        }

        // The path receives the wheel's raw speed, its normalized speed and the water level; the
        // water level sets how far bulges reach.
        hosePath.Tick(_wheel.GetAngularSpeed(), _wheel.GetNormalizedAngularSpeed(), waterStrength);

        for (var i = 0; i < _wateringPoints.Length; i++) {
            var point = _wateringPoints[i];
            point.Tick();
            // Touch state is updated before the bulges displace the points.
            point.PushAwayFrom(hosePath._hoseWaterPoints);
        }
    }

    public int GetTouchPriority() {
        return 2;
    }

    public bool ShouldReceiveTouch(STTouch touch) {
        // The touch is projected onto the hose's depth and handed to the first point within reach
        // that holds no touch yet. The point keeps it until release, so ReceiveTouch below has
        // nothing to do.
        var position =
            SimplyTouch.PositionAtZPerspective(touch.Position, transform.position.z);
        for (var index = 0; index < _wateringPoints.Length; index++) {
            var t = _wateringPoints[index];
            if (t.ShouldReceiveTouch(position)) {
                t.ReceiveTouch(touch);
                return true;
            }
        }

        return false;
    }

    public void ReceiveTouch(STTouch touch) { }

    class InteractiveWateringPoint {
        public StrengthBasedParticleSystem particleSystem;
        public Transform trans;

        public STTouch touch;

        public Vector3 pos;
        public bool tapped;
        public SASource loopingSource;
        public float tonePitch;

        private Vector3 _originalPosition;
        private Vector3 _pushDirection;
        private Quaternion _originalRotation;
        private Quaternion _pushedRotation;

        public float wateredTime;

        private const float water_radius = 0.5f;

        public InteractiveWateringPoint(Transform trans) {
            this.trans = trans;
            pos = trans.position;
            // Displacement and rotation act on the parent, whose rest pose is captured here. The
            // push direction is random between world up and the parent's up, and the pushed
            // rotation lies randomly toward identity.
            _originalPosition = trans.parent.position;
            _pushDirection = Vector3.Slerp(Vector3.up, trans.parent.up, UnityEngine.Random.Range(0.5f, 1));

            _originalRotation = trans.parent.rotation;
            _pushedRotation = Quaternion.Slerp(_originalRotation, Quaternion.identity, UnityEngine.Random.Range(0.5f, 1));
        }

        public bool ShouldReceiveTouch(Vector3 touchPos, bool ignoreTouch = false) {
            // A point that holds a touch refuses new ones unless asked for the plain distance
            // test. Distance counts x and y only, within 0.5 units.
            if (touch != null && !ignoreTouch)
                return false;

            return Vector2.Distance(touchPos, pos) < water_radius;
        }

        public void ReceiveTouch(STTouch touch) {
            this.touch = touch;
        }

        public void Tick() {
            // tapped reflects whether the held finger is still over the point. On release, both
            // the touch and tapped are cleared.
            if (touch != null) {
                var targetPosition = TouchToPosition(touch);
                tapped = ShouldReceiveTouch(targetPosition, true);
                if (touch.State == STTouchState.Release) {
                    touch = null;
                    tapped = false;
                }
            }
        }

        public void PushAwayFrom(HoseWaterPoints[] bulges) {
            var additionalMovement = Vector3.zero;
            float rotationStrength = 0;
            for (var i = 0; i < bulges.Length; i++) {
                var b = bulges[i];
                // Only bulges in the middle stretch of the path push. Strength falls linearly from
                // 1 at zero distance to 0 at one unit, then is scaled by bulge size and 0.2.
                // Distance 0.5 and size 1 give 0.1 units of push and rotation strength 2; Slerp
                // clamps, so any strength of 0.05 or more gives the full pushed rotation.
                if (b.time >= 0.3f && b.time < 0.7f) {
                    var dist = Vector3.Distance(_originalPosition, b.position);
                    var strength = Mathf.Lerp(1f, 0, dist) * b.bulgeSize * 0.2f;
                    additionalMovement += _pushDirection * strength;
                    rotationStrength += strength * 20;
                }
            }

            // The pose is rebuilt from rest each frame, so pushes do not accumulate.
            trans.parent.position = _originalPosition + additionalMovement;
            trans.parent.rotation = Quaternion.Slerp(_originalRotation, _pushedRotation, rotationStrength);
        }

        public Vector3 TouchToPosition(STTouch touch) {
            return SimplyTouch.PositionAtZPerspective(touch.Position, pos.z);
        }
    }

    private StrengthBasedParticleSystem InstantiateParticleSystem(Transform parent) {
        var particleSystem = wateringParticles.CreateInstance();
        particleSystem.transform.parent = parent;
        particleSystem.transform.ResetToPivot();
        return particleSystem;
    }

    protected override void Destroy() { }

    [Serializable]
    public class HosePath {
        [Header("Refs")]
        public PlaygroundSplines.PlaygroundSpline path;

        public Renderer hoseRenderer;

        public AnimationCurve wheelAngularSpeedToBulgeSpeed;
        public AnimationCurve wheelAngularSpeedToSpawnFactor;
        public AnimationCurve wheelAngularSpeedToBulgeSize;

        private Material _hoseMaterial;

        public HoseWaterPoints[] _hoseWaterPoints;
        [NonSerialized]
        public CloningMachineWateringHose hose;

        [Header("Config")]
        readonly int _bulgePoints = 10;
        public float bulgeSpawnPeriod = 1.5f;
        private float _spawnTime;
        private Vector4[] _deformValues;
        private int _arrayID;

        public void Setup() {
            // Reading .material gives this renderer its own material instance, so the deform array
            // affects only this hose.
            _hoseMaterial = hoseRenderer.material;

            _arrayID = Shader.PropertyToID("_DeformLocalPosArray");

            // The ten slots are reused; a time below 0 marks a free slot.
            _hoseWaterPoints = new HoseWaterPoints[_bulgePoints];
            for (int i = 0; i < _hoseWaterPoints.Length; i++) {
                var p = new HoseWaterPoints();
                _hoseWaterPoints[i] = p;
            }

            _deformValues = new Vector4[_bulgePoints];
            // The array is uploaded zeroed so the shader has it before the first Tick.
            _hoseMaterial.SetVectorArray(_arrayID, _deformValues);
        }

        public void Tick(float waterStrength, float normalizedWheelAngularSpeed, float maxWaterTimeReach) {
            // The water level sets how far bulges survive along the path, from 0.2 of its length
            // with no water to the full length at level 1.
            maxWaterTimeReach = Mathf.Lerp(0.2f, 1, Mathf.Abs(maxWaterTimeReach));

            // The spawn timer runs faster with wheel speed. When it passes the period, the first
            // free slot gets a bulge and the timer resets, so at most one bulge spawns per Tick.
            // With no free slot the timer keeps running, and the next freed slot spawns
            // immediately.
            _spawnTime += Time.deltaTime * wheelAngularSpeedToSpawnFactor.Evaluate(normalizedWheelAngularSpeed);
            var spawnPoint = _spawnTime > bulgeSpawnPeriod;
            
            for (var i = 0; i < _hoseWaterPoints.Length; i++) {
                var point = _hoseWaterPoints[i];
                if (spawnPoint && point.time < 0) {
                    spawnPoint = false;
                    _spawnTime = 0;

                    point.time = 0;
                    point.speed = wheelAngularSpeedToBulgeSpeed.Evaluate(normalizedWheelAngularSpeed);
                    // Negative wheel spin sends the bulge from the path's end toward its start.
                    point.flipDirection = Mathf.Sign(hose._wheel.wheelSpins) < 0;
                    point.bulgeSize = wheelAngularSpeedToBulgeSize.Evaluate(normalizedWheelAngularSpeed);
                }

                if (point.time >= 0) {
                    point.position = path.GetPoint(!point.flipDirection ? point.time : 1 - point.time);
                    // The position goes into the renderer's local space for the shader, and w
                    // carries the current bulge size.
                    var p = hoseRenderer.transform.InverseTransformPoint(point.position);

                    // The size fades to 0 over a 0.07 window starting at reach − 0.15. At reach 1
                    // it shrinks between times 0.85 and 0.92, and clamping keeps it full before
                    // that.
                    var deformDistValue = Mathf.Lerp(point.bulgeSize, 0, (point.time - maxWaterTimeReach + 0.15f) / 0.07f);
                    Vector4 deformValue = p;
                    deformValue.w = deformDistValue;
                    // A bulge past the path's end, or fully faded, frees its slot. Its last value
                    // sent to the shader gets y = -42 and keeps it until the slot is reused.
                    if (point.time >= 1 || deformDistValue <= 0) {
                        point.time = -1;
                        deformValue.y = -42;
                    }
                    
                    _deformValues[i] = deformValue;
                    point.time += point.speed * Time.deltaTime;
                }
            }
            
            _hoseMaterial.SetVectorArray(_arrayID, _deformValues);
        }
    }

    public class HoseWaterPoints {
        public float speed;
        public float bulgeSize;
        public Vector3 position;
        public bool flipDirection;
        /// <summary>
        /// -1 marks a free slot; while the bulge is active, the value runs from 0 to 1 along the
        /// spline.
        /// </summary>
        public float time = -1;
    }
}
