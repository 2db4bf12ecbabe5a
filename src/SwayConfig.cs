/*
 * Sway strength, offset and speed with a mask of affected segments; AppliesTo is true when any
 * given flag overlaps the mask.
 */
using System;
using UnityEngine;

[Serializable]
public class SwayConfig {
	public float strength;
	public float offset;
	public float speed;

	[EnumFlags] public PottedPlantSegmentEnum affectedSegments = PottedPlantSegmentEnum.Everything;

	public bool AppliesTo(PottedPlantSegmentEnum pottedPlantSegment) {
		return !((affectedSegments & pottedPlantSegment) == 0);
	}
}
