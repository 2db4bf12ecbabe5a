// Device stand-in: the native side of the cross-promo service (movie player, promo tile,
// settings tile). It plays and shows nothing; it prints each call.
using StandIn;

namespace MelreDor
{
    public class NativeBridge
    {
        public void PlayMovie(string clipName)
        {
            Output.Line("MelreDor native: PlayMovie " + clipName);
        }

        public void Start(string configUrl, string version)
        {
            Output.Line("MelreDor native: Start config=" + configUrl + " version=" + version);
        }

        public void ShowPromoTile(string promoUrl, bool animated, bool fullscreen)
        {
            Output.Line("MelreDor native: ShowPromoTile " + promoUrl + (animated ? " animated" : string.Empty) + (fullscreen ? " fullscreen" : string.Empty));
        }

        public void HidePromoTile(bool animated)
        {
            Output.Line("MelreDor native: HidePromoTile" + (animated ? " animated" : string.Empty));
        }

        public void ShowSettingsTile()
        {
            Output.Line("MelreDor native: ShowSettingsTile");
        }

        public void HideSettingsTile()
        {
            Output.Line("MelreDor native: HideSettingsTile");
        }
    }
}
