// Engine stand-in: a material that keeps the shader, render queue and property values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // A list of plain entries rather than a dictionary, so that a copy of the material by
        // Instantiate gets its own values.
        private List<MaterialValue> _values = new List<MaterialValue>();
        private int _renderQueue = -1;
        internal Renderer _owner;

        public Material(Shader shader)
        {
            name = string.Empty;
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _renderQueue = source._renderQueue;
            mainTexture = source.mainTexture;
            _values = new List<MaterialValue>(source._values);
        }

        public Shader shader { get; set; }

        // -1 stands for the shader's own queue.
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000; }
            set { _renderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// Kept apart from the property list, unlike Unity, where mainTexture is the _MainTex
        /// property, so setting it here adds nothing HasProperty sees.
        /// </summary>
        public Texture mainTexture { get; set; }

        // Shaders declare nothing here: a material has the properties that were set on it.
        public bool HasProperty(int nameID)
        {
            return IndexOf(nameID) >= 0;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            Set(nameID, new MaterialValue(nameID, value, new Vector4(value, 0f, 0f, 0f)));
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        /// <summary>
        /// A float never set reads 0 here, where Unity gives the shader's default for it.
        /// </summary>
        public float GetFloat(int nameID)
        {
            int index = IndexOf(nameID);
            return index >= 0 ? _values[index].Float : 0f;
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            SetVector(nameID, value);
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        // A colour never set reads as white, the default colour of most shaders.
        public Color GetColor(int nameID)
        {
            int index = IndexOf(nameID);
            return index >= 0 ? (Color)_values[index].Vector : Color.white;
        }

        public void SetVector(int nameID, Vector4 value)
        {
            Set(nameID, new MaterialValue(nameID, value.x, value));
        }

        // Keeps a copy of the array.
        public void SetVectorArray(int nameID, Vector4[] values)
        {
            // Each call replaces the array whole; in Unity the first set fixes the array's size.
            Set(nameID, new MaterialValue(nameID, 0f, Vector4.zero, (Vector4[])values.Clone()));
        }

        // Kept as its four columns.
        public void SetMatrix(int nameID, Matrix4x4 value)
        {
            SetVectorArray(nameID, new[]
            {
                new Vector4(value.m00, value.m10, value.m20, value.m30),
                new Vector4(value.m01, value.m11, value.m21, value.m31),
                new Vector4(value.m02, value.m12, value.m22, value.m32),
                new Vector4(value.m03, value.m13, value.m23, value.m33)
            });
        }

        /// <summary>
        /// Prepares nothing and always reports success, where Unity's SetPass activates the pass
        /// and can return false.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }

        private int IndexOf(int nameID)
        {
            for (int i = 0; i < _values.Count; i++)
            {
                if (_values[i].Id == nameID)
                {
                    return i;
                }
            }
            return -1;
        }

        private void Set(int nameID, MaterialValue value)
        {
            int index = IndexOf(nameID);
            if (index >= 0)
            {
                _values[index] = value;
            }
            else
            {
                _values.Add(value);
            }
        }
    }

    internal struct MaterialValue
    {
        public readonly int Id;
        public readonly float Float;
        public readonly Vector4 Vector;
        public readonly Vector4[] Array;

        public MaterialValue(int id, float value, Vector4 vector, Vector4[] array = null)
        {
            Id = id;
            Float = value;
            Vector = vector;
            Array = array;
        }
    }
}
