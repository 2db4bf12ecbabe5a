/*
 * Reports the last entry of a version list as the current version.
 */
namespace MelreDor
{
	public static class Version
	{
		static readonly System.Version[] History = new System.Version[] { new System.Version(1, 0, 0), new System.Version(2, 0, 1) };

		public static string Current
		{
			// With the list shown, this returns "2.0.1".
			get { return History[History.Length - 1].ToString(); }
		}
	}
}
