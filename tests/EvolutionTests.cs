/*
 * Drives the grow light station, where holding the lamp over the current plant applies warmth.
 * Warmth either evolves the plant, with anticipation, a seed to tap and a move to the chart, or
 * only gives a warm nurture effect. Helpers start the station with a given plant unlocked and
 * current, and hold the lamp with a still finger for a given time. Tests also check that a new
 * trigger starts nothing while a seed waits, that masked objects get their layers back, and that a
 * repeat evolution launches its seed from the same place.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EvolutionTests : Game
{
    private static GrowLightController GrowLight()
    {
        return GameManager.Instance.GetCurrentSceneController<GrowLightController>();
    }

    private static Vector2 OnScreen(Vector3 position)
    {
        return Camera.main.WorldToScreenPoint(position);
    }

    /// <summary>The grow light with the given plant current; the chart scene is empty.</summary>
    private static void StartGrowLight(PlantTypeID type)
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.UnlockPlant(type, false);
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == type).id);
        Engine.AddScene("GrowLightScene", GrowLightScene.Build);
        // The chart scene is empty, so an evolution that ends in the chart has a scene to load.
        Engine.AddScene("ChartScene", () => { });
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    /// <summary>The finger holds the lamp where it hangs, which keeps its light on.</summary>
    private static void HoldLamp(float seconds)
    {
        // One still drag every half second. The lamp's position is read again each time, so the
        // finger follows it if it has moved.
        for (float held = 0f; held < seconds; held += 0.5f)
        {
            Vector2 lamp = OnScreen(GrowLight().lamp.transform.position);
            Engine.Drag(lamp, lamp, Time.time);
            Engine.Run(0.5f);
        }
    }

    [Fact]
    public void FernWarmedUnderTheLampEvolvesIntoTheAutumnFernWhichIsSavedUnlockedAndCharted()
    {
        StartGrowLight(ApplicationDataManager.STARTING_PLANT);
        // Twelve seconds of warmth make the starting plant begin evolving.
        HoldLamp(12f);
        Assert.True(Printed("Sound: evoStartAnticipation"));
        Assert.True(EvolutionManager.Instance.IsEvolving());

        // Fourteen seconds let the seed appear; the tap on it and ten more seconds finish the
        // transformation and load the chart.
        Engine.Run(14f);
        Engine.Tap(OnScreen(Object.FindObjectOfType<Seed>().transform.position), Time.time);
        Engine.Run(10f);

        Assert.True(Printed("Sound: evoTransform"));
        Assert.Equal("ChartScene", SceneManager.GetActiveScene().name);
        Assert.True(ChartBetweenScenesData.openWithEvolvedPlant);
        // A newly built data manager reads back the autumn fern as the current plant.
        ApplicationDataManager saved = new ApplicationDataManager();
        Assert.Equal(PlantTypeID.FernAutumn, saved.GetDataForPlantId(saved.GetCurrentPlantId()).baseType);
        Assert.True(GameManager.Instance.plantManager.IsPlantTypeUnlocked(PlantTypeID.FernAutumn));
    }

    [Fact]
    public void PlantWithoutAnEvolutionForWarmthOnlyTakesTheWarmEffect()
    {
        StartGrowLight(PlantTypeID.FlowerCactus);
        HoldLamp(12f);

        // The cactus has no warm evolution, so only the warm effect is saved and no evolution
        // sound plays.
        Assert.Equal(NurtureEffectType.Warm, NurtureEffects.SavedType);
        Assert.True(Printed("Sound: feelNice"));
        Assert.False(Printed("Sound: happyEvolution"));
        Assert.False(Printed("Sound: evoStartAnticipation"));
        Assert.Equal(PlantTypeID.FlowerCactus, GrowLight().currentPlant.blueprint.type);
    }

    [Fact]
    public void EvolutionIsAnticipatedOnlyForTheBlueprintsTriggerAndNotOnceTheSeedIsOut()
    {
        StartGrowLight(ApplicationDataManager.STARTING_PLANT);
        CharacterNurtureEffects effects = GrowLight().currentPlant.nurtureEffects;
        // Only the warmth trigger of the starting plant's blueprint leads to evolution.
        Assert.True(effects.WillEvolve(NurtureEffectType.Warm));
        Assert.False(effects.WillEvolve(NurtureEffectType.Fast));
        HoldLamp(1f);
        // One second of warmth already plays the happy evolution cue, well before the twelve
        // seconds that start the evolution.
        Assert.True(Printed("Sound: happyEvolution"));

        // The evolution is triggered directly here, without the lamp.
        effects.CheckForEvolution(NurtureEffectType.Warm);
        Engine.Run(14f);
        Assert.True(EvolutionManager.Instance.HasSpawnedSeed());
        // Once the seed is out, warmth no longer counts as a coming evolution.
        Assert.False(effects.WillEvolve(NurtureEffectType.Warm));
        // While the seed waits for its tap the plant may react again, and a new trigger starts nothing.
        Assert.False(EvolutionManager.Instance.IsEvolving());
        effects.CheckForEvolution(NurtureEffectType.Warm);
        Assert.False(EvolutionManager.Instance.IsEvolving());
    }

    [Fact]
    public void AnObjectMaskedAgainOrThroughItsParentGetsItsLayerBackOnRelease()
    {
        StartGrowLight(ApplicationDataManager.STARTING_PLANT);
        GameObject plant = GrowLight().currentPlant.gameObject;
        GameObject child = plant.transform.GetChild(0).gameObject;
        int layer = child.layer;
        // The plant is masked at creation, then its child directly and the plant again.
        CameraMask mask = CameraMask.Create(Camera.main, 0.3f, Color.white, plant);
        mask.AddObjectToMask(child);
        mask.AddObjectToMask(plant);
        mask.Release();
        // Release must restore the layer the child had before any masking, even though it was
        // masked through three calls.
        Assert.Equal(layer, child.layer);
    }

    [Fact]
    public void ASecondEvolutionInTheStationFliesItsSeedOutOfThePlantAsTheFirstDid()
    {
        GameManager.Instance.applicationDataManager.UnlockPlant(PlantTypeID.FernAutumn, false);
        StartGrowLight(ApplicationDataManager.STARTING_PLANT);
        // The original fern's id is kept so each round can put it back before evolving it again.
        int fern = GrowLight().currentPlant.saveData.id;
        Vector3[] flights = new Vector3[2];
        for (int i = 0; i < flights.Length; i++)
        {
            // The autumn fern is found already, so each evolution fades back to the station.
            GrowLight().ChangeCurrentPlant(fern);
            HoldLamp(12f);
            // Steps frame by frame, for at most 1200 frames, until the seed spawns, then one frame
            // more. The recorded position is therefore where the seed starts its flight.
            for (int frame = 0; frame < 1200 && !EvolutionManager.Instance.HasSpawnedSeed(); frame++)
            {
                Engine.Step();
            }
            Engine.Step();
            flights[i] = Object.FindObjectOfType<Seed>().transform.position;
            // The seed flies for three seconds before it is tapped, and ten more seconds finish
            // the evolution.
            Engine.Run(3f);
            Engine.Tap(OnScreen(Object.FindObjectOfType<Seed>().transform.position), Time.time);
            Engine.Run(10f);
        }
        // Both seeds must start at the same x to one decimal place.
        Assert.Equal(flights[0].x, flights[1].x, 1);
    }
}
