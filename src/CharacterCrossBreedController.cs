/*
 * Drives a plant in the cross-breed scene: a greeting on setup, then, while a plant is being
 * selected, body-only masking and manual leg ticks for the plant that was current at setup. The
 * switch callbacks fade the leaving plant's voice and play a happy reaction on the other plants.
 */
using UnityEngine;

public class CharacterCrossBreedController : CharacterSceneController
{
	private CrossBreedController _controller;
	private bool _isCurrentPlant;

	protected override void Setup()
	{
		_character.characterAnimator.AnimateHello();

		_controller = GameManager.Instance.GetCurrentSceneController<CrossBreedController>();

		// Read once, so a later change of current plant is not seen here.
		_isCurrentPlant = _controller.currentPlant == _character;
	}

	public override void Tick()
	{
		if (_controller.IsSelectingPlant() && _isCurrentPlant)
		{
			if (_character.bottleFitter != null)
			{
				_character.characterAnimator.SetMaskType( CharacterMaskType.BodyOnly );
			}

			if (_character.ignoreMovementAndCollision && _character.legs != null)
			{
				_character.legs.Tick();
			}
		}
	}

	public void OnPlantSwitchOut(CharacterPlant plant)
	{
		if (plant == _character)
		{
			_character.characterVoice.FadeOut(0.1f);
		}
	}

	public void OnPlantSwitchIn(CharacterPlant plant)
	{
		if (plant != _character && _character != null)
			_character.AnimateHappyReaction();
	}
}
