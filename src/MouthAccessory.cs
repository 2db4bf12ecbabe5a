/*
 * Animated mouth that handles feeding, chewing and puking. It sets Animator triggers and a chewing
 * flag, and borrows the scene's shared chewing and puke particle systems by parenting them to
 * itself. AnimateID filters requests so that voice lip-sync, chewing and a tasty reaction are not
 * interrupted. Destroy hands any borrowed particles back to their hub before the base teardown.
 */
using UnityEngine;
using System.Collections;

public class MouthAccessory : AnimatedAccessory
{
	public Renderer mouthRenderer;

	private static int BEING_FED_ID = Animator.StringToHash("fed");
	private static int CHEWING_ID = Animator.StringToHash("chewing");
	private static int CHEW_OPEN_STATE_ID = Animator.StringToHash("MouthChewOpen");
	private static int CHEW_CLOSED_STATE_ID = Animator.StringToHash("MouthChewClosed");
	private static int CHEWING_FINISHED_ID = Animator.StringToHash("chewingFinished");

	public void AnimateFed()
	{
		// Feeding is not triggered again while the mouth already sits in the open chewing state.
		if(animator.GetCurrentAnimatorStateInfo(0).shortNameHash != CHEW_OPEN_STATE_ID)
		{
			animator.SetTrigger(BEING_FED_ID);
		}
	}

	public void AnimateTaste()
	{
		if(animator.GetCurrentAnimatorStateInfo(0).shortNameHash == CHEW_OPEN_STATE_ID)
		{
			animator.SetTrigger(CHEWING_FINISHED_ID);
		}
	}

	public void AnimateChewing(bool on)
	{
		animator.SetBool(CHEWING_ID, on);
		ParticleSystemHub particleSystemHub = GameManager.Instance.currentSceneController.particleSystemHub;
		if(particleSystemHub != null)
		{
			if(on)
			{
				particleSystemHub.chewingParticles.transform.parent = transform;
			}
			else
			{
				particleSystemHub.chewingParticles.transform.parent = particleSystemHub.transform;
			}
			// The emitter is placed half a unit in front of the mouth and loops only while chewing
			// is on.
			particleSystemHub.chewingParticles.Loop(transform.position + transform.forward * 0.5f, transform.rotation, on);
		}
	}

	public override void AnimateID(int animID, bool voiceAnimation = false)
	{
		// While the character voice is animating the mouth, only voice-driven requests get
		// through.
		if(_attachmentPoint.character.characterVoice.IsAnimatingMouth() && !voiceAnimation) return;

		// A neutral loop request is ignored mid-chew, so the open and closed chew states keep
		// cycling.
		if(animID == MouthAnimations.mouthNeutralLoopAnimID && animator.GetBool(CHEWING_ID))
		{
			var info = animator.GetCurrentAnimatorStateInfo(0);
			if(info.shortNameHash == CHEW_CLOSED_STATE_ID || info.shortNameHash == CHEW_OPEN_STATE_ID) return;
		}

		if(animID == MouthAnimations.mouthReactHappyAnimID || animID == MouthAnimations.mouthNeutralLoopAnimID)
		{
			int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			// Happy or neutral requests do not cut off a tasty reaction that is playing.
			if(hash == MouthAnimations.mouthReactTastyAnimID) return;
		}

		base.AnimateID(animID);
	}

	public void PukeEvent()
	{
		ParticleSystemHub particleSystemHub = GameManager.Instance.currentSceneController.particleSystemHub;
		if(particleSystemHub != null)
		{
			StartCoroutine(EndOfFrame(particleSystemHub));
		}
	}

	public IEnumerator EndOfFrame(ParticleSystemHub particles)
	{
		// Waits until the end of the frame, then plays only if the mouth's transform is still
		// valid.
		yield return Utils.waitForEndOfFrame;
		if(transform != null)
		{
			particles.pukeParticles.transform.parent = transform;
			particles.pukeParticles.PlayOnce(transform.position + transform.forward * 0.5f, transform.rotation);
		}
	}

	public override void SetMaterials(Material mouthMaterial, Material ignoredMaterial)
	{
		if(mouthRenderer != null)
		{
			mouthRenderer.material = mouthMaterial;
		}
	}

	protected override void Destroy()
	{
		if(GameManager.Instance != null && GameManager.Instance.currentSceneController != null && GameManager.Instance.currentSceneController.particleSystemHub != null)
		{
			ParticleSystemHub particles = GameManager.Instance.currentSceneController.particleSystemHub;
			// Particles are reparented only if they exist and are still parented to this mouth, so
			// systems moved elsewhere are left alone.
			if(particles.pukeParticles.HasBeenInstantiated() && particles.pukeParticles.transform.parent == transform)
			{
				particles.pukeParticles.transform.parent = particles.transform;
			}
			if(particles.chewingParticles.HasBeenInstantiated() && particles.chewingParticles.transform.parent == transform)
			{
				particles.chewingParticles.transform.parent = particles.transform;
			}
		}
		base.Destroy();
	}
}
