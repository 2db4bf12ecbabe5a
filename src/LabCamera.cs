/*
 * Moves a Unity camera around a 2D scene rectangle by keeping a logical position: x and y are
 * where the view centres on the z = 0 plane, and z is the camera's z. The transform is written
 * only in UpdatePosition, where shake and the view-centre offset are applied. Callers pick one
 * mover per frame: follow-object tracking, finger panning, simple panning toward a target, or the
 * spring-damped deceleration that brakes the camera and pulls it back inside its bounds. All
 * movers share the constrain rectangles, which SetupConstrainRect rebuilds from the scene bounds
 * and the visible frustum whenever zoom or bounds change. Setup must run first, because it
 * captures the start position, the orthographic size, the rotations and the bounds.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class LabCamera : UpdateManagedBehaviour, ISetuppable, IUpdateManaged
{
    /// <summary>
    /// Largest slice of frame time given to one StepUpdateMovement call. With MAX_STEPS,
    /// deceleration covers at most 12 × 0.02 = 0.24 s per frame.
    /// </summary>
    private static float STEP_UPDATE_INTERVAL = 0.02f;

    private static int MAX_STEPS = 12;

    public Camera camera;

    [Header("Follow")]
    public CameraFollowObject followObject;

    public float maxFollowOffset;

    [Tooltip("How big the follow offset should be based on velocity")]
    public float velocityToFollowOffsetMultiplier;

    [Header("Bounds")]
    public Rect sceneBounds;

    public float softClampThreshold = 2f;

    private Vector3 _panVelocity;

    /// <summary>
    /// Logical position that movers write through SetCameraPosition; the transform only catches up
    /// in UpdatePosition.
    /// </summary>
    private Vector3 _unoffsettedPosition;

    /// <summary>
    /// Rectangle the view centre may occupy so the visible area stays inside sceneBounds.
    /// SetPosition, following and HasReachedFollowTarget use it.
    /// </summary>
    private Rect _originalConstrainRect;

    /// <summary>
    /// Constrain rectangle grown by softClampThreshold. Panning may overshoot into this margin and
    /// deceleration springs back out of it.
    /// </summary>
    private Rect _paddedConstrainRect;

    /// <summary>
    /// Remaining shake time in seconds, at most MAX_SHAKE_DURATION, counted down by
    /// UpdateCameraShake.
    /// </summary>
    private float _shakeAmount;

    private Vector2 _shakeDirection;

    private Vector3 _shakeOffset;

    private float _startOrthoSize;

    private float _zoom = 1f;

    /// <summary>
    /// Extra z added to the start z. Following sets it and panning decays it toward zero.
    /// </summary>
    private float _zoomOffset;

    private Vector3 _originalUnoffsetedPosition;

    /// <summary>
    /// Position is the offset from the camera's xy to the centre of the view on the z = 0 plane,
    /// which is nonzero when the camera is tilted. Size is the area visible there.
    /// </summary>
    private Rect _offsetFrustumSize;

    private float MAX_SHAKE_DURATION = 1f;

    public Vector2 zoomRubberBanding;

    public float minZoom = 0.5f;

    public float maxZoom = 2f;

    public float zoomSpeed = 0.8f;

    public float panSpeed = 0.5f;

    [NonSerialized]
    public Vector3 originalLocalPosition;

    private Quaternion _originalRotation;

    /// <summary>
    /// Original rotation tipped -2.5 degrees about x, blended in near the top edge when the scene
    /// controller is a LabController.
    /// </summary>
    private Quaternion _ceilRotation;

    private bool _dampCeilRotation;

    public void Setup()
    {
        // Uses _offsetFrustumSize as it stands, before SetupConstrainRect below refreshes it.
        UpdateCachedPosition();
        _originalUnoffsetedPosition = _unoffsettedPosition;
        SetupConstrainRect();
        followObject.Setup(this.maxFollowOffset, this.velocityToFollowOffsetMultiplier);
        _startOrthoSize = this.camera.orthographicSize;
        originalLocalPosition = base.transform.localPosition;
        _originalRotation = base.transform.rotation;
        _ceilRotation = _originalRotation * Quaternion.Euler(-2.5f, 0f, 0f);
        _dampCeilRotation = GameManager.Instance.currentSceneController is LabController;
    }

    protected override void Destroy()
    {
    }

    public void UpdateCachedPosition()
    {
        // Inverse of the write in UpdatePosition, ignoring shake: adds the view-centre offset back
        // to recover the logical position from the transform.
        _unoffsettedPosition = base.transform.position + Vec3.New(_offsetFrustumSize.position, 0f);
    }

    public Transform GetCameraFollow()
    {
        return followObject.followTransform;
    }

    public bool HasReachedFollowTarget()
    {
        // True once the logical position is within 0.1 units of the follow target; the constrain
        // rectangle is passed along to the follow object.
        return followObject.IsWithinDistanceToTarget(_unoffsettedPosition, _originalConstrainRect, 0.1f);
    }

    public void SetCameraFollow(Transform followTransform, Vector2? offset = null, float zOffset = 0f)
    {
        followObject.followTransform = followTransform;
        followObject.offset = ((!offset.HasValue) ? Vector2.zero : offset.Value);
        followObject.zOffset = zOffset;
    }

    public void UpdateFollowing()
    {
        // The follow object supplies x and y. z is rebuilt from the start z plus the follow
        // object's zoom offset, so the base depth never drifts.
        Vector3 position = followObject.GetPosition(_unoffsettedPosition, _originalConstrainRect);
        _zoomOffset = followObject.GetZoomOffset(_originalUnoffsetedPosition.z);
        position.z = _originalUnoffsetedPosition.z + _zoomOffset;
        SetCameraPosition(position);
    }

    public float GetCurrentZoom()
    {
        return _zoom;
    }

    public void SetOrthographicZoom(float newZoom)
    {
        // Size uses the raw zoom, while _zoom is clamped to the rubber-band range; start size 5
        // with zoom 2 gives size 2.5. The constrain rectangles are rebuilt because the visible
        // area changed.
        camera.orthographicSize = _startOrthoSize / newZoom;
        _zoom = Mathf.Clamp(newZoom, minZoom - zoomRubberBanding.x, maxZoom + zoomRubberBanding.y);
        SetupConstrainRect();
    }

    public void ZoomOrthograhicTowards(float zoom)
    {
        // The target is soft-clamped into the range widened by the rubber-band margins, then
        // approached by the fixed fraction zoomSpeed per call, so the rate depends on how often
        // this is called.
        float softClampedZoom = Utils.SoftClampPositional(zoom, new Vector2(minZoom - zoomRubberBanding.x, maxZoom + zoomRubberBanding.y), zoomRubberBanding);
        float newZoom = Mathf.Lerp(_zoom, softClampedZoom, zoomSpeed);
        SetOrthographicZoom(newZoom);
    }

    public void UpdateOrthographicZoomDeceleration()
    {
        // Pulls _zoom back into [minZoom, maxZoom] at rate 5 per second. With maxZoom 2, _zoom 2.2
        // and deltaTime 0.02, the factor is 0.1 and zoom becomes 2.18. Inside the range the target
        // equals _zoom, so nothing is set.
        float newZoom = Mathf.Lerp(_zoom, Mathf.Min(maxZoom, Mathf.Max(minZoom, _zoom)), Time.deltaTime * 5f);
        if (!Mathf.Approximately(newZoom, _zoom))
        {
            SetOrthographicZoom(newZoom);
        }
    }

    public void UpdateDeceleration()
    {
        // Splits the frame into slices of at most STEP_UPDATE_INTERVAL; deltaTime 0.05 runs steps
        // of 0.02, 0.02 and 0.01.
        float remainingTime = Time.deltaTime;
        int steps = 0;
        while (remainingTime > 0.001f && steps++ < MAX_STEPS)
        {
            float stepTime = Mathf.Min(remainingTime, STEP_UPDATE_INTERVAL);
            remainingTime -= stepTime;
            StepUpdateMovement(stepTime);
        }
        // After 12 steps any remainder is dropped, for example 0.06 s of a 0.3 s frame.
        if (remainingTime > 0.001f)
        {
            Debug.LogWarning("too low framerate, throwing away some time");
        }
    }

    public void PanTowardsPosition(Vector3 position)
    {
        Vector3 targetPosition = position;
        // Target x and y are soft-clamped against the padded rectangle using softClampThreshold.
        targetPosition.x = Utils.SoftClampPositional(targetPosition.x, new Vector2(_paddedConstrainRect.xMin, _paddedConstrainRect.xMax), softClampThreshold);
        targetPosition.y = Utils.SoftClampPositional(targetPosition.y, new Vector2(_paddedConstrainRect.yMin, _paddedConstrainRect.yMax), softClampThreshold);
        // Any z offset left by following decays toward zero at rate 3 per second, returning depth
        // to the start z.
        _zoomOffset = Mathf.Lerp(_zoomOffset, 0f, Time.deltaTime * 3f);
        targetPosition.z = _originalUnoffsetedPosition.z + _zoomOffset;
        // Moves the fixed fraction panSpeed of the way on each call, and the step actually taken
        // becomes the raw pan velocity.
        targetPosition = Vector3.Lerp(_unoffsettedPosition, targetPosition, panSpeed);
        Vector3 panVelocity = targetPosition - _unoffsettedPosition;
        SetCameraPosition(targetPosition);
        panVelocity.z = 0f;
        // Smoothed velocity in units per second, carried into the release spring; kept while time
        // is stopped.
        if (Time.deltaTime > 0f)
        {
            _panVelocity = Vector3.Lerp(_panVelocity, panVelocity / Time.deltaTime, 0.8f);
        }
    }

    public void PanSimplyTowards(Vector3 position)
    {
        Vector3 targetPosition = position;
        targetPosition.x = Utils.SoftClampPositional(targetPosition.x, new Vector2(_paddedConstrainRect.xMin, _paddedConstrainRect.xMax), softClampThreshold);
        targetPosition.y = Utils.SoftClampPositional(targetPosition.y, new Vector2(_paddedConstrainRect.yMin, _paddedConstrainRect.yMax), softClampThreshold);
        _zoomOffset = Mathf.Lerp(_zoomOffset, 0f, Time.deltaTime * 3f);
        targetPosition.z = _originalUnoffsetedPosition.z + _zoomOffset;
        // Same clamping and z decay as PanTowardsPosition, but eases by deltaTime × 10 and leaves
        // _panVelocity unchanged.
        targetPosition = Vector3.Lerp(_unoffsettedPosition, targetPosition, Time.deltaTime * 10f);
        SetCameraPosition(targetPosition);
    }

    public bool IsShaking()
    {
        // Shake counts down one unit per second, so a full 1 s shake reports true only for its
        // first 0.5 s.
        return _shakeAmount > MAX_SHAKE_DURATION * 0.5f;
    }

    public void StartCameraShake(float amount, Vector2 direction)
    {
        // Amounts above 1 play a sound: light up to 5, heavy above 5. The stored amount is still
        // capped at MAX_SHAKE_DURATION, so every shake lasts at most 1 s.
        if (amount > 1f)
        {
            SAEffect effect = ((!(amount > 5f)) ? AudioHub.lab.labCameraShake_light : AudioHub.lab.labCameraShake_heavy);
            AudioManager.PlayEffect(effect);
        }
        // A near-zero direction becomes (1, 1) normalised, so the shake runs diagonally on both
        // axes.
        if (direction.sqrMagnitude < 0.001f)
        {
            direction = Vector3.one;
        }
        _shakeDirection = direction.normalized;
        _shakeAmount = Mathf.Min(amount, MAX_SHAKE_DURATION);
    }

    public void UpdatePosition()
    {
        UpdateCameraShake();
        // Logical position plus shake, minus the view-centre offset, so a tilted camera's view
        // centre lands on the logical position. A NaN result keeps the previous transform.
        Vector3 position = _unoffsettedPosition + _shakeOffset - Vec3.New(_offsetFrustumSize.position, 0f);
        if (Utils.IsNan(position))
        {
            position = base.transform.position;
        }
        base.transform.position = position;
        if (_dampCeilRotation)
        {
            // Blends toward the tipped rotation as the camera nears the padded top edge.
            // SmoothStep gives 1 at the edge and 0 at 7 or more units below; 3.5 units below gives
            // 0.5.
            float distanceBelowTop = _paddedConstrainRect.yMax - position.y;
            base.transform.rotation = Quaternion.Lerp(_originalRotation, _ceilRotation, Mathf.SmoothStep(1f, 0f, distanceBelowTop / 7f));
        }
    }

    public bool HasDecelerationVelocity()
    {
        return _panVelocity.magnitude > 0.001f;
    }

    public Vector3 GetUnoffsettedPosition()
    {
        return _unoffsettedPosition;
    }

    public void StartFollow(float maxDuration = 1.5f)
    {
        // Starts the follow object from the current logical position, then runs one follow step
        // and a transform write at once so the camera moves this frame.
        followObject.Start(_unoffsettedPosition, _originalConstrainRect, maxDuration);
        UpdateFollowing();
        UpdatePosition();
    }

    public void SetSceneBounds(Rect bounds)
    {
        sceneBounds = bounds;
        SetupConstrainRect();
    }

    public void SetPosition(Vector3 position, bool constrain = true)
    {
        // Clamps into the constrain rectangle unless constrain is false. The transform changes
        // only on the next UpdatePosition.
        _unoffsettedPosition = ((!constrain) ? position : position.ClampedIntoRect(_originalConstrainRect));
    }

    public Vector3 GetPosition()
    {
        return _unoffsettedPosition;
    }

    public Vector3 GetStartPosition()
    {
        return _originalUnoffsetedPosition;
    }

    private void SetupConstrainRect()
    {
        Plane plane = new Plane(Vector3.forward, new Vector3(0f, 0f, 0f));
        _offsetFrustumSize = RotatedFrustumOnPlane(plane);
        Vector2 size = _offsetFrustumSize.size;
        Vector2 halfSize = size / 2f;
        // Grows the scene bounds to at least the view size around their centre, then shrinks them
        // by half the view. The result is every view centre that keeps the view inside, collapsing
        // to the scene centre when the view is larger than the scene.
        Rect rect = sceneBounds.Encapsulate(new Rect(sceneBounds.center - halfSize, size));
        _originalConstrainRect = rect.Expand(-halfSize);
        _paddedConstrainRect = _originalConstrainRect.Expand(softClampThreshold);
    }

    private Rect RotatedFrustumOnPlane(Plane plane)
    {
        // Projects screen points (0,0) and (width,height) onto the plane. Their absolute
        // difference is the visible size; their midpoint, minus the camera position with its
        // normal component removed, is the view-centre offset.
        Vector3 inBottomRight = camera.ScreenPositionToPositionOnPlane(new Vector2(Screen.width, Screen.height), plane);
        Vector3 inTopLeft = camera.ScreenPositionToPositionOnPlane(new Vector2(0f, 0f), plane);
        Vector3 size = Vec3.AbsDistance(inBottomRight, inTopLeft);
        Vector3 position = base.transform.position;
        Vector3 positionOnPlane = position - Vector3.Dot(position, plane.normal.normalized) * plane.normal.normalized;
        return new Rect((inTopLeft + inBottomRight) * 0.5f - positionOnPlane, size);
    }

    /// <summary>
    /// Same size measurement as RotatedFrustumOnPlane, without the offset.
    /// </summary>
    private Vector3 FrustumSizeOnPlane(Plane plane)
    {
        Vector3 inBottomRight = camera.ScreenPositionToPositionOnPlane(new Vector2(Screen.width, Screen.height), plane);
        Vector3 inTopLeft = camera.ScreenPositionToPositionOnPlane(new Vector2(0f, 0f), plane);
        return Vec3.AbsDistance(inBottomRight, inTopLeft);
    }

    private Vector3 DistanceToClosestEdge(Vector3 position, Rect rect)
    {
        Vector3 distance = Vector3.zero;
        float toXMin = Mathf.Min(-0.01f, rect.xMin - position.x);
        float toXMax = Mathf.Max(0.01f, rect.xMax - position.x);
        distance.x = ((!(Mathf.Abs(toXMin) < toXMax)) ? toXMax : toXMin);
        float toYMax = Mathf.Max(0.01f, rect.yMax - position.y);
        float toYMin = Mathf.Min(-0.01f, rect.yMin - position.y);
        distance.y = ((!(Mathf.Abs(toYMin) < toYMax)) ? toYMax : toYMin);
        return distance;
    }

    private void StepUpdateMovement(float diff)
    {
        // Edge weight is 0 at softClampThreshold or more inside the padded edge and rises to 1 at
        // it. The spring adds weight² × 420 per second away from that edge: threshold 2 and 0.5
        // from xMin give weight 0.75, and a 0.02 s step adds about 4.7 units/s inward.
        Vector3 edgeDistance = DistanceToClosestEdge(_unoffsettedPosition, _paddedConstrainRect);
        Vector3 clampedEdgeDistance = (Vec3.ComponentClamp(edgeDistance, Vector3.one * softClampThreshold) * 1f / softClampThreshold).Abs();
        Vector3 edgeWeight = Vector3.one - clampedEdgeDistance;
        edgeWeight.z = 0f;
        Vector3 springVelocity = -Vector3.Scale(Vector3.Scale(edgeWeight, edgeWeight), edgeDistance.Sign()) * 420f * diff;
        Vector3 damping = Vector3.one * 3f;
        // Damping is 3 per second in the open and 15 inside the edge band.
        if (edgeWeight.x > 0.001f)
        {
            damping.x = 15f;
        }
        if (edgeWeight.y > 0.001f)
        {
            damping.y = 15f;
        }
        _panVelocity += springVelocity;
        _panVelocity -= Vector3.Scale(damping, _panVelocity) * diff;
        Vector3 position = _unoffsettedPosition + _panVelocity * diff;
        // The step is hard-clamped to the padded rectangle and velocity is recomputed from the
        // real movement, so hitting the edge zeroes motion into it. diff is above 0.001 here, so
        // the division is defined.
        Vector3 clampedPosition = position.ClampedIntoRect(_paddedConstrainRect);
        _panVelocity = (clampedPosition - _unoffsettedPosition) / diff;
        _panVelocity.z = 0f;
        SetCameraPosition(clampedPosition);
    }

    private void UpdateCameraShake()
    {
        // The player preference turns shake off by dropping any remaining amount; the offset is
        // then cleared below.
        if (PlayerPrefs.GetInt("camera_shake_enabled", 1) == 0)
        {
            _shakeAmount = 0f;
        }
        if (_shakeAmount == 0f)
        {
            _shakeOffset = Vector3.zero;
            return;
        }
        // The offset eases toward a random point in the unit circle, stretched per axis by the
        // direction and scaled by half the fraction of shake left, so it fades as the amount
        // reaches zero.
        _shakeAmount = Mathf.MoveTowards(_shakeAmount, 0f, Time.deltaTime);
        _shakeOffset = Vector2.Lerp(_shakeOffset.XY(), Vector3.Scale(UnityEngine.Random.insideUnitCircle, _shakeDirection) * (_shakeAmount / MAX_SHAKE_DURATION) * 0.5f, Time.deltaTime * 30f);
    }

    private void SetCameraPosition(Vector3 position)
    {
        DebugDraw.Rect(_paddedConstrainRect, Color.green);
        _unoffsettedPosition = position;
    }
}
