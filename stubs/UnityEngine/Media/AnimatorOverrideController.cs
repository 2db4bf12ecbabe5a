// Engine stand-in: the animator override controller, a type that src/ names and calls nothing on.
namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }
}
