/// <summary>
/// Saved as an int; None means the blueprint's personality applies.
/// </summary>
public enum PersonalityType
{
	None,
	Neutral,
	Normal,
	Happy,
	Energetic,
	Grumpy,
	Shy,
	Mischievous
}
