using UnityEngine;

public enum STTouchState
{
	Press,
	Touched,
	Release
}

/// <summary>
/// One finger on the screen, from the frame it is pressed to the frame it is released; SimplyTouch
/// keeps it up to date. A slide is a move of more than SLIDE_DISTANCE screen widths from where it
/// was pressed, and a tap a release within TAP_TIME seconds without a slide.
/// </summary>
public class STTouch
{
	public const float TAP_TIME = 0.3f;
	public const float SLIDE_DISTANCE = 0.03f;

	private int _fingerId;
	private Vector2 _startPosition;
	private Vector2 _position;
	private Vector2 _deltaPosition;
	private float _startTime;
	private float _deltaTime;
	private float _lastTime;
	private STTouchState _state;
	private bool _horizontallySlided;
	private bool _verticallySlided;

	public bool Used;

	public STTouch(int fingerId, Vector2 position)
	{
		_fingerId = fingerId;
		_startPosition = position;
		_position = position;
		_startTime = Time.time;
		_lastTime = Time.time;
		_state = STTouchState.Press;
	}

	public int FingerId
	{
		get { return _fingerId; }
	}

	public Vector2 Position
	{
		get { return _position; }
	}

	/// <summary>
	/// The move since the last frame, in pixels.
	/// </summary>
	public Vector2 DeltaPosition
	{
		get { return _deltaPosition; }
	}

	public float DeltaTime
	{
		get { return _deltaTime; }
	}

	public float StartTime
	{
		get { return _startTime; }
	}

	public STTouchState State
	{
		get { return _state; }
	}

	public bool IsInTapTime
	{
		get { return Time.time - _startTime < TAP_TIME; }
	}

	public bool Tapped
	{
		get { return _state == STTouchState.Release && IsInTapTime && !Slided; }
	}

	public bool Slided
	{
		get { return _horizontallySlided || _verticallySlided; }
	}

	public bool HorizontallySlided
	{
		get { return _horizontallySlided; }
	}

	public bool VerticallySlided
	{
		get { return _verticallySlided; }
	}

	/// <summary>
	/// Slided, and further sideways than up or down.
	/// </summary>
	public bool HorizontallyPanned
	{
		get
		{
			Vector2 moved = _position - _startPosition;
			return Slided && Mathf.Abs(moved.x) > Mathf.Abs(moved.y);
		}
	}

	public void Update(Vector2 position, bool released)
	{
		_deltaPosition = position - _position;
		_deltaTime = Time.time - _lastTime;
		_lastTime = Time.time;
		_position = position;
		_state = released ? STTouchState.Release : STTouchState.Touched;
		float slideDistance = SLIDE_DISTANCE * Screen.width;
		_horizontallySlided |= Mathf.Abs(position.x - _startPosition.x) > slideDistance;
		_verticallySlided |= Mathf.Abs(position.y - _startPosition.y) > slideDistance;
	}

	public Ray ToRay(Camera camera = null)
	{
		return (camera != null ? camera : Camera.main).ScreenPointToRay(_position);
	}

	/// <summary>
	/// Where the line of the touch ray meets the plane.
	/// </summary>
	public Vector3 PositionOnPlane(Plane plane, Camera camera = null)
	{
		return (camera != null ? camera : Camera.main).ScreenPositionToPositionOnPlane(_position, plane);
	}

	public static Ray ScreenPosToRay(Vector2 screenPosition)
	{
		return Camera.main.ScreenPointToRay(screenPosition);
	}
}
