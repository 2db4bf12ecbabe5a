// Engine stand-in: an animation clip: a name, a length and how it wraps; it moves nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip()
        {
            name = "";
        }

        /// <summary>Seconds; Unity derives it from the curves, here whoever builds the clip sets it.</summary>
        public float length { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public bool isLooping
        {
            get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
        }

        public void SampleAnimation(GameObject go, float time)
        {
        }
    }
}
