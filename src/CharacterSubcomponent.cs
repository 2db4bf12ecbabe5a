/*
 * Base MonoBehaviour for character add-ons, holding an update flag, a non-serialized back
 * reference to the CharacterPlant and empty virtual hooks for setup, ticking, touch panning,
 * jumping and flying.
 */
using UnityEngine;

public class CharacterSubcomponent : MonoBehaviour
{
    public bool shouldUpdate = true;
    [System.NonSerialized]
    public CharacterPlant character;

    public virtual void Setup()
    {
    }
    public virtual void Tick()
    {
    }

    public virtual void OnTouchStart(PanState panState)
    {
    }

    public virtual void OnTouchUpdate(PanState panState)
    {

    }

    public virtual void OnTouchEnd(PanState panState)
    {

    }

    public virtual void OnJumpStart()
    {
    }

    public virtual void OnJumpEnd()
    {
    }

    public virtual void OnFlyStart()
    {
    }

    public virtual void OnFlyEnd()
    {
    }
}
