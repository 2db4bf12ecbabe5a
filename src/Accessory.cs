using System;
using UnityEngine;

/// <summary>
/// Anything that attaches to a plant's attachment point: eyes, mouths, flowers, leaves.
/// </summary>
public class Accessory : UpdateManagedBehaviour
{
	[NonSerialized]
	public AccessoryBlueprint blueprint;

	/// <summary>
	/// The renderers that take the plant's colour set.
	/// </summary>
	public Renderer[] colorSwapRenderers = new Renderer[0];

	protected AttachmentPoint _attachmentPoint;

	public void AttachTo(AttachmentPoint attachmentPoint)
	{
		_attachmentPoint = attachmentPoint;
	}

	public Renderer[] GetColorSwapRenderers()
	{
		return colorSwapRenderers;
	}

	/// <summary>
	/// Eyes and mouths take their materials here; other accessories keep theirs.
	/// </summary>
	public virtual void SetMaterials(Material material, Material secondaryMaterial)
	{
	}

	protected override void Destroy()
	{
	}
}
