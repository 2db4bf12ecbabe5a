/*
 * Serializable wrapper holding one accessory ID, shown through the accessory ID drawer.
 */
using UnityEngine;
using System;

[Serializable]
public class PlantAccessory
{
	[AccessoryIDDrawer(AttachmentPointType.None)]
	public AccessoryID accessoryID;
}
