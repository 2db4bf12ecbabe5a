using UnityEngine;

public static class Vec2
{
	public static Vector2 New(Vector3 xyz)
	{
		return new Vector2(xyz.x, xyz.y);
	}

	/// <summary>
	/// The direction's angle from the x axis, in radians.
	/// </summary>
	public static float Angle(Vector2 direction)
	{
		return Mathf.Atan2(direction.y, direction.x);
	}
}
