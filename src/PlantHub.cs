/*
 * Hub asset of plant blueprints, looked up by plant type and not by the base class's int ID. It
 * also steps to the next plant type in list order and counts the non-seedling plants.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PlantHub : BlueprintHub<PlantBlueprint>
{
    public static string RESOURCE_PATH = "PlantHub";

	public static string PATH = "Assets/Data/Resources/" + RESOURCE_PATH + ".asset";

	public static string BLUEPRINT_PATH = "Assets/Data/Plants";

	/// <summary>
	/// This overload matches on the blueprint's type field; calls passing a plain int still reach
	/// the base class's GetID lookup.
	/// </summary>
	public PlantBlueprint IDToBlueprint(PlantTypeID plant, bool logError = true)
	{
		for (int i = 0; i < this._blueprints.Count; i++)
		{
			PlantBlueprint plantBlueprint = this._blueprints[i];
			// Unlike the base lookup, null entries are not skipped here, so a null slot in the
			// list is dereferenced.
			if (plantBlueprint.type == plant)
			{
				return plantBlueprint;
			}
		}
	    // When logging is on, a miss writes two error lines, one for the problem and one for the
	    // fix, before returning null.
	    if (logError)
	    {
	        Debug.LogError($"[PROBLEM] Missing blueprint for plant {plant}");
	        Debug.LogError($"[SOLUTION] Check why '{plant}' is not on PlantHub.asset. Potentially reimport 'Assets/Data/Plants' folder.");
	    }
		return null;
	}

	public PlantTypeID GetNextPlantType(PlantTypeID type)
	{
		for (int i = 0; i < this._blueprints.Count; i++)
		{
			PlantBlueprint plantBlueprint = this._blueprints[i];
			if (plantBlueprint.type == type)
			{
				// The step wraps around the list. With 3 blueprints, the one at index 2 leads back
				// to index 0, and a one-item list returns its own type.
				return this._blueprints[(i + 1) % this._blueprints.Count].type;
			}
		}
		// A type not in the list gives None rather than an error.
		return PlantTypeID.None;
	}

	public int GetTotalNumberOfPlants()
	{
		List<PlantBlueprint> blueprints = GetBlueprints();
		int count = 0;
		for (int i = 0; i < blueprints.Count; i++)
		{
			// Seedling blueprints are left out, so the count can be lower than the list length.
			if (!blueprints[i].isSeedling)
			{
				count++;
			}
		}
		return count;
	}
}
