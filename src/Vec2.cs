using UnityEngine;

/// <summary>
/// Vector2 helpers.
/// </summary>
public static class Vec2
{
	/// <summary>
	/// The x and y of a point, its depth dropped.
	/// </summary>
	public static Vector2 New(Vector3 vector)
	{
		return new Vector2(vector.x, vector.y);
	}

	/// <summary>
	/// The direction's angle from the x axis, in radians.
	/// </summary>
	public static float Angle(Vector2 direction)
	{
		return Mathf.Atan2(direction.y, direction.x);
	}
}
