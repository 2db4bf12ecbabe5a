/*
 * Launches the loader scene twice and checks that it shows its animations in turn, loads the next
 * scene, and that a fade set at once stops the one running.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoaderTests : Game
{
    /// <summary>
    /// The engine reset empties the scene but keeps player prefs, so a second call is a second
    /// launch that reads what the first stored.
    /// </summary>
    private LoaderController Launch()
    {
        Engine.Reset();
        Engine.AddScene("LoaderScene", Scenes.Loader);
        Engine.AddScene("Next", () => new GameObject("NextScene"));
        Engine.LoadFirstScene();
        Engine.Step();
        return Object.FindObjectOfType<LoaderController>();
    }

    [Fact]
    public void LoaderTakesItsAnimationsInTurnAcrossLaunchesThenLoadsTheNextScene()
    {
        LoaderController loader = Launch();
        Assert.True(loader.animators[0].GetComponent<SpriteRenderer>().enabled);
        Assert.False(loader.animators[1].GetComponent<SpriteRenderer>().enabled);
        Engine.Run(3f);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        // The loader is recorded as the scene loaded before Next.
        Assert.Equal("LoaderScene", SceneController.previousLoadedSceneName);

        loader = Launch();
        Assert.True(loader.animators[1].GetComponent<SpriteRenderer>().enabled);
        // After the second launch the stored index is back to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("loader"));
    }

    [Fact]
    public void AFadeSetAtOnceStopsTheRunningFade()
    {
        Launch();
        // Called while the loader's own fade runs; no fade must be running afterwards and the
        // colour must be white.
        FadeQuad.Instance.FadeOutWhiteNow();
        Engine.Run(0.2f);
        Assert.False(FadeQuad.Instance.IsFading);
        Assert.Equal(Color.white, FadeQuad.Instance.GetCurrentColor());
    }
}
