using UnityEngine;

/// <summary>
/// A behaviour of which a scene holds one. Instance finds it in the scene, and makes it on an object
/// of its own when the scene has none.
/// </summary>
public class SingleBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// The instance when there is one; null rather than a new one.
	/// </summary>
	protected static T ExistingInstance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			return _instance;
		}
	}
}
