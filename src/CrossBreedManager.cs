using UnityEngine;

/// <summary>
/// Applies a cross-bred plant's breed attributes. The members on CharacterPlant are in
/// CrossBreedManagerPlants.cs; LoadPottedPlantBreedData (on PottedPlantSegment) belongs with that
/// file and is not written yet.
/// </summary>
public static partial class CrossBreedManager
{
	private const float DEFAULT_MIN_SCALE = 0.5f;
	private const float DEFAULT_MAX_SCALE = 1.5f;

	/// <summary>
	/// The scale that the plant's influence of this type gives: 1 at no influence, minScale at -1
	/// and maxScale at 1; a negative bound takes its default.
	/// </summary>
	public static float GetSizeChangeBasedOnInfluenceType(PlantSaveData saveData, InfluenceType type, float minScale, float maxScale)
	{
		float influence = saveData.breedAttributes.GetInfluenceFactor(type);
		if (influence < 0f)
		{
			return Mathf.Lerp(1f, minScale < 0f ? DEFAULT_MIN_SCALE : minScale, -influence);
		}
		return Mathf.Lerp(1f, maxScale < 0f ? DEFAULT_MAX_SCALE : maxScale, influence);
	}
}
