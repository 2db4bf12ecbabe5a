/*
 * Poolable state for following a transform at an offset: following lasts until ReachTarget is
 * called and then for duration more seconds, with callbacks fired on reaching the target and on
 * completion.
 */
using UnityEngine;

public class TemporaryFollow : Reusable, IReusable
{
    public Transform transform;
    public Vector2 offset;
    public float zOffset;
    public float duration;
    public float startTime;
    public bool hasReachedTarget;
    public bool didComplete;

    public OnTemporaryFollowEvent onComplete;
    public OnTemporaryFollowEvent onReachedTarget;

    public bool ShouldBeFollowed()
    {
        // Always true before the target is reached; afterwards, with duration 2 and ReachTarget at
        // time 10, it stays true up to and including time 12.
        return !hasReachedTarget || Time.time - startTime <= duration;
    }

    public void ReachTarget()
    {
        hasReachedTarget = true;
        // The timestamp is taken on reaching the target, so the duration counts from this moment
        // rather than from when following began.
        startTime = Time.time;
        onReachedTarget?.Invoke(this);
    }

    public void Complete(bool canceled = false)
    {
        didComplete = !canceled;
        onComplete?.Invoke(this);
    }

    public void PrepareForRecycle()
    {
        hasReachedTarget = false;
        startTime = 0;
    }
}
