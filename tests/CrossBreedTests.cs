/*
 * Runs the cross-breed station, where the current plant stands beside a partner plant. A partner
 * is chosen by dragging a bag in the selector or by the change button, and the lever or the
 * perform button breeds a new plant into the result attach point. The station scene is loaded with
 * the given types unlocked and given three seconds to set up. Tests check the chosen partner, the
 * saved cross-bred plant and its attribute hash, how Combine mixes the two plants' traits, and
 * restarting the machine animation.
 */
using System;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CrossBreedTests : Game
{
    private static CrossBreedController Station()
    {
        return GameManager.Instance.GetCurrentSceneController<CrossBreedController>();
    }

    private static Vector2 OnScreen(Vector3 position)
    {
        return Camera.main.WorldToScreenPoint(position);
    }

    private static CharacterPlant PlantAt(Transform attachPoint)
    {
        // Finds the plant under an attach point, or null when none is there.
        return attachPoint.GetComponentInChildren<CharacterPlant>();
    }

    private static void StartStation(params PlantTypeID[] unlocked)
    {
        foreach (PlantTypeID type in unlocked)
        {
            GameManager.Instance.applicationDataManager.UnlockPlant(type, false);
        }
        Engine.AddScene("CrossBreedScene", CrossBreedScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(3f);
    }

    [Fact]
    public void ASeedChosenFromTheBagsAndTheLeverBreedANewSavedPlant()
    {
        StartStation(PlantTypeID.FlowerCactus, PlantTypeID.TreePine);
        CrossBreedController station = Station();
        PlantTypeID partner = PlantAt(station.crossBreedCharacterAttachPoint).GetPlantType();
        // Whichever of the two unlocked types is not already the partner becomes the one to pick.
        PlantTypeID chosen = partner == PlantTypeID.TreePine ? PlantTypeID.FlowerCactus : PlantTypeID.TreePine;
        GameObject chosenPose = station.crossBreedSelector.plantPoses.GetPoseFromId(chosen);
        // The bag holding the chosen plant is the one whose pose holder is the parent of that
        // plant's pose.
        CrossBreedSelectorBox bag = Array.Find(station.crossBreedSelector.selectorBoxParent.GetComponentsInChildren<CrossBreedSelectorBox>(), b => b.poseHolder != null && chosenPose.transform.parent == b.poseHolder);

        // Dragging the bag three units down selects its plant, and four seconds let the new
        // partner appear.
        Engine.Drag(OnScreen(bag.transform.position), OnScreen(bag.transform.position + Vector3.down * 3f), Time.time);
        Engine.Run(4f);
        Assert.Equal(chosen, PlantAt(station.crossBreedCharacterAttachPoint).GetPlantType());

        Vector3 lever = station.machineHandler.lever.transform.position;
        // Pulling the lever six units left starts the breed, and fourteen seconds cover the whole
        // machine sequence.
        Engine.Drag(OnScreen(lever), OnScreen(lever + Vector3.left * 6f), Time.time);
        Engine.Run(14f);

        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        int bred = data.GetIdOfLatestCrossBreed();
        Assert.Equal(bred, data.GetCurrentPlantId());
        Assert.Equal(bred, PlantAt(station.resultCharacterAttachPoint).saveData.id);
        // A newly built data manager is expected to find the same plant, cross-bred and unlocked,
        // with the same attribute hash.
        PlantSaveData read = new ApplicationDataManager().GetDataForPlantId(bred);
        Assert.True(read.isCrossBred && read.isUnlocked);
        Assert.Equal(data.GetDataForPlantId(bred).breedAttributes.GetHash(), read.breedAttributes.GetHash());
        Assert.True(Printed("Sound: breedAnimation"));
    }

    [Fact]
    public void ChangeButtonCyclesThePartnerAndPerformButtonBreeds()
    {
        StartStation(PlantTypeID.FlowerCactus, PlantTypeID.TreePine);
        CrossBreedController station = Station();
        PlantTypeID partner = PlantAt(station.crossBreedCharacterAttachPoint).GetPlantType();
        Engine.Tap(OnScreen(Object.FindObjectOfType<ChangeCrossBreedButton>().transform.position), Time.time);
        Engine.Run(1f);
        // The change button moves to the type that the plant hub lists after the old partner.
        Assert.Equal(GameManager.Instance.plantHub.GetNextPlantType(partner), PlantAt(station.crossBreedCharacterAttachPoint).GetPlantType());

        Engine.Tap(OnScreen(Object.FindObjectOfType<PerformCrossBreedButton>().transform.position), Time.time);
        Engine.Run(14f);
        Assert.Equal(GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed(), PlantAt(station.resultCharacterAttachPoint).saveData.id);
    }

    [Fact]
    public void CombineTakesOnlyThePartnersTraitsForAPlainPlantAndAddsBothOnceBred()
    {
        StartStation(PlantTypeID.FlowerCactus);
        CharacterPlant current = Station().currentPlant;
        CharacterPlant partner = PlantAt(Station().crossBreedCharacterAttachPoint);
        BreedAttributesContainer traits = partner.blueprint.breedAttributes;
        traits.size = 0.4f;
        traits.eyeSize = -0.8f;
        current.saveData.breedAttributes.size = 0.9f;

        // The current plant is not cross-bred, so its own 0.9 size plays no part. The result is
        // the partner's traits times one random weight between 0.5 and 2, clamped at -1 from
        // below. For example, a weight of 2 gives size 0.8 and eye size max(-1, -1.6) = -1.
        BreedAttributesContainer plain = BreedAttributesContainer.Combine(current, partner, new System.Random(1));
        // Dividing the result by the partner's size recovers the weight.
        float weight = plain.size / traits.size;
        Assert.InRange(weight, 0.5f, 2f);
        Assert.Equal(Mathf.Max(-1f, traits.eyeSize * weight), plain.eyeSize, 4);
        // Curves come from the partner's base type, with a combine value of 0.6 here and 0.7 once
        // the current plant is cross-bred.
        Assert.Equal(0.6f, plain.curveCombineValue, 4);
        Assert.Equal(partner.saveData.baseType, plain.plantIdCurves);

        current.saveData.isCrossBred = true;
        current.saveData.breedAttributes = plain;
        // The same seed makes the second Combine draw the same weight as the first.
        BreedAttributesContainer bred = BreedAttributesContainer.Combine(current, partner, new System.Random(1));
        // Now the current plant's traits are added to the weighted partner traits and clamped to
        // [-1, 1]. With weight 2, size would be min(1, 0.8 + 0.8) = 1.
        Assert.Equal(Mathf.Min(1f, plain.size + traits.size * weight), bred.size, 4);
        Assert.Equal(Mathf.Max(-1f, plain.eyeSize + traits.eyeSize * weight), bred.eyeSize, 4);
        Assert.Equal(0.7f, bred.curveCombineValue, 4);
        // The mixed pitch lies between the two plants' voice pitches.
        Assert.InRange(bred.combinedPitchValue, Mathf.Min(current.characterVoice.GetPitch(), partner.characterVoice.GetPitch()), Mathf.Max(current.characterVoice.GetPitch(), partner.characterVoice.GetPitch()));
    }

    [Fact]
    public void TheMachineResetAtTheRevealPlaysItsSequenceAgainFromTheClosedDoor()
    {
        StartStation(PlantTypeID.FlowerCactus);
        CrossBreedMachine machine = Station().machineHandler;
        Engine.Tap(OnScreen(Object.FindObjectOfType<PerformCrossBreedButton>().transform.position), Time.time);
        Engine.Run(14f);
        // After the breed, the machine rests with its unlit door showing.
        Assert.True(machine.unlitDoor.gameObject.activeSelf);

        // Restarting the sequence at the reveal lights the door within a second and turns it back
        // to unlit six seconds later.
        machine.StartAnimation(0f, 0f);
        Engine.Run(1f);
        Assert.True(machine.litDoor.gameObject.activeSelf);
        Assert.False(machine.unlitDoor.gameObject.activeSelf);
        Engine.Run(6f);
        Assert.True(machine.unlitDoor.gameObject.activeSelf);
    }
}
