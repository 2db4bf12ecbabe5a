/*
 * Drives a set of eyes that follow one smoothed look-at point. Setup must run first: it gives each
 * eye its owner and its fixed rotation offset from the base pivot, and it places the point ahead
 * of the base pivot. Each Tick moves the point with a damped spring toward a spot ahead of this
 * transform, tilted by the character's smoothed velocity. Each eye then eases its pivot toward the
 * base pivot's rotation plus its own offset and aims its pupil at the point.
 */
using System;
using UnityEngine;

public class MossEyes : CharacterSubcomponent
{
	public Transform basePivotTransform;
	public MossEye[] eyes;
	[NonSerialized] public Vector3 lookAtTarget;
	Vector3 lookAtTargetVelocity;
	
	public float toTarget = 20f;
	
	public float lookAtDistance = 10f;
	public float lookAtToTarget = 10f;
	public float lookAtDamp = 20f;
	
	
	[Serializable]
	public class MossEye
	{
		public Transform pivotTransform;
		public Transform pupilTransform;

		MossEyes _eyes;
		
		Quaternion _pivotRotationCorrector;
		
		public void Setup(MossEyes eyes)
		{
			_eyes = eyes;
			_pivotRotationCorrector = Quaternion.FromToRotation(_eyes.basePivotTransform.rotation * Vector3.forward, pivotTransform.rotation * Vector3.forward);
		}
		
		public void Tick()
		{
			Quaternion basePivotCorrected = _pivotRotationCorrector * _eyes.basePivotTransform.rotation;
			pivotTransform.rotation = Quaternion.Lerp(pivotTransform.rotation, basePivotCorrected, Time.deltaTime * _eyes.toTarget);
			pupilTransform.LookAt(_eyes.lookAtTarget);
		}
	}
	
	public override void Setup()
	{
		foreach (MossEye eye in eyes)
		{
			eye.Setup(this);
		}
		
		lookAtTarget = basePivotTransform.position + basePivotTransform.forward * lookAtDistance;
	}
	
	public override void Tick()
	{
		Vector3 lookAtDirInWorld = base.transform.forward;
		lookAtDirInWorld += Mathf.Clamp(character.smoothVelocity.x * 0.3f, -0.3f, 0.3f) * Vector3.right;
		lookAtDirInWorld += Mathf.Clamp(character.smoothVelocity.y * 0.5f, -0.5f, 0.5f) * Vector3.up;

		Vector3 headPoint = basePivotTransform.position + lookAtDirInWorld * lookAtDistance;
		Vector3 deltaTargetToHead = headPoint - lookAtTarget;
		float lookAtTargetDistance = deltaTargetToHead.magnitude;
		
		// Damping removes velocity * deltaTime * lookAtDamp, capped at the whole velocity so it
		// can't reverse. For example, dt 0.016 * 20 = 0.32 removes 32% each frame.
		lookAtTargetVelocity -= Vector3.ClampMagnitude(lookAtTargetVelocity * (Time.deltaTime * lookAtDamp), lookAtTargetVelocity.magnitude);
		lookAtTargetVelocity += deltaTargetToHead * (lookAtToTarget * Time.deltaTime);
		// Mathf.Lerp clamps its t, so velocity is scaled by distance/2 capped at 1. At 0.5 units
		// it keeps 25%, and at 2 or more units it keeps all of it.
		lookAtTargetVelocity *= Mathf.Lerp(0, 1, lookAtTargetDistance / 2f);
		
		lookAtTarget += lookAtTargetVelocity * Time.deltaTime;
		
		foreach (MossEye eye in eyes)
		{
			eye.Tick();
		}
	}
}
