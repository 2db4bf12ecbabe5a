/*
 * Locomotion that claims control of the plant but never writes its order, so the order keeps its
 * initial values.
 */
using UnityEngine;

public class StationaryLocomotion : CharacterLocomotionController
{
    public StationaryLocomotion()
    {
    }

    protected override void Tick()
    {}

    protected override void Setup()
    {}

    protected override void Destroy()
    {}

    public override bool IsControllingPlant()
    {
        return true;
    }
}
