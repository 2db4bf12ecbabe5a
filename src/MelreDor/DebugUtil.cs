/*
 * Static entry points for Unity-style logging levels (message, error, warning, exception), each
 * with an overload taking a context object, plus a stack-reading helper that names the calling
 * method.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MelreDor
{
    /// <summary>
    /// DebugUtil
    /// </summary>
    public class DebugUtil
    {
        /// <summary>
        /// Shared read-only prefix string, set once when the class is first used.
        /// </summary>
        public static readonly string prefix = "PrideTixUnity->";

        public static void Log(string message)
        {
        }


        public static void Log(string message, UnityEngine.Object context)
        {
        }
        /// <summary>
        /// LogError
        /// </summary>
        public static void LogError(string message)
        {
        }

        public static void LogError(string message, UnityEngine.Object context)
        {
        }
        /// <summary>
        /// LogWarning
        /// </summary>
        public static void LogWarning(string message)
        {
        }

        public static void LogWarning(string message, UnityEngine.Object context)
        {
        }
        /// <summary>
        /// LogException
        /// </summary>
        public static void LogException(System.Exception exception)
        {
        }

        public static void LogException(System.Exception exception, UnityEngine.Object context)
        {
        }
        
        public static void LogWithCallerInfo(string message = "")
        {
        }

        /// <summary>
        /// Inlining is blocked so the frame indices below stay fixed; if the method were inlined
        /// into its caller, frame 1 would point one level too high.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetStackInfo()
        {
            StackTrace st = new StackTrace(); //创建一个堆栈跟踪
            // Frame 0 is this method itself and frame 1 is its direct caller, so calling it
            // through another helper would need a higher index.
            StackFrame sf = st.GetFrame(1);   //查找堆栈，这里面的1很关键，其值是根据调用关系变化的
            System.Type callingType = sf.GetMethod().DeclaringType;
            // For method Run in type Game in namespace App this gives "App.Game -> Run"; a type
            // with no namespace yields ".Game -> Run".
            return callingType.Namespace + "." + callingType.Name + " -> " + sf.GetMethod().Name;
        }
    }
}
