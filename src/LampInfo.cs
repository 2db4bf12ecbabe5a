using UnityEngine;

/// <summary>
/// What the grow light lamp gives out: whether it is lit, where it hangs and where it points.
/// </summary>
[System.Serializable]
public struct LampInfo
{
	public bool affectsCharacter;
	public Vector3 position;
	public Vector3 lightDirection;
}
