/// <summary>
/// Three named mask settings: None, BodyOnly and Off.
/// </summary>
public enum CharacterMaskType
{
	None,
	BodyOnly,
	Off
}
