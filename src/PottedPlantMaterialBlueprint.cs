/*
 * Base config for a material: AppliesTo matches materials against targetMaterials by Unity object
 * identity, so an instanced copy doesn't match its source. Apply has no effect here and is
 * overridden by subclasses.
 */
using UnityEngine;

public class PottedPlantMaterialBlueprint : Blueprint {
    public Material[] targetMaterials;

    public bool AppliesTo (Material material) {
        for (var i = 0; i < targetMaterials.Length; i++) {
            var mat = targetMaterials[i];

            if (mat == material)
                return true;
        }

        return false;
    }

    public virtual void Apply (Material material, PottedPlantSegmentBlueprint segmentBlueprint) { }
}
