// Engine stand-in: data assets, and Resources.Load from what the start registers.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            // A type that is not a ScriptableObject makes the cast throw here, where Unity logs an
            // error and returns null.
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            return instance;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Func<Object>> _makers = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>Registers what Load returns for a path; it is made, as an asset, on the first load.</summary>
        internal static void Add(string path, Func<Object> make)
        {
            _makers[path] = make;
            _loaded.Remove(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            if (!_loaded.TryGetValue(path, out Object asset) || !asset)
            {
                if (!_makers.TryGetValue(path, out Func<Object> make))
                {
                    return null;
                }
                asset = Engine.Asset(make);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                _loaded[path] = asset;
            }
            return asset as T;
        }
    }
}
