// Engine stand-in: an animator controller: its clips, one state named after each clip.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        private List<AnimationClip> _clips = new List<AnimationClip>();

        /// <summary>Stand-in only: a controller with a state named after each clip.</summary>
        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            name = "";
            _clips.AddRange(clips);
        }

        public AnimationClip[] animationClips
        {
            get { return _clips.ToArray(); }
        }

        /// <summary>The clip the state with this hash plays, or null when there is no such state.</summary>
        internal AnimationClip StateClip(int stateHash)
        {
            foreach (AnimationClip clip in _clips)
            {
                if (clip != null && Animator.StringToHash(clip.name) == stateHash)
                {
                    return clip;
                }
            }
            return null;
        }
    }
}
