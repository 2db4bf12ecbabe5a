using System;

public static class Timestamp
{
	/// <summary>
	/// Seconds since 1970 (UTC), so saved times compare across launches.
	/// </summary>
	public static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
