/// <summary>
/// Three plant care icons, numbered 0 to 2 as declared.
/// </summary>
public enum PlantCareIconType
{
	Light,
	Water,
	Nutrition
}
