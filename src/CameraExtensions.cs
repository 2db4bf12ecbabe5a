using UnityEngine;

public static class CameraExtensions
{
	/// <summary>
	/// True when the point is in front of the camera and inside its view.
	/// </summary>
	public static bool IsPositionWithinFrustum(this Camera camera, Vector3 position)
	{
		Vector3 viewport = camera.WorldToViewportPoint(position);
		return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
	}

	/// <summary>
	/// Where the ray through the screen position meets the plane.
	/// </summary>
	public static Vector3 ScreenPositionToPositionOnPlane(this Camera camera, Vector2 screenPosition, Plane plane)
	{
		Ray ray = camera.ScreenPointToRay(screenPosition);
		float distance;
		plane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}
}
