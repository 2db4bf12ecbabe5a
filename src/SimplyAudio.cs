using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays effects and loops on SASources that it keeps and uses again once done. A pitch below zero
/// means the normal pitch. Made by its first user in a scene.
/// </summary>
public class SimplyAudio : SingleBehaviour<SimplyAudio>
{
	private List<SASource> _sources = new List<SASource>();

	public SASource PlayEffect(SAEffect effect, float volume, float pitch)
	{
		return PlayEffectSetPan(effect, volume, 0f, pitch);
	}

	public SASource PlayEffectSetPan(SAEffect effect, float volume, float pan, float pitch)
	{
		SASource source = FreeSource();
		source.Play(effect, volume, pan, pitch < 0f ? 1f : pitch, false);
		return source;
	}

	/// <summary>
	/// Starts the loop on a free source unless the given source already plays it, and keeps it
	/// playing for this frame. The source to pass next time is returned.
	/// </summary>
	public SASource PlayLoop(SALoop loop, SASource source, float volumeMultiplier = 1f, float pitch = -1f)
	{
		if (source == null || source.Effect != loop || source.IsDone() || source.IsFading())
		{
			source = FreeSource();
			source.Play(loop, loop.BaseVolume * volumeMultiplier, 0f, pitch < 0f ? 1f : pitch, true);
		}
		source.KeepLoop(volumeMultiplier, pitch < 0f ? 1f : pitch);
		return source;
	}

	private SASource FreeSource()
	{
		for (int i = 0; i < _sources.Count; i++)
		{
			if (_sources[i].IsDone())
			{
				return _sources[i];
			}
		}
		GameObject go = new GameObject("SASource");
		go.transform.parent = transform;
		SASource source = go.AddComponent<SASource>();
		_sources.Add(source);
		return source;
	}
}
