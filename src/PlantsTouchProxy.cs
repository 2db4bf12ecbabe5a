/*
 * Routes a touch to one plant's locomotion and keeps a fixed camera follow on whichever plant is
 * touched. ShouldReceiveTouch picks the target and caches it. ReceiveTouch then hands the touch to
 * that cached target and clears it. Tick registers through UpdateManager in the constructor, and
 * Destroy removes both registrations.
 */
using System.Collections.Generic;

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
		// Camera retargeting happens only while a fixed follow is active.
		UnityEngine.Transform fixedCameraFollow = currentSceneController.labCameraController.GetFixedCameraFollow();
		if (fixedCameraFollow == null)
		{
			return;
		}
		CharacterPlant touchedPlant = null;
		for (int i = 0; i < this._plants.Count; i++)
		{
			CharacterPlant characterPlant = this._plants[i];
			if (characterPlant.HasTouch())
			{
				// If any touched plant is already being followed, nothing changes.
				if (characterPlant.transform == fixedCameraFollow)
				{
					return;
				}
				// With several touched plants, the last one in the list wins.
				touchedPlant = characterPlant;
			}
		}
		if (touchedPlant != null)
		{
			currentSceneController.labCameraController.SetFixedCameraFollow(touchedPlant.transform);
			currentSceneController.labCameraController.ForceFollow(0f);
		}
	}

	/// <summary>
	/// Has a side effect: it sets touch states on the chosen locomotion, so it is not a pure query.
	/// </summary>
	public TouchLocomotion LocomotorToReceiveTouch(STTouch touch)
	{
		TouchLocomotion touchedLocomotion = null;
		float bestScore = 100000f;
		for (int i = 0; i < this._plants.Count; i++)
		{
			CharacterPlant characterPlant = this._plants[i];
			TouchLocomotion touchLocomotion = characterPlant.locomotion as TouchLocomotion;
			if (touchLocomotion != null)
			{
				if (touchLocomotion.CanReceiveTouch())
				{
					float distance = touchLocomotion.TouchDistanceToCharacter(touch);
					// The first pass only counts touches that land on a character.
					if (distance < 0.0001f)
					{
						// The main plant takes the touch at once, whatever the others score.
						if (characterPlant.IsMainPlant())
						{
							touchedLocomotion = touchLocomotion;
							break;
						}
						// Subtracting z favours a larger z. Example: with distance 0 at z 2 and z
						// 5, the scores are -2 and -5, so the plant at z 5 wins.
						float score = distance - characterPlant.transform.position.z;
						if (score < bestScore)
						{
							bestScore = score;
							touchedLocomotion = touchLocomotion;
						}
					}
				}
			}
		}
		if (touchedLocomotion != null)
		{
			touchedLocomotion.SetTouchStates(true, false);
			return touchedLocomotion;
		}
		// The second pass runs only if no character was hit. The first plant that claims the touch
		// as floor control receives it.
		for (int j = 0; j < this._plants.Count; j++)
		{
			CharacterPlant characterPlant = this._plants[j];
			TouchLocomotion touchLocomotion = characterPlant.locomotion as TouchLocomotion;
			if (touchLocomotion != null)
			{
				if (touchLocomotion.CanReceiveTouch())
				{
					if (touchLocomotion.IsTouchFloorControl(touch))
					{
						touchLocomotion.SetTouchStates(false, true);
						return touchLocomotion;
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
		// Caches the pick for the next ReceiveTouch, which clears it again.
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
		this._nextLocomotorToReceiveTouch = null;
	}
    
}
