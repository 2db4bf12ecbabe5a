/*
 * Serialized pairing of a plant group with its animator override controller, as listed by the hub
 * asset.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationControllerEntry
{
    public PlantGroupID plantGroup;
    public AnimatorOverrideController overrideController;
}
