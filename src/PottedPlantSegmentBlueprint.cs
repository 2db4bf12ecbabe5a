/*
 * Segment asset listing prefab variants and material configs; its back-reference and role are
 * filled in at runtime by PottedPlantBlueprint.Setup.
 */
using UnityEngine;

[CreateAssetMenu]
public class PottedPlantSegmentBlueprint : Blueprint {
    public PottedPlantSegment[] prefabs;
    public PottedPlantMaterialBlueprint[] materialConfigs;

    [System.NonSerialized]
    public PottedPlantSegmentEnum segmentEnum;
    [System.NonSerialized]
    public PottedPlantBlueprint pottedPlantBlueprint;

    /// <summary>
    /// Each read picks at random again, so two reads can return different prefabs.
    /// </summary>
    public PottedPlantSegment prefab => prefabs [Random.Range (0, prefabs.Length)];
}
