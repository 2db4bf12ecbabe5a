/*
 * Computes where a 2D camera should sit each frame to follow followTransform inside a clamp
 * rectangle. Start records the camera's position and time and derives an ease-in duration from the
 * distance to the target. Until progress reaches 1, GetPosition moves along
 * StartCameraFollowAnimationCurve from that start to the target; after that it eases toward the
 * target while holding within _maxOffset of it. The target adds offset and a speed offset that
 * leans against the follower's velocity and is updated on every GetPosition call. followTransform
 * must be set before Start, which reads it.
 */
using System;
using UnityEngine;

[Serializable]
public struct CameraFollowObject {
    [NonSerialized]
    public Transform followTransform;
    [NonSerialized]
    public Vector2 offset;
    [NonSerialized]
    public float zOffset;
    public float zoomDuration;
    
    /// <summary>
    /// Kept across Start calls; only UpdateFollowSpeedOffset changes it.
    /// </summary>
    Vector2 _speedOffset;
    Vector3 _previousPosition;

    bool _targetReached;

    Vector3 _startPosition;
    float _startTime;
    float _startAnimationDuration;

    float _maxOffset;
    float _velocityToOffsetMultiplier;

    float _startZOffset;

    public void Setup (float maxOffset, float velocityToOffsetMultiplier) {
        _maxOffset = maxOffset;
        _velocityToOffsetMultiplier = velocityToOffsetMultiplier;
    }
    
    public Vector3 GetPosition (Vector3 currentPosition, Rect clampRect) {
        UpdateFollowSpeedOffset();

        var targetPosition = GetTargetPosition (clampRect);
        targetPosition = targetPosition.ClampedIntoRect (clampRect);

        // Eases Time.deltaTime of the way from the camera to the target, then limits what remains
        // per axis by _maxOffset through Vec3.ComponentClamp, so a far target pulls the result
        // close to it.
        var approximateTargetPosition = Vector3.Lerp (currentPosition, targetPosition, Time.deltaTime);
        var approximateTargetDistance = targetPosition - approximateTargetPosition;
        var clampedDistanceOffset = Vec3.ComponentClamp (approximateTargetDistance, Vector3.one * _maxOffset);
        var clampedTargetPosition = targetPosition - clampedDistanceOffset;

        // Once the intro has finished, the trailing position is used and clamped again, because
        // subtracting the offset can move it outside the rectangle.
        if (_targetReached)
            return clampedTargetPosition.ClampedIntoRect (clampRect);

        if (Single.IsInfinity (_startAnimationDuration))
            _startAnimationDuration = 0f;

        var progress = AnimationCurveManager.CurrentProgressFromStartAndDuration (_startTime, _startAnimationDuration);
        
        // A value of exactly 1 latches _targetReached; this call still returns the curve point,
        // and later calls take the trailing path above.
        if (progress == 1.0f)
            _targetReached = true;

        if (Single.IsInfinity (progress)) 
            progress = 0.0f;

        // The target is built with z 0, so z goes from the start position's z toward 0 here;
        // GetZoomOffset supplies depth separately.
        var positionOnCurve = Vector3.LerpUnclamped (_startPosition, targetPosition, AnimationCurveManager.Instance.StartCameraFollowAnimationCurve.Evaluate (progress));
        return positionOnCurve;
    }

    public float GetZoomOffset (float originalZPosition) {
        var progress = AnimationCurveManager.CurrentProgressFromStartAndDuration (_startTime, zoomDuration);
        // Shares _startTime with the position intro but is timed by zoomDuration, going from the
        // camera's z offset at Start to zOffset.
        return Mathf.LerpUnclamped (_startPosition.z - originalZPosition, zOffset, AnimationCurveManager.Instance.StartCameraFollowAnimationCurve.Evaluate (progress));
    }

    public void Start (Vector3 currentCameraPosition, Rect clampRect, float maxDuration) {
        StartFollowAnimation (currentCameraPosition, clampRect, maxDuration);
    }
    
    Vector3 GetTargetPosition (Rect clampRect) {
        var targetPosition = Vec3.New ((Vector2) followTransform.position + offset + _speedOffset, 0f);
        return targetPosition.ClampedIntoRect (clampRect);
    }

    public bool HasReachedTarget () {
        return _targetReached;
    }

    public bool IsWithinDistanceToTarget (Vector3 currentPosition, Rect clampRect, float distance) {
        var targetPosition = GetTargetPosition (clampRect);
        // Only x and y are compared, using squared lengths to avoid a square root: a distance of 2
        // tests sqrMagnitude < 4.
        return Vec2.New (currentPosition - targetPosition).sqrMagnitude < distance * distance;
    }
    
    void StartFollowAnimation (Vector3 currentCameraPosition, Rect clampRect, float maxDuration) {
        // Duration is a hundredth of the squared distance, clamped between min(0.3, maxDuration)
        // and maxDuration. Example: a distance of 10 gives 1; a distance of 5 gives 0.25, raised
        // to 0.3.
        _startAnimationDuration = Mathf.Clamp (Vec2.New (currentCameraPosition - GetTargetPosition(clampRect)).sqrMagnitude * 0.01f, Mathf.Min (0.3f, maxDuration), maxDuration);
        _startPosition = currentCameraPosition;
        // Resetting this keeps the first speed sample from measuring movement made before Start.
        _previousPosition = followTransform.position;
        _startTime = Time.time;
        _targetReached = false;
    }
    
    void UpdateFollowSpeedOffset () {
        // A Time.deltaTime of 0 (time stopped) would make the speed infinite or NaN, so the offset
        // is kept as it is.
        if (Time.deltaTime == 0f)
            return;

        var position = followTransform.position;
        // Example: a move of 0.1 in a frame of 0.02 s is a speed of 5; with a multiplier of 0.1
        // the target offset is -0.5.
        var followerSpeed = (Vector2) ((position - _previousPosition).XY() / Time.deltaTime);
        var targetSpeed = -followerSpeed * _velocityToOffsetMultiplier;

        // Vector3.Lerp clamps t to 1, so the offset moves 2·deltaTime of the way per frame (about
        // 3% at 60 fps) and snaps once deltaTime reaches 0.5.
        _speedOffset = Vector3.Lerp (_speedOffset, targetSpeed, 
                                    Time.deltaTime * 2f);

        _previousPosition = position;
    }
}
