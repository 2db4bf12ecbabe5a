// The Lab scene as Unity would load it: the floor, walls and shelves the plant walks on, pots on
// the shelves, the five work stations, toys, the cistern and watering can, the chart opener and
// the GUI. Empty art fields are filled by Art.Fill with placeholders named after the field.
using StandIn;
using UnityEngine;

public static class LabScene
{
    public static readonly string[] StationScenes = { "CrossBreedScene", "CloningMachineScene", "GrowLightScene", "NutritionScene", "WaterTankScene" };

    public static void Build()
    {
        // The controller wakes first, as the script execution order sets it, so that it sets up
        // first: the lab's parts read its plant in their setup.
        GameObject labObject = new GameObject("LabController");
        LabController lab = labObject.AddComponent<LabController>();

        // The main camera looks at the lab from the front; the GUI camera holds the fade.
        GameObject cameraObject = new GameObject("LabCamera");
        cameraObject.transform.position = new Vector3(0f, 5f, -20f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 7f;
        LabCamera labCamera = cameraObject.AddComponent<LabCamera>();
        labCamera.camera = camera;
        labCamera.sceneBounds = new Rect(-24f, -2f, 48f, 18f);
        labCamera.maxFollowOffset = 2f;
        labCamera.velocityToFollowOffsetMultiplier = 0.2f;
        LabCameraController cameraController = cameraObject.AddComponent<LabCameraController>();
        cameraController.labCamera = labCamera;

        Camera guiCamera = SceneParts.GuiCamera(7f);

        AnimationCurveManager curves = SceneParts.Curves();
        // A pressed pot squashes from its own scale; the idle pulse adds a little to it and back.
        curves.onPressScaleCurve = new TranslationXYZAnimationCurves { translationX = Line(1f, 1.1f), translationY = Line(1f, 0.9f), translationZ = Line(1f, 1.1f) };
        curves.idlePulsationScaleCurve = new TranslationXYZAnimationCurves { translationX = Line(0f, 0f), translationY = Line(0f, 0.05f), translationZ = Line(0f, 0f) };
        SceneParts.Materials();
        SceneParts.Evolution();
        SceneParts.Shadows();

        // The room: walls to the sides and back, the floor, the ceiling and three shelves on the
        // back wall, each holding a pot.
        CollisionManager collision = new GameObject("CollisionManager").AddComponent<CollisionManager>();
        collision.center = SceneParts.Place(null, "center", new Vector3(0f, 3f, 5f));
        SceneParts.Box("LeftWall", "Wall", new Vector3(-22f, 6f, 5f), new Vector3(1f, 20f, 20f));
        SceneParts.Box("RightWall", "Wall", new Vector3(22f, 6f, 5f), new Vector3(1f, 20f, 20f));
        SceneParts.Box("BackWall", "Wall", new Vector3(0f, 6f, 12f), new Vector3(46f, 20f, 1f));
        SceneParts.Box("FrontWall", "Wall", new Vector3(0f, 6f, -1f), new Vector3(46f, 20f, 1f));
        BoxCollider floor = SceneParts.Box("Floor", "Floor", new Vector3(0f, -0.5f, 5f), new Vector3(46f, 1f, 14f));
        SceneParts.Box("Ceiling", "Floor", new Vector3(0f, 14.5f, 5f), new Vector3(46f, 1f, 14f));

        GameObject potsObject = new GameObject("PottedPlantManager");
        PottedPlantManager pottedPlantManager = potsObject.AddComponent<PottedPlantManager>();
        pottedPlantManager.particleCollisionPlane = SceneParts.Place(potsObject.transform, "particleCollisionPlane", Vector3.zero);
        Collider[] shelfColliders = new Collider[3];
        LabShelf[] shelves = new LabShelf[3];
        for (int i = 0; i < 3; i++)
        {
            float x = -8f + 8f * i;
            BoxCollider shelfCollider = SceneParts.Box("Shelf" + i, "Floor", new Vector3(x, 5f, 10f), new Vector3(6f, 0.4f, 2f));
            shelfColliders[i] = shelfCollider;
            LabShelf shelf = shelfCollider.gameObject.AddComponent<LabShelf>();
            shelf.collider = shelfCollider;
            shelf.rotationPivot = SceneParts.Place(shelfCollider.transform, "rotationPivot", shelfCollider.transform.position);
            shelves[i] = shelf;

            GameObject potObject = new GameObject("Pot" + i);
            potObject.transform.SetParent(potsObject.transform, false);
            potObject.transform.position = new Vector3(x, 5.2f, 10f);
            Pot pot = potObject.AddComponent<Pot>();
            BoxCollider potCollider = potObject.AddComponent<BoxCollider>();
            potCollider.size = new Vector3(1.5f, 1.5f, 1.5f);
            pot.collider = potCollider;
            PottedPlant pottedPlant = Art.Fill(potObject.AddComponent<PottedPlant>());
            pottedPlant.potID = i;
            pottedPlant.growingPivot = SceneParts.Place(potObject.transform, "growingPivot", potObject.transform.position + Vector3.up);
            pottedPlant.pushZRenderers = new Renderer[0];
            GameObject halo = new GameObject("halo");
            halo.transform.SetParent(potObject.transform, false);
            pottedPlant.halo = new PottedPlantHalo
            {
                animation = halo.AddComponent<Animation>(),
                particles = halo.AddComponent<ParticleSystem>(),
                haloRenderer = Art.Renderer(halo, "haloRenderer")
            };
            pottedPlant.halo.animation.AddClip(Art.Clip("idle", 1f), "idle");
            pottedPlant.halo.animation.AddClip(Art.Clip("end", 0.5f), "end");
            halo.SetActive(false);
            pot.pottedPlant = pottedPlant;
        }
        collision.shelfs = shelfColliders;
        collision.pushingShelfs = shelfColliders;

        // The five work stations stand on the floor, two left and three right of the shelves.
        LabWorkStation[] stations = new LabWorkStation[StationScenes.Length];
        for (int i = 0; i < stations.Length; i++)
        {
            float x = i < 2 ? -18f + 5f * i : 13f + 3.5f * (i - 2);
            GameObject stationObject = new GameObject(StationScenes[i]);
            stationObject.transform.position = new Vector3(x, 1.5f, 8f);
            SceneParts.Place(stationObject.transform, "scalingPivot", stationObject.transform.position);
            LabWorkStation station = stationObject.AddComponent<LabWorkStation>();
            station.toolScene = StationScenes[i];
            BoxCollider stationCollider = stationObject.AddComponent<BoxCollider>();
            stationCollider.size = new Vector3(3f, 3f, 2f);
            station.collider = stationCollider;
            station.shelf = shelves[Mathf.Min(i, shelves.Length - 1)];
            stations[i] = station;
        }

        GameObject deformerObject = new GameObject("GroundDeformer");
        GroundDeformer groundDeformer = Art.Fill(deformerObject.AddComponent<GroundDeformer>());
        groundDeformer.affectedRenderers = new[] { Art.Renderer(floor.gameObject, "floorRenderer") };

        // The watering can rests on the left shelf, under the cistern that drips into it.
        GameObject canObject = new GameObject("WateringCan");
        canObject.transform.position = new Vector3(-14f, 5.5f, 10f);
        WateringCan can = Art.Fill(canObject.AddComponent<WateringCan>());
        BoxCollider canCollider = canObject.AddComponent<BoxCollider>();
        canCollider.size = new Vector3(1.5f, 1.5f, 1.5f);
        can.collider = canCollider;
        can.waterLevelParent = SceneParts.Place(canObject.transform, "waterLevelParent", canObject.transform.position);
        can.emptyWaterLevelY = -0.5f;
        can.fullWaterLevelY = 0.5f;
        GameObject canWater = new GameObject("WateringCanWater");
        canWater.transform.SetParent(canObject.transform, false);
        can.waterParticles = canWater.AddComponent<ParticleSystem>();
        // The can pours a drop a frame; the cistern drips one every 4 s, as often as it plays.
        ParticleSystem.EmissionModule pour = can.waterParticles.emission;
        pour.rateOverTime = 60f;
        canWater.AddComponent<WateringCanParticles>().can = can;

        GameObject cisternObject = new GameObject("Cistern");
        cisternObject.transform.position = new Vector3(-14f, 13f, 10f);
        ParticleSystem.EmissionModule drip = cisternObject.AddComponent<ParticleSystem>().emission;
        drip.rateOverTime = 0.25f;
        Cistern cistern = Art.Fill(cisternObject.AddComponent<Cistern>());
        cistern.can = can;
        cistern.particleHitPlane = SceneParts.Place(cisternObject.transform, "particleHitPlane", canObject.transform.position);

        // Toys: three mushrooms, flowers and the potato ball, made from their prefabs.
        ToyManager toys = Art.Fill(new GameObject("ToyManager").AddComponent<ToyManager>());
        // The toys lie on the floor just right of where the plant starts, in view.
        toys.minMaxToySpawnX = new Vector2(2.5f, 3.5f);
        toys.minMaxToySpawnY = new Vector2(2f, 9f);
        toys.smallMushroom = Mushroom(ExplodingMushroom.Size.Small);
        toys.mediumMushroom = Mushroom(ExplodingMushroom.Size.Medium);
        toys.largeMushroom = Mushroom(ExplodingMushroom.Size.Large);
        toys.attachingFlower = Flower();
        toys.ball = Ball();
        toys.cistern = cistern;

        // The chart hangs at the top of the GUI camera's view, pulled down by its handle to open
        // it: one free body carries the chart, its handle and the screenshot, below a fixed
        // connector.
        GameObject chartObject = new GameObject("ChartOpener");
        chartObject.transform.position = new Vector3(3f, 5.5f, -90f);
        ChartOpener chartOpener = Art.Fill(chartObject.AddComponent<ChartOpener>());
        chartOpener.chartRigidBody = Body(chartObject.transform, "chart", new Vector3(3f, 5.5f, -90f));
        chartOpener.chartRigidBody.isKinematic = false;
        chartOpener.chartRigidBody.useGravity = false;
        chartOpener.chartRigidBody.drag = 10f;
        chartOpener.handleRigidBody = chartOpener.chartRigidBody;
        chartOpener.connectorRigidBody = Body(chartObject.transform, "connector", new Vector3(3f, 7.5f, -90f));
        BoxCollider handleCollider = chartOpener.chartRigidBody.gameObject.AddComponent<BoxCollider>();
        handleCollider.size = new Vector3(2f, 2f, 1f);
        chartOpener.handleCollider = handleCollider;
        chartOpener.handleRootTransform = SceneParts.Place(chartObject.transform, "handleRoot", new Vector3(3f, 5.5f, -90f));
        chartOpener.chartDivisions = new[] { SceneParts.Place(chartObject.transform, "division", new Vector3(3f, 5.5f, -90f)) };
        chartOpener.screenshotRenderer = Art.Renderer(chartOpener.chartRigidBody.gameObject, "screenshotRenderer");
        chartOpener.screenshotTransform = chartOpener.screenshotRenderer.transform;

        // The GUI: the home button at the top left of the GUI camera's view.
        GUIController gui = SceneParts.Gui(guiCamera.transform, new Vector3(-4f, 6f, 10f), 1.5f);

        GameObject clockObject = new GameObject("Clock");
        Clock clock = Art.Fill(clockObject.AddComponent<Clock>());
        clock.hoursTrans = SceneParts.Place(clockObject.transform, "hours", Vector3.zero);
        clock.minutesTrans = SceneParts.Place(clockObject.transform, "minutes", Vector3.zero);
        clock.secondsTrans = SceneParts.Place(clockObject.transform, "seconds", Vector3.zero);

        GameObject hubs = new GameObject("Hubs");
        LabAudioHub audioHub = Art.Fill(hubs.AddComponent<LabAudioHub>());
        audioHub.labStationPresented = new SAEffect[stations.Length];
        for (int i = 0; i < stations.Length; i++)
        {
            audioHub.labStationPresented[i] = Art.Effect<SAEffect>("labStationPresented" + i, 1f);
        }
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        Art.Fill(lab);
        lab.labCameraController = cameraController;
        lab.groundDeformer = groundDeformer;
        lab.wateringCan = can;
        lab.workStations = stations;
        lab.guiController = gui;
        lab.chartOpener = chartOpener;
        lab.guiCamera = guiCamera;
        lab.audioHub = audioHub;
        lab.particleSystemHub = particles;
        lab.currentCharacterAttachPoint = SceneParts.Place(labObject.transform, "currentCharacterAttachPoint", new Vector3(0f, 0f, 5f));
        lab.seedlingManager.spawnPoints = new Transform[5];
        for (int i = 0; i < lab.seedlingManager.spawnPoints.Length; i++)
        {
            lab.seedlingManager.spawnPoints[i] = SceneParts.Place(labObject.transform, "spawnPoint" + i, new Vector3(-3f + 1.5f * i, 0f, 4f));
        }
        lab.seedlingManager.pottingSplinePrefab = Engine.Asset(() => new GameObject("pottingSpline").AddComponent<PlaygroundSplines.PlaygroundSpline>());
        // From the seedling (0) up over the pot (3) and down into it (6), in the pot's space.
        lab.seedlingManager.pottingSplinePrefab.controlPoints = new[] { new Vector3(0f, 0f, -4f), new Vector3(0f, 3f, -4f), new Vector3(0f, 5f, -2f), new Vector3(0f, 4f, -2f), new Vector3(0f, 5f, -1f), new Vector3(0f, 3f, 0f), Vector3.zero };
    }

    private static AnimationCurve Line(float from, float to)
    {
        return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
    }

    private static Rigidbody Body(Transform parent, string name, Vector3 position)
    {
        Rigidbody body = SceneParts.Place(parent, name, position).gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        return body;
    }

    private static GameObject Mushroom(ExplodingMushroom.Size size)
    {
        return Engine.Asset(() =>
        {
            GameObject go = new GameObject(size + "Mushroom");
            ExplodingMushroom mushroom = Art.Fill(go.AddComponent<ExplodingMushroom>());
            mushroom.size = size;
            mushroom.toyAnimator = go.AddComponent<ToyAnimator>();
            mushroom.toyAnimator.animator = go.AddComponent<Animator>();
            return go;
        });
    }

    private static GameObject Flower()
    {
        return Engine.Asset(() =>
        {
            GameObject go = new GameObject("AttachingFlower");
            AttachingFlower flower = Art.Fill(go.AddComponent<AttachingFlower>());
            flower.branchMeshes = new[] { new Mesh { name = "branchMeshes" } };
            flower.blobMeshes = new[] { new Mesh { name = "blobMeshes" } };
            Transform mesh = SceneParts.Place(go.transform, "mesh", Vector3.zero);
            mesh.gameObject.AddComponent<MeshFilter>();
            Art.Renderer(mesh.gameObject, "flower");
            return go;
        });
    }

    private static GameObject Ball()
    {
        return Engine.Asset(() =>
        {
            GameObject go = new GameObject("PotatoBall");
            go.layer = LayerMask.NameToLayer("Plant");
            go.AddComponent<Rigidbody>();
            // The ball's origin is where it touches the floor, as the toys are placed by floor points.
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.radius = 0.6f;
            sphere.center = new Vector3(0f, 0.6f, 0f);
            PotatoBall ball = Art.Fill(go.AddComponent<PotatoBall>());
            ball.graphicsTransform = SceneParts.Place(go.transform, "graphics", sphere.center);
            ball.meshFilter = ball.graphicsTransform.gameObject.AddComponent<MeshFilter>();
            ball.meshes = new[] { new Mesh { name = "meshes" } };
            return go;
        });
    }
}
