/// <summary>
/// Scene audio hub for the grow light: lever, movement and on/off effects, plus a looping ray sound
/// and a start effect for each of three ray intensities.
/// </summary>
public class GrowLightAudioHub : SceneAudioHub
{
    public SAEffect lightLeverGrab;
    
    public SAEffect lightMove;
    
    public SAEffect lightOff;
    
    public SAEffect lightOn;
    
    public SALoop lightRayHigh;
    
    public SAEffect lightRayHighOn;

    public SALoop lightRayLow;
    
    public SAEffect lightRayLowOn;

    public SALoop lightRayMedium;
        
    public SAEffect lightRayMediumOn;
}
