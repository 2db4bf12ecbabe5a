/// <summary>
/// Scene audio hub for the nutrition station. Its three grab and three put-down can variants, one
/// liquid shake and two sprinkle variants are each kept as a separate field.
/// </summary>
public class NutritionAudioHub : SceneAudioHub
{
    public SAEffect nutritionGrabCan_01;
    
    public SAEffect nutritionGrabCan_02;
    
    public SAEffect nutritionGrabCan_03;

    public SAEffect nutritionLiquidShake;

    public SAEffect nutritionPutDownCan_01;
    
    public SAEffect nutritionPutDownCan_02;
    
    public SAEffect nutritionPutDownCan_03;

    public SAEffect nutritionSprinkle_01;
    
    public SAEffect nutritionSprinkle_02;
}
