/*
 * Per-component helpers for Vector3. The vector is taken by value, so setting a component changes
 * only the returned copy.
 */
using UnityEngine;

public static class Vector3Extensions
{
    public static Vector3 XY(this Vector3 vec)
    {
        vec.z = 0f;
        return vec;
    }

    public static Vector3 XZ(this Vector3 vec)
    {
        vec.y = 0f;
        return vec;
    }

    /// <summary>
    /// Only x and y are clamped; z passes through unchanged.
    /// </summary>
    public static Vector3 ClampedIntoRect(this Vector3 vec, Rect rect)
    {
        vec.x = Mathf.Clamp(vec.x, rect.xMin, rect.xMax);
        vec.y = Mathf.Clamp(vec.y, rect.yMin, rect.yMax);
        return vec;
    }

    public static Vector3 Sign(this Vector3 vec)
    {
        return new Vector3(Mathf.Sign(vec.x), Mathf.Sign(vec.y), Mathf.Sign(vec.z));
    }

    public static Vector3 Abs(this Vector3 vec)
    {
        return new Vector3(Mathf.Abs(vec.x), Mathf.Abs(vec.y), Mathf.Abs(vec.z));
    }

    public static bool IsNaN(this Vector3 vec)
    {
        return float.IsNaN(vec.x) || float.IsNaN(vec.y) || float.IsNaN(vec.z);
    }

    public static bool IsInfinity(this Vector3 vec)
    {
        return float.IsInfinity(vec.x) || float.IsInfinity(vec.y) || float.IsInfinity(vec.z);
    }

    /// <summary>
    /// No clamping is applied, so lerp values outside 0..1 extrapolate per axis. For example, a.x
    /// 0, b.x 10 and lerp.x 1.5 give 15.
    /// </summary>
    public static Vector3 MemberWiseLerpUnclamped(Vector3 a, Vector3 b, Vector3 lerp)
    {
        return new Vector3(a.x + (b.x - a.x) * lerp.x, a.y + (b.y - a.y) * lerp.y, a.z + (b.z - a.z) * lerp.z);
    }

    public static bool IsNonUniformScaling(this Vector3 a)
    {
        // Uses exact float equality, so (1, 1, 1.0001) counts as non-uniform.
        return !(a.x == a.y && a.y == a.z && a.z == a.x);
    }

    public static bool IsNonAlignedRotation(this Vector3 a)
    {
        // A component counts as aligned when it is within 10 of the nearest multiple of 90. For
        // example, 95 rounds to 90 and is 5 off, so it passes; 101 is 11 off, so it fails.
        return Mathf.Abs(a.x - Mathf.RoundToInt(a.x / 90f) * 90f) > 10f
            || Mathf.Abs(a.y - Mathf.RoundToInt(a.y / 90f) * 90f) > 10f
            || Mathf.Abs(a.z - Mathf.RoundToInt(a.z / 90f) * 90f) > 10f;
    }

    public static Vector3 ComponentWiseMin(this Vector3 vec, Vector3 a)
    {
        vec.x = Mathf.Min(vec.x, a.x);
        vec.y = Mathf.Min(vec.y, a.y);
        vec.z = Mathf.Min(vec.z, a.z);
        return vec;
    }

    /// <summary>
    /// Each axis is drawn between minus and plus its value.
    /// </summary>
    public static Vector3 RandomRange(this Vector3 vec)
    {
        return new Vector3(Random.Range(-vec.x, vec.x), Random.Range(-vec.y, vec.y), Random.Range(-vec.z, vec.z));
    }
}
