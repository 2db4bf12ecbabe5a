/// <summary>
/// A sound that loops for as long as it is asked for each frame (SimplyAudio.PlayLoop).
/// </summary>
public class SALoop : SAEffect
{
}
