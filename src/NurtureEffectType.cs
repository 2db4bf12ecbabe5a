/// <summary>
/// Kinds of nurture effect; None is the default value, 0.
/// </summary>
public enum NurtureEffectType
{
	None,
	Fast,
	Warm,
	Wet
}
