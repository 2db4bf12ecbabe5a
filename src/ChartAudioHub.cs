/// <summary>
/// Scene audio hub holding the chart sounds for a plant moving down or up.
/// </summary>
public class ChartAudioHub : SceneAudioHub
{
    public SAEffect chartPlantDown;

    public SAEffect chartPlantUp;
}
