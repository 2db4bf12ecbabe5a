using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's progress: the scene data, every plant and every pot, read from the application
/// data file when made and written back by SaveData.
/// </summary>
public class ApplicationDataManager
{
	/// <summary>
	/// The plant a new player starts with.
	/// </summary>
	public static PlantTypeID STARTING_PLANT = PlantTypeID.FernJapanese;

	/// <summary>
	/// The intro registers it; when on, the saved progress is deleted at the next start.
	/// </summary>
	public static string DELETE_PROGRESS_KEY = "delete_plants_progress";

	private const int VERSION = 1;

	private SceneSaveData _sceneData;
	private List<PlantSaveData> _plants = new List<PlantSaveData>();
	private List<PotSaveData> _pots = new List<PotSaveData>();

	public ApplicationDataManager()
	{
		string path = FilePaths.ApplicationSaveData();
		if (PlayerPrefs.GetInt(DELETE_PROGRESS_KEY, 0) != 0)
		{
			// One-shot: the setting is turned back off once the progress is gone.
			File.Delete(path);
			PlayerPrefs.SetInt(DELETE_PROGRESS_KEY, 0);
		}
		if (File.Exists(path))
		{
			LoadData(path);
		}
		else
		{
			_sceneData = new SceneSaveData();
			PlantSaveData plant = AddPlant(STARTING_PLANT);
			plant.isUnlocked = true;
			_sceneData.numberOfUnlockedPlants = 1;
			_sceneData.currentPlantId = plant.id;
		}
	}

	private void LoadData(string path)
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
		{
			int version = reader.ReadInt32();
			_sceneData = new SceneSaveData();
			_sceneData.Read(reader, version);
			int plants = reader.ReadInt32();
			for (int i = 0; i < plants; i++)
			{
				PlantSaveData plant = new PlantSaveData();
				plant.Read(reader, version);
				_plants.Add(plant);
			}
			int pots = reader.ReadInt32();
			for (int i = 0; i < pots; i++)
			{
				PotSaveData pot = new PotSaveData();
				pot.Read(reader, version);
				_pots.Add(pot);
			}
		}
	}

	public void SaveData()
	{
		string path = FilePaths.ApplicationSaveData();
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
		{
			writer.Write(VERSION);
			_sceneData.Write(writer);
			writer.Write(_plants.Count);
			for (int i = 0; i < _plants.Count; i++)
			{
				_plants[i].Write(writer);
			}
			writer.Write(_pots.Count);
			for (int i = 0; i < _pots.Count; i++)
			{
				_pots[i].Write(writer);
			}
		}
	}

	/// <summary>
	/// A new plant with the next free id, locked and not cross-bred.
	/// </summary>
	public PlantSaveData AddPlant(PlantTypeID type)
	{
		PlantSaveData plant = new PlantSaveData();
		plant.id = _sceneData.nextId++;
		plant.baseType = type;
		_plants.Add(plant);
		return plant;
	}

	public List<PlantSaveData> GetPlants()
	{
		return _plants;
	}

	public int GetCurrentPlantId()
	{
		return _sceneData.currentPlantId;
	}

	public void SetCurrentPlantId(int id)
	{
		_sceneData.currentPlantId = id;
	}

	/// <summary>
	/// When the watering can was, or would have been, empty; its level grows from there.
	/// </summary>
	public long GetWateringCanTimeReference()
	{
		return _sceneData.wateringCanTimeReference;
	}

	public void SetWateringCanTimeReference(long timestamp)
	{
		_sceneData.wateringCanTimeReference = timestamp;
	}

	public PlantSaveData GetDataForPlantId(int id)
	{
		for (int i = 0; i < _plants.Count; i++)
		{
			if (_plants[i].id == id)
			{
				return _plants[i];
			}
		}
		return null;
	}

	/// <summary>
	/// An empty pot gets its record on first use.
	/// </summary>
	public PotSaveData GetDataForPotID(int potID)
	{
		for (int i = 0; i < _pots.Count; i++)
		{
			if (_pots[i].potID == potID)
			{
				return _pots[i];
			}
		}
		PotSaveData pot = new PotSaveData();
		pot.potID = potID;
		_pots.Add(pot);
		return pot;
	}

	/// <summary>
	/// The highest cross-bred plant id, or -1 when the player has bred none.
	/// </summary>
	public int GetIdOfLatestCrossBreed()
	{
		int id = -1;
		for (int i = 0; i < _plants.Count; i++)
		{
			if (_plants[i].isCrossBred && _plants[i].id > id)
			{
				id = _plants[i].id;
			}
		}
		return id;
	}

	public bool HasSeenTutorial()
	{
		return _sceneData.hasSeenTutorial;
	}

	public void SetHasSeenTutorial(bool seen)
	{
		_sceneData.hasSeenTutorial = seen;
		SaveData();
	}

	/// <summary>
	/// Unlocks the type's plain plant, adding it when the player has none yet.
	/// </summary>
	public void UnlockPlant(PlantTypeID type, bool save)
	{
		PlantSaveData plant = null;
		for (int i = 0; i < _plants.Count && plant == null; i++)
		{
			if (_plants[i].baseType == type && !_plants[i].isCrossBred)
			{
				plant = _plants[i];
			}
		}
		if (plant == null)
		{
			plant = AddPlant(type);
		}
		if (!plant.isUnlocked)
		{
			plant.isUnlocked = true;
			_sceneData.numberOfUnlockedPlants++;
		}
		if (save)
		{
			SaveData();
		}
	}
}
