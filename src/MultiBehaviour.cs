using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A behaviour of which a scene may hold many; Instances lists the live ones.
/// </summary>
public class MultiBehaviour<T> : MonoBehaviour where T : MultiBehaviour<T>
{
	public static List<T> Instances = new List<T>();

	protected virtual void Awake()
	{
		Instances.Add((T)this);
	}

	protected virtual void OnDestroy()
	{
		Instances.Remove((T)this);
	}
}
