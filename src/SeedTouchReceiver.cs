/*
 * Makes the seed clickable: a touch counts only if its ray hits this object's collider within 1000
 * units, and it then calls EvolutionManager.SeedWasClicked.
 */
using UnityEngine;

public class SeedTouchReceiver : UpdateManagedBehaviour, ITouchReceiver, ISetuppable
{
	Collider _collider;

	public void Setup()
	{
		_collider = GetComponent<Collider>();
	}

	protected override void Destroy() { }

	public bool ShouldReceiveTouch(STTouch touch)
	{
		RaycastHit hit;
		return _collider.Raycast(touch.ToRay(), out hit, 1000f);
	}

	public void ReceiveTouch(STTouch touch)
	{
		EvolutionManager.Instance.SeedWasClicked();
	}

	public int GetTouchPriority()
	{
		return 4;
	}
}
