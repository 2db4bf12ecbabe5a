/*
 * PlayerPrefs key that Facade reads to decide whether to show the settings tile.
 */
namespace MelreDor
{
	public static class Parents
	{
		public const string ParentsPrefsKey = "MelreDorParents";
	}
}
