/*
 * Locomotion that does nothing and reports that it is not controlling the plant.
 */
using UnityEngine;

public class LocomotionIdle : CharacterLocomotionController
{
    protected override void Tick()
    {}

    protected override void Setup()
    {}

    protected override void Destroy()
    {}

    public override bool IsControllingPlant()
    {
        return false;
    }
}
