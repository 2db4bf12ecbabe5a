// The grow light station as Unity would load it: the camera that zooms in, the floor the plant
// stands on, the lamp hanging above it with its cable, the power lever beside it with three
// levels, and the GUI with the back button. Empty art fields are filled by Art.Fill.
using UnityEngine;

public static class GrowLightScene
{
    public static void Build()
    {
        // The main camera comes first: Camera.main is the first camera, and the zoom reads its
        // start position once the camera has run its setup.
        WorkStationCameraController cameraController = SceneParts.StationCamera(null, new Vector3(0f, 4f, -15f), 7f, new Rect(-8f, -3f, 16f, 16f));

        Camera guiCamera = SceneParts.GuiCamera(7f);

        // What the plant reads from its scene.
        SceneParts.PlantParts(new Vector3(0f, 3f, 0f));
        GameObject floor = SceneParts.Floor(new Vector3(0f, -0.5f, 0f), new Vector3(16f, 1f, 8f));

        GameObject hubs = new GameObject("Hubs");
        GrowLightAudioHub audioHub = Art.Fill(hubs.AddComponent<GrowLightAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        // The GUI: the back button at the top left of the view.
        GUIController gui = SceneParts.Gui(null, new Vector3(-3.5f, 10f, 0f), 1.2f);

        // The controller sets up before the lamp and the lever, which read its plant and material.
        GameObject controllerObject = new GameObject("GrowLightController");
        GrowLightController controller = Art.Fill(controllerObject.AddComponent<GrowLightController>());
        controller.cameraController = cameraController;
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.currentCharacterAttachPoint = SceneParts.Place(controllerObject.transform, "currentCharacterAttachPoint", Vector3.zero);
        controller.spotLitRenderers = new Renderer[] { Art.Renderer(floor, "spotLitFloor") };

        // The lamp hangs from one hinge, six units above the plant and a little right of it, pointing
        // down.
        GameObject lampObject = new GameObject("Lamp");
        lampObject.transform.position = new Vector3(1f, 6f, 0f);
        GrowLightLamp lamp = Art.Fill(lampObject.AddComponent<GrowLightLamp>());
        lamp.lampTransform = lampObject.transform;
        // The stand-in has no joints to hold the lamp against its pushes, so it hangs still.
        lamp.lampRigidbody = lampObject.AddComponent<Rigidbody>();
        lamp.lampRigidbody.isKinematic = true;
        BoxCollider lampCollider = lampObject.AddComponent<BoxCollider>();
        lampCollider.size = new Vector3(2f, 1f, 1f);
        lamp.lampCollider = lampCollider;
        HingeJoint hinge = lampObject.AddComponent<HingeJoint>();
        hinge.limits = new JointLimits { min = -60f, max = 60f };
        lamp.lampJoints = new[] { hinge };
        lamp.introDuration = 1.5f;
        GameObject ray = new GameObject("LightRay");
        ray.transform.SetParent(lampObject.transform, false);
        lamp.lightRayRenderer = Art.Renderer(ray, "lightRayRenderer");
        ray.SetActive(false);
        GameObject bulbOff = new GameObject("BulbOff");
        bulbOff.transform.SetParent(lampObject.transform, false);
        lamp.lightOnObjects = new[] { ray };
        lamp.lightOffObjects = new[] { bulbOff };
        controller.lamp = lamp;

        GameObject cableObject = new GameObject("SideCable");
        LampCable cable = cableObject.AddComponent<LampCable>();
        cable.cableDataCollection = new LampCable.CableData[3];
        for (int i = 0; i < cable.cableDataCollection.Length; i++)
        {
            cable.cableDataCollection[i] = new LampCable.CableData { transform = SceneParts.Place(cableObject.transform, "link" + i, new Vector3(3f, 12f - i, 0f)) };
        }
        lamp.sideCable = cable;

        // The lever stands right of the plant; its notches go up from low to high.
        GameObject leverRoot = new GameObject("LeverRoot");
        leverRoot.transform.position = new Vector3(3f, 1f, 0f);
        // The handle sits at the end of the arm, where the lever's notches are, tilted down so that
        // the notches lie below, at and above the arm's middle as it turns up.
        GameObject leverObject = new GameObject("Lever");
        leverObject.transform.SetParent(leverRoot.transform, false);
        leverObject.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
        leverObject.transform.localPosition = leverObject.transform.localRotation * Vector3.forward * 1.9f;
        LampPowerLever lever = Art.Fill(leverObject.AddComponent<LampPowerLever>());
        lever.leverRootTransform = leverRoot.transform;
        lever.leverTransform = leverObject.transform;
        BoxCollider leverCollider = leverObject.AddComponent<BoxCollider>();
        leverCollider.size = new Vector3(1.2f, 1.2f, 1f);
        lever.collider = leverCollider;
        lever.animator = leverObject.AddComponent<Animator>();
        lever.levelSettings = new[]
        {
            Level(new Color32(255, 220, 150, 90), 1f, 0.1f, 1f),
            Level(new Color32(255, 230, 170, 150), 2f, 0.2f, 2f),
            Level(new Color32(255, 240, 200, 220), 3f, 0.3f, 3f)
        };
        EvolutionSetup.Join(controller);
    }

    private static LampPowerLever.LevelSettings Level(Color32 color, float frequence, float strength, float speed)
    {
        return new LampPowerLever.LevelSettings
        {
            lightWiggleSettings = new LightWiggleSettings { color = color, frequence = frequence, strength = strength, speed = speed }
        };
    }
}
