/// <summary>
/// Six plant groups, numbered 0 to 5 as declared.
/// </summary>
public enum PlantGroupID
{
	Fern,
	Algae,
	Moss,
	Tree,
	Flower,
	Seedling
}
