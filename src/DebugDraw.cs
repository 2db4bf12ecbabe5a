using UnityEngine;

public static class DebugDraw
{
	/// <summary>
	/// The rect's outline on the z = 0 plane, as debug lines.
	/// </summary>
	public static void Rect(Rect rect, Color color)
	{
		Vector3 a = new Vector3(rect.xMin, rect.yMin);
		Vector3 b = new Vector3(rect.xMax, rect.yMin);
		Vector3 c = new Vector3(rect.xMax, rect.yMax);
		Vector3 d = new Vector3(rect.xMin, rect.yMax);
		Debug.DrawLine(a, b, color);
		Debug.DrawLine(b, c, color);
		Debug.DrawLine(c, d, color);
		Debug.DrawLine(d, a, color);
	}
}
