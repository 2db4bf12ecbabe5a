/*
 * Drives a halo animation: Show activates it and queues idle, Hide cross-fades to end, and Disable
 * deactivates it.
 */
using UnityEngine;

[System.Serializable]
public class PottedPlantHalo {
	public Animation animation;
	public ParticleSystem particles;
	public Renderer haloRenderer;
	PottedPlantManager _pottedPlantManager;
	
	public void Show() {
		animation.gameObject.SetActive(true);
		animation.PlayQueued("idle");
	}

	public void Hide() {
		animation.CrossFade("end");
	}
	
	public void Disable() {
		animation.gameObject.SetActive(false);
	}
}
