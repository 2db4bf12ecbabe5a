// The water tank station as Unity would load it: the camera that zooms in, a tank eight units wide
// and eight high with its water, floor, walls and sink plug, the plant's floating proxy and two
// floating toys, the hose hanging from its rope above the tank, the tank's particles and the GUI
// with the back button. Empty art fields are filled by Art.Fill.
using StandIn;
using UnityEngine;

public static class WaterTankScene
{
    public static void Build()
    {
        // The main camera comes first: Camera.main is the first camera.
        WorkStationCameraController cameraController = SceneParts.StationCamera(null, new Vector3(0f, 6f, -15f), 8f, new Rect(-8f, -2f, 16f, 18f));

        Camera guiCamera = SceneParts.GuiCamera(8f);

        AnimationCurveManager curves = SceneParts.Curves();
        ShadowManager shadows = Art.Fill(new GameObject("ShadowManager").AddComponent<ShadowManager>());
        shadows.shadowPrefab = Engine.Asset(() =>
        {
            GameObject shadow = new GameObject("shadowPrefab");
            shadow.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "shadowMesh" };
            Art.Renderer(shadow, "shadowMaterial");
            return shadow;
        });
        SceneParts.Evolution();
        SceneParts.Materials();
        CollisionManager collision = Art.Fill(new GameObject("CollisionManager").AddComponent<CollisionManager>());
        collision.center = SceneParts.Place(null, "center", new Vector3(0f, 3f, 0f));
        Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(8f, 1f, 4f));
        Box("LeftWall", "Wall", new Vector3(-4.5f, 4f, 0f), new Vector3(1f, 8f, 4f));
        Box("RightWall", "Wall", new Vector3(4.5f, 4f, 0f), new Vector3(1f, 8f, 4f));

        GameObject hubs = new GameObject("Hubs");
        WaterTankAudioHub audioHub = Art.Fill(hubs.AddComponent<WaterTankAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());
        WaterTankParticlesHub tankParticles = Art.Fill(hubs.AddComponent<WaterTankParticlesHub>());
        tankParticles.tankAmbientBubbles = new GameObject("tankAmbientBubbles").AddComponent<ParticleSystem>();

        // The GUI: the back button at the top left of the view.
        GUIController gui = SceneParts.Gui(null, new Vector3(-3.5f, 10f, 0f), 1.2f);

        // The controller sets up first: the tank, the hose and the simulator read it in theirs.
        GameObject controllerObject = new GameObject("WaterTankController");
        WaterTankController controller = Art.Fill(controllerObject.AddComponent<WaterTankController>());
        controller.cameraController = cameraController;
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.waterTankParticlesHub = tankParticles;
        controller.currentCharacterAttachPoint = SceneParts.Place(controllerObject.transform, "currentCharacterAttachPoint", new Vector3(0f, 0f, 0f));

        // The tank: its water mesh stands from the floor to the rim at full height, and the
        // tank scales it down to the water level.
        GameObject tankObject = new GameObject("WaterTank");
        WaterTank tank = Art.Fill(tankObject.AddComponent<WaterTank>());
        GameObject water = new GameObject("Water");
        water.transform.SetParent(tankObject.transform, false);
        water.AddComponent<MeshFilter>().sharedMesh = BoxMesh("waterMesh", new Vector3(-4f, 0f, -2f), new Vector3(4f, 8f, 2f));
        Art.Renderer(water, "waterTrans");
        SceneParts.Place(water.transform, "waterStencilMask", Vector3.zero);
        tank.waterTrans = water.transform;
        tank.overWaterRenderersToPushZ = new Renderer[] { Art.Renderer(new GameObject("TankGlass"), "overWaterRenderersToPushZ") };
        GameObject plug = Box("SinkPlug", null, new Vector3(3f, 0.2f, -1f), new Vector3(1f, 0.5f, 1f));
        tank.sink.sinkCollider = plug.GetComponent<Collider>();
        GameObject fade = new GameObject("EvolutionFade");
        fade.transform.SetParent(tankObject.transform, false);
        WaterTankEvolutionFlowHandler evolutionFade = Art.Fill(fade.AddComponent<WaterTankEvolutionFlowHandler>());
        evolutionFade.affectedRenderers = new Renderer[] { Art.Renderer(fade, "affectedRenderers") };

        // The simulator's first object is the plant's floating proxy; the toys can be grabbed.
        WaterSimmulator simmulator = Art.Fill(tankObject.AddComponent<WaterSimmulator>());
        simmulator.objects = new Rigidbody[]
        {
            Floating("PlantProxy", null, new Vector3(0f, 0.5f, 0f), 1f),
            Floating("RubberDuck", "WaterObject", new Vector3(-2f, 5f, 0f), 0.5f),
            Floating("FloatingBall", "WaterObject", new Vector3(2f, 5f, 0f), 0.6f)
        };
        simmulator.floatHeight = 0.5f;
        simmulator.bounceDamp = 0.2f;
        tank.waterSimmulator = simmulator;
        controller.waterTank = tank;
        GameObject manipulatorObject = new GameObject("WaterTankObjectManipulator");
        Rigidbody anchor = manipulatorObject.AddComponent<Rigidbody>();
        anchor.isKinematic = true;
        manipulatorObject.AddComponent<WaterTankObjectManipulator>().springJoint = manipulatorObject.AddComponent<SpringJoint>();

        controller.hose = Hose();
        EvolutionSetup.Join(controller);
    }

    /// <summary>
    /// The hose hangs from a four-link rope above the tank's right side; its nozzle points down and
    /// holds the water stream's line.
    /// </summary>
    private static WaterTankHose Hose()
    {
        GameObject ropeHolder = new GameObject("RopeHolder");
        Transform ropeRoot = SceneParts.Place(ropeHolder.transform, "RopeRoot", new Vector3(2f, 16f, 0f));
        Transform[] links = new Transform[4];
        for (int i = 0; i < links.Length; i++)
        {
            links[i] = SceneParts.Place(ropeRoot, "link" + i, new Vector3(2f, 16f - i, 0f));
        }
        WaterTankHoseRope rope = ropeHolder.AddComponent<WaterTankHoseRope>();
        rope.points = links;
        rope.endJiggleBone = links[links.Length - 1].gameObject.AddComponent<JiggleBone>();
        rope.endJiggleBone.updateManually = true;

        GameObject hoseObject = new GameObject("Hose");
        hoseObject.transform.position = new Vector3(2f, 12.5f, 0f);
        hoseObject.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        WaterTankHose hose = Art.Fill(hoseObject.AddComponent<WaterTankHose>());
        hose.ropeEnd = links[links.Length - 1];
        hose.rope = rope;
        // The stream's gravity is a change of speed each frame, and a new drop leaves every
        // waterPeriod seconds, so the line holds several drops at once.
        hose.gravity = -1.5f;
        hose.waterPeriod = 0.05f;
        hose.waterStreamStrengthBasedOnTime = Art.Curve(0.25f);
        // The pressure shake ping-pongs within this offset, which is never zero.
        hose.hoseOffsetDueToStreamStrength = new AnimationCurve(new Keyframe(0f, 0.01f), new Keyframe(1f, 0.05f));
        BoxCollider touchCollider = hoseObject.AddComponent<BoxCollider>();
        touchCollider.size = new Vector3(1.5f, 1.5f, 1.5f);
        hose.touchCollider = touchCollider;
        hose.hoseAnimator = hoseObject.AddComponent<Animation>();
        foreach (string clip in new[] { "activate", "activeLoop", "deactivate" })
        {
            hose.hoseAnimator.AddClip(Art.Clip(clip, 0.5f), clip);
        }
        hose.hoseEndTransform = SceneParts.Place(hoseObject.transform, "hoseEndTransform", new Vector3(2f, 12f, 0f));
        GameObject line = new GameObject("WaterStreamLine");
        line.transform.SetParent(hose.hoseEndTransform, false);
        LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
        lineRenderer.positionCount = hose.streamPoints;
        lineRenderer.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        hose.waterStream = new WaterTankHoseWaterStream { lineRenderer = lineRenderer };
        return hose;
    }

    private static Rigidbody Floating(string name, string layer, Vector3 position, float mass)
    {
        GameObject go = Box(name, layer, position, Vector3.one);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.mass = mass;
        return body;
    }

    private static GameObject Box(string name, string layer, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        if (layer != null)
        {
            go.layer = LayerMask.NameToLayer(layer);
        }
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    private static Mesh BoxMesh(string name, Vector3 min, Vector3 max)
    {
        return new Mesh { name = name, vertices = new[] { min, max } };
    }
}
