using UnityEngine;

/// <summary>
/// Base of the work station controllers: the station fades in with its GUI while the camera zooms
/// in, and on leaving the camera zooms out until the delayed scene load.
/// </summary>
public abstract class WorkStationController : SceneController, ILateTickable
{
    [Header("Work Station")]
    public WorkStationCameraController cameraController;

    public override void Setup()
    {
        base.Setup();
        FadeQuad.Instance.FadeInLoading();
        guiController.AppearGUI();
        cameraController.ZoomIn();
    }

    /// <summary>
    /// Subclasses keep Tick for their station, so the delayed load is checked here.
    /// </summary>
    public void LateTick()
    {
        if (IsLoadingScene() && ShouldLoadDelayedScene())
        {
            LoadDelayedScene();
        }
    }

    protected override void OnFadeOutStart()
    {
        base.OnFadeOutStart();
        cameraController.ZoomOut();
    }

    /// <summary>
    /// True from the moment the station starts leaving.
    /// </summary>
    public bool IsDoingTransition()
    {
        return IsPreparingSceneLoad();
    }

    /// <summary>
    /// Keeps plantId as the saved current plant without placing it again.
    /// </summary>
    protected void ChangeSavedCurrentPlant(int plantId)
    {
        GameManager.Instance.applicationDataManager.SetCurrentPlantId(plantId);
        GameManager.Instance.applicationDataManager.SaveData();
    }

    public bool GetMusicEnabled()
    {
        return GameManager.IsMusicEnabled();
    }
}
