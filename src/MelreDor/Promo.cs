/*
 * PlayerPrefs key for showing the promo tile; Facade treats an unset key as on.
 */
namespace MelreDor
{
	public static class Promo
	{
		public const string PromoPrefsKey = "MelreDorPromo";
	}
}
