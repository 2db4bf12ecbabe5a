using System;
using System.Collections.Generic;

/// <summary>
/// Hands out pooled objects: one whose retain count is zero is prepared for recycle and retained
/// again, else a new one is made while the pool is below its maximum size, else the oldest is
/// taken over. The pool starts with its initial size made.
/// </summary>
public class ReusePool<T> where T : class, IReusable
{
	private readonly List<T> _items = new List<T>();
	private readonly List<T> _recycled = new List<T>();
	private readonly int _maxSize;
	private readonly Func<T> _create;

	public ReusePool(int initialSize, int maxSize) : this(initialSize, maxSize, () => (T)Activator.CreateInstance(typeof(T)))
	{
	}

	public ReusePool(int initialSize, int maxSize, Func<T> create)
	{
		_maxSize = maxSize;
		_create = create;
		for (int i = 0; i < initialSize; i++)
		{
			_items.Add(_create());
		}
		_recycled.AddRange(_items);
	}

	public T GetRetainedReusable()
	{
		T reusable = null;
		for (int i = 0; i < _items.Count; i++)
		{
			if (_items[i].GetRetainCount() <= 0)
			{
				reusable = _items[i];
				break;
			}
		}
		if (reusable == null)
		{
			if (_items.Count < _maxSize)
			{
				reusable = _create();
			}
			else
			{
				reusable = _items[0];
			}
		}
		else if (!_recycled.Contains(reusable))
		{
			reusable.PrepareForRecycle();
		}
		// The one handed out goes to the end, so the first is always the longest in use.
		_items.Remove(reusable);
		_items.Add(reusable);
		_recycled.Remove(reusable);
		reusable.Retain();
		return reusable;
	}

	/// <summary>
	/// Prepares for recycle at most count of the objects let go since their last recycle.
	/// </summary>
	public void AttemptRecycle(int count)
	{
		for (int i = 0; i < _items.Count && count > 0; i++)
		{
			T item = _items[i];
			if (item.GetRetainCount() <= 0 && !_recycled.Contains(item))
			{
				item.PrepareForRecycle();
				_recycled.Add(item);
				count--;
			}
		}
	}
}
