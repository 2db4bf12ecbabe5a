using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base of the scene controllers. It is the game's current scene controller from its Awake, holds
/// what the scene's parts share and the current plant, and loads the next scene loadSceneDelay
/// seconds after LoadScene; the subclass's Tick calls LoadDelayedScene once ShouldLoadDelayedScene.
/// </summary>
public abstract class SceneController : UpdateManagedBehaviour, ISetuppable
{
	public static int previousLoadedScene = -1;
	public static string previousLoadedSceneName;

	[Header("References")]
	public SceneAudioHub audioHub;
	public ParticleSystemHub particleSystemHub;
	public GUIController guiController;
	public ChartOpener chartOpener;
	public Camera guiCamera;
	public Transform currentCharacterAttachPoint;
	public AudioSource ambientSource;

	public float loadSceneDelay = 1f;

	[System.NonSerialized]
	public CharacterPlant currentPlant;

	protected float _loadSceneStartTime;

	private string _sceneToLoad;
	private bool _isPreparingSceneLoad;
	private float _ambientVolume = 1f;

	protected override void Awake()
	{
		GameManager.Instance.currentSceneController = this;
		base.Awake();
	}

	public virtual void Setup()
	{
		AudioHub.SetRefs();
		if (ambientSource != null)
		{
			_ambientVolume = ambientSource.volume;
		}
		SetCurrentPlant(GameManager.Instance.applicationDataManager.GetCurrentPlantId());
	}

	protected override void Destroy()
	{
		if (GameManager.Instance.currentSceneController == this)
		{
			AudioHub.UnsetRefs();
			GameManager.Instance.currentSceneController = null;
		}
	}

	/// <summary>
	/// Makes plantId the current plant and keeps the choice in the saved progress.
	/// </summary>
	public void ChangeCurrentPlant(int plantId)
	{
		GameManager.Instance.applicationDataManager.SetCurrentPlantId(plantId);
		GameManager.Instance.applicationDataManager.SaveData();
		SetCurrentPlant(plantId);
	}

	/// <summary>
	/// Subclasses place the plant; the scene's parts read it once their setup runs.
	/// </summary>
	protected virtual void SetCurrentPlant(int plantId)
	{
	}

	/// <summary>
	/// True once the current plant has run its setup, which gives it its collider.
	/// </summary>
	public bool IsCharacterSetup()
	{
		return currentPlant != null && currentPlant.collider != null;
	}

	/// <summary>
	/// Leaves for sceneToLoad: the GUI goes, the screen fades out and the scene loads after the
	/// delay.
	/// </summary>
	public virtual void TransitionTo(string sceneToLoad)
	{
		if (IsLoadingScene())
		{
			return;
		}
		PrepareSceneLoad();
		guiController.DisappearGUI();
		loadSceneDelay = Mathf.Max(loadSceneDelay, FadeQuad.Instance.FadeOutLoading());
		OnFadeOutStart();
		LoadScene(sceneToLoad);
	}

	/// <summary>
	/// Goes back to the scene that led here, the lab when none did.
	/// </summary>
	public virtual void TransitionBack()
	{
		TransitionTo(previousLoadedSceneName != null ? previousLoadedSceneName : "Lab");
	}

	protected virtual void OnFadeOutStart()
	{
	}

	/// <summary>
	/// Loads sceneToLoad after the delay; once a load is coming, later calls (the chart opener
	/// asks on every physics step) leave it be.
	/// </summary>
	public virtual void LoadScene(string sceneToLoad)
	{
		if (IsLoadingScene())
		{
			return;
		}
		PrepareSceneLoad();
		_sceneToLoad = sceneToLoad;
		_loadSceneStartTime = Time.time;
		GameManager.Instance.applicationDataManager.SaveData();
	}

	/// <summary>
	/// Marks a load as coming, so that the parts that could start another one hold back.
	/// </summary>
	public void PrepareSceneLoad()
	{
		_isPreparingSceneLoad = true;
	}

	public bool IsPreparingSceneLoad()
	{
		return _isPreparingSceneLoad;
	}

	public bool IsLoadingScene()
	{
		return _sceneToLoad != null;
	}

	protected bool ShouldLoadDelayedScene()
	{
		return Time.time - _loadSceneStartTime >= loadSceneDelay;
	}

	protected void LoadDelayedScene()
	{
		previousLoadedScene = SceneManager.GetActiveScene().buildIndex;
		previousLoadedSceneName = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(_sceneToLoad);
	}

	/// <summary>
	/// 1 while the scene is in view, down to 0 as the screen fades out.
	/// </summary>
	public float GetFadingSoundLevel()
	{
		return 1f - FadeQuad.Instance.GetFadeValue();
	}

	public void SetAmbientVolume(float volume)
	{
		if (ambientSource != null)
		{
			ambientSource.volume = Mathf.Clamp01(volume) * _ambientVolume;
		}
	}
}
