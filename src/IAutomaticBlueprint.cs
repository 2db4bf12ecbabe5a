/// <summary>
/// A blueprint that its hub finds by id.
/// </summary>
public interface IAutomaticBlueprint
{
	int GetID();
}
