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

	/// <summary>
	/// The music setting registered by the intro; on when it was never set.
	/// </summary>
	public static bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt("music_enabled", 1) != 0;
	}
}
