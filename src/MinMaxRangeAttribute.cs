using UnityEngine;

/// <summary>
/// Bounds of the editor's slider for a Vector2 holding a minimum and a maximum.
/// </summary>
public class MinMaxRangeAttribute : PropertyAttribute
{
	public float min;
	public float max;

	public MinMaxRangeAttribute(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
