using UnityEngine;

/// <summary>
/// What a ray found below (or above) a point: isValid is false when it hit nothing.
/// </summary>
public struct FloorInfo
{
	public bool isValid;

	public bool isMainFloor;

	public Vector3 point;

	public Vector3 normal;

	public Collider collider;
}
