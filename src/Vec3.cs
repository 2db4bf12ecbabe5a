using UnityEngine;

public static class Vec3
{
	public static Vector3 New(Vector2 xy, float z)
	{
		return new Vector3(xy.x, xy.y, z);
	}

	/// <summary>
	/// Each axis of a is clamped between minus and plus the same axis of clamp.
	/// </summary>
	public static Vector3 ComponentClamp(Vector3 a, Vector3 clamp)
	{
		return new Vector3(Mathf.Clamp(a.x, -clamp.x, clamp.x), Mathf.Clamp(a.y, -clamp.y, clamp.y), Mathf.Clamp(a.z, -clamp.z, clamp.z));
	}

	/// <summary>
	/// The distance along each axis, always positive.
	/// </summary>
	public static Vector3 AbsDistance(Vector3 a, Vector3 b)
	{
		return new Vector3(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y), Mathf.Abs(a.z - b.z));
	}
}
