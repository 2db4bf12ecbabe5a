public static partial class CrossBreedManager
{
	/// <summary>
	/// Each segment of a cross-bred potted plant takes the plant's size: scaled as its Size
	/// influence says, as the grow height reckons it.
	/// </summary>
	public static void LoadPottedPlantBreedData(PottedPlantSegment segment, int segmentIndex, PlantSaveData saveData, PlantBlueprint blueprint)
	{
		segment.MultiplyScale(GetSizeChangeBasedOnInfluenceType(saveData, InfluenceType.Size, -1f, -1f));
	}
}
