// Engine stand-in: the enums of animation playback.
namespace UnityEngine
{
    public enum WrapMode
    {
        /// <summary>
        /// Unity also has Once and Clamp, both with the value 1.
        /// </summary>
        Default = 0,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }
}
