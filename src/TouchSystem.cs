using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offers each touch not yet taken, every frame while held, to its receivers from the highest
/// priority down (the first added first among equals); the first whose ShouldReceiveTouch accepts
/// it receives it, and it is marked used. Touches already used are not offered. It keeps the
/// retained touch states up to date, and gives out again those unretained. Made by its first user
/// in a scene; it reads the touches as a SimplyTouch delegate of priority 0.
/// </summary>
public class TouchSystem : SingleBehaviour<TouchSystem>
{
	private List<ITouchReceiver> _receivers = new List<ITouchReceiver>();
	private List<PanState> _touchStates = new List<PanState>();

	public static void AddTouchReceiver(ITouchReceiver receiver)
	{
		SingleBehaviour<TouchSystem>.Instance._receivers.Add(receiver);
	}

	public static void RemoveTouchReceiver(ITouchReceiver receiver)
	{
		TouchSystem touchSystem = SingleBehaviour<TouchSystem>.ExistingInstance;
		if (touchSystem != null)
		{
			touchSystem._receivers.Remove(receiver);
		}
	}

	public T AcquireRetainedTouchState<T>() where T : PanState, new()
	{
		T state = null;
		for (int i = 0; i < _touchStates.Count; i++)
		{
			if (_touchStates[i].GetRetainCount() <= 0 && _touchStates[i] is T)
			{
				state = (T)_touchStates[i];
				break;
			}
		}
		if (state == null)
		{
			state = new T();
			_touchStates.Add(state);
		}
		state.Retain();
		return state;
	}

	private void Awake()
	{
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, 0);
	}

	private void OnTouch(List<STTouch> touches)
	{
		for (int i = 0; i < _touchStates.Count; i++)
		{
			if (_touchStates[i].GetRetainCount() > 0)
			{
				_touchStates[i].Update();
			}
		}
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			if (!touch.Used && touch.State != STTouchState.Release)
			{
				ITouchReceiver receiver = ReceiverFor(touch);
				if (receiver != null)
				{
					touch.Used = true;
					receiver.ReceiveTouch(touch);
				}
			}
		}
	}

	private ITouchReceiver ReceiverFor(STTouch touch)
	{
		List<ITouchReceiver> receivers = new List<ITouchReceiver>();
		for (int i = 0; i < _receivers.Count; i++)
		{
			int priority = _receivers[i].GetTouchPriority();
			int index = 0;
			while (index < receivers.Count && receivers[index].GetTouchPriority() >= priority)
			{
				index++;
			}
			receivers.Insert(index, _receivers[i]);
		}
		for (int i = 0; i < receivers.Count; i++)
		{
			if (IsRunning(receivers[i]) && receivers[i].ShouldReceiveTouch(touch))
			{
				return receivers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A behaviour receives touches only while it is enabled and active.
	/// </summary>
	private static bool IsRunning(ITouchReceiver receiver)
	{
		Behaviour behaviour = receiver as Behaviour;
		return (object)behaviour == null || (behaviour.enabled && behaviour.gameObject.activeInHierarchy);
	}
}
