/*
 * Drives a hose the player drags to spray water into the tank. Setup must run first: it records
 * the hose's offset to the rope end, builds a pool of four water streams and takes particle
 * systems from the scene. Each Tick first plays a scripted intro on the rope. It then either moves
 * the hose toward the held touch, spraying and calling the tank's AddWater when the stream lands
 * on water, or lets the hose hang from the simulated rope. Stream strength ramps up while the
 * touch is held, and a released or exhausted stream keeps running while a fresh one becomes
 * current.
 */
using System;
using UnityEngine;

public class WaterTankHose : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver
{
    public Collider touchCollider;
    public Transform ropeEnd;
    [NonSerialized]
    public WaterTank waterTank;
    [NonSerialized]
    public CharacterPlant plant;

    public Animation hoseAnimator;
    string _pressHoseAnimationClipName = "activate";
    string _holdHoseAnimationClipName = "activeLoop";
    string _releaseHoseAnimationClipName = "deactivate";

    WaterTankHoseWaterStream[] _streams;
    WaterTankHoseWaterStream _currentWaterStream;
    WaterTankHoseWaterStream nullStream;

    Vector3 _ropeLocalPosToHose;
    Quaternion _localToRopeEndRot;
    Vector3 _localToRopeEndPos;

    [Header("Hose intro")]
    public TranslationXYZAnimationCurves hoseIntroAnimationCurve;
    float _introTime;
    float _introDuration;
    bool _doingIntro = true;

    Vector3 _hoseOriginalPosition;

    [Header("Hose")]
    public Transform hoseEndTransform;
    public AnimationCurve hosePullDampCurve;
    public AnimationCurve hoseOffsetDueToStreamStrength;
    public WaterTankHoseRope rope;

    StrengthBasedParticleSystem _hoseDropletsFx;

    [Header("Water stream")]
    public WaterTankHoseWaterStream waterStream;

    [NonSerialized]
    public StrengthBasedParticleSystem streamOnWaterFx;
    [NonSerialized]
    public StrengthBasedParticleSystem streamOnCharacterFx;

    public AnimationCurve waterStreamStrengthBasedOnTime;
    public AnimationCurve waterStreamWidthBasedOnStrength;
    public AnimationCurve waterStreamEndWidthAnimation;

    [NonSerialized]
    public Vector3 velocity;
    [NonSerialized]
    public PanState panState;
    public float followSpeed = 20f;
    public float goBackSpeed = 10f;
    public float hosePullDampStart = 12f;
    public float hosePullDampLength = 3f;
    public float maxStreamStrength = 5f;
    public int streamPoints = 20;
    public float waterPeriod = 0.5f;
    public float gravity = -9.8f;
    public Vector3 hoseVelocityInheritanceFactor = new Vector3(0f, 0f, 0f);
    public Vector2 waterStreamStartEndWidth = new Vector2(0.5f, 0.2f);
    public float waterTankFillFactor = .5f;

    Vector3 _originalPos;
    float _pressedTime;
    float _pressedDuration;
    float _dueToPreassureHoseOffset;
    Vector3 _ropeEndVelocity;
    float _playIntroSoundTime;

    public void Setup() {
        // These offsets let the hanging branch of Tick place the hose from the rope end, and the
        // held branch pin the rope end from the hose, keeping the relation they have in the scene.
        _localToRopeEndRot = Quaternion.Inverse(ropeEnd.rotation) * transform.rotation;
        _localToRopeEndPos = ropeEnd.InverseTransformPoint(transform.position);
        _ropeLocalPosToHose = transform.InverseTransformPoint(ropeEnd.position);

        var controller = GameManager.Instance.currentSceneController as WaterTankController;
        waterTank = controller.waterTank;
        plant = controller.currentPlant;

        _originalPos = transform.position;
        // Full stream strength is reached after holding for the length of the strength curve.
        _pressedDuration = waterStreamStrengthBasedOnTime.Duration();
        hoseAnimator[_pressHoseAnimationClipName].speed = 2f;
        hoseAnimator[_releaseHoseAnimationClipName].speed = 1.5f;

        // Slot 0 is the serialized stream; the other three get clones of its line renderer under
        // the same parent.
        _streams = new WaterTankHoseWaterStream[4];
        _streams[0] = waterStream;
        var original = waterStream.lineRenderer.transform;
        for(int i = 0; i < _streams.Length; i++) {
            var stream = _streams[i];
            if(stream == null) {
                stream = new WaterTankHoseWaterStream();
                var lineRendererInstance = Instantiate(original.gameObject, original.position, original.rotation).GetComponent<LineRenderer>();
                lineRendererInstance.transform.parent = waterStream.lineRenderer.transform.parent;
                stream.lineRenderer = lineRendererInstance;
            }
            stream.Setup(this);
            // Every stream starts disabled; GetAvailableStream marks one as used and enables it,
            // which takes slot 0 just below.
            stream.OnDisable();
            _streams[i] = stream;
        }
        _currentWaterStream = GetAvailableStream();
        // Returned when all four slots are in use; it is not in the pool, so the tick loop never
        // ticks it.
        nullStream = new WaterTankHoseWaterStream();

        var particlesHub = controller.waterTankParticlesHub;
        streamOnWaterFx = particlesHub.streamHittingWaterParticles;
        streamOnCharacterFx = particlesHub.streamHittingCharacterParticles;
        _hoseDropletsFx = particlesHub.hoseDropletsParticles;

        _hoseDropletsFx.transform.parent = hoseEndTransform;
        _hoseDropletsFx.transform.ResetToPivot();

        _hoseOriginalPosition = ropeEnd.position;
        _doingIntro = true;
        _introTime = 0f;
        _introDuration = hoseIntroAnimationCurve.Duration();
        // The hose-off sounds fire once, at 20% of the intro.
        _playIntroSoundTime = _introDuration * .2f;
    }

    protected override void Destroy() {
        if(panState != null) {
            panState.Unretain();
            panState = null;
        }
    }

    public void Tick() {
        // wait for SceneController to setup character
        var sceneController = GameManager.Instance.currentSceneController;
        // Nothing runs, not even the intro, until the scene controller reports the character as
        // set up.
        if(!sceneController.IsCharacterSetup()) return;
        plant = sceneController.currentPlant;

        if(_doingIntro) {
            float oldIntroTime = _introTime;
            _introTime += Time.deltaTime;
            // Comparing the old and new times fires the sounds only on the frame that crosses the
            // mark.
            if(_introTime >= _playIntroSoundTime && oldIntroTime < _playIntroSoundTime) {
                AudioManager.PlayEffect(AudioHub.waterTank.waterHoseOff, 0.75f, sceneController.GetFadingSoundLevel());
                AudioManager.PlayEffect(AudioHub.waterTank.waterHoseOffClick, 0.75f, sceneController.GetFadingSoundLevel());
            }
            rope.PinEndTo(_hoseOriginalPosition + hoseIntroAnimationCurve.Evaluate(_introTime), Quaternion.identity);
            // The intro ends once its time reaches the curve duration; the rope is then left to
            // its own simulation.
            _doingIntro = _introTime < _introDuration;
            if(!_doingIntro) {
                rope.StopPinning();
            }
        }

        Vector3 newPos = _originalPos;
        float speed = goBackSpeed;
        // Sets how fast _pressedTime moves at the end of Tick: back toward 0 at 5 per second when
        // idle, forward at 1 per second while held.
        float pumpDir = -5f;
        bool holding = false;
        if(panState != null) {
            if(panState.IsHeld()) {
                newPos = panState.CurrentTransformedPosition + panState.StartOffset;
                float start = hosePullDampStart;
                float length = hosePullDampLength;
                // Below hosePullDampStart the drag is damped by the curve: with start 12, length 3
                // and a touch at y 9, the input is (12 - 9) / 3 = 1 and y becomes 12 - curve(1) *
                // 3.
                if(newPos.y < start) {
                    newPos.y = start - hosePullDampCurve.Evaluate((start - newPos.y) / length) * length;
                }
                speed = followSpeed;
                pumpDir = 1f;
                holding = true;
                _currentWaterStream.Stream();
                float streamStrengthNormalized = _currentWaterStream.streamStrength / maxStreamStrength;

                // Water is added only when the stream lands on water and not on the plant. At full
                // strength with the default factor 0.5 at 60 fps, that is 1 * 0.5 / 60, about
                // 0.008 per frame or 0.5 per second.
                if(!_currentWaterStream.isImpactingOnPlant &&
                    _currentWaterStream.hasImpactedOnWater) {
                    waterTank.waterSimmulator.MoveWaveRotationPivotTo(transform.position);
                    waterTank.AddWater(streamStrengthNormalized * waterTankFillFactor * Time.deltaTime, newPos);
                }

                _hoseDropletsFx.Emit(streamStrengthNormalized);

                _waterOnLoopSource = AudioManager.PlayLoop(AudioHub.waterTank.waterHoseOnLoop, _waterOnLoopSource, panState.Touch);

                // A stream at its limit stays used and keeps ticking, while spraying continues
                // from a fresh pool stream.
                if(_currentWaterStream.ReachedStreamLimit()) {
                    _currentWaterStream = GetAvailableStream();
                }
            }else if(panState.IsReleased()) {
                // On release the touch state goes back to the touch system. The current stream
                // gets Stream(true) and is left to run on its own, and a fresh stream becomes
                // current.
                AudioManager.PlayEffect(AudioHub.waterTank.waterHoseOffClick, panState.Touch);
                AudioManager.PlayEffect(AudioHub.waterTank.waterHoseOff, panState.Touch);
                panState.Unretain();
                panState = null;
                hoseAnimator.Play(_releaseHoseAnimationClipName);
                _currentWaterStream.Stream(true);
                _currentWaterStream = GetAvailableStream();
            }
        }

        Vector3 oldPos = transform.position;
        Quaternion oldRot = transform.rotation;
        if(holding) {
            // Lerp by speed * deltaTime smooths the follow; with followSpeed 20 at 60 fps the hose
            // covers a third of the gap each frame.
            Vector3 tempPos = Vector3.Lerp(oldPos, newPos, speed * Time.deltaTime);
            // Depth follows a tent over the remapped x value t: z = 2 * (1 - |1 - 2t|), peaking at
            // 2 for t 0.5 and falling to 0 at t 0 and t 1, since Lerp clamps t.
            tempPos.z = 2f * (1f - Mathf.Abs(1f - Mathf.Lerp(0f, 2f, Utils.Remap(tempPos.x, -2f, 2f, 0f, 1f))));

            const float parabole = 1.1f;
            Vector2 softClampRange = new Vector2(waterTank.tankBounds.min.x * parabole, waterTank.tankBounds.max.x * parabole);
            // x is soft-clamped to the tank's min and max x each multiplied by 1.1, with a margin
            // of a tenth of the tank width.
            tempPos.x = Utils.SoftClamp(oldPos.x, tempPos.x, softClampRange, waterTank.tankBounds.size.x * .1f);
            
            velocity = (tempPos - oldPos) / Time.deltaTime;
            float multiplier = holding ? 1 : -1;
            // The nozzle points down and tilts with horizontal speed: velocity.x 10 with
            // followSpeed 20 gives an x of 10 / 20 * 0.3 = 0.15.
            Vector3 dir = new Vector3(multiplier * velocity.x / followSpeed * .3f, -1f, 0f);

            float centerx = waterTank.tankBounds.center.x;
            float boundsExtentsx = waterTank.tankBounds.extents.x;

            float tankBoundsLeftCleranceNormalized = .8f;
            float distToCenter = centerx - tempPos.x;
            float sign = Mathf.Sign(distToCenter);
            // How far the hose is beyond 80% of the tank's half-width from the centre; sign points
            // back toward the centre.
            float outOfTankDist = sign * distToCenter - boundsExtentsx * tankBoundsLeftCleranceNormalized;
            if(outOfTankDist > 0)
            {
                float distToCeiling = Mathf.Abs(waterTank.tankBounds.max.y - tempPos.y);
                float minOffsetNormalizedToalInfluence = .4f;
                float maxOffset = .15f;
                float maxOffsetNormalizedDist = waterTank.tankBounds.size.y * 2f;
                // The tilt back toward the tank is 0.4 at the tank top and shrinks to 0.15 at
                // twice the tank height away from it. It is then scaled by how far past the 80%
                // line the hose is: with extents 1 and the hose 0.9 from the centre, 0.1 / 0.2
                // gives half of it.
                float baseOffsetFactor = Mathf.Lerp(minOffsetNormalizedToalInfluence, maxOffset, distToCeiling / maxOffsetNormalizedDist);
                dir.x += Mathf.Lerp(0, sign * baseOffsetFactor, outOfTankDist / (boundsExtentsx * (1f - tankBoundsLeftCleranceNormalized)));
            }

            // Aims the hose's forward axis along dir, with its up axis toward world forward.
            Quaternion newRot = Quaternion.LookRotation(dir, Vector3.forward);
            Quaternion rot = Quaternion.Slerp(oldRot, newRot, Time.deltaTime * speed);
            float streamStrengthNormalized = _currentWaterStream.streamStrength / maxStreamStrength;
            float totalTime = Mathf.Lerp(0f, 2f, streamStrengthNormalized);
            float dueToPresureOffset = hoseOffsetDueToStreamStrength.Evaluate(streamStrengthNormalized);
            // Pressure jitter moves the hose along its forward axis; both the random factor and
            // the ping-pong amount are bounded by the curve value for the current strength.
            tempPos += transform.forward * (UnityEngine.Random.Range(-dueToPresureOffset, dueToPresureOffset) * Mathf.PingPong(Time.time * totalTime, dueToPresureOffset));
            transform.position = tempPos;
            transform.rotation = rot;
            // The rope end is pinned at the hose's attach point on each held frame, so the rope
            // trails the dragged hose.
            rope.PinEndTo(transform.TransformPoint(_ropeLocalPosToHose), Quaternion.LookRotation(rot * Vector3.up, rot * Vector3.back));
            rope.Tick();
        } else {
            Vector3 currentEndPos = ropeEnd.position;
            // ClosestPointOnBounds returns the point itself when it lies inside the plant's
            // bounds, giving a distance of 0; the rope end is then pushed along the plant's
            // velocity at half the plant's speed.
            Vector3 charClosest = plant.collider.ClosestPointOnBounds(currentEndPos);
            float dist = Vector3.Distance(currentEndPos, charClosest);
            if(dist <= 0f) {
                if(dist == 0f) {
                    _ropeEndVelocity = plant.velocity;
                } else {
                    _ropeEndVelocity = currentEndPos - charClosest;
                }
                _ropeEndVelocity = _ropeEndVelocity.normalized * plant.speed * .5f;
            }
            if(_ropeEndVelocity.sqrMagnitude > 0f) {
                ropeEnd.transform.position = currentEndPos + _ropeEndVelocity * Time.deltaTime;
                // This push, including the one set by AnimateInteractionClue, decays by 10 units
                // per second every second.
                _ropeEndVelocity = Vector3.MoveTowards(_ropeEndVelocity, Vector3.zero, Time.deltaTime * 10f);
            }
            rope.StopPinning();
            rope.Tick();
            // The hose then hangs from the rope end using the offsets captured in Setup.
            transform.position = ropeEnd.TransformPoint(_localToRopeEndPos);
            transform.rotation = ropeEnd.rotation * _localToRopeEndRot;
        }

        // Held, _pressedTime climbs 1 per second up to the curve duration; released, it falls 5
        // times as fast, and the strength follows the curve at that time.
        _pressedTime = Mathf.MoveTowards(_pressedTime, holding ? _pressedDuration : 0f, Time.deltaTime * Mathf.Abs(pumpDir));
        // Only the current stream gets the new strength; a stream already swapped out is not
        // updated here.
        _currentWaterStream.streamStrength = maxStreamStrength * waterStreamStrengthBasedOnTime.Evaluate(_pressedTime);

        // Every used stream ticks, so released or exhausted streams keep flowing while the current
        // one sprays.
        for(int i = 0; i < _streams.Length; i++) {
            var stream = _streams[i];
            if(stream.used) {
                stream.Tick();
            }
        }

        oldPos = transform.position;
        // Velocity of this frame's final position, read by IsMoving.
        _velocity = (oldPos - _prevPos) / Time.deltaTime;
        _prevPos = oldPos;
    }

    /// <summary>
    /// Returns the first unused pool stream, marking it as used and enabling it.
    /// </summary>
    public WaterTankHoseWaterStream GetAvailableStream() {
        for(int i = 0; i < _streams.Length; i++) {
            var stream = _streams[i];
            if(!stream.used) {
                stream.used = true;
                stream.OnEnable();
                return stream;
            }
        }
        return nullStream;
    }

    // called from the stream later when the system realized that the water must be cut - because of the colliders hit
    public void OnStreamCutDueToImpactOnPlant(int waterPointImpactStart) {
        // we have to refresh the spawning point to the impact one, and in case that the stream is not growing
        int startFrom = Mathf.Min(waterPointImpactStart, _currentWaterStream.GetStreamPointCount() - 1);
        if(startFrom > 0)
        {
            // with the strength > 0, is refreshing again to 0, so we should move the ref points.
            var stream = GetAvailableStream();
            // The copy goes to a fresh pool stream, and the current stream stays current.
            stream.CopyStreamFromPoint(_currentWaterStream, startFrom);
        }
    }

    public bool IsImpactingPlant() {
        return _currentWaterStream != null && _currentWaterStream.isImpactingOnPlant;
    }

    SASource _waterOnLoopSource;

    public void AnimateInteractionClue() {
        // Idle hint that kicks the rope end upward at 5 units per second; the hanging branch of
        // Tick applies the push and decays it.
        if(panState == null && !_doingIntro) {
            _ropeEndVelocity = Vector3.up * 5f;
        }
    }

    public int GetTouchPriority() {
        return (int)TouchReceiverTierPriority.Basic;
    }

    public bool ShouldReceiveTouch(STTouch touch) {
        // Only one touch drives the hose at a time.
        if(panState != null) {
            return false;
        }
        RaycastHit hit;
        // Hit test against the hose collider, up to 100 units along the touch ray.
        return touchCollider.Raycast(touch.ToRay(), out hit, 100f);
    }

    public void ReceiveTouch(STTouch touch) {
        // The retained pan state is released in Tick when the touch ends, or in Destroy.
        panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
        panState.Setup(touch, TouchToPosition, TouchOffset);
        hoseAnimator.CrossFade(_pressHoseAnimationClipName, .2f);
        // The press clip is cross-faded in and the hold loop is queued after it.
        hoseAnimator.PlayQueued(_holdHoseAnimationClipName);
        AudioManager.PlayEffect(AudioHub.waterTank.waterHoseOnClick, touch);
    }

    public Vector3 TouchToPosition(STTouch touch) {
        return SimplyTouch.PositionAtZPerspective(touch.Position, 0f);
    }

    public Vector3 TouchOffset(Vector3 touchPosition) {
        return transform.position - touchPosition;
    }

    public bool IsMoving() {
        // A sqrMagnitude above 1 means a speed over 1 unit per second.
        return panState != null || _doingIntro || _velocity.sqrMagnitude > 1f;
    }

    public bool HasTouch() {
        return panState != null;
    }

    Vector3 _velocity;
    Vector3 _prevPos;
}
