/*
 * At start, moves the colliders on this object and its children onto the floor layer.
 */
using UnityEngine;

public class SetCollidersFloorable : MonoBehaviour
{
	void Start()
	{
		Collider[] colliders = base.GetComponentsInChildren<Collider>();
		int floorLayer = SingleBehaviour<CollisionManager>.Instance.floorLayer;
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].gameObject.layer = floorLayer;
		}
	}
}
