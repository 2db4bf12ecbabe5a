using UnityEngine;

/// <summary>
/// The look of the lamp's light ray at one power level: tint and wiggle of its shader.
/// </summary>
[System.Serializable]
public struct LightWiggleSettings
{
	public Color32 color;
	public float frequence;
	public float strength;
	public float speed;
}
