using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plants by type and id over the saved progress, and the plant characters made from them.
/// </summary>
public class PlantManager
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

	/// <summary>
	/// The plain character that every plant is made from; its blueprint gives it its kind.
	/// </summary>
	public const string CHARACTER_PREFAB_PATH = "Character";

	/// <summary>
	/// A plant made from its saved record and blueprint, at the pivot and under it, so that it
	/// moves with it (the cross-breed station moves and spins its attach points). It sets itself up
	/// on its first frame, so callers can still give it a parent plant or a locomotion.
	/// </summary>
	public CharacterPlant InstantiatePlant(int plantId, Transform pivot)
	{
		CharacterPlant plant = InstantiatePlant(plantId, pivot.position);
		plant.transform.rotation = pivot.rotation;
		plant.transform.SetParent(pivot, true);
		return plant;
	}

	public CharacterPlant InstantiatePlant(int plantId, Vector3 position)
	{
		GameObject prefab = Resources.Load<GameObject>(CHARACTER_PREFAB_PATH);
		CharacterPlant plant = Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<CharacterPlant>();
		plant.saveData = GameManager.Instance.applicationDataManager.GetDataForPlantId(plantId);
		plant.blueprint = GetBlueprintFromID(plantId);
		plant.name = plant.blueprint.plantName;
		return plant;
	}

	public CharacterPlant InstantiatePlant(PlantTypeID type)
	{
		return InstantiatePlant(GetPlantIdForType(type), Vector3.zero);
	}

	public PlantBlueprint GetBlueprintFromID(int plantId)
	{
		PlantSaveData plant = GameManager.Instance.applicationDataManager.GetDataForPlantId(plantId);
		return GameManager.Instance.plantHub.IDToBlueprint(plant.baseType, true);
	}

	/// <summary>
	/// In the hub's order; a new list each call.
	/// </summary>
	public List<PlantBlueprint> GetBlueprintsOfUnlockedPlants()
	{
		List<PlantBlueprint> unlocked = new List<PlantBlueprint>();
		List<PlantBlueprint> blueprints = GameManager.Instance.plantHub.GetBlueprints();
		for (int i = 0; i < blueprints.Count; i++)
		{
			if (IsPlantTypeUnlocked(blueprints[i].type))
			{
				unlocked.Add(blueprints[i]);
			}
		}
		return unlocked;
	}

	/// <summary>
	/// A new unlocked plant of the base plant's type, with both parents' attributes combined, a
	/// random colour set, either parent's eye and mouth where the base type allows them, and the
	/// base plant's blob and the other's branch accessories. Saves, and returns its id.
	/// </summary>
	public int CreateNewCrossBreedFromData(CharacterPlant basePlant, CharacterPlant crossBreedPlant)
	{
		System.Random random = new System.Random();
		ApplicationDataManager applicationDataManager = GameManager.Instance.applicationDataManager;
		PlantSaveData plant = applicationDataManager.AddPlant(basePlant.saveData.baseType);
		plant.isCrossBred = true;
		plant.isUnlocked = true;
		plant.breedAttributes = BreedAttributesContainer.Combine(basePlant, crossBreedPlant, random);
		plant.colorSetIndex = random.Next(COLOR_SETS.Length);
		plant.personality = random.Next(2) == 0 ? basePlant.GetPersonality() : crossBreedPlant.GetPersonality();
		plant.SetAccessoriesOfType(AccessoriesOfType(basePlant, AttachmentPointType.Blob), AttachmentPointType.Blob);
		plant.SetAccessoriesOfType(AccessoriesOfType(crossBreedPlant, AttachmentPointType.Branch), AttachmentPointType.Branch);
		AttachmentPointType[] faceTypes = { AttachmentPointType.Eye, AttachmentPointType.Mouth };
		for (int i = 0; i < faceTypes.Length; i++)
		{
			AccessoryID own = AccessoriesOfType(basePlant, faceTypes[i])[0];
			AccessoryID other = AccessoriesOfType(crossBreedPlant, faceTypes[i])[0];
			bool takeOther = random.Next(2) == 0 && basePlant.blueprint.CanUseAccessoryOfType(other, faceTypes[i]);
			plant.SetAccessoriesOfType(new List<AccessoryID> { takeOther ? other : own }, faceTypes[i]);
		}
		applicationDataManager.SaveData();
		return plant.id;
	}

	/// <summary>
	/// A cross-bred plant's saved accessories, else its blueprint's (without None).
	/// </summary>
	private static List<AccessoryID> AccessoriesOfType(CharacterPlant plant, AttachmentPointType type)
	{
		if (plant.saveData.isCrossBred)
		{
			return new List<AccessoryID>(plant.saveData.GetAccessoriesOfType(type));
		}
		List<AccessoryID> accessories = new List<AccessoryID>();
		AccessoryID id = plant.blueprint.GetAccessoryOfType(type);
		if (id != AccessoryID.None || type == AttachmentPointType.Eye || type == AttachmentPointType.Mouth)
		{
			accessories.Add(id);
		}
		return accessories;
	}
}
