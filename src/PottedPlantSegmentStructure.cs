/// <summary>
/// Serializable holder for a single pattern string.
/// </summary>
[System.Serializable]
public class PottedPlantSegmentStructure {
	public string pattern;
}
