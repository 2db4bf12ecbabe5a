/// <summary>
/// Static shared slot holding a saved effect type and factor; Reset clears both.
/// </summary>
public static class NurtureEffects
{
	public static NurtureEffectType SavedType;
	public static float factor;

	public static void Reset ()
	{
		SavedType = NurtureEffectType.None;
		factor = 0f;
	}

}
