/*
 * Drives the title scene through Engine on a fixed 900x1400 screen and checks the lines it prints
 * and which scene becomes active. LoadTitle registers the title scene first and an empty
 * LoaderScene, so a tap on play has a scene to load. Taps come at 3 s, after the play button shows
 * at 1.35 s, and each assertion is timed before or after the scene's own delays.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests : Game
{
    // The play button's centre and a point beside it, on the 900x1400 screen of the title scene.
    private static readonly Vector2 OnButton = new Vector2(450f, 336f);
    private static readonly Vector2 BesideButton = new Vector2(150f, 336f);

    private void LoadTitle()
    {
        // The size is set before the scene loads because OnButton and BesideButton are pixel
        // points on this screen.
        Screen.width = 900;
        Screen.height = 1400;
        Engine.AddScene("TitleScene", Scenes.Title);
        Engine.AddScene("LoaderScene", () => { });
        Engine.LoadFirstScene();
    }

    [Fact]
    public void TapOnPlayPlaysItsSoundHidesTheTileAndLoadsTheLoader()
    {
        LoadTitle();
        Engine.Tap(OnButton, 3f);
        // At 3.5 s the tap's sounds have played but the loader is not active yet; another 1.5 s
        // lets the promo tile hide and the scene switch.
        Engine.Run(3.5f);
        Assert.True(Printed("Sound: leafFadeAudio"));
        Assert.True(Printed("ShowPromoTile"));
        Assert.True(Printed("Sound: playButtonSound"));

        Engine.Run(1.5f);
        Assert.True(Printed("HidePromoTile"));
        Assert.Equal("LoaderScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TapBesideThePlayButtonDoesNothingAndEscapeQuits()
    {
        LoadTitle();
        Engine.Tap(BesideButton, 3f);
        // Escape is pressed at 4 s, so at 3.5 s no quit has been asked for yet, while one more
        // second passes it.
        Engine.PressKey(KeyCode.Escape, 4f);
        Engine.Run(3.5f);
        Assert.False(Printed("Sound: playButtonSound"));
        // A scale of exactly one shows the tap beside the button did not animate it as pressed.
        Assert.Equal(Vector3.one, Object.FindObjectOfType<UiAnimationCurveButton>().transform.localScale);
        Assert.False(Engine.QuitRequested);

        Engine.Run(1f);
        Assert.True(Engine.QuitRequested);
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MusicSettingDecidesTheLoopAndTheLogoBump(bool music)
    {
        // The music preference is set before LoadTitle so the scene reads it on loading; 3.6 s is
        // just past the bump at 1.35 + 2.2 = 3.55 s.
        PlayerPrefs.SetInt("music_enabled", music ? 1 : 0);
        LoadTitle();
        // The play button shows at 1.35 s, and the bump is due 2.2 s later.
        Engine.Run(3.6f);
        Assert.Equal(music, Printed("Sound: mainAudioLoop"));
        Assert.Equal(music, SingleBehaviour<Logo>.Instance.animation.IsPlaying("LogoBump"));
    }

    [Fact]
    public void PromoAndParentsSettingsOffKeepTheirTilesHidden()
    {
        // Both preferences are 0 before loading, so neither tile's show line may ever be printed.
        PlayerPrefs.SetInt(MelreDor.Promo.PromoPrefsKey, 0);
        PlayerPrefs.SetInt(MelreDor.Parents.ParentsPrefsKey, 0);
        LoadTitle();
        Engine.Run(3.6f);
        Assert.False(Printed("ShowPromoTile"));
        Assert.False(Printed("ShowSettingsTile"));
    }
}
