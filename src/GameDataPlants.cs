using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class GameData
{
	/// <summary>
	/// The plant and accessory hubs, the character they are made from and the potted segment
	/// animations.
	/// </summary>
	private static void AddPlants(Dictionary<string, Func<Object>> resources)
	{
		resources[PlantHub.RESOURCE_PATH] = Plants;
		resources[AccessoryHub.RESOURCE_PATH] = Accessories;
		resources[PlantManager.CHARACTER_PREFAB_PATH] = Character;
		resources["PottedPlants/PottedSegmentAnimations"] = PottedSegmentAnimations;
	}

	/// <summary>
	/// A blueprint for each plant type; a seedling evolves into the first plants of its family.
	/// </summary>
	private static Object Plants()
	{
		PlantHub hub = ScriptableObject.CreateInstance<PlantHub>();
		CharacterAudioHub voice = Voice();
		foreach (PlantTypeID type in Enum.GetValues(typeof(PlantTypeID)))
		{
			if (type == PlantTypeID.None || type == PlantTypeID.CrossBreed)
			{
				continue;
			}
			PlantBlueprint blueprint = ScriptableObject.CreateInstance<PlantBlueprint>();
			string name = type.ToString();
			blueprint.name = name;
			blueprint.plantName = name;
			blueprint.type = type;
			blueprint.isSeedling = name.StartsWith("Seedling", StringComparison.Ordinal);
			blueprint.group = blueprint.isSeedling ? PlantGroupID.Seedling : (PlantGroupID)Enum.Parse(typeof(PlantGroupID), name.StartsWith("Fern", StringComparison.Ordinal) ? "Fern" : name.StartsWith("Algae", StringComparison.Ordinal) ? "Algae" : name.StartsWith("Moss", StringComparison.Ordinal) ? "Moss" : name.StartsWith("Tree", StringComparison.Ordinal) ? "Tree" : "Flower");
			blueprint.seedlingType = blueprint.group == PlantGroupID.Tree ? PlantTypeID.SeedlingTree : blueprint.group == PlantGroupID.Flower ? PlantTypeID.SeedlingFlower : PlantTypeID.SeedlingFern;
			blueprint.weight = 4;
			// Flowers like the grow light; the other groups avoid it.
			blueprint.likesLight = blueprint.group == PlantGroupID.Flower;
			blueprint.likedNutrients = new NutrientType[0];
			blueprint.dislikedNutriens = new NutrientType[0];
			blueprint.evolutions = new EvolutionInfo[0];
			blueprint.breedConstraints = new BreedConstraintsContainer { attributeModificables = new AttributeModificationInfo[0] };
			blueprint.breedAttributes = new BreedAttributesContainer();
			blueprint.animationCurveBlueprint = CharacterAnimationCurves(() => new AnimationCurve());
			blueprint.audioHub = voice;
			blueprint.pottedPlantBlueprint = PottedPlant(name);
			// Algae and moss like the water tank's water; the other groups dislike it.
			blueprint.likesWater = blueprint.group == PlantGroupID.Algae || blueprint.group == PlantGroupID.Moss;
			hub.GetBlueprints().Add(blueprint);
		}
		Evolve(hub, PlantTypeID.SeedlingFern, PlantTypeID.FernJapanese, PlantTypeID.FernMaidenHair, PlantTypeID.FernSkeletonFork);
		Evolve(hub, PlantTypeID.SeedlingTree, PlantTypeID.TreePine, PlantTypeID.TreeLarch, PlantTypeID.TreeBaobab);
		Evolve(hub, PlantTypeID.SeedlingFlower, PlantTypeID.FlowerCactus, PlantTypeID.FlowerThistle, PlantTypeID.FlowerDandelion);
		Nutrients(hub);
		return hub;
	}

	/// <summary>
	/// What each group likes and dislikes at the nutrition station; seedlings like pellets only.
	/// </summary>
	private static void Nutrients(PlantHub hub)
	{
		foreach (PlantBlueprint blueprint in hub.GetBlueprints())
		{
			switch (blueprint.group)
			{
				case PlantGroupID.Fern:
					Nutrients(blueprint, new[] { NutrientType.Pellets, NutrientType.Syrup }, NutrientType.Flakes);
					break;
				case PlantGroupID.Algae:
					Nutrients(blueprint, new[] { NutrientType.Syrup }, NutrientType.Pellets);
					break;
				case PlantGroupID.Moss:
					Nutrients(blueprint, new[] { NutrientType.Flakes }, NutrientType.Syrup);
					break;
				case PlantGroupID.Tree:
					Nutrients(blueprint, new[] { NutrientType.Pellets, NutrientType.Flakes }, NutrientType.Syrup);
					break;
				case PlantGroupID.Flower:
					Nutrients(blueprint, new[] { NutrientType.Flakes, NutrientType.Syrup }, NutrientType.Pellets);
					break;
				default:
					blueprint.likedNutrients = new[] { NutrientType.Pellets };
					break;
			}
		}
	}

	private static void Nutrients(PlantBlueprint blueprint, NutrientType[] liked, NutrientType disliked)
	{
		blueprint.likedNutrients = liked;
		blueprint.dislikedNutriens = new[] { disliked };
	}

	private static void Evolve(PlantHub hub, PlantTypeID seedling, PlantTypeID fast, PlantTypeID warm, PlantTypeID wet)
	{
		hub.IDToBlueprint(seedling, true).evolutions = new[]
		{
			new EvolutionInfo { trigger = NurtureEffectType.Fast, evolvesTo = fast },
			new EvolutionInfo { trigger = NurtureEffectType.Warm, evolvesTo = warm },
			new EvolutionInfo { trigger = NurtureEffectType.Wet, evolvesTo = wet }
		};
	}

	private static Object Accessories()
	{
		AccessoryHub hub = ScriptableObject.CreateInstance<AccessoryHub>();
		foreach (AccessoryID id in Enum.GetValues(typeof(AccessoryID)))
		{
			if (id == AccessoryID.None)
			{
				continue;
			}
			AccessoryBlueprint blueprint = ScriptableObject.CreateInstance<AccessoryBlueprint>();
			blueprint.name = id.ToString();
			blueprint.id = id;
			blueprint.attachmentPointType = AccessoryIDUtil.AccessoryIDToAttachmentPointType(id);
			blueprint.basePrefab = AccessoryPrefab(id);
			hub.GetBlueprints().Add(blueprint);
		}
		return hub;
	}

	private static Object PottedSegmentAnimations()
	{
		PottedPlantSegmentAnimations animations = ScriptableObject.CreateInstance<PottedPlantSegmentAnimations>();
		animations.growAnimation = new AnimationClip { name = "growAnimation" };
		animations.growReactionAnimation = new AnimationClip { name = "growReactionAnimation" };
		animations.prepareGrowLoopAnimation = new AnimationClip { name = "prepareGrowLoopAnimation" };
		animations.prepareGrowStartAnimation = new AnimationClip { name = "prepareGrowStartAnimation" };
		animations.pokeAnimation = new AnimationClip { name = "pokeAnimation" };
		return animations;
	}
}
