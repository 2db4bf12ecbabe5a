/*
 * Instantiate copies the prefab of the blueprint that the game manager's accessory hub returns for
 * the id and tags the copy with that blueprint. OverrideTransform later reads that blueprint's id
 * to match overrides by plant type. The two Should methods answer colour questions by checking
 * whether a value appears in a configured array.
 */
using System;
using UnityEngine;

/// <summary>
/// Makes accessories from the accessory hub's blueprints, and places them on the plant types
/// whose points need them placed otherwise.
/// </summary>
public class AccessoryManager : SingleBehaviour<AccessoryManager>
{
	[Serializable]
	public class TransformOverride
	{
		public PlantTypeID plantType;

		public AccessoryID accessoryID;

		public Vector3 localPosition;

		public Vector3 localEulerAngles;

		public Vector3 localScale = Vector3.one;
	}

	/// <summary>
	/// Several entries may match one plant and accessory pair; the loop does not stop at a match,
	/// so the last matching entry wins.
	/// </summary>
	public TransformOverride[] transformOverrides = new TransformOverride[0];

	public PlantTypeID[] originalColorMouthPlants = new PlantTypeID[0];

	public AccessoryID[] colorSwappedAccessories = new AccessoryID[0];

	public bool ShouldUseOriginalColorOnMouth(PlantBlueprint blueprint)
	{
		// Array.IndexOf returns -1 when the type is absent, so an empty array gives false for
		// every plant.
		return Array.IndexOf(originalColorMouthPlants, blueprint.type) >= 0;
	}

	public bool ShouldColorSwapAccessory(AccessoryID id, PlantBlueprint blueprint)
	{
		return Array.IndexOf(colorSwappedAccessories, id) >= 0;
	}

	public Accessory Instantiate(AccessoryID id, PlantTypeID plantTypeID)
	{
		// The enum's int value is the key into the hub.
		AccessoryBlueprint blueprint = GameManager.Instance.accessoryHub.IDToBlueprint((int)id);
		Accessory accessory = UnityEngine.Object.Instantiate(blueprint.basePrefab);
		accessory.name = blueprint.name;
		accessory.blueprint = blueprint;
		return accessory;
	}

	public void OverrideTransform(Accessory accessory, PlantTypeID plantTypeID)
	{
		for (int i = 0; i < transformOverrides.Length; i++)
		{
			TransformOverride transformOverride = transformOverrides[i];
			// The accessory's blueprint must already be set, as Instantiate does; otherwise
			// reading its id throws.
			if (transformOverride.plantType == plantTypeID && transformOverride.accessoryID == accessory.blueprint.id)
			{
				accessory.transform.localPosition = transformOverride.localPosition;
				accessory.transform.localEulerAngles = transformOverride.localEulerAngles;
				accessory.transform.localScale = transformOverride.localScale;
			}
		}
	}
}
