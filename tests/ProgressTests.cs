/*
 * Checks that player progress survives a restart through ApplicationDataManager. A test edits
 * plant records, pot assignments, unlocks and the tutorial flag on the GameManager's manager, then
 * builds a new ApplicationDataManager, as the next launch would, and reads the values back. The
 * tests also fix when the save file appears: AddPlant and an unlock with false as its second
 * argument leave no file, while SetHasSeenTutorial, SaveData or an unlock with true leave one. A
 * preference key set before construction makes the next manager discard progress and then clear
 * that key.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProgressTests : Game
{
    [Fact]
    public void ProgressIsWrittenToTheFileAndReadBackOnTheNextLaunch()
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        // The manager starts on a plant of STARTING_PLANT's type and no save file exists yet, so
        // everything read back later must come from writes made in this test.
        PlantSaveData start = data.GetDataForPlantId(data.GetCurrentPlantId());
        Assert.Equal(ApplicationDataManager.STARTING_PLANT, start.baseType);
        Assert.False(File.Exists(FilePaths.ApplicationSaveData()));

        // The cross-bred plant gets a value in each group of fields checked below: breed
        // attributes, a vector, both accessory lists, mouth and personality.
        PlantSaveData bred = data.AddPlant(PlantTypeID.FlowerDaisy);
        bred.isCrossBred = true;
        bred.breedAttributes.headSize = -0.75f;
        bred.breedAttributes.plantIdCurves = PlantTypeID.TreeOak;
        bred.maxVelocity = new Vector3(1f, 2f, 3f);
        bred.branchAccessories.Add(AccessoryID.Eye01);
        bred.mouthID = AccessoryID.Mouth01;
        bred.personality = PersonalityType.Grumpy;
        bred.accessoriesInfo.Add(new PlantSaveData.AccessoryInfo { accessoryId = AccessoryID.Eye01, count = 2 });
        // Pot 3 and the tutorial flag must both survive; the file appears only after
        // SetHasSeenTutorial, because AddPlant and an unlock with false do not write it (see the
        // last test).
        data.GetDataForPotID(3).plantID = bred.id;
        data.UnlockPlant(PlantTypeID.MossPeat, false);
        data.SetHasSeenTutorial(true);
        Assert.True(File.Exists(FilePaths.ApplicationSaveData()));

        // The new manager reads the file as a fresh launch would, and GetIdOfLatestCrossBreed must
        // give back the daisy that was marked isCrossBred.
        ApplicationDataManager next = new ApplicationDataManager();
        Assert.Equal(start.id, next.GetCurrentPlantId());
        Assert.True(next.HasSeenTutorial());
        Assert.Equal(bred.id, next.GetDataForPotID(3).plantID);
        Assert.Equal(bred.id, next.GetIdOfLatestCrossBreed());
        PlantSaveData read = next.GetDataForPlantId(bred.id);
        Assert.Equal(PlantTypeID.FlowerDaisy, read.baseType);
        Assert.Equal(-0.75f, read.breedAttributes.headSize);
        Assert.Equal(PlantTypeID.TreeOak, read.breedAttributes.plantIdCurves);
        Assert.Equal(new Vector3(1f, 2f, 3f), read.maxVelocity);
        Assert.Equal(AccessoryID.Eye01, read.branchAccessories[0]);
        Assert.Equal(AccessoryID.Mouth01, read.mouthID);
        Assert.Equal(PersonalityType.Grumpy, read.personality);
        Assert.Equal(2, read.accessoriesInfo[0].count);
        // The peat moss was unlocked with false and still reads back as unlocked, because the
        // later SetHasSeenTutorial call wrote it out with everything else.
        Assert.Contains(next.GetPlants(), p => p.baseType == PlantTypeID.MossPeat && p.isUnlocked);
    }

    [Fact]
    public void APlainPlantKeepsOnlyItsCommonFields()
    {
        // A plant that is not cross-bred keeps colorSetIndex and isUnlocked through SaveData,
        // while the personality and mouth set on it do not survive.
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        PlantSaveData plain = data.GetDataForPlantId(data.GetCurrentPlantId());
        plain.colorSetIndex = 2;
        plain.personality = PersonalityType.Shy;
        plain.mouthID = AccessoryID.Mouth01;
        data.SaveData();

        PlantSaveData read = new ApplicationDataManager().GetDataForPlantId(plain.id);
        Assert.Equal(2, read.colorSetIndex);
        Assert.True(read.isUnlocked);
        // Personality and mouth read back as None even though they were set before SaveData.
        Assert.Equal(PersonalityType.None, read.personality);
        Assert.Equal(AccessoryID.None, read.mouthID);
    }

    [Fact]
    public void DeleteProgressSettingStartsThePlayerOverOnce()
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.UnlockPlant(PlantTypeID.TreePine, false);
        data.SetHasSeenTutorial(true);
        // The key is set before the next manager is built, and that construction drops the pine
        // unlock and the tutorial flag, removes the save file and sets the key back to 0, so the
        // reset happens only once.
        PlayerPrefs.SetInt("delete_plants_progress", 1);

        ApplicationDataManager next = new ApplicationDataManager();
        Assert.False(next.HasSeenTutorial());
        Assert.DoesNotContain(next.GetPlants(), p => p.baseType == PlantTypeID.TreePine);
        Assert.False(File.Exists(FilePaths.ApplicationSaveData()));
        Assert.Equal(0, PlayerPrefs.GetInt("delete_plants_progress"));
    }

    [Fact]
    public void UnlockingAddsTheTypesPlainPlantOnceAndLeavesItsCrossBreedsAlone()
    {
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        // A cross-bred fern exists before the unlocks, so the test can tell whether unlocking
        // touches it.
        PlantSaveData bred = data.AddPlant(PlantTypeID.FernOstrich);
        bred.isCrossBred = true;
        int count = data.GetPlants().Count;

        // Two unlocks of the same type add one plain plant between them, and unlocking
        // STARTING_PLANT adds none, so the count grows by exactly one and the cross-breed stays
        // locked.
        data.UnlockPlant(PlantTypeID.FernOstrich, false);
        data.UnlockPlant(PlantTypeID.FernOstrich, false);
        data.UnlockPlant(ApplicationDataManager.STARTING_PLANT, false);

        Assert.Equal(count + 1, data.GetPlants().Count);
        Assert.False(bred.isUnlocked);
        // With false as the second argument nothing has been written; unlocking the same, already
        // unlocked type with true writes the file.
        Assert.False(File.Exists(FilePaths.ApplicationSaveData()));
        data.UnlockPlant(PlantTypeID.FernOstrich, true);
        Assert.True(File.Exists(FilePaths.ApplicationSaveData()));
    }
}
