using UnityEngine;

/// <summary>
/// A sound that goes on playing when the scene is left: once played, its object is kept over scene
/// loads until the clip is over.
/// </summary>
public class SoundOverScenes : MonoBehaviour
{
	public void Play()
	{
		AudioSource source = GetComponent<AudioSource>();
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
		source.Play();
		Destroy(gameObject, source.clip.length);
	}
}
