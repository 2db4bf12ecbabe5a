public static class PersonalityTypeExtensions
{
	/// <summary>
	/// The animators' "personality" parameter: the type's number.
	/// </summary>
	public static float AnimatorValue(this PersonalityType personalityType)
	{
		return (float)personalityType;
	}
}
