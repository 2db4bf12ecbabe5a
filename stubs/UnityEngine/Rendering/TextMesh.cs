// Engine stand-in: 3D text that keeps its text and character size.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;

        public float characterSize { get; set; } = 1f;
    }
}
