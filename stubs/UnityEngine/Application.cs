// Engine stand-in: the application: its data folder, frame rate and quitting.
using System;
using System.IO;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The environment variable that names the persistent data folder.</summary>
        public const string DataPathVariable = "STANDIN_PERSISTENT_DATA_PATH";

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "plants-standin");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Always true here, unlike Unity, where it is false in edit mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static int loadedLevel
        {
            get { return SceneManager.GetActiveScene().buildIndex; }
        }

        public static void Quit()
        {
            Output.Line("Application.Quit");
            Engine.RequestQuit();
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public class ShaderVariantCollection : Object
    {
        /// <summary>
        /// Does nothing here; Unity compiles the collection's shader variants.
        /// </summary>
        public void WarmUp()
        {
        }
    }
}
