// Engine stand-in: the log, written to standard output.
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Output.Line("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Output.Line("Error: " + message);
        }

        // Lines show in the editor's scene view only; nothing is drawn here.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }

        public static void LogException(Exception exception)
        {
            Output.Line("Exception: " + exception);
        }

        /// <summary>Draws nothing: debug lines are seen only in the editor.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }
}
