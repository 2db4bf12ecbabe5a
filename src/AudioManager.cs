/*
 * Static front end over the SimplyAudio singleton that plays one-shot effects and loops with
 * stereo pan taken from screen position. A sound can be placed by a touch, by a world point
 * projected through the main camera, or by an explicit pan; every positional overload goes through
 * GetPan. One-shot effects are skipped while the current scene is loading, but loops are not. A
 * null effect returns null through EditorNullrefWarning.
 */
using UnityEngine;

public class AudioManager
{	
	private static SASource EditorNullrefWarning()
	{
		return null;
	}

	private static bool IsLoadingScene()
	{
		SceneController sceneController = GameManager.Instance.currentSceneController;
		// Sound is held back only when a scene controller exists and reports loading; with no
		// controller, effects still play.
		if(sceneController != null && sceneController.IsLoadingScene()) return true;
		return false;
	}

	public static SASource PlayEffect(SAEffect effect, STTouch touch, float volume = -1, float pitch = -1)
	{
		if(effect != null)
		{
			if(!IsLoadingScene())
			{
				return PlayEffect(effect, GetPan(touch.Position.x), volume, pitch);
			}
			return null;
		}
		else return EditorNullrefWarning();
	}

	public static SASource PlayEffect(SAEffect effect, Vector3 pos, float volume = -1, float pitch = -1)
	{
		if(effect != null)
		{
			if(!IsLoadingScene())
			{
				Vector2 position = Camera.main.WorldToScreenPoint(pos);
				// A volume of zero or below, including the default -1, falls back to the effect's
				// base volume; pitch is passed on as given.
				return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, volume > 0 ? volume : effect.BaseVolume, GetPan(position.x), pitch);
			}
			return null;
		}
		else return EditorNullrefWarning();
	}

	public static SASource PlayEffect(SAEffect effect, float pan = 0, float volume = -1, float pitch = -1)
	{
		if(effect != null)
		{
			if(!IsLoadingScene())
			{
				return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, volume > 0 ? volume : effect.BaseVolume, pan, pitch);
			}
			return null;
		}
		else return EditorNullrefWarning();
	}

	public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos)
	{
		Vector2 position = Camera.main.WorldToScreenPoint(pos);
		return PlayLoop(effect, source, GetPan(position.x));
	}

	public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch)
	{
		return PlayLoop(effect, source, GetPan(touch.Position.x));
	}

	public static SASource PlayLoop(SALoop effect, SASource source, float pan = 0)
	{
		if(effect != null)
		{
			// The returned source replaces the one passed in, and pan is set only when a source
			// actually came back.
			source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source);
			if(source != null)
			{
				source.Source.panStereo = pan;
			}
			return source;
		}
		else return EditorNullrefWarning();
	}

	public static SASource PlayLoop(SALoop effect, SASource source, float pan, float volumeMultiplier, float pitch)
	{
		if(effect != null)
		{
			source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source, volumeMultiplier, pitch);
			if(source != null)
			{
				source.Source.panStereo = pan;
			}
			return source;
		}
		else return EditorNullrefWarning();
	}

	public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos, float volumeMultiplier, float pitch)
	{
		Vector2 position = Camera.main.WorldToScreenPoint(pos);
		float pan = GetPan(position.x);
		return PlayLoop(effect, source, pan, volumeMultiplier, pitch);
	}

	public static float GetPan(float horizontalPixelValue)
	{
		// Maps pixel x to a pan between -0.4 and 0.4 across the screen; for example, x = 480 on a
		// 1920-wide screen gives (0.25 - 0.5) * 0.8 = -0.2.
		return (horizontalPixelValue / Screen.width - 0.5f) * 0.8f;
	}
}
