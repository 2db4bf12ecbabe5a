/*
 * Holds the tank's particle systems and gives each strength-based one its name in Setup.
 */
using UnityEngine;

public class WaterTankParticlesHub : MonoBehaviour
{
		public StrengthBasedParticleSystem	mouthBubbleParticles;
		public StrengthBasedParticleSystem	overfilldropletsParticles;
		public StrengthBasedParticleSystem	plantSplashParticles;
		public StrengthBasedParticleSystem	swimmingSplashParticles;
		public StrengthBasedParticleSystem	sinkEvacuateWaterParticles;
		public StrengthBasedParticleSystem	hoseDropletsParticles;
		public StrengthBasedParticleSystem	streamHittingWaterParticles;
		public StrengthBasedParticleSystem	streamHittingCharacterParticles;
		public ParticleSystem	tankAmbientBubbles;

		#region Public

		public void Setup ()
		{
				// Every system here gets false as its second argument; tankAmbientBubbles, a plain
				// ParticleSystem, is not set up in this method.
				mouthBubbleParticles.Setup ("MouthBubblesFx", false);
				overfilldropletsParticles.Setup ("OverfillDropletsFx", false);
				plantSplashParticles.Setup ("PlantSplashFX", false);
				swimmingSplashParticles.Setup ("SwimmingSplashFx", false);
				sinkEvacuateWaterParticles.Setup ("SinkFx", false);
				hoseDropletsParticles.Setup ("HoseDropletsFx", false);
				streamHittingWaterParticles.Setup ("StreamHitingWaterFx", false);
				streamHittingCharacterParticles.Setup ("StreamHitingCharacterFx", false);
		}
		#endregion
}
