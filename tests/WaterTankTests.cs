/*
 * Plays the water tank scene through Engine and checks the plant, the hose, the floating objects,
 * the water level and the sink by reading their state after timed drags and taps. Every test
 * starts through StartTank, which unlocks the type, makes a plant of that type current, loads the
 * scene and lets it run for a second. Targets are world positions turned into screen points with
 * the main camera, so each drag starts on the object it means. Floating objects are taken by index
 * from the simulator's list, with index 1 the duck and index 2 the ball.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class WaterTankTests : Game
{
    private static WaterTankController Tank()
    {
        return GameManager.Instance.GetCurrentSceneController<WaterTankController>();
    }

    private static Vector2 OnScreen(Vector3 position)
    {
        return Camera.main.WorldToScreenPoint(position);
    }

    private static CharacterPlant StartTank(PlantTypeID type)
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.UnlockPlant(type, false);
        // The current plant is set before the scene loads, so the plant the scene returns through
        // currentPlant is of the given type.
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == type).id);
        Engine.AddScene("WaterTankScene", WaterTankScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
        return Tank().currentPlant;
    }

    /// <summary>Pulls the hose down over x and holds it there for the given number of half-second drags.</summary>
    private static void Spray(float x, int drags)
    {
        // Each pass drags from wherever the hose is now down to height 8 above x and runs half a
        // second, so 8 drags keep the stream on for 4 s.
        for (int i = 0; i < drags; i++)
        {
            Engine.Drag(OnScreen(Tank().hose.transform.position), OnScreen(new Vector3(x, 8f, 0f)), Time.time);
            Engine.Run(0.5f);
        }
    }

    [Fact]
    public void PlantSwimsWhereDraggedAndTheHoseWetsIt()
    {
        CharacterPlant plant = StartTank(PlantTypeID.AlgaeMarimo);
        // A marimo starts inside the tank's bounds and already in the swimming state.
        Assert.True(Tank().waterTank.tankBounds.Contains(plant.transform.position));
        Assert.True(plant.flyingState.simmulatingSwimming);

        Vector3 start = plant.transform.position;
        // Dragging from the collider's centre 2 left and 1 up must carry the plant more than 0.3
        // left within a second.
        Engine.Drag(OnScreen(plant.collider.bounds.center), OnScreen(plant.collider.bounds.center + new Vector3(-2f, 1f, 0f)), Time.time);
        Engine.Run(1f);
        Assert.True(plant.transform.position.x < start.x - 0.3f);

        float level = Tank().waterTank.waterLevel;
        // Spraying over the plant's own x both raises the water and wets the plant past 0.5; two
        // more seconds let that turn into the Wet nurture effect.
        Spray(plant.transform.position.x, 8);
        Assert.True(Tank().waterTank.waterLevel > level);
        Assert.True(plant.GetCharacterSceneController<CharacterWaterTankController>().wetFactor > 0.5f);
        Engine.Run(2f);
        Assert.True(plant.nurtureEffects.HasNurtureEffect(NurtureEffectType.Wet));
    }

    [Fact]
    public void HoseHeldFillsTheTank()
    {
        StartTank(PlantTypeID.FernJapanese);
        float level = Tank().waterTank.waterLevel;
        // The drag gets 3f as an extra argument and is followed by a 3 s run, and over that time
        // the level must rise by more than 0.5.
        Engine.Drag(OnScreen(Tank().hose.transform.position), OnScreen(new Vector3(0f, 8f, 0f)), Time.time, 3f);
        Engine.Run(3f);
        Assert.True(Tank().waterTank.waterLevel > level + 0.5f);
    }

    [Fact]
    public void DraggedToyFollowsTheFinger()
    {
        StartTank(PlantTypeID.FernJapanese);
        Rigidbody duck = Tank().waterTank.waterSimmulator.objects[1];
        Vector3 start = duck.position;
        // The duck is dragged 3 units right and must have followed by more than 2 after a second.
        Engine.Drag(OnScreen(start), OnScreen(start + new Vector3(3f, 0f, 0f)), Time.time, 2f);
        Engine.Run(1f);
        Assert.True(duck.position.x > start.x + 2f);
    }

    [Fact]
    public void StreamPushesFloatingObjectsNearWhereItLandsOnly()
    {
        StartTank(PlantTypeID.FernJapanese);
        Rigidbody[] objects = Tank().waterTank.waterSimmulator.objects;
        Rigidbody near = objects[1];
        Rigidbody far = objects[2];
        Vector3 farStart = far.position;
        // The stream lands 0.5 right of the near object; after 1 s the near one moves with squared
        // speed above 0.01, while the far one's x is unchanged to two decimals.
        Spray(near.position.x + 0.5f, 2);
        Assert.True(near.velocity.sqrMagnitude > 0.01f);
        Assert.Equal(farStart.x, far.position.x, 2);
    }

    [Fact]
    public void StreamPushesTheBallItLandsOnUnderThoughTheDuckIsFarOff()
    {
        StartTank(PlantTypeID.FernJapanese);
        Rigidbody ball = Tank().waterTank.waterSimmulator.objects[2];
        float rest = ball.position.y;
        float lowest = rest;
        for (int i = 0; i < 4; i++)
        {
            Engine.Drag(OnScreen(Tank().hose.transform.position), OnScreen(new Vector3(2.5f, 8f, 0f)), Time.time);
            // Stepping one frame at a time records the lowest y the ball reaches, which a single
            // longer run would miss; 30 steps follow each of the 4 drags.
            for (int frame = 0; frame < 30; frame++)
            {
                Engine.Step();
                lowest = Mathf.Min(lowest, ball.position.y);
            }
        }
        // The water poured in rocks the ball about 0.3; the stream's push takes it lower.
        Assert.True(rest - lowest > 0.5f);
    }

    [Fact]
    public void WaterLevelFallsSlowlyAndFastThroughTheOpenSink()
    {
        StartTank(PlantTypeID.FernJapanese);
        WaterTank tank = Tank().waterTank;
        float level = tank.waterLevel;
        Engine.Run(1f);
        // With the sink shut the level falls 0.05 in one second; tapping the sink's collider opens
        // it, and half a second later the tank is empty.
        Assert.Equal(level - 0.05f, tank.waterLevel, 2);

        Engine.Tap(OnScreen(tank.sink.sinkCollider.bounds.center), Time.time);
        Engine.Run(0.5f);
        Assert.True(tank.sink.IsOpen());
        Assert.Equal(0f, tank.waterLevel);
        Assert.True(Printed("Sound: waterDrainStart"));
    }

    [Fact]
    public void PlantStopsSwimmingOnceTheWaterIsBelowItsLegs()
    {
        CharacterPlant plant = StartTank(PlantTypeID.FernJapanese);
        WaterTankLocomotion swimming = (WaterTankLocomotion)plant.locomotion;
        Assert.True(swimming.IsSwimming());

        // With the level forced to 0, within a second the plant must stop swimming both in its
        // locomotion and in its flying state.
        Tank().waterTank.waterLevel = 0f;
        Engine.Run(1f);
        Assert.False(swimming.IsSwimming());
        Assert.False(plant.flyingState.simmulatingSwimming);
    }

    [Fact]
    public void PlantOutOfTheWaterDriesNoFurtherThanDry()
    {
        CharacterPlant plant = StartTank(PlantTypeID.FernJapanese);
        // A plant left dry for 2 s has a wet factor of exactly 0, so drying stops at 0 instead of
        // going below it.
        Engine.Run(2f);
        Assert.Equal(0f, plant.GetCharacterSceneController<CharacterWaterTankController>().wetFactor);
    }

    [Fact]
    public void FloatingObjectRestsNearTheSurfaceAndNotOnTheFloor()
    {
        StartTank(PlantTypeID.FernJapanese);
        Rigidbody toy = Tank().waterTank.waterSimmulator.objects[1];
        // After 4 s the toy's y must lie between 1 below and 2 above the surface.
        Engine.Run(4f);
        float surface = Tank().waterTank.waterLevelPosition.y;
        Assert.InRange(toy.position.y, surface - 1f, surface + 2f);
    }

    [Fact]
    public void RemovedEvolutionFadeNoLongerEmptiesTheTank()
    {
        StartTank(PlantTypeID.SeedlingFern);
        // The evolution fade handler is destroyed first; the Wet check, the 14 s run and the tap
        // on the Seed then carry the evolution through without it.
        Object.Destroy(Object.FindObjectOfType<WaterTankEvolutionFlowHandler>().gameObject);
        Tank().currentPlant.nurtureEffects.CheckForEvolution(NurtureEffectType.Wet);
        Engine.Run(14f);
        Engine.Tap(OnScreen(Object.FindObjectOfType<Seed>().transform.position), Time.time);
        // The level is set to 1 after the tap, so a level still above 0.5 three seconds later
        // shows the evolution no longer drains the tank.
        Tank().waterTank.waterLevel = 1f;
        Engine.Run(3f);

        Assert.True(Printed("Sound: evoTransform"));
        Assert.True(Tank().waterTank.waterLevel > 0.5f);
    }
}
