/*
 * Checks launch-time behaviour and small helpers: the intro scene chooses a clip by screen size
 * and then loads the title, a base URL override moves both service URLs, a contract resolver
 * renames properties to underscore lower case, and platforms map to define symbols. Each test
 * starts from the fresh engine that Game sets up.
 */
using MelreDor;
using NorvoRa;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class IntroTests : Game
{
    /// <summary>
    /// Two screen sizes, each expected to pick a different clip, which is found among the output
    /// lines the engine collects.
    /// </summary>
    [Theory]
    [InlineData(900, 1400, "Telvelix_Plants_1518.mp4")]
    [InlineData(500, 800, "Telvelix_Plants_570.mp4")]
    public void IntroPlaysTheClipThatFitsTheScreenThenLoadsTheTitle(int width, int height, string clip)
    {
        Screen.width = width;
        Screen.height = height;
        Engine.AddScene("IntroScene", Scenes.Intro);
        // An empty title scene, so the intro has a scene to load once its clip is done.
        Engine.AddScene("TitleScene", () => { });
        Engine.LoadFirstScene();
        Engine.Run(0.5f);

        Assert.True(Printed("PlayMovie " + clip));
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
        // The intro leaves music switched on and the progress deletion flag at zero.
        Assert.Equal(1, PlayerPrefs.GetInt("music_enabled"));
        Assert.Equal(0, PlayerPrefs.GetInt("delete_plants_progress"));
    }

    [Fact]
    public void BaseUrlOverrideMovesBothServiceUrls()
    {
        // Read before any override, so it still shows the default base; both URLs then follow the
        // new base, so they are built from it when read.
        Assert.Equal(ServiceDebug.BaseUrlDefault + "/api/appList", ServiceDebug.ConfigUrl);
        ServiceDebug.BaseUrl = "http://localhost:8080";
        Assert.Equal("http://localhost:8080/api/appList", ServiceDebug.ConfigUrl);
        Assert.Equal("http://localhost:8080/api/titleTile", ServiceDebug.PromoUrl);
    }

    private class TilePayload
    {
        public string AppName { get; set; }
        public int URLCount { get; set; }
    }

    [Fact]
    public void JsonNamesAreUnderscoreLowerCase()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnderscoreLowerCasePropertyNameContractResolver() };
        string json = JsonConvert.SerializeObject(new TilePayload { AppName = "a", URLCount = 2 }, settings);
        Assert.Equal("{\"app_name\":\"a\",\"url_count\":2}", json);
    }

    [Fact]
    public void DefineSymbolFallsBackToEmptyForAnUnmappedPlatform()
    {
        Assert.Equal("TELVELIX_GOOGLE_PLAY", Platform.GooglePlay.ToDefineSymbol());
        // A cast to a value no platform uses must give an empty symbol, not an exception.
        Assert.Equal(string.Empty, ((Platform)99).ToDefineSymbol());
    }
}
