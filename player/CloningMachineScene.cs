// The cloning machine station as Unity would load it: the camera that zooms in, the floor, the
// plant's place in the machine with its way out through the gate, four seedling patches in a row
// with their ways out, the hose whose nozzles hang over the patches, the wheel that pumps the water
// above them, and the GUI with the back button. Empty art fields are filled by Art.Fill.
using PlaygroundSplines;
using StandIn;
using UnityEngine;

public static class CloningMachineScene
{
    private const int Patches = 4;

    public static void Build()
    {
        // The main camera comes first: Camera.main is the first camera.
        WorkStationCameraController cameraController = SceneParts.StationCamera(null, new Vector3(0f, 5f, -15f), 9f, new Rect(-8f, -4f, 16f, 18f));

        Camera guiCamera = SceneParts.GuiCamera(9f);

        SceneParts.Curves();
        SceneParts.Materials();
        SceneParts.Shadows();
        // The controller turns off the evolution's seed spawning here.
        SceneParts.Evolution();
        SceneParts.Collision(new Vector3(0f, 3f, 0f));
        SceneParts.Floor(new Vector3(0f, -0.5f, 0f), new Vector3(30f, 1f, 8f));

        GameObject hubs = new GameObject("Hubs");
        CloningMachineAudioHub audioHub = Art.Fill(hubs.AddComponent<CloningMachineAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        // The GUI: the back button at the top left of the view.
        GUIController gui = SceneParts.Gui(null, new Vector3(-4.5f, 12.5f, 0f), 1.2f);

        // The controller sets up first: the patches, the wheel and the hose read its plant and
        // its parts. The plant stands in the machine at the left and walks out left through the
        // gate; the extra collider holds a moss plant, which stands higher, on that way.
        GameObject controllerObject = new GameObject("CloningMachineController");
        CloningMachineController controller = Art.Fill(controllerObject.AddComponent<CloningMachineController>());
        controller.cameraController = cameraController;
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.currentCharacterAttachPoint = SceneParts.Place(controllerObject.transform, "currentCharacterAttachPoint", new Vector3(-3f, 0f, 0f));
        GameObject gate = new GameObject("Gate");
        gate.transform.position = new Vector3(-5f, 0f, 0f);
        controller.bridgeAnimation = gate.AddComponent<Animation>();
        controller.bridgeAnimation.AddClip(Art.Clip("station_cloningmachine_gate_open", 1f), "station_cloningmachine_gate_open");
        controller.mainPlantExitPath = Path("mainPlantExitPath", new Vector3(-3f, 0f, 0f), new Vector3(-12f, 0f, 2f));
        controller.exitPathLookAtTransform = SceneParts.Place(gate.transform, "exitPathLookAtTransform", new Vector3(-12f, 1f, 4f));
        controller.mainPlantExitPathExtraCollider = SceneParts.Box("mainPlantExitPathExtraCollider", "Floor", new Vector3(-7f, 0f, 1f), new Vector3(8f, 1f, 3f));

        // The wheel stands at the top right, its pump beside it.
        GameObject wheelObject = new GameObject("Wheel");
        wheelObject.transform.position = new Vector3(2.5f, 9f, 0f);
        CloningMachineWheel wheel = Art.Fill(wheelObject.AddComponent<CloningMachineWheel>());
        wheel.introAngularSpeed = 90f;
        wheel.breakForce = 900f;
        wheel.deceleration = 0.5f;
        wheel.maxSpeed = 1080f;
        wheel.speed = 60f;
        wheel.pumpFactor = 1f / 360f;
        wheel.rotationPivot = SceneParts.Place(wheelObject.transform, "rotationPivot", wheelObject.transform.position);
        wheel.cogRotationPivot = SceneParts.Place(wheelObject.transform, "cogRotationPivot", wheelObject.transform.position);
        SceneParts.Place(wheel.cogRotationPivot, "cog", wheelObject.transform.position);
        wheel.rubberBandPivot = SceneParts.Place(wheelObject.transform, "rubberBandPivot", wheelObject.transform.position);
        MeshRenderer rubber = Art.Renderer(wheel.rubberBandPivot.gameObject, "rubberRenderer");
        rubber.sharedMaterial.SetFloat("_Intensity", 1f);
        wheel.rubberRenderers = new Renderer[] { rubber };
        wheel.blurredRenderers = new Renderer[3];
        for (int i = 0; i < wheel.blurredRenderers.Length; i++)
        {
            wheel.blurredRenderers[i] = Art.Renderer(SceneParts.Place(wheel.rotationPivot, "blurredWheel" + i, wheelObject.transform.position).gameObject, "blurredRenderer");
        }
        Transform pump = SceneParts.Place(wheelObject.transform, "pumpVibratorPivot", new Vector3(5f, 7f, 0f));
        wheel.pumpVibratorPivot = pump;
        wheel.pumpTransform = SceneParts.Place(pump, "pumpTransform", pump.position);
        wheel.waterInPumpTransform = SceneParts.Place(pump, "waterInPumpTransform", pump.position);
        wheel.waterInPumpRenderer = Art.Renderer(wheel.waterInPumpTransform.gameObject, "waterInPumpRenderer");
        wheel.waterbubblesPivot = SceneParts.Place(pump, "waterbubblesPivot", pump.position);
        wheel.timeToSpeedMultiplierCurve = Art.Curve(1f);
        wheel.timeToBreakForceMultiplierCurve = Art.Curve(1f);
        controller.wheel = wheel;

        // The patches in a row right of the plant, each with a seedling's way out that leaves left
        // behind the plant; the seedlings rise from under the soil, in five steps.
        GameObject patchesObject = new GameObject("SeedlingPatches");
        CloningMachineSeedlingPatchManager patchManager = Art.Fill(patchesObject.AddComponent<CloningMachineSeedlingPatchManager>());
        patchManager.legsPrefab = Engine.Asset(() => Legs());
        patchManager.scaleStepByStepAppearCurve = Curves(Art.Curve(0.5f));
        patchManager.translationStepByStepAppearCurve = Art.Curve(0.5f);
        patchManager.wateredScaleLoopCurve = Curves(new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.2f, 1.1f), new Keyframe(0.4f, 1f)));
        controller.patchManager = patchManager;
        for (int i = 0; i < Patches; i++)
        {
            float x = -1f + 1.6f * i;
            GameObject patchObject = new GameObject("Patch" + i);
            patchObject.transform.SetParent(patchesObject.transform, false);
            patchObject.transform.position = new Vector3(x, 0f, 0f);
            CloningMachineSeedlingPatch patch = patchObject.AddComponent<CloningMachineSeedlingPatch>();
            patch.inTransform = SceneParts.Place(patchObject.transform, "inTransform", new Vector3(x, -1f, 0f));
            patch.outTransform = SceneParts.Place(patchObject.transform, "outTransform", new Vector3(x, 0f, 0f));
            patch.legGrowingTransform = SceneParts.Place(patchObject.transform, "legGrowingTransform", new Vector3(x, -0.5f, 0f));
            patch.exitPath = Path("exitPath" + i, new Vector3(x, 0f, 0f), new Vector3(-12f, 0f, 3f));
        }

        // The hose runs from the pump down to a nozzle over each patch.
        GameObject hoseObject = new GameObject("WateringHose");
        hoseObject.transform.position = new Vector3(0f, 3f, 0f);
        CloningMachineWateringHose hose = Art.Fill(hoseObject.AddComponent<CloningMachineWateringHose>());
        hose.wateringSeedlingsSrength = 6f;
        hose.spinsForMaxStrength = 4f;
        hose.vibrationPivot = SceneParts.Place(hoseObject.transform, "vibrationPivot", hoseObject.transform.position);
        hose.wateringPoints = new Transform[Patches];
        for (int i = 0; i < Patches; i++)
        {
            Vector3 over = new Vector3(-1f + 1.6f * i, 3f, 0f);
            Transform nozzle = SceneParts.Place(hose.vibrationPivot, "nozzle" + i, over);
            hose.wateringPoints[i] = SceneParts.Place(nozzle, "wateringPoint" + i, over);
        }
        hose.hosePath.path = Path("hosePath", pump.position, new Vector3(4f, 3f, 0f));
        hose.hosePath.hoseRenderer = Art.Renderer(hose.vibrationPivot.gameObject, "hoseRenderer");
    }

    private static Animation Legs()
    {
        Animation legs = new GameObject("SeedlingLegs").AddComponent<Animation>();
        foreach (string clip in new[] { "seedlings_legs_grow", "seedlings_legs_appear", "seedlings_legs_disappear", "seedlings_legs_tickle", "seedlings_legs_idle" })
        {
            legs.AddClip(Art.Clip(clip, 0.5f), clip);
        }
        return legs;
    }

    /// <summary>A straight way from one point to another, its handles a third of the way in from each end.</summary>
    private static PlaygroundSpline Path(string name, Vector3 from, Vector3 to)
    {
        PlaygroundSpline spline = new GameObject(name).AddComponent<PlaygroundSpline>();
        spline.controlPoints = new[] { from, Vector3.Lerp(from, to, 1f / 3f), Vector3.Lerp(from, to, 2f / 3f), to };
        return spline;
    }

    private static TranslationXYZAnimationCurves Curves(AnimationCurve curve)
    {
        return new TranslationXYZAnimationCurves { translationX = curve, translationY = curve, translationZ = curve };
    }
}
