using UnityEngine;

public partial class GameManager
{
	public PlantHub plantHub;

	public AccessoryHub accessoryHub;

	public SceneController currentSceneController;

	/// <summary>
	/// Null when the current scene's controller is not a T.
	/// </summary>
	public T GetCurrentSceneController<T>() where T : SceneController
	{
		return currentSceneController as T;
	}

	partial void SetupPlants()
	{
		plantHub = Resources.Load<PlantHub>(PlantHub.RESOURCE_PATH);
		accessoryHub = Resources.Load<AccessoryHub>(AccessoryHub.RESOURCE_PATH);
	}
}
