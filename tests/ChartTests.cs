/*
 * Drives the plant chart scene: scenes are registered with builders, loaded, advanced by given
 * seconds and touched by taps, drags and key presses at screen coordinates. Helpers open the chart
 * as if entered from the lab, find a chart entry by plant type and tap it at its projected screen
 * point. Tests read back the info box text, the current plant in the application data, printed
 * sound lines and the active scene. With these they check unlocking, choosing, cross-bred entries,
 * returning to the lab, pinch zoom, and the info box and tint animations.
 */
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ChartTests : Game
{
    private ApplicationDataManager Data
    {
        get { return GameManager.Instance.applicationDataManager; }
    }

    /// <summary>The chart opened from the lab (an empty one here), run until its zoom has settled.</summary>
    private ChartController OpenChart()
    {
        // Marks the lab as the scene the chart came from, which the escape step in the first test
        // expects to return to.
        SceneController.previousLoadedSceneName = "Lab";
        // A tall 900 by 1400 screen; the pinch test centres its fingers at (450, 1000), inside it.
        Screen.width = 900;
        Screen.height = 1400;
        // The chart is registered before the lab, whose builder is empty, so loading starts in the
        // chart.
        Engine.AddScene("ChartScene", ChartScene.Build);
        Engine.AddScene("Lab", () => { });
        Engine.LoadFirstScene();
        // Two seconds let the opening zoom settle before any touch is sent.
        Engine.Run(2f);
        return Object.FindObjectOfType<ChartController>();
    }

    private static ChartPlant Plant(ChartController chart, PlantTypeID id)
    {
        // Returns null when no entry has that type.
        return System.Array.Find(chart.chartPlants, plant => plant.id == id);
    }

    private static Vector2 ScreenPoint(ChartController chart, ChartPlant plant)
    {
        return chart.labCamera.camera.WorldToScreenPoint(plant.transform.position);
    }

    private void TapAndWait(ChartController chart, ChartPlant plant)
    {
        // The tap is scheduled a twentieth of a second ahead, and the following 1.5 seconds let
        // the choice and the info box change finish.
        Engine.Tap(ScreenPoint(chart, plant), Time.time + 0.05f);
        Engine.Run(1.5f);
    }

    private PlantTypeID CurrentType()
    {
        // The base type of whichever plant is current, so a tap that changed the current plant
        // shows up here.
        return Data.GetDataForPlantId(Data.GetCurrentPlantId()).baseType;
    }

    [Fact]
    public void ChartDrawsTheUnlockedPlantsAndATappedOneBecomesCurrentThenLeavesAScreenshot()
    {
        Data.UnlockPlant(PlantTypeID.SeedlingFern, true);
        ChartController chart = OpenChart();
        // Before any tap, the box shows the plant that was current on opening.
        Assert.Equal("Japanese Painted Fern", chart.infoBox.localizedTextBox.textMesh.text);
        // The pine was never unlocked, so its entry is drawn with the silhouette material.
        Assert.Equal("silhoutteMaterial", Plant(chart, PlantTypeID.TreePine).renderer.sharedMaterial.name);

        TapAndWait(chart, Plant(chart, PlantTypeID.SeedlingFern));
        Assert.Equal("Fern Seedling", chart.infoBox.localizedTextBox.textMesh.text);
        Assert.Equal("Polypodiopsida", chart.infoBox.latinTextBox.textMesh.text);
        Assert.True(chart.infoBox.careIcons[2].gameObject.activeSelf);
        Assert.Equal(PlantTypeID.SeedlingFern, CurrentType());
        Assert.NotNull(Object.FindObjectOfType<ChartLine>());
        Assert.True(Printed("Sound: chartPlantUp"));

        // Escape leaves the chart, and three seconds cover the screenshot and the load back into
        // the lab named on opening.
        Engine.PressKey(KeyCode.Escape, Time.time + 0.05f);
        Engine.Run(3f);
        Assert.True(File.Exists(FilePaths.ChartScreenshot()));
        Assert.Equal("Lab", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OpeningUnlocksTheCurrentPlantsTypeAndALockedPlantCannotBeChosen()
    {
        // The oak is made current without being unlocked, and opening the chart must unlock its
        // type.
        Data.SetCurrentPlantId(GameManager.Instance.plantManager.GetPlantIdForType(PlantTypeID.TreeOak));
        ChartController chart = OpenChart();
        Assert.True(GameManager.Instance.plantManager.IsPlantTypeUnlocked(PlantTypeID.TreeOak));
        Assert.Equal("Quercus robur", chart.infoBox.latinTextBox.textMesh.text);

        // Bamboo is still locked, so the tap changes neither the current plant nor the info box.
        TapAndWait(chart, Plant(chart, PlantTypeID.TreeBamboo));
        Assert.Equal(PlantTypeID.TreeOak, CurrentType());
        Assert.Equal("Quercus robur", chart.infoBox.latinTextBox.textMesh.text);
    }

    [Fact]
    public void TheCrossBreedEntryShowsOnceItsPoseIsTakenAndChoosesTheLatestCrossBreed()
    {
        OpenChart();
        // The cross-bred plant is added only after the first opening.
        PlantSaveData crossBreed = Data.AddPlant(PlantTypeID.FernJapanese);
        crossBreed.isCrossBred = true;
        crossBreed.isUnlocked = true;
        SceneManager.LoadScene("ChartScene");
        Engine.Run(2f);
        // The first reopening after adding it still keeps the cross-breed entry hidden; only the
        // next one shows it.
        Assert.False(Object.FindObjectOfType<ChartController>().xBreedChartPlant.gameObject.activeSelf);

        SceneManager.LoadScene("ChartScene");
        Engine.Run(2f);
        ChartController chart = Object.FindObjectOfType<ChartController>();
        Assert.True(chart.xBreedChartPlant.gameObject.activeSelf);
        TapAndWait(chart, chart.xBreedChartPlant);
        // The cross-bred entry shows placeholder text, and the latest cross-bred plant's id
        // becomes the current plant id.
        Assert.Equal("???", chart.infoBox.localizedTextBox.textMesh.text);
        Assert.Equal(crossBreed.id, Data.GetCurrentPlantId());

        // Opened again with the cross-bred plant current, it shows that one.
        SceneManager.LoadScene("ChartScene");
        Engine.Run(2f);
        Assert.Equal("???", Object.FindObjectOfType<ChartController>().infoBox.localizedTextBox.textMesh.text);
    }

    [Fact]
    public void TheLabsChartOpensAgainAfterComingBack()
    {
        Data.SetHasSeenTutorial(true);
        Engine.AddScene("Lab", LabScene.Build);
        Engine.AddScene("ChartScene", ChartScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
        LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
        // The handle is located through the lab's GUI camera, not the main camera.
        Vector2 handle = lab.guiCamera.WorldToScreenPoint(lab.chartOpener.handleCollider.transform.position);
        // Two rounds check that the opener still works after coming back from the chart once.
        for (int i = 0; i < 2; i++)
        {
            // Pulling the handle 800 pixels down opens the chart.
            Engine.Drag(handle, handle - new Vector2(0f, 800f), Time.time);
            Engine.Run(3f);
            Assert.Equal("ChartScene", SceneManager.GetActiveScene().name);
            Engine.PressKey(KeyCode.Escape, Time.time);
            Engine.Run(3f);
        }
    }

    [Fact]
    public void TwoFingersSpreadingZoomInAndClosingZoomOut()
    {
        ChartController chart = OpenChart();
        float zoom = chart.labCamera.GetCurrentZoom();
        Vector2 center = new Vector2(450f, 1000f);
        // Both drags start at the same moment, so they act as two fingers at once. Moving from 100
        // to 400 pixels apart should zoom in.
        Engine.Drag(center + new Vector2(-50f, 0f), center + new Vector2(-200f, 0f), Time.time + 0.05f);
        Engine.Drag(center + new Vector2(50f, 0f), center + new Vector2(200f, 0f), Time.time + 0.05f);
        Engine.Run(0.5f);
        Assert.True(chart.labCamera.GetCurrentZoom() > zoom);

        // The extra second lets the zoom settle before the baseline for the closing pinch is
        // taken.
        Engine.Run(1f);
        zoom = chart.labCamera.GetCurrentZoom();
        // Fingers closing from 400 to 40 pixels apart should zoom out.
        Engine.Drag(center + new Vector2(-200f, 0f), center + new Vector2(-20f, 0f), Time.time + 0.05f);
        Engine.Drag(center + new Vector2(200f, 0f), center + new Vector2(20f, 0f), Time.time + 0.05f);
        Engine.Run(0.5f);
        Assert.True(chart.labCamera.GetCurrentZoom() < zoom);
    }

    [Fact]
    public void InfoBoxCalledInWhileSlidingOutEndsShownAndATintWithoutACurveKeepsTheCurve()
    {
        ChartController chart = OpenChart();
        // AnimateIn is called 0.2 seconds into the slide out, before that slide finishes.
        chart.infoBox.AnimateOut();
        Engine.Run(0.2f);
        chart.infoBox.AnimateIn();
        // No curve is passed, so the tint keeps the curve it already has and still reaches 0.5
        // within two decimal places.
        chart.sceneTransitionTintInfo.StartTintTo(0.5f);
        Engine.Run(1.5f);
        Assert.True(chart.infoBox.IsShowing());
        Assert.Equal(0.5f, chart.sceneTransitionTintInfo.tintAmount, 2);
    }
}
