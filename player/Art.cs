// Placeholder art: fills a built object's empty fields as Unity's serializer would hand them over,
// each placeholder named after the field it fills (sounds, clips, materials, meshes, plain curves),
// serializable field objects made and filled in turn, and empty arrays.
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Art
{
    /// <summary>
    /// Fills the target's empty fields in place and returns the same object, so a call can wrap
    /// AddComponent directly.
    /// </summary>
    public static T Fill<T>(T target)
    {
        FillObject(target, 0);
        return target;
    }

    private static void FillObject(object target, int depth)
    {
        // Only public instance fields are visited; private fields are left as they are.
        foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Readonly fields can't be set, and fields marked NonSerialized are skipped as the
            // serializer skips them.
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                continue;
            }
            object value = field.GetValue(target);
            // A destroyed or missing Unity object tests false through its bool operator, so it
            // counts as empty just like null.
            bool empty = value == null || (value is Object && !(Object)value);
            if (empty)
            {
                object made = Make(field.FieldType, field.Name, depth);
                // Make returns null for types it doesn't know, and such fields keep their current
                // value.
                if (made != null)
                {
                    field.SetValue(target, made);
                }
            }
            else if (depth < 4 && IsSerializableClass(field.FieldType))
            {
                // A field that already holds a serializable object is filled in turn; nesting
                // stops after four levels, which also ends any cycle between such objects.
                FillObject(value, depth + 1);
            }
        }
    }

    private static object Make(Type type, string name, int depth)
    {
        // Effect types are checked first and created as the field's exact type, each holding a
        // one-second sound with the field's name.
        if (typeof(SAEffect).IsAssignableFrom(type))
        {
            SAEffect effect = (SAEffect)ScriptableObject.CreateInstance(type);
            effect.name = name;
            effect.clip = Sound(name, 1f);
            return effect;
        }
        if (type == typeof(AudioClip))
        {
            return Sound(name, 1f);
        }
        if (type == typeof(AnimationClip))
        {
            return Clip(name, 1f);
        }
        if (type == typeof(Material))
        {
            // The field name doubles as the shader name passed to Shader.Find.
            return new Material(Shader.Find(name)) { name = name };
        }
        if (type == typeof(Mesh))
        {
            return new Mesh { name = name };
        }
        if (type == typeof(AnimationCurve))
        {
            return Curve(1f);
        }
        if (type.IsArray)
        {
            // Arrays become empty arrays of their element type rather than staying null.
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        // Other serializable classes are built through their parameterless constructor and filled
        // recursively, under the same depth limit.
        if (depth < 4 && IsSerializableClass(type))
        {
            object made = Activator.CreateInstance(type);
            FillObject(made, depth + 1);
            return made;
        }
        return null;
    }

    private static bool IsSerializableClass(Type type)
    {
        // Qualifies only a non-string reference type that isn't a Unity object, is marked
        // Serializable and has a public parameterless constructor.
        return type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null;
    }

    public static T Effect<T>(string name, float length) where T : SAEffect
    {
        T effect = ScriptableObject.CreateInstance<T>();
        effect.name = name;
        effect.clip = Sound(name, length);
        return effect;
    }

    public static AudioClip Sound(string name, float length)
    {
        // One mono channel at 44100 Hz, not streamed; a length of 1.5 seconds gives 66150 samples.
        return AudioClip.Create(name, Mathf.RoundToInt(length * 44100), 1, 44100, false);
    }

    public static AnimationClip Clip(string name, float length)
    {
        return new AnimationClip { name = name, length = length };
    }

    /// <summary>A plain curve from 0 to 1 over the duration.</summary>
    public static AnimationCurve Curve(float duration)
    {
        // Both tangents are 1/duration, the slope of the straight line from (0,0) to (duration,1);
        // a duration of 0.5 gives slope 2.
        return new AnimationCurve(new Keyframe(0f, 0f, 1f / duration, 1f / duration), new Keyframe(duration, 1f, 1f / duration, 1f / duration));
    }

    /// <summary>A mesh renderer on the object, with a placeholder material named after what it shows.</summary>
    public static MeshRenderer Renderer(GameObject go, string name)
    {
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        // Each call makes its own material, so setting a float on one renderer's shared material
        // leaves other renderers unchanged.
        renderer.sharedMaterial = new Material(Shader.Find(name)) { name = name };
        return renderer;
    }
}
