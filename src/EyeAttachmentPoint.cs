/*
 * Eye slot that steers its eye accessory toward the character's look-at target, or otherwise
 * toward its walking direction, on each late tick.
 */
using UnityEngine;

public class EyeAttachmentPoint : AttachmentPoint
{
	public EyeAccessory eyeAccessory;

	private Vector3 _walkBasedLookAtPos;
	private float _idlingTime = 666f;

	public override void LateTick()
	{
		if(character == null) return;

		if(eyeAccessory != null)
		{
			Vector3? lookAt = character.lookAt.GetLookAtPosition();
			if(lookAt != null)
			{
				_walkBasedLookAtPos = lookAt.Value;
				eyeAccessory.UpdateLookAtPosition(lookAt != null, lookAt == null ? Vector3.zero : lookAt.Value);
			}
			else
			{
				Vector3 walkBasedLookAtPos = transform.position + character.GetMovementForward() * 2f + Vector3.ClampMagnitude(character.velocity, 2f);
				_walkBasedLookAtPos = Vector3.Slerp(_walkBasedLookAtPos, walkBasedLookAtPos, Time.deltaTime * 70f);
				// The eyes follow the walk target while the character moves and for three seconds
				// after it stops. The starting idle time is already past that limit, so nothing is
				// tracked before the first movement.
				eyeAccessory.UpdateLookAtPosition(_idlingTime < 3f, _walkBasedLookAtPos);
				if(character.speed == 0)
				{
					_idlingTime += Time.deltaTime;
				}
				else
				{
					_idlingTime = 0f;
				}
			}
		}
	}

	public override void OnAttach()
	{
		eyeAccessory = _accessory as EyeAccessory;
		eyeAccessory.Setup();
	}
}
