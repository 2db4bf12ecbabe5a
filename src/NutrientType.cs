/// <summary>
/// Kinds of nutrient; Pellets is the default value, 0.
/// </summary>
public enum NutrientType
{
	Pellets,
	Flakes,
	Syrup
}
