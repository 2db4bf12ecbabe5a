/*
 * Holds a spline to move along, a curve for speed on it, and when that movement starts and how
 * long it lasts.
 */
using PlaygroundSplines;
using UnityEngine;

public class FollowSpline
{
    public PlaygroundSpline spline;
    public AnimationCurve speedOnSplineCurve;
    public float startTime;
    public float duration;
}
