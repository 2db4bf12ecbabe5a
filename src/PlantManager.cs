using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plants by type and id over the saved progress. The members that need the plant hub and the
/// plant character are in PlantManagerPlants.cs, out of the build until those files enter it.
/// </summary>
public partial class PlantManager
{
	/// <summary>
	/// Four colours a set; plain plants use the set their blueprint names, cross-breeds any.
	/// </summary>
	private static readonly Color32[][] COLOR_SETS =
	{
		new[] { new Color32(90, 160, 70, 255), new Color32(60, 120, 50, 255), new Color32(200, 220, 120, 255), new Color32(120, 80, 50, 255) },
		new[] { new Color32(70, 150, 160, 255), new Color32(40, 100, 120, 255), new Color32(180, 220, 220, 255), new Color32(90, 70, 60, 255) },
		new[] { new Color32(200, 110, 60, 255), new Color32(150, 70, 40, 255), new Color32(240, 200, 120, 255), new Color32(110, 80, 50, 255) },
		new[] { new Color32(170, 90, 170, 255), new Color32(120, 60, 130, 255), new Color32(230, 190, 230, 255), new Color32(100, 70, 60, 255) }
	};

	public static Color32[][] GetColorSets()
	{
		return COLOR_SETS;
	}

	public bool IsPlantTypeUnlocked(PlantTypeID type)
	{
		List<PlantSaveData> plants = GameManager.Instance.applicationDataManager.GetPlants();
		for (int i = 0; i < plants.Count; i++)
		{
			if (plants[i].baseType == type && !plants[i].isCrossBred && plants[i].isUnlocked)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The id of the type's plain plant; a type the player never had gets a new, locked one.
	/// </summary>
	public int GetPlantIdForType(PlantTypeID type)
	{
		ApplicationDataManager applicationDataManager = GameManager.Instance.applicationDataManager;
		List<PlantSaveData> plants = applicationDataManager.GetPlants();
		for (int i = 0; i < plants.Count; i++)
		{
			if (plants[i].baseType == type && !plants[i].isCrossBred)
			{
				return plants[i].id;
			}
		}
		return applicationDataManager.AddPlant(type).id;
	}
}
