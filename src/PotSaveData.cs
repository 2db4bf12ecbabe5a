/*
 * Stores one pot's ids, growth progress and two timestamps, writing and reading them in one fixed
 * order: int, int, long, int, long.
 */
using UnityEngine;

public class PotSaveData : ISaveable
{
    #region Generic
    public int potID;
    public int plantID;
    public long lastUsedTimestamp;
    public int growthProgress;
    public long lastGrownTimestamp;
    #endregion

    #region IO
    public void Write(System.IO.BinaryWriter writer)
    {
        writer.Write(potID);
        writer.Write(plantID);
        writer.Write(lastUsedTimestamp);
        writer.Write(growthProgress);
        writer.Write(lastGrownTimestamp);
    }

    public void Read(System.IO.BinaryReader reader, int version)
    {
        potID = reader.ReadInt32();
        plantID = reader.ReadInt32();
        lastUsedTimestamp = reader.ReadInt64();
        growthProgress = reader.ReadInt32();
        lastGrownTimestamp = reader.ReadInt64();
    }
    #endregion

    public void SetGrowthProgress(int growthProgress)
    {
        this.growthProgress = growthProgress;
    }

    /// <summary>
    /// Restarts growth at zero and stamps the reset moment as the last growth time via
    /// Timestamp.Now.
    /// </summary>
    public void ResetProgress()
    {
        growthProgress = 0;
        lastGrownTimestamp = Timestamp.Now();
    }
}
