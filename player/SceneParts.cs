// The parts that the scene builders share: a station's main camera, the GUI camera with its fade,
// what a plant reads from its scene, the floor, boxes, the GUI with its back button, and empty
// objects placed by name. Empty art fields are filled by Art.Fill.
using StandIn;
using UnityEngine;

public static class SceneParts
{
    /// <summary>
    /// A station's main camera, its lab camera and the controller that zooms it; in the rig's space
    /// when there is a rig, else at the position.
    /// </summary>
    public static WorkStationCameraController StationCamera(Transform rig, Vector3 position, float size, Rect sceneBounds)
    {
        GameObject cameraObject = new GameObject("StationCamera");
        if (rig == null)
        {
            cameraObject.transform.position = position;
        }
        else
        {
            cameraObject.transform.SetParent(rig, false);
        }
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = size;
        LabCamera labCamera = cameraObject.AddComponent<LabCamera>();
        labCamera.camera = camera;
        labCamera.sceneBounds = sceneBounds;
        WorkStationCameraController cameraController = cameraObject.AddComponent<WorkStationCameraController>();
        cameraController.labCamera = labCamera;
        return cameraController;
    }

    /// <summary>The GUI camera far in front, holding the fade.</summary>
    public static Camera GuiCamera(float size)
    {
        GameObject guiCameraObject = new GameObject("GUICamera");
        guiCameraObject.transform.position = new Vector3(0f, 0f, -100f);
        Camera guiCamera = guiCameraObject.AddComponent<Camera>();
        guiCamera.orthographic = true;
        guiCamera.orthographicSize = size;
        Art.Fill(guiCameraObject.AddComponent<FadeQuad>()).loadingColor = new Color(0f, 0f, 0f, 1f);
        return guiCamera;
    }

    /// <summary>What the plant reads from its scene, in this order: materials, curves, shadows, evolution and collisions.</summary>
    public static void PlantParts(Vector3 center)
    {
        Materials();
        Curves();
        Shadows();
        Evolution();
        Collision(center);
    }

    public static MaterialHub Materials()
    {
        return Art.Fill(new GameObject("MaterialHub").AddComponent<MaterialHub>());
    }

    public static AnimationCurveManager Curves()
    {
        AnimationCurveManager curves = Art.Fill(new GameObject("AnimationCurveManager").AddComponent<AnimationCurveManager>());
        curves.defaultCharacterAnimationBlueprint = GameData.DefaultCharacterAnimationCurves();
        return curves;
    }

    public static ShadowManager Shadows()
    {
        ShadowManager shadows = Art.Fill(new GameObject("ShadowManager").AddComponent<ShadowManager>());
        shadows.shadowPrefab = Engine.Asset(() => new GameObject("shadow"));
        shadows.shadowPrefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "shadow", bounds = new Bounds(Vector3.zero, Vector3.one) };
        return shadows;
    }

    public static EvolutionManager Evolution()
    {
        return Art.Fill(new GameObject("EvolutionManager").AddComponent<EvolutionManager>());
    }

    /// <summary>The collision manager around the center, with no shelves.</summary>
    public static CollisionManager Collision(Vector3 center)
    {
        CollisionManager collision = new GameObject("CollisionManager").AddComponent<CollisionManager>();
        collision.center = Place(null, "center", center);
        collision.shelfs = new Collider[0];
        collision.pushingShelfs = new Collider[0];
        return collision;
    }

    /// <summary>The floor the plant stands on, on the Floor layer.</summary>
    public static GameObject Floor(Vector3 position, Vector3 size)
    {
        GameObject floor = new GameObject("Floor");
        floor.layer = LayerMask.NameToLayer("Floor");
        floor.transform.position = position;
        floor.AddComponent<BoxCollider>().size = size;
        return floor;
    }

    /// <summary>
    /// The GUI and its back button of the given size, at the position in the parent's space when
    /// there is a parent, else in the world.
    /// </summary>
    public static GUIController Gui(Transform parent, Vector3 position, float buttonSize)
    {
        GameObject guiObject = new GameObject("GUIController");
        GUIController gui = guiObject.AddComponent<GUIController>();
        GameObject backObject = new GameObject("BackButton");
        if (parent == null)
        {
            backObject.transform.position = position;
        }
        else
        {
            backObject.transform.SetParent(parent, false);
            backObject.transform.localPosition = position;
        }
        backObject.AddComponent<BoxCollider>().size = new Vector3(buttonSize, buttonSize, 1f);
        gui.backButton = Art.Fill(backObject.AddComponent<UiButton>());
        BackButton back = backObject.AddComponent<BackButton>();
        back.homeButton = Art.Renderer(backObject, "homeButton");
        back.goBackButton = Art.Renderer(new GameObject("goBackButton"), "goBackButton");
        back.goBackButton.transform.SetParent(backObject.transform, false);
        return gui;
    }

    /// <summary>A box collider on its own object, on the named layer.</summary>
    public static BoxCollider Box(string name, string layer, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    public static Transform Place(Transform parent, string name, Vector3 position)
    {
        Transform transform = new GameObject(name).transform;
        transform.SetParent(parent, false);
        transform.position = position;
        return transform;
    }
}
