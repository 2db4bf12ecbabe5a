using UnityEngine;

/// <summary>
/// A transform and an offset from it in world space. A struct, so a look at target is never null.
/// </summary>
public struct OffsetTransform
{
	public Transform transform;

	public Vector3 offset;

	public Vector3 GetOffsetPosition()
	{
		return transform.position + offset;
	}
}
