/*
 * Puts one plant in a plain room and checks what it takes from its save data, how accessories fill
 * attachment points, falling and jumping between shelf and floor, reactions and look-ats, voices,
 * nurture effects and footsteps. The room's floor top lies at y 0 and its shelf top at y 4.2,
 * above the floor's left half.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class PlantTests : Game
{
    private static CharacterPlant Plant()
    {
        return GameManager.Instance.currentSceneController.currentPlant;
    }

    private static Vector2 OnScreen(Vector3 position)
    {
        return Camera.main.WorldToScreenPoint(position);
    }

    /// <summary>
    /// The room's controller places the current plant at the floor's centre; one second lets it
    /// load and settle.
    /// </summary>
    private static void Start()
    {
        Engine.AddScene("PlantScene", PlantScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    [Fact]
    public void CrossBredPlantTakesItsSizeSpeedAndVoiceFromItsSaveData()
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        PlantSaveData saved = data.AddPlant(PlantTypeID.FernJapanese);
        saved.isCrossBred = true;
        // A size of 1 gives a y scale of 1.5, a walking speed of -1 gives a maximum speed of 2.5,
        // and the pitch of 1.3 is kept as it is.
        saved.breedAttributes = new BreedAttributesContainer { size = 1f, walkingSpeed = -1f, animationSpeed = 0f, combinedPitchValue = 1.3f, plantIdVoiceHub = PlantTypeID.TreePine };
        data.SetCurrentPlantId(saved.id);
        Start();

        Assert.Equal(1.5f, Plant().transform.localScale.y, 3);
        Assert.Equal(2.5f, Plant().maxSpeed, 3);
        Assert.Equal(1.3f, Plant().characterVoice.GetPitch(), 3);
        Assert.Equal(8f, Plant().weight, 3);
    }

    [Fact]
    public void EyesAndMouthTakeThePointsOfTheirTypeAndLeaveTheOthersFree()
    {
        Start();
        CharacterAttachmentPoints points = Plant().attachmentPoints;
        points.Attach(AccessoryID.Eye01);

        List<EyeAccessory> eyes = points.GetAccessories<EyeAccessory>();
        // Both eye points are taken, left before right, and the mouth point is taken too.
        Assert.Equal(new[] { "eye_l", "eye_r" }, eyes.ConvertAll(eye => eye.transform.parent.name));
        Assert.Equal("mouth", points.GetAccessories<MouthAccessory>()[0].transform.parent.name);
        Assert.Null(points.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Eye));
        Assert.Equal("branch", points.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Branch).name);
        // The highest free point is kept for a picked accessory, such as a flower.
        Assert.Null(points.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Blob));
        // With true the withheld top point is given as well.
        Assert.Equal("blob", points.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Blob, true).name);
        // The saved count of points is 2 after attaching.
        Assert.Equal(2, Plant().saveData.totalAttachmentPointsCount);
    }

    [Fact]
    public void PlantFallsOntoTheShelfAndASwipeDownDropsItToTheFloor()
    {
        Start();
        // Above the shelf, which spans x -4.5 to -0.5; its centre at y 4 and height 0.4 put its
        // top at 4.2.
        Plant().transform.position = new Vector3(-2.5f, 7f, 0f);
        Plant().ForceJumpState();
        Engine.Run(1f);

        Assert.Equal("Shelf", Plant().floorInfo.collider.name);
        Assert.Equal(4.2f, Plant().transform.position.y, 3);
        Assert.False(Plant().IsInAirState());

        Vector2 plantPoint = OnScreen(Plant().GetCenterPosition());
        // A downward swipe of 100 pixels starting on the plant.
        Engine.Drag(plantPoint, plantPoint + new Vector2(0f, -100f), Time.time);
        Engine.Run(0.6f);
        Assert.Equal(CharacterPlant.State.Jumping, Plant().state);
        Engine.Run(1.5f);

        Assert.Equal("Floor", Plant().floorInfo.collider.name);
        // The floor box's centre at y -0.5 and height 1 put its top at 0.
        Assert.Equal(0f, Plant().transform.position.y, 3);
        Assert.True(Printed("Sound: plantJump"));
    }

    [Fact]
    public void AReactionThatEndsOnItsOwnRestoresTheMaskAndLetsThePlantLookAndIdleAgain()
    {
        Start();
        Engine.Run(1f);
        CharacterReactor reactor = Plant().characterReactor;
        // A mask set before the reaction, so it can be checked after the reaction ends on its own.
        Plant().characterAnimator.SetMaskType(CharacterMaskType.BodyOnly);
        reactor.React(ReactionEnum.Hello, 0f, -1f, true);
        // At most 120 steps, stopping once the reaction is over.
        for (int frame = 0; frame < 120 && reactor.IsReacting(); frame++)
        {
            Engine.Step();
        }
        Assert.Equal(CharacterMaskType.BodyOnly, Plant().characterAnimator.GetMaskType());
        Engine.Run(1f);

        reactor.LookAt(new Vector3(3f, 1f, -5f));
        Engine.Run(0.5f);
        Assert.Equal(CharacterLookAt.State.Position, Plant().lookAt.state);
        reactor.StopReaction();
        Engine.Run(0.5f);
        Assert.True(reactor.CanIdle());

        // An idle request while the animator's idle loop plays only breaks the idle.
        Plant().characterAnimator.AnimateHello();
        Plant().animator.Play("IdleNeutralLoop");
        reactor.React(ReactionEnum.Idle);
        Assert.True(reactor.CanIdle());
    }

    [Fact]
    public void ALookAtKeepsItsOwnTimeoutAndNotThePreviousOne()
    {
        Start();
        Engine.Run(1f);
        CharacterLookAt lookAt = Plant().lookAt;
        lookAt.LookAtPosition(new Vector3(3f, 1f, -5f), 1f, 0.5f);
        // The look at a transform comes at once after a timed look at a position; a second later
        // it must still hold.
        lookAt.LookAtTransform(Camera.main.transform);
        Engine.Run(1f);
        Assert.Equal(CharacterLookAt.State.Transform, lookAt.state);

        // A timed look that ends after a second, when its own timeout runs out.
        lookAt.LookAtCollider(SingleBehaviour<CollisionManager>.Instance.shelfs[0], 1f, 0.5f);
        Engine.Run(1f);
        Assert.Equal(CharacterLookAt.State.None, lookAt.state);
    }

    [Fact]
    public void AnInterruptingVoicePlaysAtOnceWhenNothingIsPlaying()
    {
        Start();
        CharacterVoice voice = Plant().characterVoice;
        // The powerup voice ends within 1.5 seconds, so nothing is playing when the interrupt
        // comes.
        voice.PlayVoice(CharacterVoice.VoiceEffect.powerup);
        Engine.Run(1.5f);
        Assert.False(voice.IsPlaying());

        voice.InterruptPlay(CharacterVoice.VoiceEffect.yummy);
        Engine.Step();
        // A single step is enough for the interrupting voice to be heard.
        Assert.True(Printed("Sound: yummy"));
    }

    [Fact]
    public void ANewNurtureEffectTakesThePlaceOfTheLastOne()
    {
        // Set after Game's reset, so the plant starts with Fast and a speed boost of 3.
        NurtureEffects.SavedType = NurtureEffectType.Fast;
        Start();
        Assert.Equal(3f, Plant().speedBoostModifier);

        Plant().nurtureEffects.Add(NurtureEffectType.Warm);
        // Adding Warm replaces Fast, and the boost goes back to 1.
        Assert.Equal(1f, Plant().speedBoostModifier);
    }

    [Fact]
    public void APlantOnOneLegStepsAsItWalks()
    {
        CharacterProceduralLegs legs = Resources.Load<GameObject>(PlantManager.CHARACTER_PREFAB_PATH).GetComponent<CharacterProceduralLegs>();
        // The shared prefab is cut to its first leg before Start, so the plant made from it has
        // one leg.
        legs.legs = new[] { legs.legs[0] };
        Start();
        Vector2 plantPoint = OnScreen(Plant().GetCenterPosition());
        // A drag of 150 pixels left from the plant makes it walk.
        Engine.Drag(plantPoint, plantPoint + new Vector2(-150f, 0f), Time.time);
        Engine.Run(3f);

        Assert.True(Printed("Sound: plantFootsteps"));
    }
}
