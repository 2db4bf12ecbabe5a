/*
 * Drives the lab scene through taps, drags, pauses and relaunches, and checks what the player sees
 * and what is saved: the tutorial and its camera tour, walking and camera following, pot growth
 * over elapsed time, watering, potting seedlings, accessory sharing, silhouettes, halos, toys,
 * pooled shadows and jump collision. Plant and pot state is written to the ApplicationDataManager
 * before StartLab, because the lab reads it as it loads. A fresh ApplicationDataManager reads from
 * the data folder, so it shows what was really saved.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class LabTests : Game
{
    /// <summary>
    /// Seedlings are static state that the engine reset does not clear, so each test empties them
    /// before anything else.
    /// </summary>
    public LabTests()
    {
        // A launch starts with no seedlings brought from the cloning machine.
        SeedlingManager.ClearSeedlings();
    }

    /// <summary>
    /// Looks up the scene controller anew on each call, so it stays valid after a relaunch.
    /// </summary>
    private static LabController Lab()
    {
        return GameManager.Instance.GetCurrentSceneController<LabController>();
    }

    /// <summary>
    /// Projects through the lab's own camera, which is the one the engine's taps and drags are
    /// matched against.
    /// </summary>
    private static Vector2 OnScreen(Vector3 position)
    {
        return Lab().camera.WorldToScreenPoint(position);
    }

    /// <summary>
    /// One second of frames lets the scene load and settle before a test acts.
    /// </summary>
    private static void StartLab()
    {
        Engine.AddScene("Lab", LabScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    /// <summary>A seen tutorial and the given plant in the middle (or given) pot, grown as far as the progress and the time since it last grew say.</summary>
    private static int PotPlant(PlantTypeID type, int growthProgress, long secondsSinceGrown, int potID = 1)
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.SetHasSeenTutorial(true);
        data.UnlockPlant(type, false);
        // The id of the plant just unlocked is found by its base type, so the type is expected to
        // appear once in the list.
        int id = data.GetPlants().Find(p => p.baseType == type).id;
        PotSaveData pot = data.GetDataForPotID(potID);
        pot.plantID = id;
        pot.growthProgress = growthProgress;
        // Back-dating the last growth makes the lab see that many seconds gone when it loads.
        pot.lastGrownTimestamp = Timestamp.Now() - secondsSinceGrown;
        return id;
    }

    private static PottedPlant MiddlePot()
    {
        // Index 1 is the pot that PotPlant fills by default.
        return Lab().pottedPlantManager.GetPottedPlants()[1];
    }

    [Fact]
    public void FirstLaunchShowsTheTutorialThenThePlantWalksWhereTappedAndTheCameraFollows()
    {
        StartLab();
        Assert.True(Lab().tutorialManager.IsPlayingTutorial());
        // A fresh data manager already sees the tutorial as seen, so the flag is saved as soon as
        // the tutorial starts.
        Assert.True(new ApplicationDataManager().HasSeenTutorial());

        // At most 60*25 steps, stopping as soon as the tutorial ends.
        for (int frame = 0; frame < 60 * 25 && Lab().tutorialManager.IsPlayingTutorial(); frame++)
        {
            Engine.Step();
        }
        Assert.False(Lab().tutorialManager.IsPlayingTutorial());
        // The tutorial's last station sound is expected among the output once it is over.
        Assert.True(Printed("Sound: labStationPresented4"));
        Engine.Run(1.5f);
        CharacterPlant plant = Lab().currentPlant;
        float startX = plant.transform.position.x;
        float cameraX = Lab().camera.transform.position.x;
                // Left, away from the toys that lie to the right.
        Engine.Tap(OnScreen(plant.transform.position + Vector3.left * 3f), Time.time);
        Engine.Run(3f);

        // The tap lay 3 units left; the plant must end between 2 and 3.5 units left of its start,
        // and the camera must have moved more than 1.5 units after it.
        Assert.InRange(plant.transform.position.x, startX - 3.5f, startX - 2f);
        Assert.True(Lab().camera.transform.position.x < cameraX - 1.5f);
        Assert.True(Printed("Sound: plantFootstepsHeavy"));
    }

    [Fact]
    public void TheHomeButtonTappedLoadsTheTitle()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        Engine.AddScene("TitleScene", () => { });
        // The back button is a GUI element, so its screen point comes from the GUI camera and not
        // from the lab camera.
        Engine.Tap(Lab().guiCamera.WorldToScreenPoint(Lab().guiController.backButton.transform.position), Time.time);
        Engine.Run(2f);
        Assert.True(Printed("Scene loaded: TitleScene"));
    }

    [Fact]
    public void TappedPottedPlantBecomesTheCurrentPlantAndStaysSoOnTheNextLaunch()
    {
        int pine = PotPlant(PlantTypeID.TreePine, 2, 0);
        StartLab();
        // Tapping the pot's lowest segment selects the plant growing in it.
        Engine.Tap(OnScreen(MiddlePot().segments[0].GetCenterPosition()), Time.time);
        Engine.Run(1f);
        Assert.Equal(pine, Lab().currentPlant.saveData.id);
        // Only one plant remains in the scene after the switch.
        Assert.Single(Lab().allPlants);

        // Resetting the engine and refilling its resources stands for a second launch; the data
        // folder stays the same, so the saved choice of plant is read back.
        Engine.Reset();
        Scenes.Resources();
        StartLab();
        Assert.Equal(PlantTypeID.TreePine, Lab().currentPlant.blueprint.type);
    }

    /// <summary>
    /// Progress 1 with 29 seconds keeps one segment, while 61 seconds adds one, so one growth time
    /// lies between the two; 100000 seconds from progress 11 would add far more, but the pot stops
    /// at 12.
    /// </summary>
    [Theory]
    [InlineData(1, 29, 1)]
    [InlineData(1, 61, 2)]
    [InlineData(11, 100000, 12)]
    public void PottedPlantGrowsOneSegmentForEachGrowthTimePassedSinceItLastGrew(int progress, long seconds, int segments)
    {
        PotPlant(PlantTypeID.TreePine, progress, seconds);
        StartLab();
        Assert.Equal(segments, MiddlePot().segments.Count);
        // The limit of 12 is the same for each row.
        Assert.Equal(12, MiddlePot().maxPottedPlantGrowHeight);
    }

    [Fact]
    public void WhileTheTutorialPlaysItTakesEveryTouch()
    {
        StartLab();
        // A point on the floor 3 units left of where the plant stands, which outside the tutorial
        // would be a walk target.
        Vector3 floor = Lab().currentCharacterAttachPoint.position + Vector3.left * 3f;
        Engine.Tap(OnScreen(floor), Time.time);
        Engine.Run(0.5f);
        // The tap reaches neither the plant nor the dirt, and the tutorial keeps playing.
        Assert.False(Lab().currentPlant.HasTouch());
        Assert.False(Printed("Sound: labDirtTouch"));
        Assert.True(Lab().tutorialManager.IsPlayingTutorial());
    }

    [Fact]
    public void SeedlingsDroppedOnAPotFlyIntoItAndPotTheCurrentPlantInsteadOfSwitching()
    {
        PotPlant(PlantTypeID.TreePine, 2, 0);
        SeedlingManager.IncrementSeedlings();
        SeedlingManager.IncrementSeedlings();
        StartLab();
        int fern = Lab().currentPlant.saveData.id;
        // The pine plus the two seedlings make three plants in the scene.
        Assert.Equal(3, Lab().allPlants.Count);
        Vector2 pot = OnScreen(MiddlePot().transform.position);
        // A short upward drag starting on the middle pot.
        Engine.Drag(pot, pot + new Vector2(0f, 5f), Time.time);
        Engine.Run(6f);

        Assert.Equal(fern, Lab().currentPlant.saveData.id);
        // Pot 1 now holds the current plant, keeps the progress of 2 the pine had, and the
        // seedlings are used up.
        Assert.Equal(fern, GameManager.Instance.applicationDataManager.GetDataForPotID(1).plantID);
        Assert.Equal(2, GameManager.Instance.applicationDataManager.GetDataForPotID(1).growthProgress);
        Assert.False(SeedlingManager.HasSeedlings());
        Assert.True(Printed("Sound: labPottedPlantAppears"));
    }

    [Fact]
    public void CanDraggedOverAPottedPlantWatersItTillItGrows()
    {
        PotPlant(PlantTypeID.TreePine, 2, 0, 0);
        StartLab();
        Vector3 pot = Lab().pottedPlantManager.GetPottedPlants()[0].transform.position;
        // The can is dragged to a point above and right of pot 0, where it pours over the plant.
        Engine.Drag(OnScreen(Lab().wateringCan.transform.position), OnScreen(pot + new Vector3(1.5f, 3f, 0f)), Time.time);
        Engine.Run(2f);

        Assert.True(Printed("Sound: labGrabWateringCan"));
        // Two seconds of watering raise the progress from 2 to 3.
        Assert.Equal(3, GameManager.Instance.applicationDataManager.GetDataForPotID(0).growthProgress);
    }

    [Fact]
    public void PauseSavesTheSeedlingsPottedForTheNextLaunch()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        SeedlingManager.IncrementSeedlings();
        StartLab();
        Vector2 pot = OnScreen(MiddlePot().transform.position);
        Engine.Drag(pot, pot + new Vector2(0f, 5f), Time.time);
        Engine.Run(6f);
        // The pause is what writes the data; a fresh manager reading the folder must see the same
        // plant in pot 1.
        Engine.Pause(Time.time);
        Engine.Run(0.1f);

        int potted = GameManager.Instance.applicationDataManager.GetDataForPotID(1).plantID;
        Assert.NotEqual(0, potted);
        Assert.Equal(potted, new ApplicationDataManager().GetDataForPotID(1).plantID);
    }

    [Fact]
    public void RunSimmulatorWalksAPlantAlongItsLanesWaypointsAndBack()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        // Put away, so that the plant found is the runner.
        Lab().currentPlant.gameObject.SetActive(false);
        GameObject lane = new GameObject("Lane");
        foreach (float x in new[] { -6f, 6f })
        {
            Transform waypoint = new GameObject("waypoint").transform;
            waypoint.SetParent(lane.transform, false);
            waypoint.position = new Vector3(x, 0f, 5f);
        }
        // The lane's two waypoints stand at x -6 and 6, at depth 5.
        lane.AddComponent<Lane>();
        lane.AddComponent<RunSimmulator>();
        Engine.Run(0.1f);
        CharacterPlant runner = Object.FindObjectOfType<CharacterPlant>();
        // The runner starts at the first waypoint, checked to one decimal.
        Assert.Equal(-6f, runner.transform.position.x, 1);

        float maxX = -6f;
        for (int frame = 0; frame < 360; frame++)
        {
            Engine.Step();
            maxX = Mathf.Max(maxX, runner.transform.position.x);
        }
        // It must get past x 5, near the far waypoint, and then come back by more than one unit.
        Assert.True(maxX > 5f);
        Assert.True(runner.transform.position.x < maxX - 1f);
    }

    [Fact]
    public void PanFollowingDuringTheTutorialsCameraTourEndsTheTour()
    {
        StartLab();
        // Steps until the tutorial's tour has the camera following something, 300 steps at most.
        for (int frame = 0; frame < 300 && !Lab().labCameraController.IsTemporaryFollowing(); frame++)
        {
            Engine.Step();
        }
        // Switching to pan following during the tour must end the tutorial within one step.
        Lab().labCameraController.SetPanFollowing(Lab().currentPlant.transform);
        Engine.Step();
        Assert.False(Lab().tutorialManager.IsPlayingTutorial());
    }

    [Fact]
    public void TheCameraStillFollowsThePlantAfterTimeWasStopped()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        Engine.Run(2f);
        // A stretch with time stopped; the camera must still follow a walk once time runs again.
        Time.timeScale = 0f;
        Engine.Run(0.1f);
        Time.timeScale = 1f;
        float cameraX = Lab().camera.transform.position.x;
        Engine.Tap(OnScreen(Lab().currentPlant.transform.position + Vector3.left * 3f), Time.time);
        Engine.Run(3f);
        Assert.True(Lab().camera.transform.position.x < cameraX - 1.5f);
    }

    private static PottedPlantBlueprint PineInPots()
    {
        // The pine blueprint as used in pots; tests change it before the lab is built so that the
        // pots are made from the changed copy.
        return GameManager.Instance.plantHub.IDToBlueprint(PlantTypeID.TreePine, true).pottedPlantBlueprint;
    }

    [Fact]
    public void PottedPlantRegrownFromAnEmptyPotFillsOnlyItsShareOfAccessoryPoints()
    {
        int pine = PotPlant(PlantTypeID.TreePine, 0, 0);
        // Its saved accessories fill half its points; the pot's bottom segment has four mouth points.
        PlantSaveData plant = GameManager.Instance.applicationDataManager.GetDataForPlantId(pine);
        plant.accessoriesInfo.Add(new PlantSaveData.AccessoryInfo { accessoryId = AccessoryID.Mouth01, count = 2 });
        plant.totalAttachmentPointsCount = 4;
        // Engine.Asset is given a function that adds four Mouth points to each bottom segment
        // prefab and returns it.
        foreach (PottedPlantSegment bottom in PineInPots().bottomSegmentBlueprint.prefabs)
        {
            Engine.Asset(() =>
            {
                for (int i = 0; i < 4; i++)
                {
                    AttachmentPoint point = new GameObject("mouth").AddComponent<AttachmentPoint>();
                    point.type = AttachmentPointType.Mouth;
                    point.transform.SetParent(bottom.transform, false);
                }
                return bottom;
            });
        }
        StartLab();
        // Progress 0 means an empty pot; one Grow gives its first segment.
        MiddlePot().Grow();
        Engine.Run(3f);
        Assert.Single(MiddlePot().segments);
        // Two accessories on four points is the same half share the saved plant has, not one per
        // point.
        Assert.Equal(2, MiddlePot().GetComponentsInChildren<Accessory>().Length);
    }

    [Fact]
    public void PottedPlantSilhouetteScalesTheTopSegmentWithTheCurvesTop()
    {
        PotPlant(PlantTypeID.TreePine, 3, 0);
        PottedPlantSilhouetteModifier silhouette = PineInPots().silhouetteModifier;
        // Bottom keeps full scale (1) and the top is halved (0.5); the segment-count curve is
        // emptied.
        silhouette.applyCurveOncePerSegment = true;
        silhouette.basedOnSegmentCountScaleMultiplier = new AnimationCurve();
        silhouette.leftSilhouette.bottomToTopSilhouette = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.5f));
        StartLab();
        // Progress 3 gives three segments, so index 2 is the top one.
        PottedPlantSegment top = MiddlePot().segments[2];
        // The top segment's y scale must be 0.5 times its original, to three decimals.
        Assert.Equal(0.5f * top.originalTransformInfo.originalScale.y, top.transform.localScale.y, 3);
    }

    [Fact]
    public void PotWithAScaledPivotKeepsTheGrowingPivotWhereItStands()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        Vector3 pivot = Vector3.zero;
        Engine.AddScene("Lab", () =>
        {
            LabScene.Build();
            // The scene is built, then pot 1 is stretched to twice its height and its growing
            // pivot noted, all before the lab starts.
            Pot pot = Object.FindObjectOfType<PottedPlantManager>().GetComponentsInChildren<Pot>()[1];
            pot.transform.localScale = new Vector3(1f, 2f, 1f);
            pivot = pot.pottedPlant.growingPivot.position;
        });
        Engine.LoadFirstScene();
        Engine.Run(1f);
        // After a second of running, the pivot stands at the same height as noted.
        Assert.Equal(pivot.y, MiddlePot().growingPivot.position.y, 3);
    }

    [Fact]
    public void PotIndicatorsShownAgainAfterAHideStartFromTheirFullHalo()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        PottedPlantManager manager = Lab().pottedPlantManager;
        int fade = Shader.PropertyToID("_fadeLimitRange");
        foreach (PottedPlant pot in manager.GetPottedPlants())
        {
            // Every halo starts at a fade value of 1.
            pot.halo.haloRenderer.sharedMaterial.SetFloat(fade, 1f);
        }
        for (int shown = 0; shown < 2; shown++)
        {
            // Two rounds: the second checks that showing again after a hide sets the fade straight
            // back to 1.
            manager.ShowPotIndicators();
            Assert.Equal(1f, manager.GetPottedPlants()[0].halo.haloRenderer.sharedMaterial.GetFloat(fade));
            manager.HidePotIndicators(MiddlePot());
            Engine.Run(2.5f);
        }
    }

    [Fact]
    public void ATapOnTheBallFindsTheBallLyingThere()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        PotatoBall ball = Object.FindObjectOfType<PotatoBall>();
        // Asked at the ball's own position, the closest toy must be the ball.
        Assert.Same(ball.gameObject, ToyManager.Instance.GetClosestToy(ball.transform.position, 2f));
    }

    [Fact]
    public void APooledShadowTakenForANewObjectKeepsItsSize()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        GameObject gone = new GameObject("gone");
        // A shadow is taken and freed, and its owner destroyed, so it goes back to the pool.
        ShadowManager.Shadow shadow = ShadowManager.DoShadowFor(gone, Vector3.one);
        shadow.Free();
        Object.Destroy(gone);
        Engine.Run(0.1f);

        GameObject next = new GameObject("next");
        next.transform.position = new Vector3(5f, 0f, 5f);
        // The next request gets the same pooled shadow back.
        Assert.Same(shadow, ShadowManager.DoShadowFor(next, Vector3.one));
        Vector3 size = shadow.shadow.transform.localScale;
        Engine.Run(0.1f);
        // Its scale, taken just after it is handed out, does not change over the next frames.
        Assert.Equal(size, shadow.shadow.transform.localScale);
    }

    [Fact]
    public void AJumpThroughAShelfThatMissesTheFloorAimedAtLandsWhereItWasHeaded()
    {
        GameManager.Instance.applicationDataManager.SetHasSeenTutorial(true);
        StartLab();
        CollisionManager collision = CollisionManager.Instance;
        // Up through the left shelf, aimed at the right one, which lies nowhere below.
        Vector3 to = new Vector3(-8f, 6f, 10f);
        // The floor info carries only the aimed-at shelf; the solver must return the target
        // unchanged.
        Assert.Equal(to, collision.SolveJumpCollision(new Vector3(-8f, 4f, 10f), to, new FloorInfo { collider = collision.shelfs[2] }));
    }
}
