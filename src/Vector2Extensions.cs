using UnityEngine;

public static class Vector2Extensions
{
    /// <summary>
    /// Treats x and y as a range and interpolates without clamping. Example: (2, 6) with l = 0.5
    /// gives 4.
    /// </summary>
    public static float Lerp(this Vector2 vec, float l)
    {
        return vec.x + (vec.y - vec.x) * l;
    }

    /// <summary>
    /// The point at depth z under this screen position, seen through the main camera.
    /// </summary>
    public static Vector3 PositionAtZPerspective(this Vector2 screenPosition, float z)
    {
        return SimplyTouch.PositionAtZPerspective(screenPosition, z);
    }

    public static Vector2 ComponentWiseMin(this Vector2 vec, Vector2 a)
    {
        vec.x = Mathf.Min(vec.x, a.x);
        vec.y = Mathf.Min(vec.y, a.y);
        return vec;
    }
}
