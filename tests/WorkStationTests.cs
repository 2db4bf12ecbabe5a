/*
 * Plays the lab and the grow light station through Engine: entering the station from the lab and
 * leaving by its back button, then working the lamp's lever and the lamp itself. LightLevel does
 * not read a level field; it derives the level from the wiggle frequency on the lamp ray's
 * material. StartGrowLight unlocks the type, makes a plant of that type current, loads only the
 * grow light scene and runs one second. Drags and taps go to screen points taken from component
 * positions through the main camera.
 */
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorkStationTests : Game
{
    private static Vector2 OnScreen(Component component)
    {
        return Camera.main.WorldToScreenPoint(component.transform.position);
    }

    private static GrowLightController GrowLight()
    {
        return GameManager.Instance.GetCurrentSceneController<GrowLightController>();
    }

    /// <summary>The level the lamp's ray shows: the scene's levels have wiggle frequencies 1, 2 and 3.</summary>
    private static int LightLevel()
    {
        // Rounding absorbs float error before subtracting one, so frequency 2.0 gives level 1 and
        // the levels run 0 to 2.
        return Mathf.RoundToInt(GrowLight().lamp.lightRayRenderer.material.GetFloat("_wiggleFreq")) - 1;
    }

    private static void StartGrowLight(PlantTypeID type)
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.UnlockPlant(type, false);
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == type).id);
        Engine.AddScene("GrowLightScene", GrowLightScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    [Fact]
    public void StationEnteredFromTheLabIsLeftByTheBackButtonOnce()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        Engine.AddScene("Lab", LabScene.Build);
        Engine.AddScene("GrowLightScene", GrowLightScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
        // The station is found by the scene it opens rather than by its index in workStations,
        // then tapped at its screen point.
        LabWorkStation station = Array.Find(GameManager.Instance.GetCurrentSceneController<LabController>().workStations, s => s.toolScene == "GrowLightScene");
        Engine.Tap(OnScreen(station), Time.time);
        Engine.Run(3f);

        Assert.Equal("GrowLightScene", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.Instance.applicationDataManager.GetCurrentPlantId(), GrowLight().currentPlant.saveData.id);
        // Inside the station the back button shows its go-back control, and back in the lab it
        // shows the home control.
        Assert.True(GrowLight().guiController.backButton.GetComponent<BackButton>().goBackButton.enabled);

        Engine.Tap(OnScreen(GrowLight().guiController.backButton), Time.time);
        // Escape 0.3 s after the back tap must not go back a second time: the lab stays active and
        // exactly one back button sound line is printed.
        Engine.PressKey(KeyCode.Escape, Time.time + 0.3f);
        Engine.Run(3f);

        Assert.Equal("Lab", SceneManager.GetActiveScene().name);
        Assert.Single(Lines.FindAll(line => line.EndsWith("] Sound: backButton")));
        Assert.True(GameManager.Instance.currentSceneController.guiController.backButton.GetComponent<BackButton>().homeButton.enabled);
    }

    [Theory]
    [InlineData(PlantTypeID.FlowerCactus, true)]
    [InlineData(PlantTypeID.FernMaidenHair, false)]
    public void LeverSetsTheLightAndThePlantLeansToTheLampOnlyIfItLikesLight(PlantTypeID type, bool likesLight)
    {
        StartGrowLight(type);
        LampPowerLever lever = UnityEngine.Object.FindObjectOfType<LampPowerLever>();
        Vector2 leverPoint = OnScreen(lever);
        // Dragging the lever 300 pixels up the screen sets level 2, the highest, in a single move.
        Engine.Drag(leverPoint, leverPoint + new Vector2(0f, 300f), Time.time);
        Engine.Run(1f);
        Assert.Equal(2, LightLevel());

        CharacterPlant plant = GrowLight().currentPlant;
        Vector2 lampPoint = OnScreen(GrowLight().lamp);
        // A 10-pixel drag on the lamp turns it onto the plant; within 0.4 s the lamp affects it,
        // and the plant's up vector gets a positive x, with the nice sound, only when it likes
        // light.
        Engine.Drag(lampPoint, lampPoint + new Vector2(0f, 10f), Time.time);
        Engine.Run(0.4f);

        Assert.True(GrowLight().GetLampInfo().affectsCharacter);
        Assert.True(Printed("Sound: lightRayHighOn"));
        Assert.True(Printed(likesLight ? "Sound: feelNice" : "Sound: annoyedGrunt"));
        Assert.Equal(likesLight, plant.lookAt.upVector.x > 0f);
    }

    [Fact]
    public void LeverTappedStepsToTheNextLevelAndWrapsToTheFirst()
    {
        StartGrowLight(PlantTypeID.FernJapanese);
        LampPowerLever lever = UnityEngine.Object.FindObjectOfType<LampPowerLever>();
        Assert.Equal(0, LightLevel());
        // Three taps from level 0 give 1, 2 and then 3 % 3 = 0, so the third tap wraps back to the
        // first level.
        for (int expected = 1; expected <= 3; expected++)
        {
            Engine.Tap(OnScreen(lever), Time.time);
            Engine.Run(1f);
            Assert.Equal(expected % 3, LightLevel());
        }
    }
}
