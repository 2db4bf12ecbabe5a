using UnityEngine;

/// <summary>
/// A sound effect: its clip and the volume it plays at unless a caller gives another.
/// </summary>
public class SAEffect : ScriptableObject
{
	public AudioClip clip;
	public float volume = 1f;

	public float BaseVolume
	{
		get { return volume; }
	}
}
