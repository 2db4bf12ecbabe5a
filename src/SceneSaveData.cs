/*
 * Holds scene-wide save values: an id counter, the current plant id, a tutorial flag, the
 * unlocked-plant count and a watering-can time reference. Write and Read keep one fixed order that
 * both must follow.
 */
using UnityEngine;

public class SceneSaveData : ISaveable
{
    public int nextId = 1;
    public int currentPlantId;
    public bool hasSeenTutorial;
    public int numberOfUnlockedPlants;
    public long wateringCanTimeReference;

    #region SerializationLogic
    public void Write(System.IO.BinaryWriter writer)
    {
        writer.Write(nextId);
        writer.Write(currentPlantId);
        writer.Write(hasSeenTutorial);
        writer.Write(numberOfUnlockedPlants);
        writer.Write(wateringCanTimeReference);
    }

    public void Read(System.IO.BinaryReader reader, int version)
    {
        nextId = reader.ReadInt32();
        currentPlantId = reader.ReadInt32();
        hasSeenTutorial = reader.ReadBoolean();
        numberOfUnlockedPlants = reader.ReadInt32();
        wateringCanTimeReference = reader.ReadInt64();
    }
    #endregion
}
