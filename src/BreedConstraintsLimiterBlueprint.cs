/*
 * Asset listing joint constraint limiters and the accessory IDs to exclude. The eye and mouth
 * arrays use a drawer filtered to their attachment point type, while the other exclusions have no
 * such filter.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Blueprints/Breed Constraints Limiter")]
public class BreedConstraintsLimiterBlueprint : Blueprint
{
    [Header("Joints")]
    public JointConstraintLimiter[] jointLimiters;

    [Header("Eyes")]
    [AccessoryIDDrawer(AttachmentPointType.Eye)]
    public AccessoryID[] excludedEyes;

    [Header("Mouths")]
    [AccessoryIDDrawer(AttachmentPointType.Mouth)]
    public AccessoryID[] excludedMouths;

    [Header("Other")]
    public AccessoryID[] excludedAccessories;
}
