/*
 * Play adds the AudioSource on first use and resets fade and multiplier; SimplyAudio reuses the
 * object once IsDone. KeepLoop stamps the last asked time, and Update turns a lapse into a linear
 * fade that ends in Stop.
 */
using UnityEngine;

/// <summary>
/// An audio source of SimplyAudio playing an effect or a loop. A loop not asked for again within
/// LOOP_KEEP_TIME seconds fades out.
/// </summary>
public class SASource : MonoBehaviour
{
	public const float LOOP_KEEP_TIME = 0.1f;
	private const float LOOP_FADE_TIME = 0.1f;

	private AudioSource _source;
	private SAEffect _effect;
	private float _volumeMultiplier = 1f;
	private float _lastAskedTime;
	private float _fadeTime;
	private float _fadeStartTime;
	private float _fadeStartVolume;
	private bool _isFading;

	public AudioSource Source
	{
		get { return _source; }
	}

	public SAEffect Effect
	{
		get { return _effect; }
	}

	public float VolumeMultiplier
	{
		get { return _volumeMultiplier; }
	}

	public void Play(SAEffect effect, float volume, float pan, float pitch, bool loop)
	{
		// Until the first Play there is no AudioSource, so IsDone reports true.
		if (_source == null)
		{
			_source = gameObject.AddComponent<AudioSource>();
		}
		_effect = effect;
		_isFading = false;
		_volumeMultiplier = 1f;
		_lastAskedTime = Time.time;
		_source.clip = effect.clip;
		_source.volume = volume;
		_source.panStereo = pan;
		_source.pitch = pitch;
		_source.loop = loop;
		_source.Play();
	}

	/// <summary>
	/// Keeps a loop playing, at its base volume times the multiplier.
	/// </summary>
	public void KeepLoop(float volumeMultiplier, float pitch)
	{
		_lastAskedTime = Time.time;
		_volumeMultiplier = volumeMultiplier;
		// Volume comes from the effect's base, not Play's volume: base 0.8 times multiplier 0.5
		// gives 0.4.
		_source.volume = _effect.BaseVolume * volumeMultiplier;
		_source.pitch = pitch;
	}

	public bool IsDone()
	{
		return _source == null || !_source.isPlaying;
	}

	public bool IsFading()
	{
		return _isFading;
	}

	public void FadeOut(float time)
	{
		// A second call during a fade keeps the first fade's timing.
		if (!_isFading && !IsDone())
		{
			_isFading = true;
			_fadeTime = time;
			_fadeStartTime = Time.time;
			_fadeStartVolume = _source.volume;
		}
	}

	public void Stop()
	{
		_isFading = false;
		_source.Stop();
	}

	private void Update()
	{
		if (_source.loop && !_isFading && !IsDone() && Time.time - _lastAskedTime > LOOP_KEEP_TIME)
		{
			FadeOut(LOOP_FADE_TIME);
		}
		if (_isFading)
		{
			// With a 0.1 s fade, 0.05 s in gives t 0.5, half the start volume; zero time ends at
			// once.
			float t = _fadeTime > 0f ? (Time.time - _fadeStartTime) / _fadeTime : 1f;
			_source.volume = Mathf.Lerp(_fadeStartVolume, 0f, t);
			if (t >= 1f)
			{
				Stop();
			}
		}
	}
}
