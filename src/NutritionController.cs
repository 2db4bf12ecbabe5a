using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The nutrition station: containers wait on a fridge shelf above the potted plant, and the plant
/// eats the pieces shaken out of the one the player holds, each mouth catching them through a
/// receiver.
/// </summary>
public class NutritionController : WorkStationController, ITickable
{
    public ShakeableContainer[]         containers;
    public Transform                    shelfTransform;
    public Transform                    potTransform;
    public MouthReceiver                mouthReceiverPrefab;

    private LiquidCondiment[]           _condiments;
    private bool                        _hasMouthReceivers;

    public override void Setup()
    {
        base.Setup();
        _condiments = new LiquidCondiment[containers.Length];
        for (int i = 0; i < containers.Length; i++)
            _condiments[i] = containers[i].GetComponentInChildren<LiquidCondiment>();
    }

    protected override void SetCurrentPlant(int plantId)
    {
        base.SetCurrentPlant(plantId);

        if (currentPlant != null)
        {
            Destroy(currentPlant.gameObject);
        }

        currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
        currentPlant.SetLocomotion(new TouchLocomotion());
        CharacterNutritionController characterController = new CharacterNutritionController();
        characterController.sceneController = this;
        currentPlant.SetCharacterSceneController(characterController);
        _hasMouthReceivers = false;
    }

    public void Tick()
    {
        // The plant's mouths and collider exist once its own setup has run.
        if (!_hasMouthReceivers && IsCharacterSetup())
        {
            AddMouthReceivers();
        }

        for (int i = 0; i < containers.Length; i++)
        {
            if (_condiments[i])
                _condiments[i].SetHeld(containers[i].IsHeld());
        }
    }

    /// <summary>
    /// One receiver under each mouth; a plant without a mouth still eats through one under itself.
    /// </summary>
    private void AddMouthReceivers()
    {
        _hasMouthReceivers = true;
        List<MouthAccessory> mouths = currentPlant.attachmentPoints.GetAccessories<MouthAccessory>();
        for (int i = 0; i < mouths.Count; i++)
            Instantiate(mouthReceiverPrefab).Initialize(mouths[i], currentPlant, mouths[i].transform);
        if (mouths.Count == 0)
            Instantiate(mouthReceiverPrefab).Initialize(null, currentPlant, currentPlant.transform);
    }

    /// <summary>
    /// The container the player is dragging, or null.
    /// </summary>
    public ShakeableContainer GetHeldContainer()
    {
        for (int i = 0; i < containers.Length; i++)
        {
            if (containers[i].IsHeld())
                return containers[i];
        }

        return null;
    }
}
