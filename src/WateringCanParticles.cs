/*
 * Passes every particle collision reported by Unity on this object to the assigned watering can.
 */
using UnityEngine;

public class WateringCanParticles : MonoBehaviour
{
    public WateringCan can;

	void OnParticleCollision(GameObject obj)
	{
        can.OnWaterHit();
	}
}
