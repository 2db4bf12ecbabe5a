using UnityEngine;

/// <summary>
/// A button of the interface, hidden until Appear. Its owner hands it a touch (TakeTouch), presses
/// it, lets its pressed look follow the finger (UpdateOnButton) and ends the touch with Release
/// over it or ReleaseOutside, then ReleaseTouch. Shown, it is at its own scale; hidden, at zero;
/// pressed, a little smaller. With instant the look changes at once, else it eases there.
/// </summary>
public class UiButton : MonoBehaviour
{
	private const float PRESSED_SCALE = 0.9f;
	private const float EASE_SPEED = 15f;
	private const float HINT_SCALE = 1.2f;

	public STTouch touch;
	private Collider _collider;
	private bool _isShowing;
	private bool _isPressed;
	protected Vector3 _orgScale;
	protected float _targetScale;
	protected float _scale;

	protected virtual void Awake()
	{
		_collider = GetComponent<Collider>();
		_orgScale = transform.localScale;
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Whether the touch is over the button; with checkIfReceiveingTouch, only while the button is
	/// shown. The camera is by default the one it hangs under, else the main one.
	/// </summary>
	public bool InterestedInTouch(STTouch touch, bool checkIfReceiveingTouch = true, Camera camera = null)
	{
		if (checkIfReceiveingTouch && !_isShowing)
		{
			return false;
		}
		RaycastHit hit;
		return _collider.Raycast(touch.ToRay(camera != null ? camera : GetComponentInParent<Camera>()), out hit, 1000f);
	}

	public void TakeTouch(STTouch touch)
	{
		this.touch = touch;
	}

	public void ReleaseTouch()
	{
		touch = null;
	}

	public void Press(bool instant = false)
	{
		_isPressed = true;
		SetScale(PRESSED_SCALE, instant);
	}

	public void Release(bool instant = false)
	{
		_isPressed = false;
		SetScale(_isShowing ? 1f : 0f, instant);
	}

	public void ReleaseOutside(bool instant = false)
	{
		_isPressed = false;
		SetScale(_isShowing ? 1f : 0f, instant);
	}

	public void UpdateOnButton(bool onButton)
	{
		if (_isShowing)
		{
			SetScale(onButton && _isPressed ? PRESSED_SCALE : 1f, false);
		}
	}

	public void Appear()
	{
		_isShowing = true;
		SetScale(1f, false);
	}

	public void Disappear()
	{
		_isShowing = false;
		_isPressed = false;
		SetScale(0f, false);
	}

	/// <summary>
	/// A shown button that is not held swells and settles back, to catch the eye.
	/// </summary>
	public void DoHint()
	{
		if (_isShowing && !_isPressed)
		{
			SetScale(HINT_SCALE, true);
			SetScale(1f, false);
		}
	}

	protected virtual void SetScale(float scale, bool instant)
	{
		_targetScale = scale;
		if (instant)
		{
			_scale = scale;
			transform.localScale = _orgScale * _scale;
		}
	}

	protected virtual void Update()
	{
		_scale = Mathf.Lerp(_scale, _targetScale, Time.deltaTime * EASE_SPEED);
		transform.localScale = _orgScale * _scale;
	}
}
