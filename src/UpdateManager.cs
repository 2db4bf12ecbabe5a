using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the update managed objects of the scene. It is made by the first Add of a scene. An added
/// object gets Setup, then LateSetup, on the next frame before its first FixedTick or Tick; Tick
/// and FixedTick then follow Unity's Update and FixedUpdate, and LateTick its LateUpdate.
/// </summary>
public class UpdateManager : MonoBehaviour
{
	private static UpdateManager _instance;

	private List<IUpdateManaged> _added = new List<IUpdateManaged>();
	private List<IUpdateManaged> _managed = new List<IUpdateManaged>();

	public static void Add(IUpdateManaged managed)
	{
		if (_instance == null)
		{
			_instance = new GameObject("UpdateManager").AddComponent<UpdateManager>();
		}
		_instance._added.Add(managed);
	}

	public static void Remove(IUpdateManaged managed)
	{
		// Objects destroyed with their scene may outlive the manager of that scene.
		if (_instance != null)
		{
			_instance._added.Remove(managed);
			_instance._managed.Remove(managed);
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		SetupAdded();
		foreach (IUpdateManaged managed in _managed.ToArray())
		{
			ITickable tickable = managed as ITickable;
			if (tickable != null && IsRunning(managed))
			{
				tickable.Tick();
			}
		}
	}

	/// <summary>
	/// Objects added by another's Setup (a controller's plant) set up in the same pass.
	/// </summary>
	private void SetupAdded()
	{
		while (_added.Count > 0)
		{
			List<IUpdateManaged> added = _added;
			_added = new List<IUpdateManaged>();
			for (int i = 0; i < added.Count; i++)
			{
				ISetuppable setuppable = added[i] as ISetuppable;
				if (setuppable != null)
				{
					setuppable.Setup();
				}
			}
			for (int i = 0; i < added.Count; i++)
			{
				ILateSetuppable lateSetuppable = added[i] as ILateSetuppable;
				if (lateSetuppable != null)
				{
					lateSetuppable.LateSetup();
				}
			}
			_managed.AddRange(added);
		}
	}

	private void LateUpdate()
	{
		foreach (IUpdateManaged managed in _managed.ToArray())
		{
			ILateTickable lateTickable = managed as ILateTickable;
			if (lateTickable != null && IsRunning(managed))
			{
				lateTickable.LateTick();
			}
		}
	}

	private void FixedUpdate()
	{
		// Objects added in the last frame set up before the physics step that touches them.
		SetupAdded();
		foreach (IUpdateManaged managed in _managed.ToArray())
		{
			IFixedTickable fixedTickable = managed as IFixedTickable;
			if (fixedTickable != null && IsRunning(managed))
			{
				fixedTickable.FixedTick();
			}
		}
	}

	/// <summary>
	/// A behaviour is ticked, as Unity updates it, only while it is alive, enabled and active; a
	/// removed object is not ticked again in the frame that removed it.
	/// </summary>
	private bool IsRunning(IUpdateManaged managed)
	{
		if (!_managed.Contains(managed))
		{
			return false;
		}
		Behaviour behaviour = managed as Behaviour;
		if ((object)behaviour == null)
		{
			return true;
		}
		return behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
	}
}
