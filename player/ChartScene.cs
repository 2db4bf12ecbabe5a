// The chart as Unity would load it: the camera that pans and zooms over the chart, a chart plant
// for each plant type in a row per family with splines to the plants it evolves from and into,
// the cross-breed entry, the info box with its two names and three care icons, the floor the
// current plant stands on, the screenshot camera and the GUI with the back button. Empty art
// fields are filled by Art.Fill.
using System.Collections.Generic;
using PlaygroundSplines;
using StandIn;
using UnityEngine;

/// <summary>
/// Build creates every object first and wires the controller last, so each field it hands the
/// controller already exists; the helpers below place chart plants, lay their splines and make the
/// info box's text rows.
/// </summary>
public static class ChartScene
{
    /// <summary>
    /// The index here is the row: a blueprint goes to the first family whose name its type name
    /// contains, so row r sits at y = 12 - 4r, from Fern at 12 down to Flower at -4. A type that
    /// contains none of these names makes FindIndex return -1, and indexing columns with -1 throws.
    /// </summary>
    private static readonly string[] Families = { "Fern", "Algae", "Moss", "Tree", "Flower" };

    public static void Build()
    {
        // The controller wakes first, as the script execution order sets it, so that it sets up
        // first.
        GameObject controllerObject = new GameObject("ChartController");
        // Only the component is added here; its fields are filled at the end of Build, once every
        // part it points to exists.
        ChartController controller = controllerObject.AddComponent<ChartController>();

        // The main camera is the first camera, which Camera.main finds.
        GameObject cameraObject = new GameObject("ChartCamera");
        cameraObject.transform.position = new Vector3(0f, 2f, -20f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 7f;
        LabCamera labCamera = Art.Fill(cameraObject.AddComponent<LabCamera>());
        labCamera.camera = camera;
        // The bounds span x from -17 to 18 and y from -9 to 14, which takes in the top row at y
        // 12, the cross-breed entry at x 15.8 and the floor at y -8.5.
        labCamera.sceneBounds = new Rect(-17f, -9f, 35f, 23f);

        Camera guiCamera = SceneParts.GuiCamera(7f);

        GameObject screenshotObject = new GameObject("ScreenshotCamera");
        screenshotObject.transform.position = new Vector3(0f, 2f, -20f);
        Camera screenshotCamera = screenshotObject.AddComponent<Camera>();
        screenshotCamera.orthographic = true;
        screenshotCamera.orthographicSize = 13f;
        // The screenshot camera shares the main camera's position but sees a larger area (size 13
        // against 7); being disabled, it draws nothing on its own each frame.
        screenshotCamera.enabled = false;

        SceneParts.Materials();
        SceneParts.Curves();
        SceneParts.Shadows();
        SceneParts.Evolution();
        CollisionManager collision = new GameObject("CollisionManager").AddComponent<CollisionManager>();
        collision.center = SceneParts.Place(null, "center", new Vector3(0f, -6f, 0f));
        // The floor and the Ground marker share the height -8.5; the controller takes both, as
        // floorTransform and groundTransform.
        GameObject floor = SceneParts.Floor(new Vector3(0f, -8.5f, 0f), new Vector3(35f, 1f, 8f));
        Transform ground = SceneParts.Place(null, "Ground", new Vector3(0f, -8.5f, 0f));

        GameObject hubs = new GameObject("Hubs");
        ChartAudioHub audioHub = Art.Fill(hubs.AddComponent<ChartAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        // The GUI: the back button at the top left of the GUI camera's view.
        GUIController gui = SceneParts.Gui(guiCamera.transform, new Vector3(-3.5f, 6f, 10f), 1.2f);

        // The info box sits below the GUI camera's view and slides up into it.
        GameObject boxObject = new GameObject("ChartInfoBox");
        boxObject.transform.SetParent(guiCamera.transform, false);
        // SetParent with false keeps the local values given here, so the box's place is measured
        // in the GUI camera's space and follows that camera.
        boxObject.transform.localPosition = new Vector3(0f, -8f, 10f);
        ChartInfoBox infoBox = Art.Fill(boxObject.AddComponent<ChartInfoBox>());
        infoBox.offsetY = 2.5f;
        infoBox.animationInStateInfo.duration = 0.5f;
        infoBox.animationOutStateInfo.duration = 0.5f;
        // The localized name's row sits at local y 1, above the Latin name's row at 0.4.
        infoBox.latinTextBox = TextBox(boxObject.transform, "latinTextBox", 0.4f);
        infoBox.localizedTextBox = TextBox(boxObject.transform, "localizedTextBox", 1f);
        PlantCareIconType[] iconTypes = { PlantCareIconType.Light, PlantCareIconType.Water, PlantCareIconType.Nutrition };
        // The icons fill the array in the same order as iconTypes: light, water, nutrition. Each
        // object and its renderer are named after the icon type.
        infoBox.careIcons = new ChartCareIcon[iconTypes.Length];
        for (int i = 0; i < iconTypes.Length; i++)
        {
            GameObject iconObject = new GameObject(iconTypes[i] + "Icon");
            iconObject.transform.SetParent(boxObject.transform, false);
            ChartCareIcon icon = iconObject.AddComponent<ChartCareIcon>();
            icon.iconType = iconTypes[i];
            icon.renderer = Art.Renderer(iconObject, iconTypes[i] + "Icon");
            infoBox.careIcons[i] = icon;
        }

        // The chart: a row per family from the top, its seedling first; the cross-breed entry
        // stands at the right end of the tree row.
        PlantHub plantHub = Resources.Load<PlantHub>(PlantHub.RESOURCE_PATH);
        GameObject chartObject = new GameObject("Chart");
        List<ChartPlant> chartPlants = new List<ChartPlant>();
        Dictionary<PlantTypeID, ChartPlant> byType = new Dictionary<PlantTypeID, ChartPlant>();
        // Per row, this counts the plants that are not seedlings, so those take columns 1, 2, and
        // so on, while a seedling always takes column 0. In the Moss row (2), the seedling sits at
        // (-15, 4) and the next two plants at (-12.2, 4) and (-9.4, 4).
        int[] columns = new int[Families.Length];
        foreach (PlantBlueprint blueprint in plantHub.GetBlueprints())
        {
            int row = System.Array.FindIndex(Families, f => blueprint.type.ToString().Contains(f));
            int column = blueprint.isSeedling ? 0 : ++columns[row];
            ChartPlant plant = ChartPlant(chartObject.transform, blueprint.type, new Vector3(-15f + 2.8f * column, 12f - 4f * row, 0f));
            plant.renderer = Art.Renderer(plant.gameObject, blueprint.type.ToString());
            plant.colorSetIndex = blueprint.colorSetIndex;
            chartPlants.Add(plant);
            // A repeated type replaces the earlier entry here, but both plants stay in
            // chartPlants.
            byType[blueprint.type] = plant;
        }
        // At y 0 the entry lines up with the Tree row (3). Its x of 15.8 equals column 11 (-15 +
        // 2.8 × 11). The entry is left out of byType, so no spline ever reaches it.
        ChartPlant xBreed = ChartPlant(chartObject.transform, PlantTypeID.CrossBreed, new Vector3(15.8f, 0f, 0f));
        chartPlants.Add(xBreed);
        Dictionary<ChartPlant, List<PlaygroundSpline>> splines = new Dictionary<ChartPlant, List<PlaygroundSpline>>();
        // This is a second pass because every plant has to be in byType before an evolution target
        // is looked up. A target with no blueprint of its own throws KeyNotFoundException.
        foreach (PlantBlueprint blueprint in plantHub.GetBlueprints())
        {
            foreach (EvolutionInfo evolution in blueprint.evolutions)
            {
                PlaygroundSpline spline = Spline(chartObject.transform, byType[blueprint.type], byType[evolution.evolvesTo]);
                // The spline goes into the lists of both ends, so each plant's connectionSplines
                // holds the curves leading both into it and out of it.
                AddTo(splines, byType[blueprint.type], spline);
                AddTo(splines, byType[evolution.evolvesTo], spline);
            }
        }
        foreach (ChartPlant plant in chartPlants)
        {
            // A plant with no evolutions, such as the cross-breed entry, gets an empty array
            // rather than null.
            plant.connectionSplines = splines.ContainsKey(plant) ? splines[plant].ToArray() : new PlaygroundSpline[0];
        }

        ChartLine linePrefab = Engine.Asset(() =>
        {
            GameObject go = new GameObject("ChartLine");
            ChartLine line = go.AddComponent<ChartLine>();
            line.lineRenderer = go.AddComponent<LineRenderer>();
            line.lineRenderer.sharedMaterial = new Material(Shader.Find("evolutionLine")) { name = "evolutionLine" };
            line.arrow = new GameObject("arrow");
            line.arrow.transform.SetParent(go.transform, false);
            // Pooled lines wait inactive until the chart draws one.
            go.SetActive(false);
            return line;
        });

        // Art.Fill runs first, so any field set on the lines below ends up with the value given
        // here, whatever Fill put there.
        Art.Fill(controller);
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.currentCharacterAttachPoint = SceneParts.Place(controllerObject.transform, "currentCharacterAttachPoint", new Vector3(0f, -8f, -2f));
        controller.infoBox = infoBox;
        controller.chartPlants = chartPlants.ToArray();
        controller.xBreedChartPlant = xBreed;
        controller.labCamera = labCamera;
        controller.linePrefab = linePrefab;
        controller.floorTransform = floor.transform;
        controller.groundTransform = ground;
        controller.screenshotCamera = screenshotCamera;
        controller.characterSwitchingInfo.duration = 1f;
        controller.zoomStateInfo.duration = 1f;
        controller.zoomStateInfo.endZoom = 1.5f;
        controller.delayParticlesStateInfo.duration = 0.5f;
        controller.particleStateInfo.duration = 1f;
        // Both poof systems are new, bare ParticleSystems on their own objects.
        controller.particleStateInfo.bigPoofParticles = new GameObject("bigPoofParticles").AddComponent<ParticleSystem>();
        controller.particleStateInfo.smallPoofParticles = new GameObject("smallPoofParticles").AddComponent<ParticleSystem>();
    }

    /// <summary>
    /// The plants are placed 2.8 apart along a row and 4 apart between rows. A 2.5 by 2.5 collider
    /// therefore leaves a gap of 0.3 to its neighbour in the row.
    /// </summary>
    private static ChartPlant ChartPlant(Transform parent, PlantTypeID id, Vector3 position)
    {
        Transform transform = SceneParts.Place(parent, id.ToString(), position);
        ChartPlant plant = transform.gameObject.AddComponent<ChartPlant>();
        plant.id = id;
        plant.tintAnimationInfo = new TintAnimationInfo();
        BoxCollider2D collider = transform.gameObject.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(2.5f, 2.5f);
        plant.plantCollider = collider;
        return plant;
    }

    // A curve from one chart plant to the other, bowing up between them.
    private static PlaygroundSpline Spline(Transform parent, ChartPlant from, ChartPlant to)
    {
        // The spline reads the plants' current positions, so both plants must already be placed,
        // which the first loop in Build ensures. Its object is named from the two ids joined by
        // "To".
        PlaygroundSpline spline = SceneParts.Place(parent, from.id + "To" + to.id, Vector3.zero).gameObject.AddComponent<PlaygroundSpline>();
        Vector3 a = from.transform.position;
        Vector3 b = to.transform.position;
        // The two inner points lie a third and two thirds of the way along and are raised by one
        // unit. From (-15, 12) to (-12.2, 12), they come to about (-14.07, 13) and (-13.13, 13).
        spline.controlPoints = new[] { a, Vector3.Lerp(a, b, 1f / 3f) + Vector3.up, Vector3.Lerp(a, b, 2f / 3f) + Vector3.up, b };
        return spline;
    }

    private static void AddTo(Dictionary<ChartPlant, List<PlaygroundSpline>> splines, ChartPlant plant, PlaygroundSpline spline)
    {
        // A plant's list is created the first time a spline is added for it, so plants without a
        // spline never get a key.
        if (!splines.ContainsKey(plant))
        {
            splines[plant] = new List<PlaygroundSpline>();
        }
        splines[plant].Add(spline);
    }

    private static ChartInfoBox.TextBox TextBox(Transform parent, string name, float y)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(0f, y, 0f);
        // Both rows use text size 6 and differ only in height.
        return new ChartInfoBox.TextBox { textMesh = go.AddComponent<TextMesh>(), renderer = go.AddComponent<MeshRenderer>(), size = 6f };
    }
}
