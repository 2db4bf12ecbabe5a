// Engine stand-in: the render queue values in UnityEngine.Rendering.
namespace UnityEngine.Rendering
{
    public enum RenderQueue
    {
        Transparent = 3000
    }
}
