using UnityEngine;

public delegate Vector3 TouchPositionDelegate(STTouch touch);

public delegate Vector3 TouchOffsetDelegate(Vector3 touchPosition);

/// <summary>
/// A touch held by a receiver, followed each frame through the receiver's position delegate (the
/// screen position without one). It stays with its touch after the release until unretained,
/// then goes back to the TouchSystem's pool.
/// </summary>
public class PanState : Reusable
{
	private STTouch _touch;
	private TouchPositionDelegate _touchToPosition;

	public Vector3 StartTransformedPosition;
	public Vector3 CurrentTransformedPosition;
	public Vector3 PreviousTransformedPosition;
	// The offset delegate's answer for the start position; zero without one.
	public Vector3 StartOffset;
	public bool hasMovedOutsideTapThreshold;

	public STTouch Touch
	{
		get { return _touch; }
	}

	public void Setup(STTouch touch, TouchPositionDelegate touchToPosition, TouchOffsetDelegate touchOffset = null)
	{
		_touch = touch;
		_touchToPosition = touchToPosition;
		hasMovedOutsideTapThreshold = false;
		StartTransformedPosition = TransformedPosition();
		CurrentTransformedPosition = StartTransformedPosition;
		PreviousTransformedPosition = StartTransformedPosition;
		StartOffset = touchOffset != null ? touchOffset(StartTransformedPosition) : Vector3.zero;
	}

	public void Update()
	{
		PreviousTransformedPosition = CurrentTransformedPosition;
		CurrentTransformedPosition = TransformedPosition();
		hasMovedOutsideTapThreshold |= _touch.Slided;
	}

	private Vector3 TransformedPosition()
	{
		if (_touchToPosition == null)
		{
			return _touch.Position;
		}
		return _touchToPosition(_touch);
	}

	public bool IsPressed()
	{
		return _touch.State == STTouchState.Press;
	}

	public bool IsHeld()
	{
		return _touch.State != STTouchState.Release;
	}

	public bool IsReleased()
	{
		return _touch.State == STTouchState.Release;
	}

	/// <summary>
	/// Held, and moved beyond a tap.
	/// </summary>
	public bool IsActive()
	{
		return IsHeld() && hasMovedOutsideTapThreshold;
	}

	public Vector3 GetTranslation()
	{
		return CurrentTransformedPosition - StartTransformedPosition;
	}

	/// <summary>
	/// The move of the last frame, per second.
	/// </summary>
	public Vector3 GetSpeed()
	{
		return (CurrentTransformedPosition - PreviousTransformedPosition) / Time.deltaTime;
	}
}
