/*
 * Base for per-scene character behaviour: Setup(character) stores the character, then calls the
 * subclass hook; Tick and LateTick do nothing by default.
 */
using UnityEngine;

public abstract class CharacterSceneController
{
    [SerializeField] protected CharacterPlant _character;

    public void Setup(CharacterPlant character)
    {
        _character = character;
        Setup();
    }

    protected virtual void Setup()
    {
    }

    public virtual void Tick()
    {
    }

    public virtual void LateTick()
    {
    }
}
