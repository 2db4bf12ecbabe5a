/*
 * Forwards WasOpened to EvolutionManager.SeedWasOpened, which starts the plant scale-up.
 */
using UnityEngine;

public class SeedEventReceiver : MonoBehaviour
{
	public void WasOpened()
	{
		EvolutionManager.Instance.SeedWasOpened();
	}
}
