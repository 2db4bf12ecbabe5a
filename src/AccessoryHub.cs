/*
 * Hub asset of accessory blueprints that hands out accessory IDs by cycling round-robin through
 * its list.
 */
using UnityEngine;

[CreateAssetMenu]
public class AccessoryHub : BlueprintHub<AccessoryBlueprint>
{
	public static string RESOURCE_PATH = "AccessoryHub";

	public static string PATH = "Assets/Data/Resources/" + RESOURCE_PATH + ".asset";

	public static string BLUEPRINT_PATH = "Assets/Data/Accessories";
	
	private int _lastIndex;

	public AccessoryID GetRandomAccessoryID()
	{
		// The index moves before it is read, so the first call on a fresh hub returns entry 1, not
		// 0. With 3 blueprints the order is 1, 2, 0, 1. An empty list makes the modulo divide by
		// zero.
		this._lastIndex = (this._lastIndex + 1) % this._blueprints.Count;
		return base._blueprints[this._lastIndex].id;
	}
}
