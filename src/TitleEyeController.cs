/*
 * Animates title-screen eyes and lids. The touch delegate registered in Start begins a follow when
 * a touch starts, schedules a blink if none happened recently, and smooths the touch position
 * while it's held. Update keeps a follow timer topped up while a touch or reaction is active and
 * no blink is pending. Once the touch ends, the timer counts down; eyes track the touch while it
 * is non-negative and wander idly otherwise. Lids scale toward closed or resting sizes on an
 * alternating blink timer. Surprise() doubles the speeds, pins both timers high and stops
 * listening to touches.
 */
using System.Collections.Generic;
using UnityEngine;

public class TitleEyeController : MultiBehaviour<TitleEyeController>
{
    public Transform[] eyes;
    public Transform[] lowerLids;
    public Transform[] upperLids;
    public bool isSleepy;
    public AnimationCurve startFollowTouchSpeedCurve;
    Vector3[] _orgEyesPos;
    Vector3[] _orgEyesLocalPos;
    Vector3[] _lowerOrgPos;
    Vector3[] _upperOrgPos;
    Vector3[] _lowerOrgScale;
    Vector3[] _upperOrgScale;

    STTouch _touch;
    float _touchTimer;
    Vector3 _touchPos;
    bool _isTouchReactionPending;
    Vector3 _touchTarget;
    float _touchFollowStartTime;

    float _eyeDirTimer;
    Vector3 _eyeDir;

    bool _isBlinking;
    float _blinkTimer;
    float _blinkSpeed;
    float _lastBlinkTime;
    /// <summary>
    /// Counts blinks still to start before eyes may follow. It drops when a blink starts closing,
    /// and values at or below zero all mean none.
    /// </summary>
    int _blinkPendingCount;

    bool _isSurprised;
    /// <summary>
    /// Per-instance factor between 0.8 and 1.2 that varies follow and blink timing.
    /// </summary>
    float _random;

    const float EYE_RADIUS = 0.15f;
    const float EYE_FOLLOW_TOUCH_RADIUS = 0.1f;

    public float eyeFollowTouchSpeed = 1f;
    public float eyeIdleDirectionSpeed = 1f;
    public float eyeIdleChangeDirectionIntervalFactor = 1f;
    public float eyeBlinkDurationFactor = 1f;
    public float eyeBlinkIntervalFactor = 1f;

    void Start()
    {
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, int.MaxValue);

        // Store original positions.
        _orgEyesPos = new Vector3[eyes.Length];
        _orgEyesLocalPos = new Vector3[eyes.Length];
        for (int i = 0; i < eyes.Length; i++)
        {
            var trans = eyes[i];
            _orgEyesPos[i] = trans.position;
            _orgEyesLocalPos[i] = trans.localPosition;
        }
        _lowerOrgPos = new Vector3[lowerLids.Length];
        _lowerOrgScale = new Vector3[lowerLids.Length];
        for (int i = 0; i < lowerLids.Length; i++)
        {
            var trans = lowerLids[i];
            _lowerOrgPos[i] = trans.localPosition;
            _lowerOrgScale[i] = trans.localScale;
        }
        _upperOrgPos = new Vector3[upperLids.Length];
        _upperOrgScale = new Vector3[upperLids.Length];
        for (int i = 0; i < upperLids.Length; i++)
        {
            var trans = upperLids[i];
            _upperOrgPos[i] = trans.localPosition;
            _upperOrgScale[i] = trans.localScale;
        }

        // Prepare randoms.
        _random = Random.Range(0.8f, 1.2f);
    }

    void OnTouch(List<STTouch> touches)
    {
        if (_touch == null) // Begin a new touch.
        {
            // Blink immediately if it's not a recent blink.
            if (Time.time - _lastBlinkTime > 0.5f)
            {
                // Gives a timer between -0.1 and 0.05 s, so the next blink starts within 0.05 s
                // and clears the pending count.
                _blinkTimer = Random.Range(-0.1f, 0.05f);
                _blinkPendingCount = 1;
            }
            else
            {
                _blinkPendingCount = 0;
            }

            _isTouchReactionPending = true;
            // Only the first touch in the list is tracked.
            for (int i = 0; i < touches.Count; i++)
            {
                var touch = touches[i];
                _touch = touch;
                _touchTarget = SimplyTouch.PositionAtZPerspective(_touch.Position, 0);
                break;
            }
        }
        else
        {
            if (_blinkPendingCount <= 0) // Only move if not blinking.
            {
                // Smoothing of 10*dt is frozen while a blink is pending.
                _touchPos = Vector3.Lerp(_touchPos, SimplyTouch.PositionAtZPerspective(_touch.Position, 0), Time.deltaTime * 10);
            }

            // Check if touch released.
            if (_touch.State == STTouchState.Release)
            {
                _touch = null;
            }
        }
    }

    void Update()
    {
        // Check if touch reaction pending.
        if (_touch != null || _isTouchReactionPending)
        {
            if (_blinkPendingCount <= 0 || _isSurprised) // Must finish blink first.
            {
                // If not surprised, wait a little bit before starting the reaction, otherwise follow immediately.
                if (!_isSurprised)
                {
                    // Held at 1.2*_random while touching. With _random 1, eyes keep following for
                    // 1.2 s after release. When surprised, the 1000 set by Surprise is kept.
                    _touchTimer = 1.2f * _random;
                }

                if (_isTouchReactionPending)
                {
                    _touchFollowStartTime = Time.time;
                    _isTouchReactionPending = false;
                    // The first follow frame snaps the smoothed position to the touch-down point.
                    _touchPos = _touchTarget;
                }
            }
        }
        else // If no touch reaction pending, decrement timer.
        {
            _touchTimer -= Time.deltaTime;
        }

        // Update eyes.
        if (_touchTimer >= 0) // Eyes following touch.
        {
            // startFollowTouchSpeedCurve, evaluated on time since the follow began, ramps the
            // follow speed.
            float lerp = Time.deltaTime * 15 * eyeFollowTouchSpeed * startFollowTouchSpeedCurve.Evaluate(Time.time - _touchFollowStartTime);
            if (_isSurprised) lerp *= 2;
            for (int i = 0; i < eyes.Length; i++)
            {
                var eye = eyes[i];
                // Offset to the touch is flattened, limited to 0.1, and kept non-upward for sleepy
                // eyes. It is added to the original local position, then that total is limited to
                // 0.15 from the parent origin.
                Vector3 localPos = eye.TransformDirection(_touchPos - _orgEyesPos[i]);
                localPos.z = 0;
                Vector3 clampedLocalPos = Vector3.ClampMagnitude(localPos, EYE_FOLLOW_TOUCH_RADIUS);
                if (isSleepy && clampedLocalPos.y > 0) clampedLocalPos.y = 0;
                Vector3 currentLocalPos = eye.localPosition;
                clampedLocalPos.z = 0;
                Vector3 pos = _orgEyesLocalPos[i] + clampedLocalPos;
                pos = Vector3.ClampMagnitude(pos, EYE_RADIUS);

                currentLocalPos = Vector3.LerpUnclamped(currentLocalPos, pos, lerp);
                eye.localPosition = currentLocalPos;
            }
        }
        else // Eyes idling.
        {
            _eyeDirTimer -= Time.deltaTime;
            if (_eyeDirTimer <= 0)
            {
                // A new idle direction comes every 0.4 to 2 s, scaled by the factor, as a random
                // point on the 0.15 circle.
                _eyeDirTimer = Random.Range(0.4f, 2f) * eyeIdleChangeDirectionIntervalFactor;
                var dirAngle = Random.Range(0, Mathf.PI * 2);
                _eyeDir = new Vector3(Mathf.Sin(dirAngle), Mathf.Cos(dirAngle), 0) * EYE_RADIUS;
                if (isSleepy && _eyeDir.y > 0) _eyeDir.y = 0;
            }
            for (int i = 0; i < eyes.Length; i++)
            {
                var eye = eyes[i];
                var pos = eye.localPosition;
                // Each frame covers a fixed fraction (0.1 times the speed) of the remaining gap,
                // regardless of deltaTime.
                pos = pos + ((_orgEyesLocalPos[i] + _eyeDir - pos) * EYE_FOLLOW_TOUCH_RADIUS * eyeIdleDirectionSpeed);
                pos = Vector3.ClampMagnitude(pos, EYE_RADIUS);
                eye.localPosition = pos;
            }
        }

        // Update lids.

        _blinkTimer -= Time.deltaTime;
        if (_blinkTimer <= 0)
        {
            // The timer alternates. A starting blink stays closed 0.12*_random*factor s, then the
            // eyes stay open 1.8 to 5 s. Closing speed is Lerp(1.5, 1, t): with _random 0.8 and
            // factor 1, t is 0.8 and the speed is 1.1. Opening is 1.2 times faster.
            _blinkTimer = !_isBlinking ? 0.12f * _random * eyeBlinkDurationFactor : Random.Range(1.8f, 5f) * eyeBlinkIntervalFactor;
            if (_isBlinking) _blinkSpeed *= 1.2f;
            else
            {
                _blinkPendingCount--;
                _blinkSpeed = Mathf.Lerp(1.5f, 1, _blinkTimer / 0.12f);
            }
            _isBlinking = !_isBlinking;
            if(_isBlinking)
            {
                _lastBlinkTime = Time.time;
            }
        }
        // At 60 fps and speed 1, lids cover about a third of the gap each frame.
        float blinkLerp = Time.deltaTime * 20 * _blinkSpeed;
        if (_isSurprised) blinkLerp *= 2;

        for (int i = 0; i < lowerLids.Length; i++)
        {
            var lid = lowerLids[i];
            var scale = lid.localScale;
            // A closed lower lid targets a Y scale of 1, and an open one returns to its original
            // scale.
            float targetY = !_isBlinking ? _lowerOrgScale[i].y : 1f;
            scale.y = Mathf.Lerp(scale.y, targetY, blinkLerp);
            lid.localScale = scale;
        }
        // Sleepy upper lids stay where they are unless surprised. Surprised sleepy lids open to a
        // Y scale of 0.
        if (!isSleepy || (isSleepy && _isSurprised))
        {
            for (int i = 0; i < upperLids.Length; i++)
            {
                var lid = upperLids[i];
                var scale = lid.localScale;
                float targetY = !_isBlinking ? (!isSleepy || !_isSurprised ? _upperOrgScale[i].y : 0) : 1;
                scale.y = Mathf.Lerp(scale.y, targetY, blinkLerp);
                lid.localScale = scale;
            }
        }
    }

    public void Surprise()
    {
        _isSurprised = true;
        _isBlinking = false;
        // Pushes the next blink and the end of the follow out by about 1000 s, so the surprised
        // eyes stay open and keep following.
        _blinkTimer = 1000;
        _touchTimer = 1000;

        SingleBehaviour<SimplyTouch>.Instance.RemoveTouchDelegate(OnTouch);
    }
}
