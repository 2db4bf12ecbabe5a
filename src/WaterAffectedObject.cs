/*
 * Per-body state that WaterSimmulator keeps for each floating rigidbody: its box collider, whether
 * it was under water last pass, and the progress of an upside-down correction.
 */
using UnityEngine;
public class WaterAffectedObject
{
	public Rigidbody rigidbody;

	public BoxCollider collider;

	public bool clampRotation;

	public bool bellowWater;

	public bool hasAppliedWaterForce;

	public bool applySimmulation;

	public bool isCorrectingUpsideDownness;

	public float correctingUpsideDownnessTime;

	public Quaternion correctingRotationStart;

	public float floatingPointPercentage = 0.5f;

	public WaterAffectedObject(Rigidbody rigidbody)
	{
		this.rigidbody = rigidbody;
		collider = rigidbody.GetComponent<BoxCollider>();
	}
}
