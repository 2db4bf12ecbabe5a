/*
 * Unity property attribute that stores an animation controller asset path, set by its constructor,
 * for a property drawer to read.
 */
using UnityEngine;

public class AnimationStateToIntDrawerAttribute : PropertyAttribute {
    public string animationControllerPath;

    public AnimationStateToIntDrawerAttribute (string animationControllerPath) {
        this.animationControllerPath = animationControllerPath;
    }
}
