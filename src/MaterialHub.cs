/*
 * Singleton that only holds material references assigned in the inspector, for other code to read
 * through SingleBehaviour<MaterialHub>.Instance; it has no logic of its own.
 */
using UnityEngine;
public class MaterialHub : SingleBehaviour<MaterialHub>
{
	public Material pottedPlantAccessoryMaterial;
	public Material pottedPlantTransparentAccessoryMaterial;
	public Material pottedPlantEyeMaterial;
	public Material pottedPlantEyeLidMaterial;
	public Material pottedPlantMouthMaterial;
	public Material fadeMaterial;
	public Material pipeDeformMaterial;
	public Material algaBubbleColorSwap;
	public Material algaeAccessoryMaterial;
	public Material mouthMaterial;
	public Material accessoryMaterial;
	public Material eyeMaterial;
	public Material eyeLidMaterial;
	/// <summary>
	/// These variants sit under their own inspector header, apart from the regular mouth and
	/// accessory materials above.
	/// </summary>
	[Header("Special case materials")]
	public Material pottedPlantMouthKeepOriginalColorsMaterial;
	public Material pottedPlantColorSwappedAccessoryMaterial;
	public Material mouthKeepOriginalColorsMaterial;
	public Material colorSwapAccessoryMaterial;
}
