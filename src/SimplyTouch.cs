using System.Collections.Generic;
using UnityEngine;

public delegate void TouchDelegate(List<STTouch> touches);

/// <summary>
/// Reads the fingers from Input each frame into STTouch objects and hands the frame's touches to
/// its delegates, the lowest priority first. A released touch is handed over once, in the frame
/// of its release. Made by its first user in a scene.
/// </summary>
public class SimplyTouch : SingleBehaviour<SimplyTouch>
{
	private class Entry
	{
		public TouchDelegate touchDelegate;
		public int priority;
	}

	private List<Entry> _delegates = new List<Entry>();
	private List<STTouch> _touches = new List<STTouch>();
	// Fingers whose touch was released early; they are ignored until lifted.
	private List<int> _ignoredFingers = new List<int>();
	private bool _isActive = true;

	public void AddTouchDelegate(TouchDelegate touchDelegate, int priority)
	{
		Entry entry = new Entry();
		entry.touchDelegate = touchDelegate;
		entry.priority = priority;
		int index = 0;
		while (index < _delegates.Count && _delegates[index].priority <= priority)
		{
			index++;
		}
		_delegates.Insert(index, entry);
	}

	public void RemoveTouchDelegate(TouchDelegate touchDelegate)
	{
		_delegates.RemoveAll((Entry e) => e.touchDelegate == touchDelegate);
	}

	/// <summary>
	/// Releases every touch now; their fingers count again only once lifted.
	/// </summary>
	public void ReleaseAll()
	{
		for (int i = 0; i < _touches.Count; i++)
		{
			STTouch touch = _touches[i];
			if (touch.State != STTouchState.Release)
			{
				touch.Update(touch.Position, true);
				_ignoredFingers.Add(touch.FingerId);
			}
		}
	}

	/// <summary>
	/// Stops reading touches, releasing the ones in progress, until Reactivate.
	/// </summary>
	public void Deactivate()
	{
		ReleaseAll();
		_isActive = false;
	}

	public void Reactivate()
	{
		_isActive = true;
	}

	/// <summary>
	/// The point at depth z (0 by default) under a screen position, seen through the camera (the
	/// main one by default).
	/// </summary>
	public static Vector3 PositionAtZPerspective(Vector2 screenPosition, float z = 0f, Camera cam = null)
	{
		if (cam == null)
		{
			cam = Camera.main;
		}
		return cam.ScreenPositionToPositionOnPlane(screenPosition, new Plane(Vector3.forward, new Vector3(0f, 0f, z)));
	}

	private void Update()
	{
		_touches.RemoveAll((STTouch t) => t.State == STTouchState.Release);
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			if (_ignoredFingers.Contains(touch.fingerId))
			{
				if (released)
				{
					_ignoredFingers.Remove(touch.fingerId);
				}
				continue;
			}
			STTouch tracked = _touches.Find((STTouch t) => t.FingerId == touch.fingerId);
			if (tracked != null)
			{
				tracked.Update(touch.position, released);
			}
			else if (_isActive && touch.phase == TouchPhase.Began)
			{
				_touches.Add(new STTouch(touch.fingerId, touch.position));
			}
		}
		if (_touches.Count > 0)
		{
			Entry[] delegates = _delegates.ToArray();
			for (int i = 0; i < delegates.Length; i++)
			{
				delegates[i].touchDelegate(_touches);
			}
		}
	}
}
