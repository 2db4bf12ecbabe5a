/// <summary>
/// Used as a bit index in attachment point masks.
/// </summary>
public enum AttachmentPointType
{
	None,
	Blob,
	Branch,
	Eye,
	Mouth
}
