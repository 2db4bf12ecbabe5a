/*
 * Drives the hour, minute and second hands of an analog clock from the local system time, turning
 * each hand about its local X axis. Each frame the second and minute hands check whether their
 * value has changed; on a change they record the current rotation as the start, compute a new end
 * rotation and restart their animation. Elapsed time since that restart is fed through an
 * AnimationCurve to drive an unclamped slerp. The hour hand is set directly from the fractional
 * time of day, and a focus flag makes the animated hands snap instead of animating.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Clock : MonoBehaviour
{
    public Transform hoursTrans, minutesTrans, secondsTrans;

    /// <summary>
    /// 30 degrees per hour. For example, 3:30 gives TotalHours 3.5, so the hour hand sits at -105
    /// degrees.
    /// </summary>
    const float hoursToDegrees = (360f / 12f);
    const float minutesToDegrees = 6f;
    const float secondsToDegrees = 6f;

    public AnimationCurve secondsCurve;
    public AnimationCurve minutesCurve;
    int _secondsAmount = -1;
    float _secondsAnimationTime;
    Quaternion _secondsStartRotation;
    Quaternion _secondsEndRotation;
    int _minutesAmount = -1;
    float _minutesAnimationTime;
    Quaternion _minutesStartRotation;
    Quaternion _minutesEndRotation;
    /// <summary>
    /// Starts true so the first Update snaps both animated hands to the current time.
    /// </summary>
    bool _forceTimeSet = true;

    public void Update()
    {
        var now = DateTime.Now;

        int amountShouldBe = now.Second;
        if (amountShouldBe != _secondsAmount)
        {
            _secondsAnimationTime = Time.time;
            _secondsStartRotation = secondsTrans.localRotation;
            // The angle is negated so all hands turn the same way. For example, second 15 gives
            // -90 degrees about X.
            _secondsEndRotation = Quaternion.Euler(amountShouldBe * -1 * secondsToDegrees, 0, 0);
            _secondsAmount = amountShouldBe;
        }
        if (_forceTimeSet)
        {
            // Backdating the start by at least 10 seconds evaluates the curve far along its
            // length, so the hand jumps to its end pose instead of sweeping.
            _secondsAnimationTime = -10;
        }
        float timePassed = Time.time - _secondsAnimationTime;
        // An unclamped slerp lets curve values above 1 overshoot the target, then settle back.
        secondsTrans.localRotation = Quaternion.SlerpUnclamped(_secondsStartRotation, _secondsEndRotation, secondsCurve.Evaluate(timePassed));

        amountShouldBe = now.Minute;
        if (amountShouldBe != _minutesAmount)
        {
            _minutesAnimationTime = Time.time;
            _minutesStartRotation = minutesTrans.localRotation;
            _minutesEndRotation = Quaternion.Euler(amountShouldBe * -1 * minutesToDegrees, 0, 0);
            _minutesAmount = amountShouldBe;
        }
        if (_forceTimeSet)
        {
            _minutesAnimationTime = -10;
        }
        timePassed = Time.time - _minutesAnimationTime;
        minutesTrans.localRotation = Quaternion.SlerpUnclamped(_minutesStartRotation, _minutesEndRotation, minutesCurve.Evaluate(timePassed));

        var time = DateTime.Now.TimeOfDay;
        hoursTrans.localRotation = Quaternion.Euler((float)-time.TotalHours * hoursToDegrees, 0, 0);
        // Cleared only after both animated hands have read it, so a single frame snaps them
        // together.
        _forceTimeSet = false;
    }

    /// <summary>
    /// Regaining focus forces a snap on the next Update, so the hands don't sweep across the time
    /// that passed in the background.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if(focus)
        {
            _forceTimeSet = true;
        }
    }
}
