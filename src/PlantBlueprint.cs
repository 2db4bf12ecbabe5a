/*
 * Asset describing one plant kind: identity, physics, default accessories for each attachment
 * point, light, water and nutrient preferences, audio, evolution, breeding and movement settings.
 * Its methods are lookups over these fields. Accessory and nutrient queries scan the configured
 * arrays, and an empty array gives false.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class PlantBlueprint : Blueprint, IAutomaticBlueprint {
    [Header("base")]
    public string plantName;
    public PlantGroupID group;
    public PlantTypeID type;
    public PersonalityType personalityType = PersonalityType.Neutral;
    public int colorSetIndex;
    public PlantTypeID seedlingType;
    public bool isSeedling;
    public Seed.SeedType seedType;

    [Header("physics")]
    public float density = 1f;
    public int weight;

    [Header("Accessories")]
    [AccessoryIDDrawer(AttachmentPointType.Blob)]
    public AccessoryID blobAccessory;
    [AccessoryIDDrawer(AttachmentPointType.Branch)]
    public AccessoryID branchAccessory;
    [AccessoryIDDrawer(AttachmentPointType.Eye)]
    public AccessoryID eyeAccessory = AccessoryID.Eye01;
    public EyePlaybacksMode eyePlayback;
    [AccessoryIDDrawer(AttachmentPointType.Mouth)]
    public AccessoryID mouthAccessory = AccessoryID.Mouth01;

    [Header("Potted Plant")]
    public PottedPlantBlueprint pottedPlantBlueprint;

    [Header("Work Station")]
    public bool likesLight;
    public NutrientType[] likedNutrients;
    public NutrientType[] dislikedNutriens;
    public bool likesWater;

    [Header("Audio")]
    public CharacterAudioHub audioHub;
    public SAEffect uniqueCall;
    public float voicePitch = 1f;

    [Header("Evolution")]
    public EvolutionInfo[] evolutions;

    [Header("Breeding")]
    public BreedConstraintsContainer breedConstraints;
    public BreedAttributesContainer breedAttributes;
    public BreedConstraintsBlueprint sharedBreedConstraints;
    public BreedConstraintsLimiterBlueprint breedConstraintLimiter;

    [Header("Movement")]
    public CharacterAnimationCurvesBlueprint animationCurveBlueprint;

    /// <summary>
    /// Only Blob, Branch, Eye and Mouth map to fields; any other attachment point gives
    /// AccessoryID.None.
    /// </summary>
    public AccessoryID GetAccessoryOfType (AttachmentPointType attachmentPointType) {
        switch (attachmentPointType) {
            case AttachmentPointType.Blob:
                return blobAccessory;
            case AttachmentPointType.Branch:
                return branchAccessory;
            case AttachmentPointType.Eye:
                return eyeAccessory;
            case AttachmentPointType.Mouth:
                return mouthAccessory;
            default:
                return AccessoryID.None;
        }
    }

    /// <summary>
    /// Builds a new four-element array on each call, always ordered blob, branch, eye, mouth.
    /// </summary>
    public AccessoryID[] GetAllAccessories () {
        return new[] {
            blobAccessory,
            branchAccessory,
            eyeAccessory,
            mouthAccessory
        };
    }

    public int GetID () {
        // The plant type enum serves as the ID, so blueprints of the same type share it.
        return (int) type;
    }

    /// <summary>
    /// The parameter type hides the field type here, so the switch below reads the attachment
    /// point, not the plant type.
    /// </summary>
    public bool CanUseAccessoryOfType (AccessoryID accessory,
                                       AttachmentPointType type) {
        // With no limiter every accessory is allowed; only Eye and Mouth have exclusion lists, so
        // Blob and Branch accessories always pass.
        if (breedConstraintLimiter != null) {
            AccessoryID[] exclusionList = null;

            switch (type) {
                case AttachmentPointType.Eye:
                    exclusionList = breedConstraintLimiter.excludedEyes;
                    break;
                case AttachmentPointType.Mouth:
                    exclusionList = breedConstraintLimiter.excludedMouths;
                    break;
            }

            // A missing list allows the accessory; Array.IndexOf returns -1 when it is absent,
            // which also allows it.
            if (exclusionList != null
             && Array.IndexOf (exclusionList, accessory) >= 0)
                return false;
        }

        return true;
    }

    public int NumberOfLikedNutrients () {
        return likedNutrients.Length;
    }

    /// <summary>
    /// The parameter type hides the field type here and in the two methods below; the scan returns
    /// true on the first match.
    /// </summary>
    public bool LikesNutrient (NutrientType type) {
        for (var i = 0; i < likedNutrients.Length; i++) {
            var nutrient = likedNutrients[i];

            if (nutrient == type)
                return true;
        }

        return false;
    }

    public bool DislikesNutrient (NutrientType type) {
        for (var i = 0; i < dislikedNutriens.Length; i++) {
            var nutrient = dislikedNutriens[i];

            if (nutrient == type)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True if any evolution entry has this trigger; it doesn't matter how many entries match or
    /// what they lead to.
    /// </summary>
    public bool WillEvolveFromEffectType (NurtureEffectType type) {
        for (var i = 0; i < evolutions.Length; i++) {
            if (evolutions[i].trigger == type)
                return true;
        }
            
        return false;
    }
}
