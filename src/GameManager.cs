using UnityEngine;

/// <summary>
/// The game's core, made on first use and kept across scene loads.
/// </summary>
public class GameManager : MonoBehaviour
{
	private static GameManager _instance;

	public static GameManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("GameManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<GameManager>();
			}
			return _instance;
		}
	}

	public ApplicationDataManager applicationDataManager;

	public PlantManager plantManager;

	public VoiceToMouthAnimationBlueprint voiceToMouthAnimationBlueprint;

	public PlantHub plantHub;

	public AccessoryHub accessoryHub;

	public SceneController currentSceneController;

	/// <summary>
	/// The music setting registered by the intro; on when it was never set.
	/// </summary>
	public static bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt("music_enabled", 1) != 0;
	}

	private void Awake()
	{
		voiceToMouthAnimationBlueprint = Resources.Load<VoiceToMouthAnimationBlueprint>(VoiceToMouthAnimationBlueprint.RESOURCE_PATH);
		applicationDataManager = new ApplicationDataManager();
		plantManager = new PlantManager();
		plantHub = Resources.Load<PlantHub>(PlantHub.RESOURCE_PATH);
		accessoryHub = Resources.Load<AccessoryHub>(AccessoryHub.RESOURCE_PATH);
	}

	/// <summary>
	/// Null when the current scene's controller is not a T.
	/// </summary>
	public T GetCurrentSceneController<T>() where T : SceneController
	{
		return currentSceneController as T;
	}
}
