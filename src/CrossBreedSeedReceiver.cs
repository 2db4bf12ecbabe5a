/*
 * Sends each seed that reaches it, by trigger or by the seed's own raycast, to the controller's
 * plant change and starts its hop toward targetPositionForSeed.
 */
using UnityEngine;

public class CrossBreedSeedReceiver : MonoBehaviour
{
	public Transform targetPositionForSeed;

	public BoxCollider receiverCollider;

	public void OnTriggerEnter(Collider col)
	{
		CrossBreedSeed seed = col.GetComponent<CrossBreedSeed>();
		if (!seed)
		{
			return;
		}
		OnSeedImpacted(seed);
	}

	public void OnSeedImpacted(CrossBreedSeed seed)
	{
		GameManager.Instance.GetCurrentSceneController<CrossBreedController>().ChangeCrossBreedPlant(seed.plantType);
		seed.SetTargetPosition(targetPositionForSeed.position);
	}
}
