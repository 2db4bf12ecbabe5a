// The cross-breed station as Unity would load it: the camera on its rig, the current plant's
// bottle on the left and the partner's on the right, the selector's rope of seed bags above them
// with the rail that rolls a dropped seed right, into the receiver over the partner's bottle, the
// machine below with its lever, the buttons that change the partner and pull the lever, and the
// result's bottle at the bottom where the camera pans for the reveal. Empty art fields are filled
// by Art.Fill.
using System.Reflection;
using PlaygroundSplines;
using StandIn;
using UnityEngine;

public static class CrossBreedScene
{
    public static void Build()
    {
        // The breed pan moves the camera in its rig's space, down to the result and back to the
        // walking target.
        GameObject rig = new GameObject("CameraRig");
        rig.transform.position = new Vector3(0f, 3f, -20f);
        WorkStationCameraController cameraController = SceneParts.StationCamera(rig.transform, Vector3.zero, 12f, new Rect(-12f, -8f, 24f, 22f));

        Camera guiCamera = SceneParts.GuiCamera(7f);

        // What the plants read from their scene.
        SceneParts.PlantParts(new Vector3(0f, -25f, 0f));
        // The floor of the result's room, where the new plant walks out of its bottle.
        SceneParts.Floor(new Vector3(0f, -25.5f, 0f), new Vector3(16f, 1f, 8f));

        GameObject hubs = new GameObject("Hubs");
        CrossBreedAudioHub audioHub = Art.Fill(hubs.AddComponent<CrossBreedAudioHub>());
        audioHub.general = Art.Fill(hubs.AddComponent<AudioHub>());
        ParticleSystemHub particles = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        GUIController gui = SceneParts.Gui(null, new Vector3(-3.5f, 10f, 0f), 1.2f);
        gui.backButton.GetComponent<BackButton>().goBackButton.gameObject.AddComponent<Animation>().AddClip(Art.Clip("ButtonFlipAnimation", 0.5f), "ButtonFlipAnimation");

        // The controller sets up before the selector and the machine, which read its plants.
        GameObject controllerObject = new GameObject("CrossBreedController");
        CrossBreedController controller = Art.Fill(controllerObject.AddComponent<CrossBreedController>());
        controller.cameraController = cameraController;
        controller.guiController = gui;
        controller.guiCamera = guiCamera;
        controller.audioHub = audioHub;
        controller.particleSystemHub = particles;
        controller.currentCharacterAttachPoint = Bottle("CurrentBottle", new Vector3(-4f, 0f, 0f));
        controller.crossBreedCharacterAttachPoint = Bottle("PartnerBottle", new Vector3(4f, 0f, 0f));
        controller.resultCharacterAttachPoint = Bottle("ResultBottle", new Vector3(0f, -25f, 0f));
        controller.cameraWalkingTarget = SceneParts.Place(rig.transform, "cameraWalkingTarget", rig.transform.position + new Vector3(0f, -24f, 0f));
        controller.revealWalkingSpline = Spline("revealWalkingSpline", new Vector3(0f, -25f, 0f), new Vector3(0f, -25f, -3f));
        controller.cutsceneColliders = new GameObject("cutsceneColliders");
        controller.controllableColliders = new GameObject("controllableColliders");
        controller.controllableColliders.SetActive(false);

        controller.crossBreedSelector = Selector();
        controller.machineHandler = Machine();

        // The interface's buttons between the bottles: the right one changes the partner, the
        // left one pulls the lever.
        BoxCollider change = SceneParts.Box("ChangeCrossBreedButton", "Default", new Vector3(1.5f, -2f, 0f), new Vector3(1.5f, 1.5f, 1f));
        change.gameObject.AddComponent<ChangeCrossBreedButton>().collider = change;
        BoxCollider perform = SceneParts.Box("PerformCrossBreedButton", "Default", new Vector3(-1.5f, -2f, 0f), new Vector3(1.5f, 1.5f, 1f));
        perform.gameObject.AddComponent<PerformCrossBreedButton>().collider = perform;
    }

    /// <summary>
    /// A bottle: the plant's attach point beside the container that fits it.
    /// </summary>
    private static Transform Bottle(string name, Vector3 position)
    {
        GameObject bottle = new GameObject(name);
        bottle.transform.position = position;
        Transform attachPoint = SceneParts.Place(bottle.transform, name + "AttachPoint", position);
        CrossBreedContainer container = bottle.AddComponent<CrossBreedContainer>();
        container.topOfContainerPivot = SceneParts.Place(bottle.transform, "topOfContainerPivot", position + Vector3.up * 2f);
        container.topOfContainerMask = SceneParts.Place(bottle.transform, "topOfContainerMask", position + Vector3.up * 2f);
        container.collider = bottle.AddComponent<CapsuleCollider>();
        return attachPoint;
    }

    /// <summary>
    /// The rope of seed bags above the bottles; bags hang leftwards from the selector and the rail
    /// under them rolls a dropped seed right, into the partner's bottle.
    /// </summary>
    private static CrossBreedSelector Selector()
    {
        GameObject selectorObject = new GameObject("CrossBreedSelector");
        selectorObject.transform.position = new Vector3(6f, 9f, 0f);
        CrossBreedSelector selector = selectorObject.AddComponent<CrossBreedSelector>();
        selector.introDelay = 0.5f;
        selector.selectorBoxParent = SceneParts.Place(selectorObject.transform, "selectorBoxParent", selectorObject.transform.position);
        selector.rope = selectorObject.AddComponent<CrossBreedSelectorRope>();
        // A grabbed bag follows the finger as it is, without the lift of a touch.
        selector.rope.onTouchCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
        selector.rope.horizontalDragMoveDampenCurve = Linear();
        selector.rope.verticalDragMoveDampenCurve = Linear();
        // A released bag springs back to its place on the rope within about a second, and the
        // rope is taut enough that its bags hang above the rail.
        selector.rope.releaseToTarget = 150f;
        selector.rope.stiffness = 20f;
        Art.Fill(selector.rope);
        selector.seedTarget = SceneParts.Place(selectorObject.transform, "seedTarget", new Vector3(7f, 4f, 0f));
        selector.selectorBoxPrefab = Engine.Asset(SelectorBox);
        selector.seedPrefab = Engine.Asset(Seed);

        GameObject rail = new GameObject("Rail");
        rail.transform.position = new Vector3(-0.5f, 5f, 0f);
        BoxCollider railCollider = rail.AddComponent<BoxCollider>();
        railCollider.size = new Vector3(19f, 0.5f, 1f);
        selector.railColliders = new[] { railCollider };

        GameObject receiverObject = new GameObject("SeedBottleReceiver");
        receiverObject.transform.position = new Vector3(7f, 5.5f, 0f);
        CrossBreedSeedReceiver receiver = receiverObject.AddComponent<CrossBreedSeedReceiver>();
        receiver.receiverCollider = receiverObject.AddComponent<BoxCollider>();
        receiver.receiverCollider.size = new Vector3(2f, 2f, 2f);
        receiver.receiverCollider.isTrigger = true;
        receiver.targetPositionForSeed = SceneParts.Place(receiverObject.transform, "targetPositionForSeed", new Vector3(4f, 2f, 0f));
        selector.seedBottleReceiver = receiver;

        GameObject tap = new GameObject("BottleTap");
        tap.transform.SetParent(receiverObject.transform, false);
        OnCollisionPlayAnimation tapAnimation = tap.AddComponent<OnCollisionPlayAnimation>();
        tapAnimation.animationToPlay = tap.AddComponent<Animation>();
        tapAnimation.clipName = "BottleTap";
        tapAnimation.animationToPlay.AddClip(Art.Clip("BottleTap", 0.3f), "BottleTap");
        selector.bottleTapAnimation = tapAnimation;

        // One pose a plant, in the hub's named fields, each a flat picture for the bag's sticker.
        GameObject posesObject = new GameObject("PlantPoses");
        posesObject.SetActive(false);
        ChartPoseMeshHub poses = posesObject.AddComponent<ChartPoseMeshHub>();
        foreach (FieldInfo field in typeof(ChartPoseMeshHub).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            string name = field.Name;
            field.SetValue(poses, Engine.Asset(() => Drawn(name, new Vector3(2f, 3f, 0.5f)).gameObject));
        }
        posesObject.SetActive(true);
        selector.plantPoses = poses;

        GameObject ropeMesh = new GameObject("RopeMesh");
        CrossBreedSelectorRopeMesh mesh = ropeMesh.AddComponent<CrossBreedSelectorRopeMesh>();
        mesh.rope = selector.rope;
        mesh.rootTrans = SceneParts.Place(ropeMesh.transform, "rootTrans", selectorObject.transform.position);
        for (int i = 0; i < 10; i++)
        {
            SceneParts.Place(mesh.rootTrans, "bone" + i, selectorObject.transform.position);
        }
        return selector;
    }

    private static GameObject SelectorBox()
    {
        GameObject box = new GameObject("SelectorBox");
        CrossBreedSelectorBox selectorBox = Art.Fill(box.AddComponent<CrossBreedSelectorBox>());
        SceneParts.Place(box.transform, "jiggleBone", Vector3.zero).gameObject.AddComponent<JiggleBone>();
        selectorBox.stickerRenderer = Drawn("stickerRenderer", new Vector3(1.5f, 2f, 0.1f));
        selectorBox.stickerRenderer.transform.SetParent(box.transform, false);
        selectorBox.poseHolder = SceneParts.Place(box.transform, "poseHolder", Vector3.zero);
        selectorBox.seedSpawnPosition = SceneParts.Place(box.transform, "seedSpawnPosition", Vector3.down * 1.5f);
        return box;
    }

    private static GameObject Seed()
    {
        GameObject seedObject = new GameObject("CrossBreedSeed");
        Art.Fill(seedObject.AddComponent<CrossBreedSeed>());
        seedObject.AddComponent<Rigidbody>().isKinematic = true;
        seedObject.AddComponent<SphereCollider>().radius = 0.3f;
        Seed seed = Art.Fill(seedObject.AddComponent<Seed>());
        seed.animator = seedObject.AddComponent<Animator>();
        seed.leftFilter = Drawn("leftFilter", new Vector3(0.3f, 0.6f, 0.3f)).GetComponent<MeshFilter>();
        seed.leftFilter.transform.SetParent(seedObject.transform, false);
        seed.rightFilter = Drawn("rightFilter", new Vector3(0.3f, 0.6f, 0.3f)).GetComponent<MeshFilter>();
        seed.rightFilter.transform.SetParent(seedObject.transform, false);
        return seedObject;
    }

    /// <summary>
    /// The machine under the bottles: the pipes from each bottle to the grinder, the oscilloscope,
    /// the door the seed comes out of, and the lever on its right.
    /// </summary>
    private static CrossBreedMachine Machine()
    {
        GameObject machineObject = new GameObject("CrossBreedMachine");
        machineObject.transform.position = new Vector3(0f, -8f, 0f);
        CrossBreedMachine machine = Art.Fill(machineObject.AddComponent<CrossBreedMachine>());
        machine.grinder = SceneParts.Place(machineObject.transform, "grinder", new Vector3(0f, -10f, 0f));
        machine.oscilloscopeRenderers = new Renderer[] { Art.Renderer(SceneParts.Place(machineObject.transform, "oscilloscope", new Vector3(3f, -8f, 0f)).gameObject, "oscilloscopeRenderers") };
        machine.oscilloscopeRenderers[0].sharedMaterial.SetFloat("_Speed", 1f);
        machine.oscilloscopeRenderers[0].sharedMaterial.SetFloat("_Frequency", 2f);
        machine.litDoor = SceneParts.Place(machineObject.transform, "litDoor", new Vector3(0f, -14f, 0f));
        machine.unlitDoor = SceneParts.Place(machineObject.transform, "unlitDoor", new Vector3(0f, -14f, 0f));
        machine.unlitDoor.gameObject.SetActive(false);
        machine.deformRenderersA = new Renderer[] { Art.Renderer(SceneParts.Place(machineObject.transform, "pipeA", new Vector3(-3f, -5f, 0f)).gameObject, "deformRenderersA") };
        machine.deformRenderersB = new Renderer[] { Art.Renderer(SceneParts.Place(machineObject.transform, "pipeB", new Vector3(3f, -5f, 0f)).gameObject, "deformRenderersB") };
        machine.splineA = Spline("splineA", new Vector3(-4f, -1f, 0f), new Vector3(0f, -10f, 0f));
        machine.splineB = Spline("splineB", new Vector3(4f, -1f, 0f), new Vector3(0f, -10f, 0f));

        GameObject leverObject = new GameObject("CrossBreedLever");
        leverObject.transform.position = new Vector3(5f, -3f, 0f);
        CrossBreedLever lever = Art.Fill(leverObject.AddComponent<CrossBreedLever>());
        BoxCollider leverCollider = leverObject.AddComponent<BoxCollider>();
        leverCollider.size = new Vector3(2f, 2f, 1f);
        lever.touchCollider = leverCollider;
        lever.baseHoldScale = Vector3.one;
        machine.lever = lever;
        return machine;
    }

    /// <summary>
    /// The same value out as in.
    /// </summary>
    private static AnimationCurve Linear()
    {
        return new AnimationCurve(new Keyframe(-10f, -10f, 1f, 1f), new Keyframe(10f, 10f, 1f, 1f));
    }

    /// <summary>
    /// A straight spline between two world points.
    /// </summary>
    private static PlaygroundSpline Spline(string name, Vector3 from, Vector3 to)
    {
        PlaygroundSpline spline = new GameObject(name).AddComponent<PlaygroundSpline>();
        spline.controlPoints = new[] { from, Vector3.Lerp(from, to, 1f / 3f), Vector3.Lerp(from, to, 2f / 3f), to };
        return spline;
    }

    /// <summary>
    /// A drawn placeholder of the given size: a mesh with those bounds and a material named after
    /// the field it fills.
    /// </summary>
    private static MeshRenderer Drawn(string name, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
        return Art.Renderer(go, name);
    }
}
