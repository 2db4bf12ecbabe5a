/*
 * Places a trigger box under a plant's mouth and counts nutrient pieces that fall into it as
 * eaten. Initialize registers the receiver with the plant's nutrition controller and sets the box
 * width from the plant. LateTick keeps the box under its parent, stretched down to the floor, and
 * destroys this object once the parent is gone. On each nutrient, it plays mouth animations,
 * reports the nutrient type and plays a throttled eating voice.
 */
using UnityEngine;

public class MouthReceiver : UpdateManagedBehaviour, ILateTickable
{
	private const float Z_POSITION = 4.5f;
	private const float FLOOR_POSITION = -2f;
	
	private MouthAccessory _mouth;
	private CharacterPlant _plant;
	private bool _locked;
	private Transform _transform;
	private Transform _parent;
	private SASource _eatingSource;
	private float _lastSoundTime;
	private BoxCollider _collider;
	
	public void Initialize(MouthAccessory mouth, CharacterPlant plant, Transform parent)
	{
		_mouth = mouth;	
		_plant = plant;
		_transform = transform;
		_parent = parent;
		_plant.GetCharacterSceneController<CharacterNutritionController>().RegisterMouthReceiver(this);
		_collider = GetComponent<BoxCollider>();
		
		// The box is 90% of the plant's width; its height is replaced each LateTick.
		Vector3 size = new Vector3(_plant.collider.bounds.size.x*0.9f, 10, 10);
		_collider.size = size;
	}

	protected override void Destroy() {
		
	}

	public void LateTick()
	{
		if(!_parent)
		{
			// Destroying this object once its parent is gone prevents the box from lingering after
			// the plant is removed.
			Object.Destroy(gameObject);
			return;
		}
		
		var pos = _parent.position;
		pos.z = Z_POSITION;
		
		var bounds = _collider.size;
		// The height spans from the parent down to y -2 plus 0.5. With the parent at y 3, the
		// height is 5.5 and the position drops by 1.75, to y 1.25.
		bounds.y = _parent.position.y - FLOOR_POSITION + 0.5f;
		pos.y -= (bounds.y*0.5f - 1f);
		
		_transform.position = pos;
		_collider.size = bounds;
	}

	private void OnTriggerEnter(Collider col)
	{
		var nutrientPiece = col.GetComponent<NutrientPiece>();
		if(!nutrientPiece) return;
		// A locked receiver leaves the piece untouched, and it is not reported as eaten.
		if(_locked) return;
		
		nutrientPiece.WasEaten();
		
		// Particles and animations need a mouth accessory, but the nutrient is still reported
		// without one.
		if(_mouth)
		{
			ParticleSystemHub particleSystemHub = GameManager.Instance.currentSceneController.particleSystemHub;
			if (particleSystemHub != null)
			{
				particleSystemHub.SetNutritionParticleColors(nutrientPiece.particleColors);
			}

			_mouth.AnimateFed();
			_mouth.AnimateChewing(true);
		}
		
		_plant.GetCharacterSceneController<CharacterNutritionController>().AteNutrient(nutrientPiece.type);
		
		const float MIN_TIME_BETWEEN_SOUNDS = 0.3f;
		
		// The eating voice replays no more often than every 0.3 s, so a burst of pieces gives one
		// sound.
		if(_lastSoundTime < Time.time - MIN_TIME_BETWEEN_SOUNDS)
		{
			_eatingSource = _plant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.eating);
			_lastSoundTime = Time.time;
		}
	}
	
	public void AnimateTaste()
	{
		if(_mouth) _mouth.AnimateTaste();
	}
	
	public void StopChewing()
	{
		if(_mouth) _mouth.AnimateChewing(false);
	}
	
	public void SetLock(bool on)
	{
		_locked = on;
	}
}
