using UnityEngine;

/// <summary>
/// The game's core, made on first use and kept across scene loads.
/// </summary>
public partial class GameManager : MonoBehaviour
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
		SetupPlants();
	}

	/// <summary>
	/// The hubs and the plant manager, in GameManagerPlants.cs, which is out of the build until
	/// the plant's files enter it.
	/// </summary>
	partial void SetupPlants();
}
