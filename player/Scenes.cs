// The scenes as Unity would load them: only the objects that each scene's own code looks up,
// with placeholders for art. A scene registered without a builder is not built yet.
using StandIn;
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Engine.AddScene("IntroScene", Intro);
        Engine.AddScene("TitleScene", null);
        Engine.AddScene("LoaderScene", null);
        Engine.AddScene("Lab", null);
        Engine.AddScene("ChartScene", null);
        Engine.AddScene("CrossBreedScene", null);
        Engine.AddScene("CloningMachineScene", null);
        Engine.AddScene("GrowLightScene", GrowLightScene.Build);
        Engine.AddScene("NutritionScene", null);
        Engine.AddScene("WaterTankScene", null);
    }

    /// <summary>The data assets that Resources.Load returns, as the game ships them.</summary>
    public static void Resources()
    {
        foreach (System.Collections.Generic.KeyValuePair<string, System.Func<Object>> resource in GameData.Resources())
        {
            Engine.AddResource(resource.Key, resource.Value);
        }
    }

    public static void Intro()
    {
        IntroController intro = new GameObject("IntroController").AddComponent<IntroController>();
        intro.variantsCollection = new ShaderVariantCollection { name = "variantsCollection" };
    }
}
