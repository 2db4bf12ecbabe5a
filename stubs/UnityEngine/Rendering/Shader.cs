// Engine stand-in: shaders by name, property ids and the global shader values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, float> _globalFloats = new Dictionary<int, float>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // Geometry, the queue of shaders that name none.
        public int renderQueue
        {
            get { return 2000; }
        }

        // Every name is a shader here: the same object for the same name.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            // An unknown name still gets a new shader here, and that shader is kept for later
            // calls, whereas Unity's Find returns null for a shader it cannot find.
            if (!_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader(name);
                _shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name ?? string.Empty, out int id))
            {
                id = _ids.Count + 1;
                _ids[name ?? string.Empty] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            SetGlobalFloat(PropertyToID(name), value);
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            _globalFloats[nameID] = value;
        }

        public static float GetGlobalFloat(string name)
        {
            return GetGlobalFloat(PropertyToID(name));
        }

        public static float GetGlobalFloat(int nameID)
        {
            return _globalFloats.TryGetValue(nameID, out float value) ? value : 0f;
        }

        internal static void ResetGlobals()
        {
            _globalFloats.Clear();
        }
    }
}
