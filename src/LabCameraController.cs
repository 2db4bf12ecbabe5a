/*
 * Drives LabCamera each Tick through a state machine. Its states cover touch panning, panning
 * after a given transform, waiting out release deceleration or a stall, following a fixed
 * transform, and following queued temporary targets one at a time. A touch arrives through
 * ReceiveTouch as a retained PanState, which UpdateTouch polls before the state is handled, so a
 * press or release changes state in the same frame. Temporary follows come from a pool, wait in a
 * queue and are released with Unretain when they end or are cancelled. Each Tick ends with
 * labCamera.UpdatePosition, after the chosen mover has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabCameraController : UpdateManagedBehaviour, ITouchReceiver, ITickable, ISetuppable, IUpdateManaged
{
    private enum State
    {
        TemporaryFollowing,
        Following,
        Panning,
        PanFollowing,
        Waiting
    }

    /// <summary>
    /// Deceleration after a release lasts at least MIN and at most MAX seconds; see IsDecelerating.
    /// </summary>
    private float MAX_SLOW_DOWN_DURATION = 3f;

    private float MIN_SLOW_DOWN_DURATION = 2f;

    private TemporaryFollow _currentTemporaryFollow;

    /// <summary>
    /// Follow target restored when temporary following ends.
    /// </summary>
    private Transform _fixedFollow;

    private Transform _panTargetFollow;

    public LabCamera labCamera;

    private float _lastTouchReleasedTime;

    private PanState _panState;

    private State _state;

    private float _delayDuration;

    private float _delayStartTime;

    /// <summary>
    /// Negative means the stall has no upper limit.
    /// </summary>
    private float _maxDelayDuration = -1f;

    private ReusePool<TemporaryFollow> _temporaryFollowPool = new ReusePool<TemporaryFollow>(5, 10);

    /// <summary>
    /// Pending temporary follows in arrival order; each holds one pool retain until it is
    /// completed.
    /// </summary>
    private List<TemporaryFollow> _followQueue = new List<TemporaryFollow>(5);

    public void Setup()
    {
        TransitionToState(State.Waiting);
    }

    protected override void Destroy()
    {
        // Releases a pan still held at destruction.
        if (_panState != null)
        {
            _panState.Unretain();
        }
    }

    public void Tick()
    {
        // Releasing Y shakes the camera downward with amount 2, which plays the light sound and is
        // capped to 1 s.
        if (Input.GetKeyUp(KeyCode.Y))
        {
            labCamera.StartCameraShake(2f, Vector3.down);
        }
        // Touch is handled before the switch, so a release or a newly active pan takes effect this
        // frame.
        if (_panState != null)
        {
            UpdateTouch();
        }
        switch (_state)
        {
            case State.Panning:
            {
                // Finger travel is inverted before it is added to the pan's start offset, so the
                // camera moves opposite to the finger.
                Vector3 fingerTravel = _panState.StartTransformedPosition - _panState.CurrentTransformedPosition;
                labCamera.PanTowardsPosition(_panState.StartOffset + fingerTravel);
                break;
            }
            case State.PanFollowing:
            {
                labCamera.PanSimplyTowards(_panTargetFollow.position);
                break;
            }
            case State.Waiting:
                labCamera.UpdateDeceleration();
                // Leaves once deceleration and any stall delay are both over, or at once when a
                // non-negative max delay has passed.
                if ((!IsDecelerating() && !IsDelayed()) || !IsWithinMaxDelay())
                {
                    TransitionToState(State.Following);
                    labCamera.StartFollow();
                }
                break;
            case State.Following:
                // Queued temporary follows take priority over the fixed follow. The transition
                // comes from Following, so it cancels nothing.
                if (_followQueue.Count > 0)
                {
                    StartNextTemporaryFollow();
                    TransitionToState(State.TemporaryFollowing);
                }
                else
                {
                    labCamera.UpdateFollowing();
                }
                break;
            case State.TemporaryFollowing:
                // A follow ends when it is missing, its transform is destroyed (Unity compares
                // destroyed objects equal to null), or it should no longer be followed. Then the
                // next queued follow starts or the fixed follow resumes.
                if (_currentTemporaryFollow == null || _currentTemporaryFollow.transform == null || !_currentTemporaryFollow.ShouldBeFollowed())
                {
                    _currentTemporaryFollow.Complete(false);
                    _currentTemporaryFollow.Unretain();
                    _currentTemporaryFollow = null;
                    if (_followQueue.Count > 0)
                    {
                        StartNextTemporaryFollow();
                    }
                    else
                    {
                        labCamera.SetCameraFollow(_fixedFollow);
                        labCamera.StartFollow();
                        TransitionToState(State.Following);
                    }
                }
                labCamera.UpdateFollowing();
                // ReachTarget fires once per follow, on the first frame the camera is within 0.1
                // of the target.
                if (_currentTemporaryFollow != null && !_currentTemporaryFollow.hasReachedTarget && labCamera.HasReachedFollowTarget())
                {
                    _currentTemporaryFollow.ReachTarget();
                }
                break;
        }
        labCamera.UpdatePosition();
    }

    /// <summary>
    /// Leaving TemporaryFollowing cancels the current and all queued temporary follows and restores
    /// the fixed follow. A touch pan, a pan follow, a stall or ForceFollow all pass through here.
    /// </summary>
    private void TransitionToState(State state)
    {
        State previousState = _state;
        _state = state;
        switch (previousState)
        {
            case State.TemporaryFollowing:
                DequeueFollows();
                labCamera.SetCameraFollow(_fixedFollow);
                break;
        }
    }

    private void DequeueFollows()
    {
        // Completes with true and releases the current follow and every queued follow, then
        // empties the queue.
        if (_currentTemporaryFollow != null)
        {
            _currentTemporaryFollow.Complete(true);
            _currentTemporaryFollow.Unretain();
            _currentTemporaryFollow = null;
        }
        for (int i = 0; i < _followQueue.Count; i++)
        {
            _followQueue[i].Complete(true);
            _followQueue[i].Unretain();
        }
        _followQueue.Clear();
    }

    private void StartNextTemporaryFollow()
    {
        if (_followQueue.Count == 0)
        {
            Debug.LogWarning("Trying to start temporary follow but there's nothing in queue");
        }
        // The previous follow's pool retain is dropped before it is replaced.
        if (_currentTemporaryFollow != null)
        {
            _currentTemporaryFollow.Unretain();
        }
        _currentTemporaryFollow = _followQueue[0];
        _followQueue.RemoveAt(0);
        labCamera.SetCameraFollow(_currentTemporaryFollow.transform, _currentTemporaryFollow.offset, _currentTemporaryFollow.zOffset);
        labCamera.StartFollow();
    }

    private bool IsDelayed()
    {
        float elapsed = Time.time - _delayStartTime;
        return elapsed < _delayDuration;
    }

    private bool IsWithinMaxDelay()
    {
        return _maxDelayDuration < 0f || Time.time - _delayStartTime < _maxDelayDuration;
    }

    private bool IsDecelerating()
    {
        float timeSinceRelease = Time.time - _lastTouchReleasedTime;
        // True while velocity remains or for 2 s after release, but never past 3 s. A release 2.5
        // s ago with velocity left still counts as decelerating; at 3 s it stops.
        return (labCamera.HasDecelerationVelocity() || timeSinceRelease < MIN_SLOW_DOWN_DURATION) && timeSinceRelease < MAX_SLOW_DOWN_DURATION;
    }

    private void UpdateTouch()
    {
        if (_panState.IsReleased())
        {
            _panState.Unretain();
            _panState = null;
            _lastTouchReleasedTime = Time.time;
            if (_state == State.Panning)
            {
                // Ending a pan stalls with no delay and no limit, so Waiting lasts only for the
                // deceleration.
                StallCamera(0f, -1f);
            }
        }
        else if (_panState.IsActive())
        {
            // Each frame an active pan reasserts Panning, which cancels any temporary following.
            TransitionToState(State.Panning);
        }
    }

    public Transform GetCurrentCameraFollow()
    {
        return labCamera.GetCameraFollow();
    }

    public Transform GetFixedCameraFollow()
    {
        return _fixedFollow;
    }

    public void SetFixedCameraFollow(Transform followTransform)
    {
        _fixedFollow = followTransform;
        // During temporary following only the field changes; the new target is applied when
        // temporary following ends.
        if (_state != State.TemporaryFollowing)
        {
            labCamera.SetCameraFollow(followTransform);
        }
    }

    public void SetPanFollowing(Transform followTransform)
    {
        _panTargetFollow = followTransform;
        // ForceFollow does nothing in PanFollowing; a touch pan or StallCamera leaves it.
        TransitionToState(State.PanFollowing);
    }

    public void QueueTemporaryCameraFollow(Transform transform, float duration, Vector2? offset = null, float zOffset = 0f, OnTemporaryFollowEvent onComplete = null, OnTemporaryFollowEvent onReachedTarget = null)
    {
        // The follow waits in the queue until the controller is in Following. Leaving
        // TemporaryFollowing cancels it along with the rest.
        TemporaryFollow follow = _temporaryFollowPool.GetRetainedReusable();
        follow.transform = transform;
        follow.duration = duration;
        follow.offset = ((!offset.HasValue) ? Vector2.zero : offset.Value);
        follow.zOffset = zOffset;
        follow.onComplete = onComplete;
        follow.onReachedTarget = onReachedTarget;
        _followQueue.Add(follow);
    }

    public void ForceFollow(float delay = 0f)
    {
        // Panning and PanFollowing are not interrupted here. A zero delay follows at once; any
        // other delay stalls with no max.
        if (_state != State.Panning && _state != State.PanFollowing)
        {
            if (delay == 0f)
            {
                TransitionToState(State.Following);
                labCamera.StartFollow();
            }
            else
            {
                StallCamera(delay);
            }
        }
    }

    public void StallCamera(float duration = 0f, float maxDuration = -1f)
    {
        // Waiting ends after duration once deceleration stops, or after maxDuration regardless
        // when that is not negative.
        _delayDuration = duration;
        _maxDelayDuration = maxDuration;
        _delayStartTime = Time.time;
        TransitionToState(State.Waiting);
    }

    public bool IsTemporaryFollowing()
    {
        return _state == State.TemporaryFollowing;
    }

    public int GetTouchPriority()
    {
        return 1;
    }

    public bool ShouldReceiveTouch(STTouch touch)
    {
        LabController currentSceneController = GameManager.Instance.GetCurrentSceneController<LabController>();
        // Allows one pan at a time, and none while the current LabController's tutorial locks
        // panning; with no LabController, panning is allowed.
        return _panState == null && (currentSceneController == null || !currentSceneController.tutorialManager.IsLockingCameraPan());
    }

    public void ReceiveTouch(STTouch touch)
    {
        _panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
        _panState.Setup(touch, TouchToPosition, TouchOffset);
    }

    public Vector3 TouchToPosition(STTouch touch)
    {
        Vector3 position = Vec3.New(touch.Position, labCamera.GetUnoffsettedPosition().z);
        // World point of the touch relative to the camera's logical position; the logical z is
        // passed as the screen-point depth.
        return labCamera.camera.ScreenToWorldPoint(position) - labCamera.GetUnoffsettedPosition();
    }

    public Vector3 TouchOffset(Vector3 position)
    {
        // Returns the logical camera position as the pan offset.
        return labCamera.GetUnoffsettedPosition();
    }
}
