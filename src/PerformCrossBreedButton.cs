/*
 * On tap, tells the current scene's CrossBreedController that the cross-breed lever was pulled.
 */
using UnityEngine;

public class PerformCrossBreedButton : BasicButton
{
    public override void OnTap()
    {
        var crossBreedController = GameManager.Instance.GetCurrentSceneController<CrossBreedController>();
        crossBreedController.CrossBreedLeverPulled();
    }
}
