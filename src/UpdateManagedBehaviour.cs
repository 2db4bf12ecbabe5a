using UnityEngine;

/// <summary>
/// A behaviour driven by UpdateManager: Awake adds it, and a touch receiver to the touch system
/// too; when it is destroyed both let it go and Destroy is called.
/// </summary>
public abstract class UpdateManagedBehaviour : MonoBehaviour, IUpdateManaged
{
	protected virtual void Awake()
	{
		UpdateManager.Add(this);
		ITouchReceiver touchReceiver = this as ITouchReceiver;
		if (touchReceiver != null)
		{
			TouchSystem.AddTouchReceiver(touchReceiver);
		}
	}

	private void OnDestroy()
	{
		UpdateManager.Remove(this);
		ITouchReceiver touchReceiver = this as ITouchReceiver;
		if (touchReceiver != null)
		{
			TouchSystem.RemoveTouchReceiver(touchReceiver);
		}
		Destroy();
	}

	protected abstract void Destroy();
}
