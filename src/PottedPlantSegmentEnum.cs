/// <summary>
/// Flags: a sway config tests its affected segments against one segment.
/// </summary>
[System.Flags]
public enum PottedPlantSegmentEnum
{
	Bottom = 1,
	Middle = 2,
	Top = 4,
	Everything = Bottom | Middle | Top
}
