/// <summary>
/// The voice a plant speaks with: its pitch, the hub of voice clips and its unique call.
/// </summary>
public class VoiceHolder
{
	public float pitch;

	public CharacterAudioHub voiceHub;

	public SAEffect uniqueCall;
}
