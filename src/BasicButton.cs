/*
 * Base class for tap buttons. ShouldReceiveTouch accepts only fresh, unused touches whose ray hits
 * the collider within 50 units. ReceiveTouch then holds a retained PanState, and Tick updates it
 * each frame until it reports a release. On release, OnTap runs and the state is handed back.
 * TouchToPosition projects onto the plane that Setup builds, so Setup should run before any touch
 * arrives.
 */
using UnityEngine;

public abstract class BasicButton : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver
{
    public Collider collider;
    
    PanState _panState;
    Plane _interactionPlane;

    #region ISetuppable implementation
    public void Setup()
    {
        // The plane faces along world z and passes through the origin, so projected touch
        // positions land at z = 0.
        _interactionPlane = new Plane(Vector3.forward, Vector3.zero);
    }
    #endregion
    
    #region implemented abstract members of UpdateManagedBehaviour
    protected override void Destroy()
    {
        if (_panState != null)
        {
            _panState.Unretain();
        }
    }
    #endregion
    
    #region ITickable implementation
    public void Tick()
    {
        if (_panState != null)
        {
            UpdateTouch();
        }
    }
    #endregion

    public virtual void OnTap()
    {

    }

    void UpdateTouch()
    {
        _panState.Update();

        // OnTap runs on any release, wherever the finger ends up. Clearing _panState afterwards
        // makes Tick stop updating.
        if (_panState.IsReleased())
        {
            OnTap();
            _panState.Unretain();
            _panState = null;
        }
    }
    
    #region ITouchReceiver implementation
    public bool ShouldReceiveTouch(STTouch touch)
    {
        if (touch.Used || touch.State != STTouchState.Touched)
        {
            return false;
        }
        RaycastHit hit;
        return collider.Raycast(touch.ToRay(Camera.main), out hit, 50f);
    }
    
    public void ReceiveTouch(STTouch touch)
    {
        // A touch still held is handed back before the new one replaces it.
        if (_panState != null)
        {
            _panState.Unretain();
        }
        _panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
        _panState.Setup(touch, TouchToPosition);
    }

    public int GetTouchPriority()
    {
        return 3;
    }

    public Vector3 TouchToPosition(STTouch touch)
    {
        return touch.PositionOnPlane(_interactionPlane);
    }
    #endregion
}
