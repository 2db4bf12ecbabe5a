/*
 * Passes app events to the MelreDor controller: it starts the native bridge, plays the intro
 * movie, and shows or hides the promo tile and the settings tile. When showing, it reads each
 * tile's PlayerPrefs key, and a key that was never set counts as on.
 */
namespace MelreDor
{
	using UnityEngine;

	public static class Facade
	{
		public static void PlayIntroMovie(string clipName)
		{
			Controller.Instance.Native.PlayMovie(clipName);
		}

		public static void OnApplicationStart()
		{
			Controller.Instance.Native.Start(ServiceDebug.ConfigUrl, Version.Current);
		}

		/// <summary>
		/// Shows the cross-promo tile and the parents' settings tile, each only while its setting is on.
		/// </summary>
		public static void ShowGUI(bool shouldAnimate, bool shouldNavigateToFullscreen)
		{
			if (PlayerPrefs.GetInt(Promo.PromoPrefsKey, 1) != 0)
			{
				Controller.Instance.Native.ShowPromoTile(ServiceDebug.PromoUrl, shouldAnimate, shouldNavigateToFullscreen);
			}
			if (PlayerPrefs.GetInt(Parents.ParentsPrefsKey, 1) != 0)
			{
				Controller.Instance.Settings.TurnContentOn(shouldAnimate);
			}
		}

		public static void HideGUI(bool shouldAnimate)
		{
			Controller.Instance.Native.HidePromoTile(shouldAnimate);
			// Hiding ignores the prefs and turns both tiles off.
			Controller.Instance.Settings.TurnContentOff(shouldAnimate);
		}
	}
}
