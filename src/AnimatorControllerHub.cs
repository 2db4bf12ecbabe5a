/*
 * Asset that maps plant groups to animator override controllers and returns the controller of the
 * first entry whose group matches.
 */
using UnityEngine;

[CreateAssetMenu]
public class AnimatorControllerHub : ScriptableObject
{
    public AnimationControllerEntry[] controllerEntries;

    public AnimatorOverrideController GetDefaultAnimatorForPlant(PlantGroupID groupID)
    {
        foreach (var controllerEntry in controllerEntries)
        {
            if (controllerEntry.plantGroup == groupID)
            {
                return controllerEntry.overrideController;
            }
        }

        // When no group matches, the first entry is the fallback, so an empty array throws here.
        return controllerEntries[0].overrideController;
    }
}
