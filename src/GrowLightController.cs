/*
 * Gives every spotLitRenderers entry one shared copy of the spot-lit material. Each Tick copies
 * the lamp's direction and position into that copy, and sets the range to spotLightRange when the
 * lamp affects the character or to 0 otherwise. The current plant is replaced with a touch-driven
 * instance.
 */
using UnityEngine;

public class GrowLightController : WorkStationController, ITickable
{
    public GrowLightLamp                lamp;

    [Header("Spot light thing")]
    public Material                     spotLitMaterial;
    private Material                    _spotLitMaterialInstance;
    public Renderer[]                          spotLitRenderers;
    private int                         _lightDirectionID;
    private int                         _lightPositionID;
    private int                         _lightRangeID;

    [Header("Character reaction")]
    public float                        maxAvoidBendAngle           = 60;
    public float                        minAvoidBendAngle           = 10;
    public float                        lookAtDelay                 = 1;
    public float                        animationDelay              = 1;
    public float                        moveDelay                   = 1;
    public float                        spotLightRange              = 1.5f;

    public override void Setup()
    {
        base.Setup();
        // Shader property ids are looked up once here, so Tick sets values by id.
        _lightDirectionID                       = Shader.PropertyToID("_LightDirection");
        _lightPositionID                        = Shader.PropertyToID("_LightPosition");
        _lightRangeID                            = Shader.PropertyToID("_LightRange");
        // A new Material copy is made so the changes do not alter the shared asset, and all
        // renderers share this single instance.
        _spotLitMaterialInstance                = new Material(spotLitMaterial);

        for (int i = 0; i < spotLitRenderers.Length; i++)
            spotLitRenderers[i].material        = _spotLitMaterialInstance;
    }

    /// <summary>
    /// Destroys any previous plant object, then spawns the new one with touch locomotion.
    /// </summary>
    protected override void SetCurrentPlant(int plantId)
    {
        base.SetCurrentPlant(plantId);

        if (currentPlant != null)
        {
            Destroy(currentPlant.gameObject);
        }

        currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
        currentPlant.SetLocomotion(new TouchLocomotion());
        currentPlant.SetCharacterSceneController(new CharacterGrowLightController());
    }

    public void Tick()
    {
        var lampInfo = GetLampInfo();
        _spotLitMaterialInstance.SetVector(_lightDirectionID, lampInfo.lightDirection);
        _spotLitMaterialInstance.SetVector(_lightPositionID, lampInfo.position);
        // A range of 0 is sent whenever the lamp does not affect the character.
        _spotLitMaterialInstance.SetFloat(_lightRangeID, lampInfo.affectsCharacter ? spotLightRange : 0.0f);
    }

    public LampInfo GetLampInfo()
    {
        return lamp.GetLampInfo();
    }

    /// <summary>
    /// Returns the per-station copy, which stays null until Setup has run.
    /// </summary>
    public Material GetSpotLitMaterial()
    {
        return _spotLitMaterialInstance;
    }
}
