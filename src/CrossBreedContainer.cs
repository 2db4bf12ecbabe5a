/*
 * Tags a container with a bottle type and a leg flag, and shows or hides its optional top mask.
 */
using UnityEngine;

public class CrossBreedContainer : UpdateManagedBehaviour
{
	public Transform topOfContainerPivot;

	public Transform topOfContainerMask;

	public CapsuleCollider collider;

	public BottleTargetEnum bottleType;

	public bool affectLegs = true;

	public void SetTopMaskEnabled(bool enabled)
	{
		if (topOfContainerMask != null)
		{
			topOfContainerMask.gameObject.SetActive(enabled);
		}
	}

	protected override void Destroy()
	{
	}
}
