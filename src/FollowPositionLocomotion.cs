/*
 * Locomotion whose order target is set only through SetTarget; it claims control of the plant and
 * does no work per tick.
 */
using UnityEngine;

public class FollowPositionLocomotion : CharacterLocomotionController
{
    public FollowPositionLocomotion()
    {
    }

    protected override void Setup()
    {
    }

    protected override void Tick()
    {
    }

    protected override void Destroy()
    {}

    public void SetTarget(Vector3 position)
    {
        _locomotionOrder.position = position;
    }

    public override bool IsControllingPlant()
    {
        return true;
    }
}
