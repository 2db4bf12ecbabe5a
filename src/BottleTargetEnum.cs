/// <summary>
/// Declares one member only: None.
/// </summary>
public enum BottleTargetEnum
{
	None
}
