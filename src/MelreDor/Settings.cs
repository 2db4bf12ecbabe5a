/*
 * Shows and hides the native settings tile through the controller's native bridge, logging each
 * call; Clear stops any coroutines running on this component.
 */
namespace MelreDor
{
	using UnityEngine;

	public class Settings : MonoBehaviour
	{
		public delegate void SettingsChangedCallback();

		public void Awake()
		{
		}

		public void Clear()
		{
			StopAllCoroutines();
		}

		public void TurnContentOn(bool animated)
		{
			// The animated flag only changes the log text and is not passed to the native call.
			DebugUtil.Log("Settings -> Turn Content on " + (animated ? "animated" : string.Empty));

			Controller.Instance.Native.ShowSettingsTile();
		}

		public void TurnContentOff(bool animated)
		{
			DebugUtil.Log("Parents -> Turn Content off " + (animated ? "animated" : string.Empty));

			Controller.Instance.Native.HideSettingsTile();
		}
	}
}
