/// <summary>
/// A hub that holds blueprints found by id.
/// </summary>
public interface IAutomaticBlueprintHub
{
}
