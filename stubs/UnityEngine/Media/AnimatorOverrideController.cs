// Engine stand-in: a controller that plays another controller's states with some clips replaced.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private List<AnimationClip> _originals = new List<AnimationClip>();
        private List<AnimationClip> _overrides = new List<AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The clip playing in place of the original, or the original itself.</summary>
        public AnimationClip this[AnimationClip original]
        {
            get
            {
                int i = _originals.IndexOf(original);
                return i >= 0 && _overrides[i] != null ? _overrides[i] : original;
            }
            set
            {
                int i = _originals.IndexOf(original);
                if (i >= 0)
                {
                    _overrides[i] = value;
                }
                else
                {
                    _originals.Add(original);
                    _overrides.Add(value);
                }
            }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                if (runtimeAnimatorController == null)
                {
                    return new AnimationClip[0];
                }
                AnimationClip[] clips = runtimeAnimatorController.animationClips;
                for (int i = 0; i < clips.Length; i++)
                {
                    clips[i] = this[clips[i]];
                }
                return clips;
            }
        }

        internal override AnimationClip StateClip(int stateHash)
        {
            AnimationClip original = runtimeAnimatorController == null ? null : runtimeAnimatorController.StateClip(stateHash);
            return original == null ? null : this[original];
        }
    }
}
