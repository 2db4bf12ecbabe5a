/*
 * Drives a set of LookAtTransform rigs toward one target, which can be a collider's bounds centre,
 * a fixed position or an offset transform, chosen through State by the LookAt* calls. Each LookAt*
 * call records the target, a weight and an optional auto-stop delay. Tick resolves the target to a
 * world position, remembers it, and feeds it to every rig with a weight and a blend speed. After
 * Stop, Tick keeps feeding the remembered position for a grace period, and doingLookAt reports
 * whether any rig is still moving. Setup must run before Tick so each rig is initialised.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterLookAt : CharacterSubcomponent
{
    /// <summary>
    /// Selects which field GetLookAtPosition reads; None means no active target.
    /// </summary>
    public enum State
    {
        None,
        Collider,
        Position,
        Transform
    }

    [NonSerialized]
    public CharacterLookAt.State state;

    [NonSerialized]
    public Collider colliderToLookAt;

    [NonSerialized]
    public Vector3 positionToLookAt;

    [NonSerialized]
    public OffsetTransform transformToLookAt;

    [NonSerialized]
    public bool doingLookAt;

    /// <summary>
    /// Passed to every rig as the up reference on each Tick.
    /// </summary>
    [NonSerialized]
    public Vector3 upVector = Vector3.up;

    public LookAtTransform[] lookAtTransforms;

    /// <summary>
    /// Refreshed on every tick that has a target, so the grace period after Stop counts from the
    /// last such tick.
    /// </summary>
    private float _lastLookAtTime;

    private float _lookAtWeight;

    /// <summary>
    /// Last resolved target, kept after Stop so the rigs can keep aiming at it during the grace
    /// period.
    /// </summary>
    private Vector3 _lastLookAtPosition;

    /// <summary>
    /// A negative value turns the auto-stop off.
    /// </summary>
    private float _autoStopLookingAfterXSeconds = -1f;

    /// <summary>
    /// Time of the latest LookAt* call, which is where the auto-stop delay starts counting.
    /// </summary>
    private float _setLookAtTime;

    /// <summary>
    /// Grace period in seconds after Stop; Stop overwrites it, and the auto-stop passes 0.
    /// </summary>
    private float _timeToContinueLookAtAfterStop = 1f;

    public CharacterLookAt()
    {
    }

    /// <summary>
    /// Expects lookAtTransforms to be assigned, since every entry is initialised here.
    /// </summary>
    public override void Setup()
    {
        for (int i = 0; i < this.lookAtTransforms.Length; i++)
        {
            this.lookAtTransforms[i].Setup();
        }
    }

    public override void Tick()
    {
        if (!base.shouldUpdate)
        {
            return;
        }
        // Example: LookAtPosition at time 10 with a delay of 2 stops looking on the first tick
        // after time 12; a negative delay skips this check.
        if (this._autoStopLookingAfterXSeconds >= 0f && Time.time - this._setLookAtTime > this._autoStopLookingAfterXSeconds)
        {
            this.Stop(0f);
        }
        bool isLooking = this.state != CharacterLookAt.State.None;
        if (isLooking)
        {
            this._lastLookAtTime = Time.time;
            // Every state other than None yields a position, so Value always has one here.
            Vector3? lookAtPosition = this.GetLookAtPosition();
            this._lastLookAtPosition = lookAtPosition.Value;
        }
        else if (Time.time - this._lastLookAtTime < this._timeToContinueLookAtAfterStop)
        {
            // Within the grace period the rigs keep the full weight on the last position instead
            // of releasing it.
            isLooking = true;
        }
        // The weight is either the caller's weight or 0, and releasing blends at half the looking
        // speed; with deltaTime 0.02 that is 0.001 against 0.002.
        float weight = (!isLooking ? 0f : 1f) * this._lookAtWeight;
        float lerpSpeed = Time.deltaTime * (!isLooking ? 0.05f : 0.1f);
        bool allFinished = true;
        for (int i = 0; i < this.lookAtTransforms.Length; i++)
        {
            LookAtTransform lookAtTransform = this.lookAtTransforms[i];
            bool finished = lookAtTransform.LookAt(this._lastLookAtPosition, weight, lerpSpeed, new Vector3?(this.upVector));
            // A single unfinished rig is enough to keep doingLookAt true.
            allFinished = (!finished ? false : allFinished);
        }
        this.doingLookAt = !allFinished;
    }

    /// <summary>
    /// Earlier collider or transform references stay set, but they are not read once state is
    /// Position.
    /// </summary>
    public void LookAtPosition(Vector3 position, float weight = 1f, float autoStopLookingAfterXSeconds = -1f)
    {
        this._setLookAtTime = Time.time;
        this._autoStopLookingAfterXSeconds = autoStopLookingAfterXSeconds;
        this.positionToLookAt = position;
        this.state = CharacterLookAt.State.Position;
        this._lookAtWeight = weight;
    }

    public void LookAtTransform(Transform transform, Vector3 offset = default(Vector3), float weight = 1f, float autoStopLookingAfterXSeconds = -1f)
    {
        this._setLookAtTime = Time.time;
        this._autoStopLookingAfterXSeconds = autoStopLookingAfterXSeconds;
        // A null transform clears any target through Stop(0), yet the weight and auto-stop values
        // still update.
        if (transform == null)
        {
            this.Stop(0f);
        }
        else
        {
            this.transformToLookAt.transform = transform;
            this.transformToLookAt.offset = offset;
            this.state = CharacterLookAt.State.Transform;
        }
        this._lookAtWeight = weight;
    }

    public void LookAtCollider(Collider collider, float weight = 1f, float autoStopLookingAfterXSeconds = -1f)
    {
        this._setLookAtTime = Time.time;
        this._autoStopLookingAfterXSeconds = autoStopLookingAfterXSeconds;
        if (collider == null)
        {
            this.Stop(0f);
        }
        else
        {
            this.colliderToLookAt = collider;
            this.state = CharacterLookAt.State.Collider;
        }
        this._lookAtWeight = weight;
    }

    /// <summary>
    /// Clears both references and the state; Tick keeps aiming at the last position for the given
    /// number of seconds.
    /// </summary>
    public void Stop(float timeToContinueLookAtAfterStop = 0f)
    {
        this.colliderToLookAt = null;
        this.transformToLookAt.transform = null;
        this._timeToContinueLookAtAfterStop = timeToContinueLookAtAfterStop;
        this.state = CharacterLookAt.State.None;
    }

    public Vector3? GetLookAtPosition()
    {
        switch (this.state)
        {
            case CharacterLookAt.State.None:
                {
                    return null;
                }
            case CharacterLookAt.State.Collider:
                {
                    // The bounds are read on every call, so a moving collider is followed.
                    return new Vector3?(this.colliderToLookAt.bounds.center);
                }
            case CharacterLookAt.State.Position:
                {
                    return new Vector3?(this.positionToLookAt);
                }
            case CharacterLookAt.State.Transform:
                {
                    return new Vector3?(this.transformToLookAt.GetOffsetPosition());
                }
            default:
                {
                    return null;
                }
        }
    }
}
