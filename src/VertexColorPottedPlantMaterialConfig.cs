/*
 * Material config that writes the owning potted plant's horizontal and vertical sway settings into
 * shader floats. It reads them through the segment's pottedPlantBlueprint back-reference, which
 * PottedPlantBlueprint.Setup assigns. An axis whose sway does not apply to the segment's role gets
 * strength, offset and speed of zero.
 */
using UnityEngine;

[CreateAssetMenu]
public class VertexColorPottedPlantMaterialConfig : PottedPlantMaterialBlueprint {
    [Header("Horizontal Swaying")]
    public float horizontalSway;
    public float horizontalSwayOffset;
    public float horizontalSwaySpeed;

    [Header("Vertical Swaying")]
    public float verticalSway;
    public float verticalSwayOffset;
    public float verticalSwaySpeed;

    public override void Apply (Material material,
                                PottedPlantSegmentBlueprint segmentBlueprint) {
        var hub = ShaderIDHub.Instance.pottedPlant;
        var swayMod = segmentBlueprint.pottedPlantBlueprint.swayModifier;

        // 1 if this segment's role is included, else 0: if horizontal sway applied only to Top, a
        // Middle segment would get 0 for all three values, switching it off.
        var multiplier = swayMod.horizontalSwaying.AppliesTo(segmentBlueprint.segmentEnum) ? 1.0f : 0.0f;
        material.SetFloat(hub.horizontalSwayingID, swayMod.horizontalSwaying.strength * multiplier);
        material.SetFloat(hub.horizontalSwayingOffsetID, swayMod.horizontalSwaying.offset * multiplier);
        material.SetFloat(hub.horizontalSwayingSpeedID, swayMod.horizontalSwaying.speed * multiplier);

        multiplier = swayMod.verticalSwaying.AppliesTo(segmentBlueprint.segmentEnum) ? 1.0f : 0.0f;
        material.SetFloat(hub.verticalSwayingID, swayMod.verticalSwaying.strength * multiplier);
        material.SetFloat(hub.verticalSwayingOffsetID, swayMod.verticalSwaying.offset * multiplier);
        material.SetFloat(hub.verticalSwayingSpeedID, swayMod.verticalSwaying.speed * multiplier);
    }
}
