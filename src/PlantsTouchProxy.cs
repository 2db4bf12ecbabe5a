using System.Collections.Generic;

/// <summary>
/// Routes one touch to a single plant's locomotion, chosen during ShouldReceiveTouch and used by
/// the following ReceiveTouch call.
/// </summary>
public class PlantsTouchProxy : ITouchReceiver, ITickable, IUpdateManaged
{
	public List<CharacterPlant> _plants;
	
	private TouchLocomotion _nextLocomotorToReceiveTouch;

	public PlantsTouchProxy(List<CharacterPlant> plants)
	{
		this._plants = plants;
		TouchSystem.AddTouchReceiver(this);
		UpdateManager.Add(this);
	}

	public void Destroy()
	{
		UpdateManager.Remove(this);
		TouchSystem.RemoveTouchReceiver(this);
	}

	public void Tick()
	{
		this.UpdateCameraFollow();
	}

	public void UpdateCameraFollow()
	{
		LabController currentSceneController = GameManager.Instance.GetCurrentSceneController<LabController>();
		if (currentSceneController == null)
		{
			return;
		}
		UnityEngine.Transform fixedCameraFollow = currentSceneController.labCameraController.GetFixedCameraFollow();
		if (fixedCameraFollow == null)
		{
			return;
		}
		CharacterPlant characterPlant = null;
		for (int i = 0; i < this._plants.Count; i++)
		{
			CharacterPlant characterPlant2 = this._plants[i];
			if (characterPlant2.HasTouch())
			{
				// If the camera already follows a touched plant, keep it, so the view never jumps
				// between plants while any followed plant is held.
				if (characterPlant2.transform == fixedCameraFollow)
				{
					return;
				}
				// With several touched plants, the last one in list order wins.
				characterPlant = characterPlant2;
			}
		}
		if (characterPlant != null)
		{
			currentSceneController.labCameraController.SetFixedCameraFollow(characterPlant.transform);
			currentSceneController.labCameraController.ForceFollow(0f);
		}
	}

	public TouchLocomotion LocomotorToReceiveTouch(STTouch touch)
	{
		TouchLocomotion touchLocomotion = null;
		// Sentinel larger than any expected distance-minus-depth score.
		float num = 100000f;
		for (int i = 0; i < this._plants.Count; i++)
		{
			CharacterPlant characterPlant = this._plants[i];
			TouchLocomotion touchLocomotion2 = characterPlant.locomotion as TouchLocomotion;
			if (touchLocomotion2 != null)
			{
				if (touchLocomotion2.CanReceiveTouch())
				{
					float num2 = touchLocomotion2.TouchDistanceToCharacter(touch);
					// Below this threshold the touch counts as on the plant itself.
					if (num2 < 0.0001f)
					{
						// The main plant takes the touch over any other plant under the finger.
						if (characterPlant.IsMainPlant())
						{
							touchLocomotion = touchLocomotion2;
							break;
						}
						// Among other hit plants, lower score wins; subtracting z favours plants
						// further along z at equal distance.
						float num3 = num2 - characterPlant.transform.position.z;
						if (num3 < num)
						{
							num = num3;
							touchLocomotion = touchLocomotion2;
						}
					}
				}
			}
		}
		if (touchLocomotion != null)
		{
			touchLocomotion.SetTouchStates(true, false);
			return touchLocomotion;
		}
		// Floor control is only tried when no plant body was hit.
		for (int j = 0; j < this._plants.Count; j++)
		{
			CharacterPlant characterPlant2 = this._plants[j];
			TouchLocomotion touchLocomotion3 = characterPlant2.locomotion as TouchLocomotion;
			if (touchLocomotion3 != null)
			{
				if (touchLocomotion3.CanReceiveTouch())
				{
					if (touchLocomotion3.IsTouchFloorControl(touch))
					{
						touchLocomotion3.SetTouchStates(false, true);
						return touchLocomotion3;
					}
				}
			}
		}
		return null;
	}

	public int GetTouchPriority()
	{
		return 3;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		// Caches the pick so ReceiveTouch delivers to the same locomotion that was checked here.
		this._nextLocomotorToReceiveTouch = this.LocomotorToReceiveTouch(touch);
		return !(this._nextLocomotorToReceiveTouch == null);
	}

	public void ReceiveTouch(STTouch touch)
	{
		if (this._nextLocomotorToReceiveTouch == null)
		{
			UnityEngine.Debug.LogError("Not expected to get touch, but will try anyway!");
			this._nextLocomotorToReceiveTouch = this.LocomotorToReceiveTouch(touch);
		}
		this._nextLocomotorToReceiveTouch.ReceiveTouch(touch);
		// Cleared so a later ReceiveTouch without a fresh check goes through the fallback path.
		this._nextLocomotorToReceiveTouch = null;
	}
    
}
