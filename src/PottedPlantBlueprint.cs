/*
 * Asset grouping a potted plant's bottom, middle and top segment blueprints with its silhouette,
 * sway, structure, animation, accessory and look-at settings. Setup gives each segment blueprint a
 * back-reference and a role. Those two segment fields are NonSerialized, so Setup has to run
 * before anything reads them.
 */
using UnityEngine;

[CreateAssetMenu]
public class PottedPlantBlueprint : Blueprint {
    [Header("Refs")]
    public PottedPlantSegmentBlueprint topSegmentBlueprint;
    public PottedPlantSegmentBlueprint middleSegmentBlueprint;
    public PottedPlantSegmentBlueprint bottomSegmentBlueprint;

    [Header("Config")]
    public PottedPlantSilhouetteModifier silhouetteModifier;
    [Space]
    public PottedPlantSwayModifier swayModifier;

    [Space]
    public PottedPlantSegmentStructure segmentStructureModifier;

    [Header("Animations")]
    public PottedPlantSegmentAnimations overrideAnimation;

    [Space]
    public float eyePrefilledProbability = 0.5f;
    public float eyeScaleMultiplier = 1f;
    public float mouthScaleMultiplier = 1f;
    public float probabilityOfAccessoryInMiddleSegment = 0.9f;
    public int maxAccessorySpawnInMiddleSegment = 5;

    [Header("Interaction params")]
    public float maxLookAtRotation = 20f;
    public float lookAtRotationSpeed = 10f;
    public Vector3 maxLookAtOffset = Vector3.zero;
    public float lookAtOffsetSpeed = 5f;

    /// <summary>
    /// 0 selects the bottom, 1 the top, and every other value the middle; 2 and 5 both give
    /// middleSegmentBlueprint.
    /// </summary>
    public PottedPlantSegmentBlueprint GetSegmentBlueprint (int segmentCount) {
        switch (segmentCount) {
            case 0:
                return bottomSegmentBlueprint;

            case 1:
                return topSegmentBlueprint;
        }

        return middleSegmentBlueprint;
    }

    /// <summary>
    /// If one segment asset fills several slots, or serves several potted plants, the last
    /// assignment wins; top is set last here.
    /// </summary>
    public void Setup () {
        bottomSegmentBlueprint.pottedPlantBlueprint = this;
        bottomSegmentBlueprint.segmentEnum = PottedPlantSegmentEnum.Bottom;


        middleSegmentBlueprint.pottedPlantBlueprint = this;
        middleSegmentBlueprint.segmentEnum = PottedPlantSegmentEnum.Middle;

        topSegmentBlueprint.pottedPlantBlueprint = this;
        topSegmentBlueprint.segmentEnum = PottedPlantSegmentEnum.Top;
    }
}
