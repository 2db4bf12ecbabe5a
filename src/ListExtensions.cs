/*
 * Adds an in-place random shuffle to any List; an empty or one-element list is left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ListExtensions
{
	/// <summary>
	/// Fisher-Yates, in place.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// j may equal i, which leaves that element where it is.
			int j = Random.Range(0, i + 1);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
	}
}
