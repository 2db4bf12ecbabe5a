/*
 * Base for objects that steer a CharacterPlant. LocomotionSetup stores the plant, creates a fresh
 * LocomotionOrder and then calls the subclass Setup, so Setup can already use both. The public
 * tick, fixed-tick and destroy wrappers forward to the protected hooks. Subclasses write a target
 * position and local direction into the order, which GetOrder returns. The jump, flying, touch and
 * collision hooks do nothing by default.
 */
using UnityEngine;

[System.Serializable]
public abstract class CharacterLocomotionController
{
    public CharacterPlant plant;
    protected LocomotionOrder _locomotionOrder;

    protected abstract void Tick();
    protected abstract void Setup();
    protected abstract void Destroy();

    public abstract bool IsControllingPlant();

    protected CharacterLocomotionController()
    {}

    protected virtual void FixedTick()
    {}

    public void LocomotionSetup(CharacterPlant plant)
    {
        this.plant = plant;
        _locomotionOrder = new LocomotionOrder();
        Setup();
    }

    public void LocomotionTick()
    {
        Tick();
    }

    public void LocomotionFixedTick()
    {
        FixedTick();
    }

    public void LocomotionDestroy()
    {
        Destroy();
    }

    public LocomotionOrder GetOrder()
    {
        return _locomotionOrder;
    }

    public virtual void UpdateShouldStartJump(CharacterPlant.JumpState jumpState)
    {
    }

    public virtual void UpdateShouldStartFlying(CharacterPlant.FlyingState flyingState)
    {
    }

    public virtual void ReceiveTouch(STTouch touch)
    {
    }

    public virtual bool IgnoreCollisions()
    {
        return false;
    }

    /// <summary>
    /// Flying is wanted once the wish has lasted more than 0.02 s, and only if flying has not been
    /// used yet; the offset to the order target is then recorded. Any frame without the wish clears
    /// the timer and both flags.
    /// </summary>
    protected void UpdateFlyingState(CharacterPlant.FlyingState flyingState, bool shouldFly, Vector3 plantPos)
    {
        if(shouldFly)
        {
            flyingState.shouldStartTime += Time.deltaTime;
            if (flyingState.shouldStartTime > 0.02f)
                flyingState.shouldStart = !flyingState.flyingUsed;
            if (flyingState.shouldStart)
                flyingState.toTarget = _locomotionOrder.position - plantPos;
        }
        else
        {
            flyingState.flyingUsed = false;
            flyingState.shouldStart = false;
            flyingState.shouldStartTime = 0;
        }
    }

    /// <summary>
    /// True when the order target is more than half a unit above the plant; for example, target y
    /// 2.0 with plant y 1.2 gives 0.8.
    /// </summary>
    protected bool ShouldFlyBasedOnOrder(Vector3 plantPos)
    {
        return (_locomotionOrder.position - plantPos).y > 0.5f;
    }
}
