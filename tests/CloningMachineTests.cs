/*
 * Exercises the cloning machine scene. The current plant sits in the machine, seedlings in a row
 * of patches grow as water from the wheel and hose reaches them, and popped seedlings leave when
 * back is pressed. Helpers start the machine with a chosen plant current, list the patches from
 * left to right by x position, and spin the wheel by dragging across a line one unit above its
 * centre. Tests check growth by full waterings and which end of the hose waters first for each
 * spin direction. They also cover nozzle holding, coasting and braking, the wheel's reach and the
 * lab receiving the seedlings.
 */
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CloningMachineTests : Game
{
    private static CloningMachineController Machine()
    {
        return GameManager.Instance.GetCurrentSceneController<CloningMachineController>();
    }

    private static Vector2 OnScreen(Vector3 point)
    {
        return Camera.main.WorldToScreenPoint(point);
    }

    private static void StartMachine(PlantTypeID type)
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        // The type is unlocked first so the plant list has an entry of that base type to make
        // current.
        data.UnlockPlant(type, false);
        // Find takes the first plant with that base type.
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == type).id);
        Engine.AddScene("CloningMachineScene", CloningMachineScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    /// <summary>The patches from left to right.</summary>
    private static CloningMachineSeedlingPatch[] Patches()
    {
        CloningMachineSeedlingPatch[] patches = Machine().patchManager.GetComponentsInChildren<CloningMachineSeedlingPatch>();
        // Sorting by world x gives a fixed order, so index 0 is the leftmost patch.
        Array.Sort(patches, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        return patches;
    }

    /// <summary>Drags across the top of the wheel, left to right (clockwise) or right to left.</summary>
    private static void Spin(int drags, bool clockwise = true)
    {
        Vector3 centre = Machine().wheel.transform.position;
        // Both ends lie one unit above the centre and four to each side, so a left-to-right drag
        // crosses the top of the wheel clockwise.
        Vector2 left = OnScreen(centre + new Vector3(-4f, 1f, 0f));
        Vector2 right = OnScreen(centre + new Vector3(4f, 1f, 0f));
        for (int i = 0; i < drags; i++)
        {
            Engine.Drag(clockwise ? left : right, clockwise ? right : left, Time.time);
            // Half a second per drag lets each finger lift before the next one starts.
            Engine.Run(0.5f);
        }
    }

    [Fact]
    public void SpunWheelGrowsTheSeedlingsWhichLeaveAndWaitInTheLab()
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.SetHasSeenTutorial(true);
        data.UnlockPlant(PlantTypeID.TreeOak, false);
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == PlantTypeID.TreeOak).id);
        Engine.AddScene("Lab", LabScene.Build);
        Engine.AddScene("CloningMachineScene", CloningMachineScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
        // The station is found by the scene it opens, and tapping it loads the machine from the
        // lab.
        LabWorkStation station = Array.Find(GameManager.Instance.GetCurrentSceneController<LabController>().workStations, s => s.toolScene == "CloningMachineScene");
        Engine.Tap(Camera.main.WorldToScreenPoint(station.transform.position), Time.time);
        Engine.Run(3f);
        CharacterPlant plant = Machine().currentPlant;
        Assert.Equal(PlantTypeID.TreeOak, plant.GetPlantType());
        // Every patch starts with a tree seedling while the oak is in the machine.
        Assert.All(Patches(), patch => Assert.Equal(PlantTypeID.SeedlingTree, patch.GetPlant().GetPlantType()));

        // Eight spins water every patch enough to pop them all, and each popped patch adds one to
        // the shared seedling count.
        Spin(8);
        Engine.Run(2f);
        Assert.True(Machine().patchManager.AllSeedlingsPopped());
        Assert.Equal(Patches().Length, SeedlingManager.GetNumberOfSeedlings());

        // Start positions of patch 3's seedling and the main plant are recorded to show that both
        // move more than a unit left within two seconds of pressing back.
        CharacterPlant seedling = Patches()[3].GetPlant();
        Vector3 seedlingStart = seedling.transform.position;
        Vector3 plantStart = plant.transform.position;
        Machine().guiController.PressBackButton();
        Engine.Run(2f);
        Assert.True(seedling.transform.position.x < seedlingStart.x - 1f);
        Assert.True(plant.transform.position.x < plantStart.x - 1f);
        // The remaining 1.5 seconds cover the load back into the lab, where the tree seedlings are
        // waiting.
        Engine.Run(1.5f);

        Assert.Equal("Lab", SceneManager.GetActiveScene().name);
        LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
        Assert.NotEmpty(lab.seedlingManager.GetSeedlings());
        Assert.All(lab.seedlingManager.GetSeedlings(), s => Assert.Equal(PlantTypeID.SeedlingTree, s.GetPlantType()));
    }

    [Theory]
    [InlineData(PlantTypeID.MossPeat, true)]
    [InlineData(PlantTypeID.FernJapanese, false)]
    public void MossIsLiftedWithTheStartOfItsWayOut(PlantTypeID type, bool moss)
    {
        StartMachine(type);
        // Moss sits half a unit above the attach point, and its exit path starts half a unit up
        // with the extra collider enabled. Other plants sit at the attach point with the collider
        // off.
        Assert.Equal(moss ? 0.5f : 0f, Machine().currentPlant.transform.position.y - Machine().currentCharacterAttachPoint.position.y, 2);
        Assert.Equal(moss ? 0.5f : 0f, Machine().mainPlantExitPath.GetPoint(0f).y, 2);
        Assert.Equal(moss, Machine().mainPlantExitPathExtraCollider.enabled);
    }

    [Fact]
    public void SeedlingGrowsOneStepPerFullWateringAndPopsOnTheFifth()
    {
        StartMachine(PlantTypeID.FernJapanese);
        CloningMachineSeedlingPatch patch = Patches()[1];
        // Six full waterings: steps one to four leave the patch unpopped, the fifth pops it and
        // the sixth changes nothing.
        for (int step = 1; step <= 6; step++)
        {
            // Strength 1.2 for a second fills the level past 1 once: a step, the rest thrown away.
            for (int frame = 0; frame < 60; frame++)
            {
                patch.Water(1.2f);
                Engine.Step();
            }
            // A second with no water lets the growth step finish before the check.
            Engine.Run(1f);
            Assert.Equal(step >= 5, patch.HasPopped());
        }
        // Only this patch popped, so the shared seedling count is one and the other patches are
        // still unpopped.
        Assert.Equal(1, SeedlingManager.GetNumberOfSeedlings());
        Assert.Same(patch, Machine().patchManager.GetLastInteractedSeedling());
        Assert.False(Machine().patchManager.AllSeedlingsPopped());
    }

    [Fact]
    public void OnlyPoppedSeedlingsLeaveAndTheLoadWaitsForThem()
    {
        StartMachine(PlantTypeID.FernJapanese);
        CloningMachineSeedlingPatch[] patches = Patches();
        for (int i = 0; i < 3; i++)
        {
            for (int step = 0; step < 5; step++)
            {
                // Five growth steps pop each of the first three patches, leaving patch 3 unpopped.
                patches[i].Grow();
                Engine.Run(1f);
            }
        }
        Vector3 stays = patches[3].GetPlant().transform.position;

        Machine().guiController.PressBackButton();
        Engine.Run(0.2f);
        // Two tenths of a second after pressing back, the scene load delay reads 1.8 seconds.
        Assert.Equal(1.8f, Machine().loadSceneDelay, 3);
        Engine.Run(1.5f);
        // A popped seedling ends more than a unit left of its patch, while the unpopped one has
        // not moved at all.
        Assert.True(patches[0].GetPlant().transform.position.x < patches[0].transform.position.x - 1f);
        Assert.Equal(stays, patches[3].GetPlant().transform.position);
    }

    [Theory]
    [InlineData(true, 3)]
    [InlineData(false, 0)]
    public void WheelSpunEitherWayWatersFromItsOwnEndOfTheHose(bool clockwise, int first)
    {
        StartMachine(PlantTypeID.FernJapanese);
        Spin(3, clockwise);

        // Dragging clockwise gives a negative angular speed.
        Assert.Equal(clockwise, Machine().wheel.GetAngularSpeed() < 0f);
        // A clockwise spin waters patch 3 first and a counter-clockwise spin waters patch 0. The
        // patch at the other end has never been touched, so its interaction time is still zero.
        Assert.True(Patches()[first].LastInteractionTime() > 0f);
        Assert.Equal(0f, Patches()[3 - first].LastInteractionTime());
    }

    [Fact]
    public void NozzleHeldPassesItsWaterToTheNext()
    {
        StartMachine(PlantTypeID.FernJapanese);
        // The nozzle is taken as the point three units above patch 3.
        Vector2 nozzle = OnScreen(Patches()[3].transform.position + Vector3.up * 3f);
        for (int i = 0; i < 3; i++)
        {
            // The still drag at the nozzle starts at the same time as the spin's drag, so the
            // nozzle is held while the wheel turns.
            Engine.Drag(nozzle, nozzle, Time.time);
            Spin(1);
        }

        // The held nozzle's patch gets no water; its left neighbour does.
        Assert.Equal(0f, Patches()[3].LastInteractionTime());
        Assert.True(Patches()[2].LastInteractionTime() > 0f);
    }

    [Fact]
    public void WheelCoastsToAStopAndAFingerHeldStillBrakesIt()
    {
        StartMachine(PlantTypeID.FernJapanese);
        Spin(3);
        // Absolute values are compared because the sign only gives the direction.
        float spun = Mathf.Abs(Machine().wheel.GetAngularSpeed());
        Engine.Run(1f);
        float coasting = Mathf.Abs(Machine().wheel.GetAngularSpeed());
        // After a free second the wheel keeps between 30 and 90 percent of its speed, so it is
        // slowing but not stopped.
        Assert.InRange(coasting, spun * 0.3f, spun * 0.9f);

        Vector2 rim = OnScreen(Machine().wheel.transform.position + Vector3.up * 3f);
        // A finger resting on the rim for 0.6 seconds must cut the speed below 30 percent of the
        // coasting speed.
        Engine.Drag(rim, rim, Time.time);
        Engine.Run(0.6f);
        Assert.True(Mathf.Abs(Machine().wheel.GetAngularSpeed()) < coasting * 0.3f);
    }

    [Fact]
    public void WheelRefusesATouchBeyondItsRim()
    {
        StartMachine(PlantTypeID.FernJapanese);
        Vector3 centre = Machine().wheel.transform.position;
        // A drag 3.5 units above the centre is outside the wheel, while 3 units up still brakes it
        // in the test above.
        Engine.Drag(OnScreen(centre + new Vector3(-4f, 3.5f, 0f)), OnScreen(centre + new Vector3(4f, 3.5f, 0f)), Time.time);
        Engine.Run(0.2f);

        Assert.False(Machine().wheel.HasTouch());
    }
}
