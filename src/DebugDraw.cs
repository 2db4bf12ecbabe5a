using UnityEngine;

/// <summary>
/// Shapes drawn with debug lines, seen only in the editor.
/// </summary>
public static class DebugDraw
{
	public static void Rect(Rect rect, Color color)
	{
		Vector3 bottomLeft = new Vector3(rect.xMin, rect.yMin);
		Vector3 bottomRight = new Vector3(rect.xMax, rect.yMin);
		Vector3 topLeft = new Vector3(rect.xMin, rect.yMax);
		Vector3 topRight = new Vector3(rect.xMax, rect.yMax);
		Debug.DrawLine(bottomLeft, bottomRight, color);
		Debug.DrawLine(bottomRight, topRight, color);
		Debug.DrawLine(topRight, topLeft, color);
		Debug.DrawLine(topLeft, bottomLeft, color);
	}
}
