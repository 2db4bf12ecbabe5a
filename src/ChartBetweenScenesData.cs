/// <summary>
/// What the chart scene and the scene that opened it tell each other across the load.
/// </summary>
public static class ChartBetweenScenesData
{
	/// <summary>
	/// Set when leaving the chart, so the next scene's chart opener starts down and rises.
	/// </summary>
	public static bool shouldMoveUpCurtain;

	/// <summary>
	/// Set when the chart is opened by an evolution, so it shows the new plant appearing.
	/// </summary>
	public static bool openWithEvolvedPlant;
}
