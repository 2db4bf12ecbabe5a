/*
 * Holds horizontal and vertical sway settings and adds no Apply behaviour of its own.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PottedPlantSwayModifier : PottedPlantModifier {
	[Header("Horizontal Swaying")]
	public SwayConfig horizontalSwaying;
	[Header("Vertical Swaying")]
	public SwayConfig verticalSwaying;
}
