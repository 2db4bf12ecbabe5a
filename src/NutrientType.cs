public enum NutrientType
{
}
