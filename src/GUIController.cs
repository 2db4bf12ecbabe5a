/*
 * Runs the back button. The touch system hands it a touch over the button, and Tick follows that
 * touch each frame. A release over the button triggers the back action, and Escape triggers it
 * too. PressBackButton acts only while the GUI is shown, only once per object, and not while a
 * scene load is being prepared.
 */
using UnityEngine;

public class GUIController : UpdateManagedBehaviour, ITouchReceiver, ITickable
{
    public UiButton backButton;

    bool _isGUIShowing;
    bool _hasPressedBack;

    public void Tick()
    {
        if (backButton.touch != null)
        {
            bool touchOverButton = backButton.InterestedInTouch(backButton.touch, false);
            // Releasing off the button cancels the press. While the touch is held, the button
            // tracks whether the finger is still over it.
            if (backButton.touch.State == STTouchState.Release)
            {
                if (touchOverButton)
                {
                    PressBackButton();
                }
                else
                {
                    backButton.ReleaseOutside();
                }
            }
            else
            {
                backButton.UpdateOnButton(touchOverButton);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PressBackButton();
        }
    }

    public void PressBackButton()
    {
        if (_isGUIShowing && !_hasPressedBack && !GameManager.Instance.currentSceneController.IsPreparingSceneLoad())
        {
            // This flag is never reset in this class, so any later press on this object does
            // nothing.
            _hasPressedBack = true;
            backButton.Release();
            AudioManager.PlayEffect(AudioHub.general.backButton);
            GameManager.Instance.currentSceneController.TransitionBack();
        }
    }

    public void AppearGUI()
    {
        _isGUIShowing = true;
        backButton.Appear();
    }

    public void DisappearGUI()
    {
        if (_isGUIShowing)
        {
            _isGUIShowing = false;
            backButton.Disappear();
        }
    }

    #region implemented abstract members of UpdateManagedBehaviour

    public int GetTouchPriority()
    {
        return 6;
    }

    public bool ShouldReceiveTouch(STTouch touch)
    {
        // Refuses new touches while the button already holds one.
        return backButton.touch == null && backButton.InterestedInTouch(touch);
    }

    public void ReceiveTouch(STTouch touch)
    {
        AudioManager.PlayEffect(AudioHub.general.buttonDown);
        backButton.TakeTouch(touch);
        backButton.Press();
    }

    protected override void Destroy()
    {
    }

    #endregion
}
