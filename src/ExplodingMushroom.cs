/*
 * A pooled table toy that launches a plant upward when a footstep lands near it. The owning
 * manager calls Setup once to cache the transform that CheckForTrigger and ExplosionBoost both
 * read, then tests footsteps with CheckForTrigger and calls ExplosionBoost on a hit. The boost
 * picks voice, lift, gravity-free time and sound from the size, and the retain count reports 1
 * while the object is active and 0 otherwise.
 */
using System;
using UnityEngine;

public class ExplodingMushroom : UpdateManagedBehaviour, ITickable, IReusable
{
	/// <summary>
	/// Compared against a squared distance, so the trigger radius is 1 unit.
	/// </summary>
	private const float SQR_TRIGGER_DISTANCE = 1f;
	
	public enum Size
	{
		Small,
		Medium,
		Large,
	}
	
	public Size size;
	public ToyAnimator toyAnimator;
	
	private Transform _transform;
	
	
	public void Setup()
	{
		_transform = transform;
	}


	public void Tick()
	{
	}
	
	
	public void Appear()
	{
		if (toyAnimator != null)
		{
			toyAnimator.PlayAppearAnimation();
		}
	}


	public bool CheckForTrigger(Vector3 position)
	{
		return (position - _transform.position).sqrMagnitude < SQR_TRIGGER_DISTANCE;
	}


	public void ExplosionBoost(CharacterPlant plant)
	{
		// Works on a local copy, so the Warm nurture bump for the main plant (Small to Medium,
		// Medium to Large, Large unchanged) never alters the mushroom's own size field.
		Size size = this.size;
		
		if (plant.IsMainPlant() && NurtureEffects.SavedType == NurtureEffectType.Warm)
		{
			if (size == Size.Small)
			{
				size = Size.Medium;
			}
			else if (size == Size.Medium)
			{
				size = Size.Large;
			}
		}
		
		SAEffect sound;
		Vector3 velocity = plant.velocity * 2.0f;
		float ignoreGravityTimer = 0;
		
		switch (size)
		{
			case Size.Small:
				plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.jumpGrunt);
				velocity.y += 20;
				ignoreGravityTimer = 0.1f;
				sound = AudioHub.lab.labMushroomExplodes_01;
				break;

			case Size.Medium:
				plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.hurtGrunt);
				velocity.y += 30;
				ignoreGravityTimer = 0.2f;
				sound = AudioHub.lab.labMushroomExplodes_02;
				break;

			case Size.Large:
				
				plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.surprised);
				velocity.y += 70;
				ignoreGravityTimer = 0.4f;
				sound = AudioHub.lab.labMushroomExplodes_03;
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
		
		AudioManager.PlayEffect(sound, _transform.position);
		// Particle strength uses the unbumped field through InverseLerp over 0..3: Small gives 0,
		// Medium 1/3 and Large 2/3.
		GameManager.Instance.currentSceneController.particleSystemHub.mushroomExplostionParticles.Play(_transform.position, Quaternion.identity, Mathf.InverseLerp(0, 3, (int) this.size));
		plant.ForceJumpState(false);
		plant.velocity = velocity;
		plant.ignoreGravityTimer = ignoreGravityTimer;
		plant.smoothVelocity = velocity;
		plant.jumpState.jumpForce = Vector3.up * 30;

		if (size == Size.Large)
		{
			plant.SmashJumpYiey();
		}
	}


	protected override void Destroy()
	{
	}

	public void PrepareForRecycle(){}
	public void Unretain() { }
	public void Retain(){}

	public int GetRetainCount()
	{
		return gameObject.activeSelf ? 1 : 0;
	}
}
