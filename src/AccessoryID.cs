/// <summary>
/// Saved as an int; 0 means no accessory. Pose lookups match the lower-cased name.
/// </summary>
public enum AccessoryID
{
	None,
	Eye01,
	Mouth01
}
