/*
 * Inspector attribute marking a field with an attachment point type.
 */
using UnityEngine;

public class AccessoryIDDrawerAttribute : PropertyAttribute
{
	public AttachmentPointType type;

	public AccessoryIDDrawerAttribute(AttachmentPointType type)
	{
		this.type = type;
	}
}
