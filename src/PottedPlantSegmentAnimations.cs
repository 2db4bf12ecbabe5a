/*
 * Keeps five segment clips in an asset. The override struct gathers clips, copying only non-null
 * ones from each asset passed to Set, so later assets replace earlier ones clip by clip.
 * AddToAnimation registers them under the names PottedPlantSegment plays. Being a struct, it is
 * copied on assignment, so Set must be called on the same instance later passed to AddToAnimation.
 */
using UnityEngine;

[CreateAssetMenu]
public class PottedPlantSegmentAnimations : ScriptableObject
{
    public AnimationClip growAnimation;
    public AnimationClip growReactionAnimation;
    public AnimationClip prepareGrowLoopAnimation;
    public AnimationClip prepareGrowStartAnimation;
    public AnimationClip pokeAnimation;
}

public struct PottedPlantSegmentAnimationOverride
{
    public AnimationClip growAnimation;
    public AnimationClip growReactionAnimation;
    public AnimationClip prepareGrowLoopAnimation;
    public AnimationClip prepareGrowStartAnimation;
    public AnimationClip pokeAnimation;
    
    public void Set(PottedPlantSegmentAnimations animations)
    {
        if (animations == null)
        {
            return;
        }
        if (animations.growAnimation != null)
        {
            growAnimation = animations.growAnimation;
        }
        if (animations.growReactionAnimation != null)
        {
            growReactionAnimation = animations.growReactionAnimation;
        }

        if (animations.prepareGrowLoopAnimation != null)
        {
            prepareGrowLoopAnimation = animations.prepareGrowLoopAnimation;
        }

        if (animations.prepareGrowStartAnimation != null)
        {
            prepareGrowStartAnimation = animations.prepareGrowStartAnimation;
        }

        if (animations.pokeAnimation != null)
        {
            pokeAnimation = animations.pokeAnimation;
        }
    }

    public void AddToAnimation(Animation animation)
    {
        // These names must match the clip names PottedPlantSegment plays.
        animation.AddClip(growAnimation, "Grow");
        animation.AddClip(growReactionAnimation, "GrowReaction");
        animation.AddClip(prepareGrowLoopAnimation, "PrepareGrowLoop");
        animation.AddClip(prepareGrowStartAnimation, "PrepareGrowStart");
        animation.AddClip(pokeAnimation, "Poke");
    }
}
