using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// The world bounds around every renderer of the object and its children.
	/// </summary>
	public static Bounds TotalBounds(this GameObject gameObject, bool includeInactive)
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(includeInactive);
		if (renderers.Length == 0)
		{
			return new Bounds(gameObject.transform.position, Vector3.zero);
		}
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
		{
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}
}
