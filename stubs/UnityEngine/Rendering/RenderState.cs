// Engine stand-in: what the driver and tests see of rendering: render counts and the reset.
using UnityEngine;

namespace StandIn
{
    public static class RenderState
    {
        /// <summary>How many times Render was called on the camera.</summary>
        public static int RenderCount(Camera camera)
        {
            return camera._renderCount;
        }

        /// <summary>Forgets the global shader values, the active render texture and the current camera.</summary>
        public static void Reset()
        {
            Shader.ResetGlobals();
            RenderTexture.ResetActive();
            Camera.ResetCurrent();
        }
    }
}
