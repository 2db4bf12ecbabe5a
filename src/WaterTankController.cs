using UnityEngine;

/// <summary>
/// The water tank station: the plant swims in the tank, the hose fills it and the sink drains it.
/// The hose nudges itself as a hint until the player first takes it.
/// </summary>
public class WaterTankController : WorkStationController, ITickable
{
    [Header("Water Tank")]
    public WaterTank waterTank;
    public WaterTankHose hose;
    public WaterTankParticlesHub waterTankParticlesHub;
    public float hoseHintInterval = 6f;

    float _nextHoseHintTime;
    bool _hoseTaken;

    /// <summary>
    /// The tank's particles are set up here, before the tank and the hose set up and emit them.
    /// </summary>
    public override void Setup()
    {
        waterTankParticlesHub.Setup();
        base.Setup();
        _nextHoseHintTime = Time.time + hoseHintInterval;
    }

    protected override void SetCurrentPlant(int plantId)
    {
        base.SetCurrentPlant(plantId);

        if (currentPlant != null)
        {
            Destroy(currentPlant.gameObject);
        }

        currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
        currentPlant.SetLocomotion(new WaterTankLocomotion());
        currentPlant.SetCharacterSceneController(new CharacterWaterTankController());
    }

    public void Tick()
    {
        if (hose.HasTouch())
        {
            _hoseTaken = true;
        }
        if (!_hoseTaken && !IsDoingTransition() && Time.time > _nextHoseHintTime)
        {
            hose.AnimateInteractionClue();
            _nextHoseHintTime = Time.time + hoseHintInterval;
        }
    }
}
