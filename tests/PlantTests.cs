using StandIn;
using UnityEngine;
using Xunit;

public class PlantTests : Game
{
    private static CharacterPlant Plant()
    {
        return GameManager.Instance.currentSceneController.currentPlant;
    }

    private static void Start()
    {
        Engine.AddScene("PlantScene", PlantScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
    }

    [Fact]
    public void PlantStandsOnTheFloorWithItsEyesAndMouth()
    {
        Start();

        Assert.Equal(CharacterPlant.State.Idle, Plant().state);
        Assert.Equal(0f, Plant().transform.position.y, 3);
        Assert.Equal(2, Plant().attachmentPoints.GetAccessories<EyeAccessory>().Count);
        Assert.Single(Plant().attachmentPoints.GetAccessories<MouthAccessory>());
    }
}
