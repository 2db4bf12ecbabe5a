/*
 * One rope point stepped by verlet integration, with its result written to the transform's local
 * position. When a pinned point is released, it first springs back to origPos with damping. Only
 * after it settles does it fall back to free verlet motion under gravity scaled by mass. While
 * pinned, it just follows its transform.
 */
using UnityEngine;

[System.Serializable]
public class SeedVerletPoint
{
    public Vector3 pos;
    public Transform trans;
    public float mass;

    public Vector3 origPos;
    public Vector3 oldPos;
    public Vector3 velocity;

    public bool pinned;
    private bool _prevPinned;

    private bool _goingToIdlePos;
    private float _stopGoingToIdleTime;

    public float OnCancelGoingToIdleDampen()
    {
        return Mathf.Clamp01(Mathf.SmoothStep(0, 1, (Time.time - _stopGoingToIdleTime) / 0.2f));
    }

    public bool IsPinned()
    {
        return pinned || _goingToIdlePos;
    }

    public void StopGoingToIdle()
    {
        if (_goingToIdlePos)
        {
            _stopGoingToIdleTime = Time.time;
        }
        _goingToIdlePos = false;
    }

    public void MoveTo(Vector3 localPos)
    {
        trans.localPosition = localPos;

        origPos = localPos;
        oldPos = localPos;
        pos = localPos;
    }

    public void Update(float releaseToTarget, float releaseToTargetDamp)
    {
        if (!pinned)
        {
            // On the frame a point is released, it starts returning to rest from zero velocity.
            if (!pinned && _prevPinned)
            {
                _goingToIdlePos = true;
                velocity = Vector3.zero;
            }

            if (_goingToIdlePos)
            {
                Vector3 dif = origPos - trans.localPosition;
                float difMagnitude = dif.magnitude;
                velocity *= releaseToTargetDamp;
                // A damped spring toward the rest position. The return ends once the point is
                // within 0.05 of rest and its squared speed is below 0.05.
                velocity += dif * releaseToTarget * Time.deltaTime;
                pos += velocity * Time.deltaTime;

                if (difMagnitude <= 0.05f && velocity.sqrMagnitude < 0.05f)
                {
                    _goingToIdlePos = false;
                }
            }
            else
            {
                Vector3 delta = (trans.localPosition - oldPos);
                Vector3 gravity = Physics.gravity * mass;

                // The previous step's movement is carried on with 10% damping, plus gravity times
                // mass times fixedDeltaTime squared.
                pos += delta * 0.9f + gravity * Mathf.Pow(Time.fixedDeltaTime, 2);
                velocity = pos - oldPos;
            }

            trans.localPosition = pos;
        }
        else
        {
            pos = trans.localPosition;
        }

        oldPos = pos;
        _prevPinned = pinned;
    }
}
