// Engine stand-in: immediate-mode drawing and Graphics: calls that draw nothing.
namespace UnityEngine
{
    /// <summary>
    /// Unity's GL also has LINES, TRIANGLES and other modes; only QUADS is here.
    /// </summary>
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void Viewport(Rect pixelRect)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }
    }

    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex)
        {
        }
    }
}
