/// <summary>
/// Scene audio hub with the cloning machine's one-shot effects plus its water-spray and wheel-spin
/// loops.
/// </summary>
public class CloningMachineAudioHub : SceneAudioHub
{
    public SAEffect cloningSeedlingAppear;

    public SAEffect cloningSeedlingFinish;

    public SALoop cloningWaterSpray;

    public SAEffect cloningWheelBreak;

    public SALoop cloningWheelSpin;

    public SAEffect cloningGateOpen;
}
