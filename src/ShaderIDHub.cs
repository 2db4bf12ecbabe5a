/*
 * Lazily created singleton that turns shader property names into integer IDs once, so material
 * code can set properties by ID. The potted-plant swaying IDs are grouped in a nested class.
 */
using UnityEngine;
public class ShaderIDHub
{
	public class PottedPlant
	{
		public int horizontalSwayingID;
		public int horizontalSwayingOffsetID;
		public int horizontalSwayingSpeedID;
		public int verticalSwayingID;
		public int verticalSwayingOffsetID;
		public int verticalSwayingSpeedID;
	}
	private static ShaderIDHub sInstance;
	public PottedPlant pottedPlant;
	public int pushZ;
	public static ShaderIDHub Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new ShaderIDHub();
			}
			return sInstance;
		}
	}
	/// <summary>
	/// Private, so Instance is the only way to get one; the first access to Instance runs these
	/// lookups.
	/// </summary>
	private ShaderIDHub()
	{
		pushZ = Shader.PropertyToID("_PushZ");
		pottedPlant = new PottedPlant();
		pottedPlant.horizontalSwayingID = Shader.PropertyToID("_HorizontalSwaying");
		pottedPlant.horizontalSwayingOffsetID = Shader.PropertyToID("_HorizontalSwayingOffset");
		pottedPlant.horizontalSwayingSpeedID = Shader.PropertyToID("_HorizontalSwayingSpeed");
		pottedPlant.verticalSwayingID = Shader.PropertyToID("_VerticalSwaying");
		pottedPlant.verticalSwayingOffsetID = Shader.PropertyToID("_VerticalSwayingOffset");
		pottedPlant.verticalSwayingSpeedID = Shader.PropertyToID("_VerticalSwayingSpeed");
	}
}
