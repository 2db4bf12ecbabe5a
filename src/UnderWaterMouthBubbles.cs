/*
 * Emits bubbles from each mouth accessory on the current plant while that mouth sits below the
 * tank's water level. The strength ramps up the longer the mouth stays under. The tank, particles
 * and mouth list are captured once in the constructor, which expects the current scene controller
 * to be a WaterTankController, so mouths added later are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;
public class UnderWaterMouthBubbles
{
	private CharacterPlant _plant;

	private WaterTank _waterTank;

	private StrengthBasedParticleSystem _bubbleParticles;

	private List<MouthAccessory> mouthes;

	private float[] _underWaterTimes;

	private const float TIME_TO_MAX_BUBBLES = 42f;

	public UnderWaterMouthBubbles()
	{
		WaterTankController waterTankController = GameManager.Instance.currentSceneController as WaterTankController;
		_waterTank = waterTankController.waterTank;
		_bubbleParticles = waterTankController.waterTankParticlesHub.mouthBubbleParticles;
		_plant = waterTankController.currentPlant;
		mouthes = _plant.attachmentPoints.GetAccessories<MouthAccessory>();
		_underWaterTimes = new float[mouthes.Count];
	}

	public void Tick()
	{
		Vector3 waterLevelPosition = _waterTank.waterLevelPosition;
		for (int i = 0; i < mouthes.Count; i++)
		{
			MouthAccessory mouthAccessory = mouthes[i];
			Vector3 position = mouthAccessory.transform.position;
			if (position.y < waterLevelPosition.y)
			{
				// Each mouth keeps its own timer, reset while that mouth is above water.
				_underWaterTimes[i] = Mathf.MoveTowards(_underWaterTimes[i], 1f, Time.deltaTime / TIME_TO_MAX_BUBBLES);
				// Strength rises from 0 to 1 over 42 seconds under water, and particles spawn one
				// unit forward of the mouth.
				_bubbleParticles.Emit(position + Vector3.forward, Quaternion.identity, _underWaterTimes[i]);
			}
			else
			{
				_underWaterTimes[i] = 0f;
			}
		}
	}
}
