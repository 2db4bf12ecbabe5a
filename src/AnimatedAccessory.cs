/*
 * Accessory whose Animator is driven directly: it replays the current base-layer state at a chosen
 * normalized time, sets personality, fires happy reactions and crossfades to state hashes.
 */
using UnityEngine;

public class AnimatedAccessory : Accessory
{
	public Animator animator;

	private static int TRIGGER_HAPPY_ID = Animator.StringToHash("triggerHappy");
	private static int PERSONALITY_ID = Animator.StringToHash("personality");

	public void SetStateNormalizedTime(float time)
	{
		animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, time);
	}

	public void SetPersonality(PersonalityType personalityType)
	{
		animator.SetFloat(PERSONALITY_ID, personalityType.AnimatorValue());
	}

	public void AnimateHappyReaction()
	{
		animator.SetTrigger(TRIGGER_HAPPY_ID);
	}

	public virtual void AnimateID(int animID, bool voiceAnimation = false)
	{
		// An ID of 0 is ignored, so the current state keeps running.
		if(animID == 0) return;

		animator.CrossFade(animID, 0.1f, 0);
	}
}
