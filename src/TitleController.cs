/*
 * Runs the title screen as a timed state machine driven by Tick. It fades in and reveals the intro
 * plane, shows the play button, and waits for a release over it. It then hides the UI, fades out
 * and loads the loader scene. _timeInState resets on every state change. The music loop is kept
 * playing on each tick while both music flags are set.
 */
using MelreDor;
using UnityEngine;
using UnityEngine.SceneManagement;
public class TitleController : UpdateManagedBehaviour, ITickable, ITouchReceiver, IUpdateManaged
{
	private enum State
	{
		FadingIn,
		Idle,
		HidingGUI,
		FadingOut,
		LoadingScene
	}
	public UiAnimationCurveButton playButton;
	public SALoop mainAudioLoop;
	public SAEffect leafFadeAudio;
	public Animator introPlane;
	private Camera _mainCamera;
	public SoundOverScenes playButtonSound;
	private State _state;
	private float _timeInState;
	private SASource _mainLoopSource;
	private bool _isPlayingMusic;
	private string _nextScene = "LoaderScene";
	private bool _isMusicEnabled = true;
	protected override void Awake()
	{
		base.Awake();
		_mainCamera = Camera.main;
		FadeQuad.Instance.FadeInColor(Color.white, stopDrawAfterFade: true);
		introPlane.transform.localScale *= 0.1f;
		CharacterPlant.sayHelloOnSceneLoad = true;
		_state = State.FadingIn;
		// Reads the music setting at start, the same way a resume does.
		OnApplicationPause(paused: false);
	}
	private void OnCameraIntroFinished()
	{
	}
	public void Tick()
	{
		// Comparing the previous and current times makes each timed event fire on exactly one
		// tick. With ticks at 0.08 s and 0.12 s, the 0.1 s step runs once.
		float previousTimeInState = _timeInState;
		_timeInState += Time.deltaTime;
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
		switch (_state)
		{
		case State.FadingIn:
			if (previousTimeInState < 0.1f && _timeInState >= 0.1f)
			{
				introPlane.enabled = true;
				SingleBehaviour<SimplyAudio>.Instance.PlayEffect(leafFadeAudio, 1f, -1f);
				introPlane.transform.localScale = Vector3.one;
			}
			if (_timeInState >= 0.3f)
			{
				_isPlayingMusic = true;
			}
			// Both the screen fade and the camera intro must be finished before the button
			// appears.
			if (!FadeQuad.Instance.IsFading && SingleBehaviour<TitleCamera>.Instance.IsIntroDone)
			{
				ShowGUI();
				SwitchToState(State.Idle);
			}
			break;
		case State.Idle:
			IdleTick();
			if (previousTimeInState < 1f && _timeInState >= 1f)
			{
				ShowCrossPromo();
			}
			// The logo bump is skipped when music is disabled.
			if (previousTimeInState < 2.2f && _timeInState >= 2.2f && _isMusicEnabled)
			{
				SingleBehaviour<Logo>.Instance.Bump();
			}
			break;
		case State.HidingGUI:
			if (_timeInState > 0.5f)
			{
				FadeQuad.Instance.FadeOutLoading(3.2f, stopDrawAfterFade: false);
				SwitchToState(State.FadingOut);
				HideCrossPromo();
			}
			break;
		case State.FadingOut:
			if (!FadeQuad.Instance.IsFading)
			{
				_LoadNextScene();
				SwitchToState(State.LoadingScene);
			}
			break;
		}
		// The previous source is passed back to PlayLoop on each tick. Once _isPlayingMusic is
		// cleared, PlayLoop is no longer called.
		if (_isPlayingMusic && _isMusicEnabled)
		{
			_mainLoopSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(mainAudioLoop, _mainLoopSource);
		}
	}
	public void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			_isMusicEnabled = GameManager.IsMusicEnabled();
		}
	}
	private void IdleTick()
	{
		// playButton.touch is set by ReceiveTouch, which ShouldReceiveTouch only allows in Idle
		// and over the button.
		if (playButton.touch != null)
		{
			bool isOverButton = playButton.InterestedInTouch(playButton.touch, checkIfReceiveingTouch: false, _mainCamera);
			if (playButton.touch.State == STTouchState.Release)
			{
				if (isOverButton)
				{
					MultiBehaviour<TitleEyeController>.Instances.ForEach(delegate(TitleEyeController e)
					{
						e.Surprise();
					});
					playButton.Release(false);
					SwitchToState(State.HidingGUI);
					_isPlayingMusic = false;
					playButtonSound.Play();
					SingleBehaviour<Logo>.Instance.Bump();
				}
				else
				{
					playButton.ReleaseOutside(true);
				}
				// The touch is given up on every release, whether or not it ended over the button.
				playButton.ReleaseTouch();
			}
			else
			{
				// While the touch is held, the button tracks whether the finger is still over it.
				playButton.UpdateOnButton(isOverButton);
			}
		}
	}
	private void SwitchToState(State state)
	{
		_state = state;
		_timeInState = 0f;
	}
	private void _LoadNextScene()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(_nextScene);
	}
	private void ShowGUI()
	{
		playButton.Appear();
	}
	private void ShowCrossPromo()
	{
		Facade.ShowGUI(shouldAnimate: true, shouldNavigateToFullscreen: false);
	}
	private void HideCrossPromo()
	{
		Facade.HideGUI(true);
	}
	public int GetTouchPriority()
	{
		return 6;
	}
	public bool ShouldReceiveTouch(STTouch touch)
	{
		if (_state == State.Idle && playButton.InterestedInTouch(touch, checkIfReceiveingTouch: true, _mainCamera))
		{
			return true;
		}
		return false;
	}
	public void ReceiveTouch(STTouch touch)
	{
		playButton.TakeTouch(touch);
		playButton.Press(false);
	}
	protected override void Destroy()
	{
		SceneController.previousLoadedScene = SceneManager.GetActiveScene().buildIndex;
	}
}
