// Engine stand-in: layer names, with each unknown name given the next free index from 8 on first use.
namespace UnityEngine
{
    public struct LayerMask
    {
        private const int FirstUserLayer = 8;
        private const int LayerCount = 32;

        private static readonly object _lock = new object();
        private static readonly string[] _names = BuildBuiltinNames();

        // Returns -1 for an empty name or when all 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (_lock)
            {
                for (int i = 0; i < LayerCount; i++)
                {
                    if (_names[i] == layerName)
                    {
                        return i;
                    }
                }
                for (int i = FirstUserLayer; i < LayerCount; i++)
                {
                    if (_names[i] == null)
                    {
                        _names[i] = layerName;
                        return i;
                    }
                }
                return -1;
            }
        }

        // Returns an empty string for a layer without a name.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerCount)
            {
                return string.Empty;
            }
            lock (_lock)
            {
                return _names[layer] ?? string.Empty;
            }
        }

        private static string[] BuildBuiltinNames()
        {
            string[] names = new string[LayerCount];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
