using UnityEngine;

/// <summary>
/// An update managed behaviour of which a scene holds one, reached through Instance.
/// </summary>
public abstract class SingleUpdateManagedBehaviour<T> : UpdateManagedBehaviour where T : SingleUpdateManagedBehaviour<T>
{
	public static T Instance;

	protected override void Awake()
	{
		Instance = (T)this;
		base.Awake();
	}

	protected override void Destroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
