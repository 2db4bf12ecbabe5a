/*
 * Checks two data helpers of breeding. One maps an influence type to an attribute value and turns
 * it into a size multiplier between bounds. The other picks constraint entries and combines joint
 * limits. Unlike the other test classes, this one does not derive from Game and drives no scene.
 */
using UnityEngine;
using Xunit;

public class BreedingTests
{
    [Fact]
    public void EachInfluenceReadsItsOwnAttributeAndScalesSizeBetweenItsBounds()
    {
        PlantSaveData plant = new PlantSaveData();
        BreedAttributesContainer attributes = plant.breedAttributes;
        attributes.size = -1f;
        attributes.crookedness = 0.2f;
        attributes.bodySize = 0.3f;
        attributes.headSize = 0.4f;
        attributes.mouthSize = -0.5f;
        attributes.eyeSize = 0.6f;
        attributes.branchiness = 0.7f;
        attributes.blobbiness = 0.8f;
        attributes.animationSpeed = 0.5f;
        attributes.walkingSpeed = 0f;

        Assert.Equal(0.2f, attributes.GetInfluenceFactor(InfluenceType.Crookedness));
        Assert.Equal(-0.5f, attributes.GetInfluenceFactor(InfluenceType.MouthSize));
        Assert.Equal(0.8f, attributes.GetInfluenceFactor(InfluenceType.Blobbiness));
        // A value outside the enum gets a fixed fallback factor instead of an exception.
        Assert.Equal(666f, attributes.GetInfluenceFactor((InfluenceType)99));
        // The ten values set above add up to exactly 2 (-1 + 0.2 + 0.3 + 0.4 - 0.5 + 0.6 + 0.7 +
        // 0.8 + 0.5 + 0), which is the hash expected here to four decimal places.
        Assert.Equal(2f, attributes.GetHash(), 4);

        // Defaults 0.5 and 1.5 for negative bounds; 1 at no influence.
        Assert.Equal(0.5f, CrossBreedManager.GetSizeChangeBasedOnInfluenceType(plant, InfluenceType.Size, -1f, -1f));
        // Size is -1, so the result sits on the lower bound, which is 0.8 when that bound is
        // given.
        Assert.Equal(0.8f, CrossBreedManager.GetSizeChangeBasedOnInfluenceType(plant, InfluenceType.Size, 0.8f, 3f));
        // Walking speed is 0, which yields exactly 1 whatever the bounds.
        Assert.Equal(1f, CrossBreedManager.GetSizeChangeBasedOnInfluenceType(plant, InfluenceType.WalkingSpeed, 0.2f, 3f));
        // Animation speed 0.5 moves halfway from 1 toward the upper bound. That gives 1.25 with
        // the default 1.5 here, and 2 with a bound of 3 on the next line.
        Assert.Equal(1.25f, CrossBreedManager.GetSizeChangeBasedOnInfluenceType(plant, InfluenceType.AnimationSpeed, -1f, -1f));
        Assert.Equal(2f, CrossBreedManager.GetSizeChangeBasedOnInfluenceType(plant, InfluenceType.AnimationSpeed, -1f, 3f));
    }

    [Fact]
    public void ConstraintsFindTheFirstEntryOfATypeAndLimitsOnlyNarrow()
    {
        AttributeModificationInfo first = new AttributeModificationInfo { influence = InfluenceType.HeadSize };
        AttributeModificationInfo second = new AttributeModificationInfo { influence = InfluenceType.HeadSize };
        BreedConstraintsContainer constraints = new BreedConstraintsContainer { attributeModificables = new[] { new AttributeModificationInfo { influence = InfluenceType.Size }, first, second } };
        // Two entries share HeadSize, and the lookup must return the earlier one by reference. It
        // returns null when no entry matches.
        Assert.Same(first, constraints.GetAttributeModificationOfType(InfluenceType.HeadSize));
        Assert.Null(constraints.GetAttributeModificationOfType(InfluenceType.EyeSize));

        JointConstraintLimiter limiter = new JointConstraintLimiter();
        limiter.EncapsulateLimits(new JointConstraintLimiter { offsetLimits = new Vector3(5f, 30f, 20f), rotationLimits = new Vector3(90f, 400f, 360f), scaleLimits = new Vector2(0.5f, 3f) });
        // Each call keeps the tighter bound per component. A default limiter's own bounds cut the
        // 30, 400 and 3 down to 20, 360 and 2, while the smaller 5, 90 and 0.5 survive.
        limiter.EncapsulateLimits(new JointConstraintLimiter());
        Assert.Equal(new Vector3(5f, 20f, 20f), limiter.offsetLimits);
        Assert.Equal(new Vector3(90f, 360f, 360f), limiter.rotationLimits);
        Assert.Equal(new Vector2(0.5f, 2f), limiter.scaleLimits);
    }
}
