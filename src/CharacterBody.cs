/*
 * Drives a character's body transform each frame by layering procedural offsets and rotations on
 * its cached original local pose. Setup must run first: it caches that pose and the curve
 * durations that Tick uses to wrap its timers. Tick rebuilds the position and rotation every frame
 * from timers, weights and smoothed values kept in fields. The jump, landing, flying and touch
 * hooks only record start times, signs or factors that Tick later uses to evaluate curves.
 * ApplyPushForce feeds a damped external push, and the scale methods rescale the body while
 * counter-scaling the bones under its root joint.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterBody : CharacterSubcomponent
{

    /// <summary>
    /// The body transform that Tick writes to; its parent converts positions for the world-space
    /// height clamp.
    /// </summary>
    public Transform transform;

    [Header("Movement")]
    [Tooltip("How much can the body offset itself from the center of mass when moving")]
    public Vector2 bodyVelocityOffsetClamp = new Vector2(0.2f, 0.5f);

    /// <summary>
    /// Negated whenever a new touch rotation animation starts, so successive touches rock the body
    /// in opposite directions.
    /// </summary>
    float _onTouchRotationSign = 1;
    /// <summary>
    /// Starting at negative infinity makes the elapsed time infinite, so the first touch always
    /// passes the duration check in OnTouchStart.
    /// </summary>
    float _onTouchRotationAnimationStartTime = Mathf.NegativeInfinity;
    /// <summary>
    /// Negated each time the walk cycle wraps, alternating the sideways rotation between steps.
    /// </summary>
    float _sidewaysWalkRotationSign = 1;

    Quaternion _flyingBodyRotationStart;
    Quaternion _flyingBodyRotation;
    float _flyingDirectionSign;

    Vector3 _flyingBodyTranslationStart;
    /// <summary>
    /// 0 to 1 blend of the flying loop; at 1 it also freezes the velocity offset, because the
    /// offset's lerp factor becomes zero.
    /// </summary>
    float _flyingLoopWeight;

    Quaternion _swimmingRotation;
    float _swimmingWeight;

    float _movingVerticalOffsetTime;
    float _idleOffsetTime;
    float _idleOffsetDuration;
    float _movingVerticalOffsetDuration;
    float _onTouchRotationAnimationDuration;
    float _verticalOffsetAnimationDuration;

    float _verticalOffsetAnimationStartTime;
    Quaternion _onTouchStartRotation;

    /// <summary>
    /// Moves toward 0 in the air and 1 on the ground, scaling the touch, idle and walk bobbing.
    /// </summary>
    float _verticalOffsetGroundedMovementWeight;

    Vector3 _originalLocalPos;
    Quaternion _originalLocalRotation;
    float _touchOffset;

    Vector3 _velocityOffset;
    bool _doingJumpStart = true;

    float _forwardRotationTime;

    [Header("Jump params")]
    float _jumpStartAnticipationDuration;
    Vector3 _jumpPrepareOffset;
    float _touchVerticalOffset;

    float _landingTime;
    float _landForceFactor;
    float _landingVelocity;
    Quaternion _landingRotation;
    Vector3 _landingOffset;

    [Header("Landing params")]
    public float maxPushForce = 20;
    public float damingPushForce = 20;
    public float pushForceLerpToZero = 20;

    /// <summary>
    /// Index 0 is the body transform and later entries are root joint children; stays null when no
    /// root joint is found.
    /// </summary>
    TransformScaleModifer[] _scaleModifiers;

    [NonSerialized]
    [Header("Scale modifier")]
    public Vector3 scaleModifier = Vector3.one;

    [NonSerialized]
    public float minBodyY = Mathf.NegativeInfinity;

    Vector3 _externalForce;
    Vector3 _externalPushForce;
    float _pushForceRecoverTime;

    public CharacterBody() { }

    /// <summary>
    /// Caches the rest pose and curve durations from the character's animation blueprint, then
    /// collects the scale targets.
    /// </summary>
    public override void Setup() {
        _originalLocalPos = transform.localPosition;
        _originalLocalRotation = transform.localRotation;

        var anim = character.animationCurveBlueprint;
        _onTouchRotationAnimationDuration = anim.onTouchStartRotationOffset.GetDuration();
        _verticalOffsetAnimationDuration = anim.onTouchStartVerticalOffset.Duration();
        _movingVerticalOffsetDuration = anim.movingVerticalOffset.Duration();
        _idleOffsetDuration = anim.idleVerticalOffset.Duration();
        _verticalOffsetGroundedMovementWeight = 1f;
        _jumpStartAnticipationDuration = anim.jumpStartAnticipationOffset.Duration();

        CacheScaleTransforms();
    }

    /// <summary>
    /// Restores the cached pose; the next Tick rebuilds it from the same base.
    /// </summary>
    public void Reset() {
        transform.localRotation = _originalLocalRotation;
        transform.localPosition = _originalLocalPos;
    }

    /// <summary>
    /// Starts from the cached position each frame, so offsets never accumulate in the transform
    /// itself.
    /// </summary>
    public override void Tick() {
        var anim = character.animationCurveBlueprint;

        Vector3 newPos = _originalLocalPos;

        // Fade out vertical offset while in the air
        if (character.IsInAirState()) {
            // Rate 20 fades out fully in 0.05 s; rate 10 fades back in over 0.1 s.
            _verticalOffsetGroundedMovementWeight = Mathf.MoveTowards(_verticalOffsetGroundedMovementWeight, 0, Time.deltaTime * 20);
        } else {
            _verticalOffsetGroundedMovementWeight = Mathf.MoveTowards(_verticalOffsetGroundedMovementWeight, 1, Time.deltaTime * 10);
        }

        _swimmingWeight = character.flyingState.underWaterLerp;

        // Evaluated against the time since the last accepted touch start.
        _touchOffset = anim.onTouchStartVerticalOffset.Evaluate(Time.time - _verticalOffsetAnimationStartTime);
        newPos.y += _verticalOffsetGroundedMovementWeight * _touchOffset;

        var smoothSpeed = character.smoothSpeed;

        // Advances with speed and wraps at the curve length; e.g. speed 2, dt 0.1 adds 0.14.
        _movingVerticalOffsetTime = (_movingVerticalOffsetTime + smoothSpeed * .7f * Time.deltaTime) % _movingVerticalOffsetDuration;

        // When stopped, the timer runs on to the end of the cycle at real-time rate instead of
        // snapping; on the next frame the modulo wraps it to 0 and it stays there.
        if (smoothSpeed == 0 && _movingVerticalOffsetTime != 0) {
            _movingVerticalOffsetTime = Mathf.MoveTowards(_movingVerticalOffsetTime, _movingVerticalOffsetDuration, Time.deltaTime);
        }

        // Runs at full rate at rest and slows as smoothSpeed nears 1, where Lerp clamps the rate
        // to 0.
        _idleOffsetTime = (_idleOffsetTime + Mathf.Lerp(1f, 0f, smoothSpeed) * Time.deltaTime) % _idleOffsetDuration;
        var idleOffset = anim.idleVerticalOffset.Evaluate(_idleOffsetTime);
        var movingoffset = character.animationCurveCombiner.GetBodyMovingOffset(_movingVerticalOffsetTime / _movingVerticalOffsetDuration);
        // The factor reaches 1 at half of maxSpeed, so faster movement uses the pure moving
        // offset.
        newPos.y += _verticalOffsetGroundedMovementWeight * Mathf.Lerp(idleOffset, movingoffset, smoothSpeed / character.maxSpeed * 2);

        // During the anticipation window, the stored prepare offset is pulled toward zero by the
        // curve value; after the window it is left unchanged until the jump ends.
        if (character.jumpState.isJumping) {
            if (_doingJumpStart) {
                var jumpStartTime = Time.time - character.jumpState.startedTime;
                _jumpPrepareOffset = Vector3.LerpUnclamped(_jumpPrepareOffset, Vector3.zero, anim.jumpStartAnticipationOffset.Evaluate(jumpStartTime));
                _doingJumpStart = jumpStartTime < _jumpStartAnticipationDuration;
            }
        } else {
            // Between jumps, the body eases toward a crouch driven by the touch drag distance, at
            // most 0.2 units times the curve value.
            _jumpPrepareOffset = Vector3.Lerp(_jumpPrepareOffset, Vector3.up * 0.2f * anim.jumpPrepareOffset.Evaluate(_touchVerticalOffset), Time.deltaTime * 20);
        }

        // Swimming suppresses the jump crouch entirely at weight 1.
        newPos += _jumpPrepareOffset * (1 - _swimmingWeight);

        // Swimming loop offset
        var bodyLoopIntensity = Mathf.Lerp(.1f, 1.2f, character.flyingState.waterIntensityWeight);
        // One-second loop driven by Time.time % 1, stronger with water intensity.
        newPos += _swimmingWeight * bodyLoopIntensity * anim.swimmingBodyTranslationLoop.EvaluateNormalized((Time.time % 1f), 1f);

        // Offset mass center movement
        var clamp = (Vector3)bodyVelocityOffsetClamp;
        // The cast leaves z at 0, so the x limit is copied to keep forward motion offset too.
        clamp.z = clamp.x;

        if (character.flyingState.followingUnityPhysics) {
            // Zeroing the clamp makes the velocity offset ease back to nothing while physics
            // drives the body.
            clamp *= 0;
        }

        var normalizedVelocity = character.smoothVelocity / character.maxSpeed;

        var clampedVelocity = Vec3.ComponentClamp(normalizedVelocity, clamp);
        var velocityOffsetLerp = character.jumpState.isJumping ? 25 : 5;
        // Tracks faster while jumping (25 against 5).
        _velocityOffset = Vector3.Lerp(_velocityOffset, clampedVelocity, Time.deltaTime * velocityOffsetLerp * (1 - _flyingLoopWeight));

        var flyingVerticalOffsetLerp = Vector3.Lerp(Vector3.zero, anim.flyingBodyTranslationLoop.EvaluateNormalized((Time.time % 1f), 1f), _flyingLoopWeight);

        // Avoid back and forth swimming animation
        var flyingWeightTarget = 0f;

        // The start pose blends in over 0.1 s; Lerp clamps the factor at 1, after which the curve
        // is followed directly.
        if (character.state == CharacterPlant.State.Flying && !character.flyingState.followingUnityPhysics) {
            var flyStartTime = Time.time - character.flyingState.startedTime;

            var bodyOffsetLerp = flyStartTime / 0.1f;
            _flyingBodyRotationStart = Quaternion.Lerp(_flyingBodyRotationStart, anim.flyingBodyRotationStart.Evaluate(flyStartTime, character.flyingState.toTarget.x), bodyOffsetLerp);

            var animTranslation = anim.flyingBodyTranslationStart.Evaluate(flyStartTime, _flyingDirectionSign);
            // Vertical start translation scales with leg length.
            animTranslation.y *= character.legs.legLength;

            _flyingBodyTranslationStart = Vector3.Lerp(_flyingBodyTranslationStart, animTranslation, bodyOffsetLerp);

            // The flying loop is enabled only after the 0.1 s blend and while not swimming.
            if (bodyOffsetLerp > 1 && _swimmingWeight == 0) {
                flyingWeightTarget = 1;
            }
        } else {
            _flyingBodyRotationStart = Quaternion.Lerp(_flyingBodyRotationStart, Quaternion.identity, Time.deltaTime * 20);
            _flyingBodyTranslationStart = Vector3.MoveTowards(_flyingBodyTranslationStart, Vector3.zero, Time.deltaTime * 5);
        }

        // The loop weight changes at 5 per second, taking 0.2 s for a full transition.
        _flyingLoopWeight = Mathf.MoveTowards(_flyingLoopWeight, flyingWeightTarget, Time.deltaTime * 5);

        // Landing curves use the time since OnJumpEnd and the force factor set there.
        var landingTime = Time.time - _landingTime;
        _landingRotation = anim.landingBodyRotation.Evaluate(landingTime, _landForceFactor);
        _landingOffset = anim.landingBodyTranslation.Evaluate(landingTime, _landForceFactor);


        // Swimming weight suppresses the landing, velocity and flying offsets, but the external
        // force is always added.
        var finalPos = newPos + (1 - _swimmingWeight) * (_landingOffset + _velocityOffset + _flyingBodyTranslationStart + flyingVerticalOffsetLerp) + _externalForce;

        if (!float.IsInfinity(minBodyY)) {
            var worldPos = transform.parent.TransformPoint(finalPos);
            // Keeps the body at or above 0.1 below the scene bounds floor, in world space.
            worldPos.y = Mathf.Max(worldPos.y, SingleBehaviour<CollisionManager>.Instance.sceneBounds.min.y - 0.1f);
            finalPos = transform.parent.InverseTransformPoint(worldPos);
        }

        transform.localPosition = finalPos;

        // ClampMagnitude stops the damping step from overshooting past zero; e.g. damping 20 with
        // dt 0.1 gives factor 2, clamped so the force becomes exactly zero.
        _externalForce -= Vector3.ClampMagnitude(_externalForce * damingPushForce * Time.deltaTime, _externalForce.magnitude);
        _externalForce += _externalPushForce * Time.deltaTime;

        // Longer legs recover up to 8 times faster.
        var pushRecoveryLerptoZero = pushForceLerpToZero * Mathf.Lerp(1, 8, character.legLengthModifier);
        // Recovery is 0 for 0.1 s after a push and ramps to full by 0.25 s.
        var pushForceRecoverWait = Mathf.Lerp(0, 1, (Time.time - _pushForceRecoverTime - .1f) / 0.15f);
        _externalPushForce = Vector3.MoveTowards(_externalPushForce, Vector3.zero, Time.deltaTime * pushRecoveryLerptoZero * pushForceRecoverWait);

        // Longer legs halve the divisor, so the same displacement gives more roll.
        var bodyLerpPos = bodyVelocityOffsetClamp.x * Mathf.Lerp(1, .5f, character.legLengthModifier);
        var bodyOffset = (transform.localPosition.x - _originalLocalPos.x) / bodyLerpPos;

        // Fix body offset when walking backwards
        bodyOffset = Mathf.Sign(character.transform.forward.x) * Mathf.Lerp(0, 1, Mathf.Abs(character.transform.forward.x) / 0.5f) * bodyOffset;

        var rightAngle = anim.bodyOffsetToRotation.Evaluate(bodyOffset);
        var bodyRotationOffsetZ = Quaternion.AngleAxis(rightAngle, Vector3.right);

        var movingAmount = _movingVerticalOffsetTime / _movingVerticalOffsetDuration;
        // A drop in the normalized walk time means the cycle wrapped, so the next step leans the
        // other way.
        if (movingAmount < _forwardRotationTime) {
            _sidewaysWalkRotationSign = -_sidewaysWalkRotationSign;
        }
        _forwardRotationTime = movingAmount;

        var movingRotationOffset = character.animationCurveCombiner.GetBodyMovingRotationOffset(_forwardRotationTime * _verticalOffsetGroundedMovementWeight * (1 - _flyingLoopWeight), _sidewaysWalkRotationSign);
        // smoothSpeed is clamped by Lerp, so the walk rotation is at full strength from speed 1.
        movingRotationOffset = Quaternion.Lerp(Quaternion.identity, movingRotationOffset, smoothSpeed);

        _onTouchStartRotation = anim.onTouchStartRotationOffset.Evaluate(Time.time - _onTouchRotationAnimationStartTime, _onTouchRotationSign);
        _onTouchStartRotation = Quaternion.Lerp(Quaternion.identity, _onTouchStartRotation, _verticalOffsetGroundedMovementWeight);


        // One-second flying rotation loop, faded in by the loop weight.
        var flyingBodyRotationLoop = Quaternion.Lerp(Quaternion.identity, anim.flyingBodyRotationLoop.EvaluateNormalized((Time.time % 1f), 1f), _flyingLoopWeight);

        var tiltDirection = character.smoothVelocity;
        // Clamping x and y against z fixed at 1 keeps the look direction, and so the tilt, small.
        tiltDirection.x = Mathf.Clamp(tiltDirection.x, -.3f, .3f);
        tiltDirection.y = Mathf.Clamp(tiltDirection.y, -.2f, .2f);
        tiltDirection.z = 1;

        _flyingBodyRotation = Quaternion.Slerp(_flyingBodyRotation, Quaternion.LookRotation(tiltDirection, Vector3.up), Time.deltaTime * 10);
        _flyingBodyRotation = Quaternion.Lerp(Quaternion.identity, _flyingBodyRotation, _flyingLoopWeight);

        var isSimulatingSwimming = character.state == CharacterPlant.State.Flying && character.flyingState.simmulatingSwimming;

        // The target swimming rotation is tracked only while simulating swimming.
        if (isSimulatingSwimming) {
            _swimmingRotation = Quaternion.Lerp(_swimmingRotation, character.flyingState.swimmingRotation, Time.deltaTime * 20);
        }

        // The result is stored back, so outside simulated swimming with weight below 1, the
        // rotation decays toward identity over frames.
        _swimmingRotation = Quaternion.Lerp(Quaternion.identity, _swimmingRotation, _swimmingWeight * bodyLoopIntensity);

        // Under water the loop either adds to the simulated rotation or replaces it.
        if (character.flyingState.underWater) {
            var swimmingRotation = anim.swimmingBodyRotationLoop.EvaluateNormalized((Time.time % 1), 1f);

            if (isSimulatingSwimming) {
                _swimmingRotation *= swimmingRotation;
            } else {
                _swimmingRotation = swimmingRotation;
            }
        }

        // Quaternion products do not commute, so this order decides how the layers combine on top
        // of the cached rotation.
        transform.localRotation = _originalLocalRotation
            * movingRotationOffset
            * _landingRotation
            * flyingBodyRotationLoop
            * _flyingBodyRotation * _flyingBodyRotationStart
            * _onTouchStartRotation
            * bodyRotationOffsetZ
            * _swimmingRotation;
    }

    /// <summary>
    /// Restarts the anticipation window that Tick closes once it has passed.
    /// </summary>
    public override void OnJumpStart() {
        _doingJumpStart = true;
    }

    public override void OnJumpEnd() {
        _landingTime = Time.time;
        // Vertical speed relative to flyingMaxSpeed, clamped to 0 to 1; e.g. a speed of 10 against
        // a maximum of 20 gives 0.5.
        _landForceFactor = Mathf.Lerp(0, 1, Mathf.Abs(character.velocity.y) / character.flyingMaxSpeed);
    }

    public override void OnFlyStart() {
        // Mathf.Sign returns 1 for zero, so a target straight above or below counts as positive.
        _flyingDirectionSign = Mathf.Sign(character.flyingState.toTarget.x);
    }

    /// <summary>
    /// Restarts the recovery delay, scales the push by 1 to 8 with leg length, and caps the total
    /// at maxPushForce times 1 to 10.
    /// </summary>
    public void ApplyPushForce(Vector3 force) {
        _pushForceRecoverTime = Time.time;
        force *= Mathf.Lerp(1, 8, character.legLengthModifier);
        _externalPushForce = Vector3.ClampMagnitude(_externalPushForce + force, maxPushForce * Mathf.Lerp(1, 10, character.legLengthModifier));
    }

    public override void OnTouchStart(PanState panState) {
        // A new rotation starts, and its sign flips, only after the previous animation has
        // finished, so rapid taps don't restart it.
        if (Time.time - _onTouchRotationAnimationStartTime > _onTouchRotationAnimationDuration) {
            _onTouchRotationAnimationStartTime = Time.time;
            _onTouchRotationSign = -_onTouchRotationSign;
        }

        if (Time.time - _verticalOffsetAnimationStartTime > _verticalOffsetAnimationDuration) {
            _verticalOffsetAnimationStartTime = Time.time;
        }

        // Clears the drag distance so the jump crouch starts from nothing.
        _touchVerticalOffset = 0;
    }

    public override void OnTouchUpdate(PanState panState) {
        // Absolute vertical drag distance since the touch began, used as the crouch curve input.
        _touchVerticalOffset = Mathf.Abs((panState.CurrentTransformedPosition - panState.StartTransformedPosition).y);
    }

    public override void OnTouchEnd(PanState panState) {
        _touchVerticalOffset = 0;
    }

    /// <summary>
    /// The body gets the scale and its bones get the inverse, so the bones keep their size relative
    /// to the original; e.g. scale x 2 halves each bone's x.
    /// </summary>
    public void SetScaleModifier(Vector3 scale) {
        scaleModifier = scale;
        var invScale = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);

        for (int i = 0; i < _scaleModifiers.Length; i++) {

            var modifier = _scaleModifiers[i];
            var scaling = Vector3.Scale(modifier.originalScale, i == 0 ? scale : invScale);

            modifier.transform.localScale = scaling;

            // Active animation pose takes scale inverse effect away
            // Update animation's mesh's inverse pose so the animation can be scaled
            character.characterAnimator.UpdateAnimationWeightedTransform(modifier.transform, scaling);
        }
    }

    public void WobbleScale(float strength, float speed) {
        for (int i = 0; i < _scaleModifiers.Length; i++) {
            var modifier = _scaleModifiers[i];
            // Each transform is phase-shifted by 0.4 s per index; e.g. strength 0.1 swings between
            // 0.9 and 1.1.
            var scale = Mathf.Lerp(1 - strength, 1 + strength, Mathf.SmoothStep(0, 1, Mathf.PingPong((Time.time + i * 0.4f) * speed, 1)));
            var scalemul = new Vector3(scale, scale, scale);
            var invScale = new Vector3(1f / scalemul.x, 1f / scalemul.y, 1f / scalemul.z);

            var scaling = Vector3.Scale(modifier.originalScale, i == 0 ? scalemul : invScale);

            modifier.transform.localScale = scaling;

            // Active animation pose takes scale inverse effect away
            // Update animation's mesh's inverse pose so the animation can be scaled
            character.characterAnimator.UpdateAnimationWeightedTransform(modifier.transform, scaling);
        }
    }

    /// <summary>
    /// Collects the body and the root joint's children, skipping the one matching "bubble".
    /// </summary>
    void CacheScaleTransforms() {
        var rootJoint = transform.FindMatchingRecursively("root_jnt_anim", false);

        if (rootJoint == null) {
            return;
        }

        var childCount = rootJoint.childCount;

        var bubbleTransform = rootJoint.FindMatchingInChildren("bubble");
        // One slot for the body plus one per child; when bubble is found, its slot is dropped from
        // the count.
        _scaleModifiers = new TransformScaleModifer[childCount + (bubbleTransform == null ? 1 : 0)];
        _scaleModifiers[0] = new TransformScaleModifer(transform);

        var i = 1;

        for (int boneIndex = 0; boneIndex < childCount; boneIndex++) {
            var bone = rootJoint.GetChild(boneIndex);
            if (bone != bubbleTransform) {
                _scaleModifiers[i] = new TransformScaleModifer(bone);
                i++;
            }
        }
    }

    /// <summary>
    /// Keeps the scale captured at creation, so later scaling is relative to it and does not
    /// compound.
    /// </summary>
    private class TransformScaleModifer {
        public Transform transform;
        public Vector3 originalScale;

        public TransformScaleModifer(Transform trans) {
            this.transform = trans;
            originalScale = trans.localScale;
        }
    }
}
