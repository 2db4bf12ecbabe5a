/*
 * Groups the game's StrengthBasedParticleSystem references, assigned in the inspector and sorted
 * under headers, so callers reach each effect through one component. Start configures only the
 * floor effect. SetNutritionParticleColors recolours two of the generic effects together.
 */
using UnityEngine;
public class ParticleSystemHub : MonoBehaviour
{
	public static string RESOURCE_PATH = "ParticleSystemHub";
	[Header("Warm particles")]
	public StrengthBasedParticleSystem warmParticleSystem;
	public StrengthBasedParticleSystem warmTrailParticleSystem;
	[Header("Wet particles")]
	public StrengthBasedParticleSystem drippingParticleSystem;
	public StrengthBasedParticleSystem drippingTurnParticleSystem;
	public StrengthBasedParticleSystem puddlesParticleSystem;
	public StrengthBasedParticleSystem bounceSplashParticleSystem;
	[Header("Floor particles")]
	public StrengthBasedParticleSystem floorParticleSystem;
	public StrengthBasedParticleSystem footstepsInWaterParticleSystem;
	public StrengthBasedParticleSystem mushroomExplostionParticles;
	[Header("Speed particles")]
	public StrengthBasedParticleSystem speedParticleSystem;
	[Header("Evolution particles")]
	public StrengthBasedParticleSystem spitParticles;
	public StrengthBasedParticleSystem fartParticles;
	public StrengthBasedParticleSystem landParticles;
	public StrengthBasedParticleSystem seedPoof;
	[Header("Generic particles")]
	public StrengthBasedParticleSystem chewingParticles;
	public StrengthBasedParticleSystem pukeParticles;
	public StrengthBasedParticleSystem nutritionTriggerParticles;
	[Header("PottedPlants particles")]
	public StrengthBasedParticleSystem pottedPlantSegmentRemovalParticles;
	public void Start()
	{
		floorParticleSystem.Setup("FloorFx", false);
	}
	/// <summary>
	/// Chewing and puke effects receive the same color array, so both show the same nutrition
	/// colors.
	/// </summary>
	public void SetNutritionParticleColors(Color[] colors)
	{
		chewingParticles.SetColors(colors);
		pukeParticles.SetColors(colors);
	}
}
