/*
 * A tap on this object's collider, seen through the GUI camera, loads the previously loaded scene,
 * or "Lab" when none is recorded. Without a collider every touch is accepted. The piece reports
 * touch priority 6.
 */
using UnityEngine;
public class OnTapReturn : UpdateManagedBehaviour, ISetuppable, ITouchReceiver, IUpdateManaged
{
	private Collider _collider;

	public void Setup()
	{
		_collider = GetComponent<Collider>();
	}

	protected override void Destroy()
	{
	}

	public void ReceiveTouch(STTouch touch)
	{
		SceneController currentSceneController = GameManager.Instance.GetCurrentSceneController<SceneController>();
		string sceneToLoad = (!(SceneController.previousLoadedSceneName != null)) ? "Lab" : SceneController.previousLoadedSceneName;
		currentSceneController.LoadScene(sceneToLoad);
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		if (_collider != null)
		{
			RaycastHit raycastHit;
			SceneController currentSceneController = GameManager.Instance.GetCurrentSceneController<SceneController>();
			// The touch ray comes from the GUI camera and is tested against this collider only, up
			// to 100 units.
			return _collider.Raycast(touch.ToRay(currentSceneController.guiCamera), out raycastHit, 100f);
		}
		return true;
	}

	public int GetTouchPriority()
	{
		return 6;
	}
}
