using System;
using StandIn;
using UnityEngine;
using Xunit;

public class NutritionTests : Game
{
    private static NutritionController Nutrition()
    {
        return GameManager.Instance.GetCurrentSceneController<NutritionController>();
    }

    private static CharacterPlant StartNutrition(PlantTypeID type)
    {
        Screen.width = 900;
        Screen.height = 1400;
        // A fresh launch: no nurture effect carried over from another test's plant.
        NurtureEffects.Reset();
        ApplicationDataManager data = GameManager.Instance.applicationDataManager;
        data.UnlockPlant(type, false);
        data.SetCurrentPlantId(data.GetPlants().Find(p => p.baseType == type).id);
        Engine.AddScene("NutritionScene", NutritionScene.Build);
        Engine.LoadFirstScene();
        Engine.Run(1f);
        return Nutrition().currentPlant;
    }

    /// <summary>
    /// Drags the container off the shelf down to the plant's mouth, shaking pieces out on the way,
    /// and lets it go; then waits for the plant to taste and react.
    /// </summary>
    private static void Feed(NutrientType type)
    {
        ShakeableContainer container = Array.Find(Nutrition().containers, c => c.nutrientType == type);
        Vector2 from = Camera.main.WorldToScreenPoint(container.transform.position);
        Vector2 to = Camera.main.WorldToScreenPoint(Nutrition().currentPlant.transform.position + Vector3.up * 0.5f);
        Engine.Drag(from, to, Time.time);
        Engine.Run(2.5f);
    }

    private static bool Playing(CharacterPlant plant, string state)
    {
        return Array.Exists(plant.GetComponentsInChildren<Animator>(), a => a.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(state));
    }

    [Fact]
    public void PiecesShakenIntoTheMouthAreEatenAndALikedOneIsYummy()
    {
        CharacterPlant plant = StartNutrition(PlantTypeID.FernJapanese);
        Feed(NutrientType.Pellets);

        Assert.True(Printed("Sound: nutritionGrabCan_01"));
        Assert.True(Printed("Sound: nutritionSprinkle_01"));
        Assert.True(Printed("Sound: nutritionPutDownCan_01"));
        Assert.True(Playing(plant, "ReactionYummy"));
    }

    [Theory]
    [InlineData(PlantTypeID.FernJapanese, "ReactionPuke")]
    [InlineData(PlantTypeID.AlgaeMarimo, "TasteLoop")]
    public void FlakesArePukedByAPlantThatDislikesThemAndOnlyTastedByOneThatDoesNotCare(PlantTypeID type, string state)
    {
        CharacterPlant plant = StartNutrition(type);
        Feed(NutrientType.Flakes);

        Assert.True(Playing(plant, state));
    }

    [Fact]
    public void OnlyLikedNutrientsCountTowardsTheFastEffect()
    {
        CharacterPlant plant = StartNutrition(PlantTypeID.FernJapanese);
        // Two pieces a feed: after these ten, six of them liked, the fern is not fast yet.
        foreach (NutrientType type in new[] { NutrientType.Flakes, NutrientType.Flakes, NutrientType.Syrup, NutrientType.Syrup, NutrientType.Syrup })
        {
            Feed(type);
            Engine.Run(2.5f);
        }
        Assert.True(Printed("Sound: nutritionLiquidShake"));
        Assert.False(plant.nurtureEffects.HasNurtureEffect(NurtureEffectType.Fast));

        Feed(NutrientType.Pellets);
        Assert.True(plant.nurtureEffects.HasNurtureEffect(NurtureEffectType.Fast));
        Assert.True(Printed("Sound: plantLandsHard"));
    }
}
