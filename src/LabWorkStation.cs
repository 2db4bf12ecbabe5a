/*
 * Acts as a touchable lab button that opens toolScene. The touch system asks ShouldReceiveTouch,
 * which ray-tests the stored bounds, and then calls ReceiveTouch, which retains a PanState. Each
 * Tick follows that touch. While it's held, the station presses the linked shelf, plays sounds as
 * the touch enters or leaves, and stalls the camera. On release inside the bounds it loads the
 * scene, unless a load is already being prepared; otherwise it releases the shelf. A child pivot
 * also scales along a press curve.
 */
using UnityEngine;

public class LabWorkStation : UpdateManagedBehaviour, ISetuppable, ILateSetuppable, ITickable, ITouchReceiver
{
    public string toolScene;
    public Collider collider;
    public LabShelf shelf;

    PanState _panState;
    Plane _interactionPlane;
    Transform _scalingPivot;
    Vector3 _originalScale;
    float _pressScaleLerp;
    Bounds _buttonBounds;
    bool _shouldBounce;
    bool _touchIn;
    bool _playedStartingPress;

    public void Setup()
    {
        // Touch positions are projected onto the Z=0 plane facing +Z.
        _interactionPlane = new Plane(Vector3.forward, Vector3.zero);

        if (transform.childCount > 0)
        {
            _scalingPivot = transform.GetChild(0);
            _originalScale = _scalingPivot.transform.localScale;
        }
    }

    public void LateSetup()
    {
        // Hit testing uses these stored bounds. The collider is then disabled so physics ignores
        // it, and it must still be enabled when LateSetup reads its bounds.
        _buttonBounds = collider.bounds;
        collider.enabled = false;
    }

    protected override void Destroy()
    {
        // Returns a still-held touch state to the touch system.
        if (_panState != null) _panState.Unretain();
    }

    public void Tick()
    {
        bool touchWithin = false;
        if (_panState != null)
        {
            // Evaluated before the release check, so the release position decides whether the
            // scene loads.
            touchWithin = ShouldReceiveTouch(_panState.Touch);
            if (_panState.IsReleased())
            {
                _panState.Unretain();
                _panState = null;

                if (touchWithin && !GameManager.Instance.currentSceneController.IsPreparingSceneLoad())
                {
                    AudioManager.PlayEffect(AudioHub.lab.labSelectStation, transform.position);
                    LoadScene();
                }
                else
                {
                    shelf.OnRelease();
                }
            }
            else
            {
                // _touchIn holds the previous frame's state, so press and release reach the shelf
                // one frame after the touch crosses the bounds.
                if(_touchIn)
                {
                    shelf.OnPress();
                    if(!_playedStartingPress && Time.time - _panState.Touch.StartTime > 0.2f)
                    {
                        _playedStartingPress = true;
                        AudioManager.PlayEffect(AudioHub.lab.labPressStation, transform.position);
                    }
                }
                else
                {
                    shelf.OnRelease();
                    // Leaving the bounds cancels the delayed press sound. Re-entering plays the
                    // press sound through the change check below instead.
                    _playedStartingPress = true;
                }
                if(touchWithin != _touchIn)
                {
                    _touchIn = touchWithin;
                    AudioManager.PlayEffect(!_touchIn ? AudioHub.lab.labPressOutStation : AudioHub.lab.labPressStation, transform.position);
                }
                GameManager.Instance.GetCurrentSceneController<LabController>().labCameraController.StallCamera();
            }
        }
        if(_scalingPivot != null)
        {
            float target, speed;
            // A bounce pushes toward 1 until reached, then clears and falls back. Rising at 5 per
            // second takes 0.2 s, and falling at 7.5 per second takes about 0.13 s.
            if(touchWithin || _shouldBounce)
            {
                target = 1f;
                speed = 5f;
            }
            else
            {
                target = 0;
                speed = 7.5f;
            }
            _pressScaleLerp = Mathf.MoveTowards(_pressScaleLerp, target, speed * Time.deltaTime);
            _shouldBounce = _shouldBounce && !Mathf.Approximately(_pressScaleLerp, 1);
            var scaleMult = SingleBehaviour<AnimationCurveManager>.Instance.onPressScaleCurve.Evaluate(_pressScaleLerp);
            // Scales the starting scale of the first child component-wise by the curve's value.
            _scalingPivot.transform.localScale = Vector3.Scale(_originalScale, scaleMult);
        }
    }

    public void Bounce()
    {
        _shouldBounce = true;
    }

    public void LoadScene()
    {
        var controller = GameManager.Instance.GetCurrentSceneController<LabController>();
        controller.TransitionTo(toolScene);
        controller.labCameraController.QueueTemporaryCameraFollow(transform, 10);
        controller.labCameraController.ForceFollow();
    }

    public int GetTouchPriority()
    {
        return 2;
    }

    public bool ShouldReceiveTouch(STTouch touch)
    {
        bool touchWithin = _buttonBounds.IntersectRay(touch.ToRay(Camera.main));
        return touchWithin;
    }

    public void ReceiveTouch(STTouch touch)
    {
        // The retained state belongs to this station until Unretain is called on release or
        // Destroy.
        _panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
        _panState.Setup(touch, TouchToPosition);
        // The press sound will play once the touch has been held longer than 0.2 s.
        _playedStartingPress = false;
        _touchIn = true;
    }

    public Vector3 TouchToPosition(STTouch touch)
    {
        return touch.PositionOnPlane(_interactionPlane);
    }
}
