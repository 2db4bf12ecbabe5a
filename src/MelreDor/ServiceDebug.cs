/*
 * Resolves the service base URL from a PlayerPrefs override, falling back to a fixed default, and
 * builds the app-list and title-tile endpoint URLs from it.
 */
namespace MelreDor
{
	using UnityEngine;

	public static class ServiceDebug
	{
		public static string playerPrefsBaseUrl = "MelreDorBaseUrl";
		public static string BaseUrlDefault = "https://crosspromo-api-stage.example";

		public static string BaseUrl
		{
			get
			{
				// Checked on every read, so a value stored through the setter applies to the next
				// URL built.
				if (PlayerPrefs.HasKey(playerPrefsBaseUrl))
				{
					return PlayerPrefs.GetString(playerPrefsBaseUrl);
				}
				else
				{
					return BaseUrlDefault;
				}
			}
			set
			{
				PlayerPrefs.SetString(playerPrefsBaseUrl, value);
			}
		}

		public static string ConfigUrl
		{
			get
			{
				return BaseUrl + "/api/appList";
			}
		}

		public static string PromoUrl
		{
			get
			{
				return BaseUrl + "/api/titleTile";
			}
		}
	}
}
