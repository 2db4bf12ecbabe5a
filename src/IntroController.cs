/*
 * Plays an intro movie sized to the screen, then loads the title scene once. Start registers the
 * toggle settings and picks a clip. PlayMovie starts the clip after four end-of-frame waits. The
 * shared _waitingForVideo flag lets either the coroutine or a resume from pause call
 * LoadNextScene, whichever comes first.
 */
using System;
using System.Collections;
using MelreDor;
using UnityEngine;
using UnityEngine.SceneManagement;
public class IntroController : MonoBehaviour
{
	private bool _waitingForVideo;
	private string nextScene = "TitleScene";
	public ShaderVariantCollection variantsCollection;
	public AsyncOperation loadingOperation;
	private void Awake()
	{
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 60;
	}
	private void Start()
	{
		AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting("music_enabled", true));
		AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting("camera_shake_enabled", true));
		AndroidSettings.RegisterSetting(new AndroidSettings.ToggleAlertSetting("delete_plants_progress", false));
		AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting(Parents.ParentsPrefsKey, true));
		AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting(Promo.PromoPrefsKey, true));
		string clipName;
		// Both width and height must reach a tier. A 1920x1080 landscape screen fails the first
		// two checks on height and gets the 1138 clip.
		if (Screen.width >= 1080 && Screen.height >= 1920)
		{
			clipName = "Telvelix_Plants_1920.mp4";
		}
		else if (Screen.width >= 845 && Screen.height >= 1280)
		{
			clipName = "Telvelix_Plants_1518.mp4";
		}
		else if (Screen.width >= 580 && Screen.height >= 960)
		{
			clipName = "Telvelix_Plants_1138.mp4";
		}
		else
		{
			clipName = "Telvelix_Plants_570.mp4";
		}
		// Stays false until the movie is started, so a pause and resume before that point does not
		// load the scene.
		_waitingForVideo = false;
		StartCoroutine(PlayMovie(clipName));
	}
	private IEnumerator PlayMovie(string clipName)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		_waitingForVideo = true;
		Facade.PlayIntroMovie(clipName);
		// One frame after the movie call the next scene is loaded, unless OnApplicationPause has
		// already done so.
		yield return new WaitForEndOfFrame();
		LoadNextScene();
	}
	private void OnApplicationPause(bool pause)
	{
		if (_waitingForVideo && !pause)
		{
			LoadNextScene();
		}
	}
	private void LoadNextScene()
	{
		// Clearing the flag before the work means a second call does nothing.
		if (!_waitingForVideo)
		{
			return;
		}
		_waitingForVideo = false;
		if (variantsCollection != null)
		{
			variantsCollection.WarmUp();
		}
		Facade.OnApplicationStart();
		GC.Collect();
		UnityEngine.SceneManagement.SceneManager.LoadScene(nextScene);
	}
}
