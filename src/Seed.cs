/*
 * Swaps both seed halves' meshes to the entry matching a SeedType, optionally using pushZMaterial,
 * and opens the seed by enabling the animator and firing one of two triggers at random.
 */
using UnityEngine;
using System;

public class Seed : UpdateManagedBehaviour, ISetuppable
{
	public Animator animator;
	public MeshFilter leftFilter;
	public MeshFilter rightFilter;

	public SeedGraphicsContainer[] graphics;

	public Material pushZMaterial;

	public enum SeedType
	{
		A,
		B,
		C
	}

	[Serializable]
	public class SeedGraphicsContainer
	{
		public SeedType type;
		public Mesh leftMesh;
		public Mesh rightMesh;
	}


	public void Setup()
	{
		// The animator stays off until Open enables it.
		animator.enabled = false;
	}

	public void SetGraphics(SeedType type, bool pushZ = false)
	{
		// Every matching entry is applied in order, so with duplicates the last one wins; with no
		// match the meshes stay as they are.
		for (int i = 0; i < graphics.Length; i++)
		{
			SeedGraphicsContainer sgc = graphics[i];
			if (sgc.type == type)
			{
				SetGraphics(sgc, pushZ);
			}
		}
	}

	void SetGraphics(SeedGraphicsContainer container, bool pushZ)
	{
		leftFilter.mesh = container.leftMesh;

		if (pushZ)
			leftFilter.GetComponent<MeshRenderer>().sharedMaterial = pushZMaterial;

		rightFilter.mesh = container.rightMesh;

		if (pushZ)
			rightFilter.GetComponent<MeshRenderer>().sharedMaterial = pushZMaterial;
	}

	public void Open()
	{
		animator.enabled = true;
		// A value above 0.5 picks open1 and anything else picks open2, giving roughly even odds.
		animator.SetTrigger(UnityEngine.Random.value > .5 ? triggerA : triggerB);
	}

	int triggerA = Animator.StringToHash("open1"), triggerB = Animator.StringToHash("open2");

	protected override void Destroy() { }
}
