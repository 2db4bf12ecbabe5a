/*
 * Editor-created asset for one accessory: its ID, base prefab, attachment point and physical
 * properties. The ID is exposed as an int so blueprint hubs can look it up.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Blueprints/Accessory")]
public class AccessoryBlueprint : Blueprint, IAutomaticBlueprint
{
	public AccessoryID id;

	public Accessory basePrefab;

	public AttachmentPointType attachmentPointType;

	[Header("Properties")]
	public float weight;

	public float stiffness = 1f;

	public float squishyness = 1f;

    /// <summary>
    /// The enum is cast to int here, which is the value BlueprintHub.IDToBlueprint compares
    /// against.
    /// </summary>
    public int GetID()
    {
        return (int)this.id;
    }
}
