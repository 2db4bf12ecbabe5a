using UnityEngine;

public static class Utils
{
	public static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

	public static float XZDistance(Vector3 a, Vector3 b)
	{
		float x = a.x - b.x;
		float z = a.z - b.z;
		return Mathf.Sqrt(x * x + z * z);
	}

	/// <summary>
	/// A unit vector pointing anywhere, evenly.
	/// </summary>
	public static Vector3 RandomDirection()
	{
		float z = Random.Range(-1f, 1f);
		float angle = Random.Range(0f, Mathf.PI * 2f);
		float r = Mathf.Sqrt(1f - z * z);
		return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
	}

	/// <summary>
	/// -1 or 1, evenly.
	/// </summary>
	public static float RandomSign()
	{
		return Random.value < 0.5f ? -1f : 1f;
	}

	/// <summary>
	/// Each component between 0 and the given one.
	/// </summary>
	public static Vector3 Random0Range(Vector3 max)
	{
		return new Vector3(Random.Range(0f, max.x), Random.Range(0f, max.y), Random.Range(0f, max.z));
	}

	public static int[] PopulateIndexArray(int length)
	{
		int[] indices = new int[length];
		for (int i = 0; i < length; i++)
		{
			indices[i] = i;
		}
		return indices;
	}

	/// <summary>
	/// Fisher-Yates; without a generator it uses the engine's Random.
	/// </summary>
	public static void ShuffleArray(int[] array, System.Random random = null)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = random != null ? random.Next(i + 1) : Random.Range(0, i + 1);
			int t = array[i];
			array[i] = array[j];
			array[j] = t;
		}
	}

	public static Vector3 MemberWiseLerp(Vector3 a, Vector3 b, float t)
	{
		return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
	}

	/// <summary>
	/// From minMax.x to minMax.y.
	/// </summary>
	public static float Lerp(Vector2 minMax, float t)
	{
		return Mathf.Lerp(minMax.x, minMax.y, t);
	}

	public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
	}

	public static bool IsNan(Vector3 v)
	{
		return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
	}

	/// <summary>
	/// A move from one value to another that goes past the range slows the deeper it is, and
	/// stops threshold beyond the edge.
	/// </summary>
	public static float SoftClamp(float from, float to, Vector2 range, float threshold)
	{
		if (to > range.y && to > from)
		{
			float depth = Mathf.Clamp01((from - range.y) / threshold);
			return Mathf.Min(from + (to - from) * (1f - depth), range.y + threshold);
		}
		if (to < range.x && to < from)
		{
			float depth = Mathf.Clamp01((range.x - from) / threshold);
			return Mathf.Max(from + (to - from) * (1f - depth), range.x - threshold);
		}
		return to;
	}

	/// <summary>
	/// A value past the range is pulled back towards it, never further out than threshold.
	/// </summary>
	public static float SoftClampPositional(float value, Vector2 range, float threshold)
	{
		return SoftClampPositional(value, range, new Vector2(threshold, threshold));
	}

	public static float SoftClampPositional(float value, Vector2 range, Vector2 threshold)
	{
		if (value > range.y && threshold.y > 0f)
		{
			float over = value - range.y;
			return range.y + threshold.y * over / (over + threshold.y);
		}
		if (value < range.x && threshold.x > 0f)
		{
			float under = range.x - value;
			return range.x - threshold.x * under / (under + threshold.x);
		}
		return Mathf.Clamp(value, range.x, range.y);
	}

	/// <summary>
	/// The box's twelve edges as debug lines, shown for duration seconds.
	/// </summary>
	public static void DrawWireCube(Vector3 center, Vector3 size, Color color, float duration)
	{
		Vector3 h = size * 0.5f;
		for (int i = 0; i < 4; i++)
		{
			float x = (i & 1) == 0 ? -h.x : h.x;
			float y = (i & 2) == 0 ? -h.y : h.y;
			Debug.DrawLine(center + new Vector3(x, y, -h.z), center + new Vector3(x, y, h.z), color, duration);
			Debug.DrawLine(center + new Vector3(x, -h.y, y / h.y * h.z), center + new Vector3(x, h.y, y / h.y * h.z), color, duration);
			Debug.DrawLine(center + new Vector3(-h.x, x / h.x * h.y, y / h.y * h.z), center + new Vector3(h.x, x / h.x * h.y, y / h.y * h.z), color, duration);
		}
	}
}
