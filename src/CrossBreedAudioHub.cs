/// <summary>
/// Scene audio hub for the cross-breeding station. It holds one-shot effects for the lever, bag and
/// seed steps, plus a looping bag-pull sound and music that plays after breeding.
/// </summary>
public class CrossBreedAudioHub : SceneAudioHub
{
    public SAEffect breedAnimation;

    public SAEffect breedGrabBag;

    public SAEffect breedLeverGrab;
    
    public SAEffect breedOpenBag;

    public SALoop breedPullBag;
    
    public SAEffect breedPullBagHard;

    public SAEffect breedSeedJumps;

    public SAEffect breedSeedToPlant;

    public SALoop musicAfterCrossbreed;
}
