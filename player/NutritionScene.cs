// The nutrition station as Unity would load it: the camera that zooms in, the floor and the pot the
// plant stands on, the fridge shelf above it with two shakers (pellets, flakes) and a condiment
// bottle (syrup), the receiver each mouth gets, and the GUI with the back button. Empty art fields
// are filled by Art.Fill.
using StandIn;
using UnityEngine;

public static class NutritionScene
{
    public static void Build()
    {
        // The main camera comes first: Camera.main is the first camera.
        WorkStationCameraController cameraController = SceneParts.StationCamera(null, new Vector3(0f, 4f, -15f), 7f, new Rect(-8f, -3f, 16f, 16f));

        Camera guiCamera = SceneParts.GuiCamera(7f);

        // What the plant reads from its scene; its eating asks the evolution manager whether it will
        // evolve.
        SceneParts.PlantParts(new Vector3(0f, 3f, 0f));
        SceneParts.Floor(new Vector3(0f, -0.5f, 0f), new Vector3(16f, 1f, 8f));
        // Pieces that miss the mouth land on the tiles in front, on the default layer, and decay.
        GameObject tiles = new GameObject("Tiles");
        tiles.transform.position = new Vector3(0f, -0.5f, 4.5f);
        tiles.AddComponent<BoxCollider>().size = new Vector3(16f, 1f, 1f);

        GameObject hubs = new GameObject("Hubs");
        NutritionAudioHub audioHub = Art.Fill(hubs.AddComponent<NutritionAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        // The GUI: the back button at the top left of the view.
        GUIController gui = SceneParts.Gui(null, new Vector3(-3.5f, 10f, 0f), 1.2f);
        // A tap at the top right of the GUI camera's view returns to the previous scene.
        Transform tapReturn = SceneParts.Place(guiCamera.transform, "OnTapReturn", new Vector3(3.5f, 6f, -90f));
        tapReturn.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1.2f, 1f);
        tapReturn.gameObject.AddComponent<OnTapReturn>();

        // The pot light under the plant, and the fridge shelf above it: the shelf shakes inside its
        // frame, and the containers stand on it.
        GameObject pot = new GameObject("Pot");
        pot.transform.position = new Vector3(0f, -0.2f, 0f);
        Art.Renderer(pot, "potLight");
        Transform frame = SceneParts.Place(null, "FridgeFrame", new Vector3(0f, 8f, 5f));
        Transform shelf = SceneParts.Place(frame, "Shelf", frame.position);
        Art.Renderer(shelf.gameObject, "shelf");

        GameObject controllerObject = new GameObject("NutritionController");
        NutritionController controller = Art.Fill(controllerObject.AddComponent<NutritionController>());
        controller.cameraController = cameraController;
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.currentCharacterAttachPoint = SceneParts.Place(controllerObject.transform, "currentCharacterAttachPoint", Vector3.zero);
        controller.shelfTransform = shelf;
        controller.potTransform = pot.transform;
        controller.containers = new[]
        {
            Container(shelf, -1.1f, NutrientType.Pellets, 1, new Color(0.5f, 0.3f, 0.1f, 1f)),
            Container(shelf, 0f, NutrientType.Flakes, 2, new Color(0.4f, 0.7f, 0.2f, 1f)),
            Container(shelf, 1.1f, NutrientType.Syrup, 3, new Color(0.9f, 0.6f, 0.1f, 1f))
        };
        // The syrup bottle's liquid sways inside it.
        GameObject liquid = new GameObject("Liquid");
        liquid.transform.SetParent(controller.containers[2].meshTransform, false);
        Art.Renderer(liquid, "liquid");
        liquid.AddComponent<LiquidCondiment>().heldPosition = new Vector3(0f, 0.1f, 0f);
        controller.mouthReceiverPrefab = Engine.Asset(() =>
        {
            GameObject receiver = new GameObject("MouthReceiver");
            receiver.AddComponent<BoxCollider>().isTrigger = true;
            return receiver.AddComponent<MouthReceiver>();
        });
        EvolutionSetup.Join(controller);
    }

    /// <summary>A container on the shelf at x, its pieces of the given type shaken out of its top.</summary>
    private static ShakeableContainer Container(Transform shelf, float x, NutrientType type, int audioIndex, Color color)
    {
        GameObject go = new GameObject(type + "Container");
        go.transform.SetParent(shelf, false);
        go.transform.localPosition = new Vector3(x, 0.7f, 0f);
        ShakeableContainer container = Art.Fill(go.AddComponent<ShakeableContainer>());
        container.nutrientType = type;
        container.audioIndex = audioIndex;
        // The intro hop comes back down where it started.
        container.yIntroMove = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, 0f));
        BoxCollider touchCollider = go.AddComponent<BoxCollider>();
        touchCollider.size = new Vector3(1f, 1.4f, 1f);
        container.touchCollider = touchCollider;
        container.meshTransform = SceneParts.Place(go.transform, "mesh", go.transform.position);
        container.meshTransform.gameObject.AddComponent<Animator>();
        container.zPushRenderers = new Renderer[] { Art.Renderer(container.meshTransform.gameObject, type + "Container") };
        container.nutrientSpawnPositions = new[] { SceneParts.Place(go.transform, "spawn", go.transform.position + Vector3.up * 0.7f) };
        container.nutrientPrefab = Engine.Asset(() => Piece(type, color));
        return container;
    }

    /// <summary>A piece that stays still and untouchable until the pool hands it out.</summary>
    private static GameObject Piece(NutrientType type, Color color)
    {
        GameObject go = new GameObject(type + "Piece");
        go.AddComponent<Rigidbody>().isKinematic = true;
        SphereCollider collider = go.AddComponent<SphereCollider>();
        collider.radius = 0.15f;
        collider.enabled = false;
        NutrientPiece piece = go.AddComponent<NutrientPiece>();
        piece.particleColors = new[] { color };
        piece.fallingGraphics = SceneParts.Place(go.transform, "fallingGraphics", Vector3.zero).gameObject;
        piece.destroyedGraphics = SceneParts.Place(go.transform, "destroyedGraphics", Vector3.zero).gameObject;
        piece.decayGraphics = SceneParts.Place(go.transform, "decayGraphics", Vector3.zero).gameObject;
        return go;
    }
}
