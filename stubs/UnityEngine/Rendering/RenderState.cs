// Engine stand-in: the reset of rendering's global state, called by the driver's reset.
using UnityEngine;

namespace StandIn
{
    internal static class RenderState
    {
        /// <summary>Forgets the global shader values, the active render texture and the current camera.</summary>
        internal static void Reset()
        {
            Shader.ResetGlobals();
            RenderTexture.ResetActive();
            Camera.ResetCurrent();
        }
    }
}
