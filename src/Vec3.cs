using UnityEngine;

/// <summary>
/// Vector3 helpers that work per component.
/// </summary>
public static class Vec3
{
	public static Vector3 New(Vector2 xy, float z)
	{
		return new Vector3(xy.x, xy.y, z);
	}

	/// <summary>
	/// Each component kept within plus or minus the same component of clamp.
	/// </summary>
	public static Vector3 ComponentClamp(Vector3 vector, Vector3 clamp)
	{
		return new Vector3(Mathf.Clamp(vector.x, -clamp.x, clamp.x), Mathf.Clamp(vector.y, -clamp.y, clamp.y), Mathf.Clamp(vector.z, -clamp.z, clamp.z));
	}

	/// <summary>
	/// The distance along each axis, never negative.
	/// </summary>
	public static Vector3 AbsDistance(Vector3 a, Vector3 b)
	{
		return new Vector3(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y), Mathf.Abs(a.z - b.z));
	}
}
