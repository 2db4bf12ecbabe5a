/*
 * Runs the loading screen as a state machine in Update. It fades in, then waits for one of several
 * loader animations to leave its start state. It then loads the next build-index scene in the
 * background with activation held, plays the loader's end animation, fades out, and only then lets
 * the scene activate. Each frame checks the current state and moves forward at most one step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class LoaderController : MonoBehaviour
{
	private enum IntroStates
	{
		None,
		FadeIn,
		LoaderStart,
		LoadingScene,
		LoaderEnd,
		FadeOut,
		FinishLoadingScene
	}
	public Animator[] animators;
	private Animator _loaderAnimator;
	private FadeQuad _fadeQuad;
	private const string LOADER_ID = "loader";
	private int _startID;
	private AsyncOperation _loadingOperation;
	private IntroStates state;
	private string _nextScene = "Lab";
	public void Start()
	{
		_startID = Animator.StringToHash("IntroStart");
		_fadeQuad = FadeQuad.Instance;
		_fadeQuad.FadeInWhite(stopDrawAfterFade: true);
		state = IntroStates.FadeIn;
		SelectLoader();
		SceneController.previousLoadedScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
		SceneController.previousLoadedSceneName = "LoaderScene";
	}
	private void SelectLoader()
	{
		// Loaders are used in turn across runs. With 3 animators and a stored 4, index 1 is shown
		// and 2 is saved for next time. An empty array makes the modulo throw.
		int loaderIndex = PlayerPrefs.GetInt(LOADER_ID, 0) % animators.Length;
		_loaderAnimator = animators[loaderIndex];
		_loaderAnimator.GetComponent<SpriteRenderer>().enabled = true;
		loaderIndex = (loaderIndex + 1) % animators.Length;
		PlayerPrefs.SetInt(LOADER_ID, loaderIndex);
	}
	public void LoadNextLevel()
	{
		if (_loadingOperation == null)
		{
			// The null check stops repeated calls from starting a second load; FinishLoadingScene
			// needs this operation to exist already.
			_loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Application.loadedLevel + 1);
			_loadingOperation.allowSceneActivation = false;
		}
	}
	public void FinishLoadingScene()
	{
		_loadingOperation.allowSceneActivation = true;
	}
	public void Update()
	{
		switch (state)
		{
		case IntroStates.FadeIn:
			if (!_fadeQuad.IsFading)
			{
				_loaderAnimator.enabled = true;
				state = IntroStates.LoaderStart;
			}
			break;
		case IntroStates.LoaderStart:
		{
			AnimatorStateInfo currentAnimatorStateInfo = _loaderAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.shortNameHash != _startID)
			{
				LoadNextLevel();
				state = IntroStates.LoadingScene;
			}
			break;
		}
		case IntroStates.LoadingScene:
			// While activation is held, Unity stops the reported progress at 0.9, which marks the
			// load as ready.
			if (_loadingOperation != null && _loadingOperation.progress == 0.9f)
			{
				_loaderAnimator.SetTrigger("PlayEnd");
				state = IntroStates.LoaderEnd;
			}
			break;
		case IntroStates.LoaderEnd:
		{
			AnimatorStateInfo currentAnimatorStateInfo = _loaderAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.normalizedTime >= 1f)
			{
				_fadeQuad.FadeOutLoading(stopDrawAfterFade: false);
				state = IntroStates.FadeOut;
			}
			break;
		}
		case IntroStates.FadeOut:
			if (!_fadeQuad.IsFading)
			{
				FinishLoadingScene();
				state = IntroStates.FinishLoadingScene;
			}
			break;
		}
	}
}
