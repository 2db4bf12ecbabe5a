/// <summary>
/// Scene audio hub for the lab. It holds one-shot effects for camera shakes, potting, watering,
/// mushrooms, stations and toys, plus loops for touching dirt, moving a potted plant and watering.
/// The numbered mushroom variants are separate fields, while the station presentation sounds form
/// an array.
/// </summary>
public class LabAudioHub : SceneAudioHub
{
    public SAEffect labCameraShake_heavy;

    public SAEffect labCameraShake_light;

    public SALoop labDirtTouch;

    public SAEffect labGrabWateringCan;

    public SAEffect labPottedPlantGrow;

    public SAEffect labPottedPlantAppears;

    public SAEffect labSeedlingPotted;

    public SALoop labPottedPlantMoves;
    
    public SAEffect labMushroomExplodes_01;

    public SAEffect labMushroomExplodes_02;
        
    public SAEffect labMushroomExplodes_03;

    public SAEffect labPlantingJingle;

    public SAEffect labSelectStation;
    
    public SAEffect labPressStation;

    public SAEffect labPressOutStation;

    public SAEffect[] labStationPresented;

    public SAEffect labToyAppears;

    public SAEffect labToyCollision;
    
    public SAEffect labToyFlowerPicked;
    
    public SAEffect labToyFlowerAttached;

    public SAEffect labWaterDrop;

    public SALoop labWateringCanWaters;
}
