public static class AccessoryIDUtil
{
	/// <summary>
	/// The kind of attachment point an accessory goes on; None for an unknown id.
	/// </summary>
	public static AttachmentPointType AccessoryIDToAttachmentPointType(AccessoryID id)
	{
		switch (id)
		{
			case AccessoryID.Eye01:
				return AttachmentPointType.Eye;
			case AccessoryID.Mouth01:
				return AttachmentPointType.Mouth;
			default:
				return AttachmentPointType.None;
		}
	}
}
