/*
 * Maps each Platform value to a define-symbol string through a static lookup table, exposed as an
 * extension method so callers can write platform.ToDefineSymbol().
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvoRa
{
    public static class PlatformExtensions
    {
        /// <summary>
        /// Unknown has its own entry, so the fallback in ToDefineSymbol always finds a key.
        /// </summary>
        private static readonly Dictionary<Platform, string> DefineSymbolMap = new Dictionary<Platform, string>
        {
            { Platform.Unknown, string.Empty },
            { Platform.iOS, "TELVELIX_IOS" },
            { Platform.GooglePlay, "TELVELIX_GOOGLE_PLAY" },
            { Platform.Kindle, "TELVELIX_KINDLE" },
			{ Platform.KindleFreeTime, "TELVELIX_KINDLE_FREE_TIME" },
            { Platform.WindowsStore, "TELVELIX_WINDOWS_STORE" },
            { Platform.WindowsPhone, "TELVELIX_WINDOWS_PHONE" },
            { Platform.AmazonTeal, "TELVELIX_AMAZON_TEAL" },
			{ Platform.SmartEducation, "TELVELIX_SMART_EDUCATION" },
			{ Platform.Leapfrog, "TELVELIX_LEAPFROG" },
			{ Platform.Putao, "TELVELIX_PUTAO" },
			{ Platform.Thales, "TELVELIX_THALES" },
			{ Platform.Bemobi, "TELVELIX_BEMOBI" },
			{ Platform.Fingerprint, "TELVELIX_FINGERPRINT" },
			{ Platform.Ziosk, "TELVELIX_ZIOSK" },
        };

        public static string ToDefineSymbol(this Platform platform)
        {
            // An enum value with no entry, such as an integer cast to Platform, gets the Unknown
            // entry instead of a KeyNotFoundException.
            return DefineSymbolMap.ContainsKey(platform) ? DefineSymbolMap[platform] : DefineSymbolMap[Platform.Unknown];
        }
    }
}
