/*
 * Simulates buoyancy and waves for a fixed set of rigidbodies. Setup wraps each body in a
 * WaterAffectedObject. Resolve, given the water height, lifts each active body at four points,
 * raises wave intensity and splashes when a body crosses the surface or moves under it, and rights
 * bodies that flip. Tick relaxes the wave intensity and a damped pivot, both exposed as public
 * fields. ApplyForceToObjectsInWater pushes bodies near a ray.
 */
using UnityEngine;
using System;

[Serializable]
public class WaterSimmulator : UpdateManagedBehaviour, ISetuppable, ITickable, IUpdateManaged
{
        [Serializable]
        public class WaterRotationPivot
        {
                [NonSerialized]
                public float position;
                private bool _moved;
                private float _velocity;
                public float toTarget = 5f;
                public float damp = 1f;

		/// <summary>
		/// The pivot is a damped spring pulled toward 0. A MoveTo call since the last Tick skips
		/// one spring step, so the pushed position is not pulled straight back.
		/// </summary>
		public void Tick()
		{
			if (!_moved)
			{
				// Min(..., 1) keeps one long frame from damping past zero and reversing the
				// velocity.
				_velocity -= _velocity * Mathf.Min(damp * Time.deltaTime, 1f);
				_velocity += -position * toTarget * Time.deltaTime;
				position += _velocity * Time.deltaTime;
			}
			_moved = false;
		}

		public void MoveTo(Vector3 target, float speed)
		{
			// Only target.x is used.
			position = Mathf.Lerp(position, target.x, speed);
			_moved = true;
		}
	}

	public Rigidbody[] objects;

	private WaterAffectedObject[] _objects;

	private WaterTank _waterTank;

	public float forceMultiplier = 20f;

	public float floatHeight = 2f;

	private Vector3[] _corners = new Vector3[4];

	public float bounceDamp;

	public WaterRotationPivot rotationPivot;

	public float waveIntensity;

	public float waterRotationPivot;

	private float _waveIntensityTarget;

	public void Setup()
	{
		_objects = new WaterAffectedObject[objects.Length];
		for (int i = 0; i < objects.Length; i++)
		{
			_objects[i] = new WaterAffectedObject(objects[i]);
		}
		_waterTank = (GameManager.Instance.currentSceneController as WaterTankController).waterTank;
	}

	public WaterAffectedObject GetObject()
	{
		// Returns the first wrapped body; an empty objects array makes this index out of range.
		return _objects[0];
	}

	protected override void Destroy()
	{
	}

	public void ApplyForceToObjectsInWater(Ray ray, float force)
	{
		for (int i = 0; i < _objects.Length; i++)
		{
			WaterAffectedObject waterAffectedObject = _objects[i];
			if (!waterAffectedObject.rigidbody.gameObject.activeSelf)
			{
				continue;
			}
			Vector3 position = waterAffectedObject.rigidbody.position;
			Vector3 origin = ray.origin;
			// The ray origin is moved to the body's depth, so only the x/y offset matters.
			origin.z = position.z;
			Vector3 from = position - origin;
			float horizontalDistance = Mathf.Abs(from.x);
			float falloffDistance = 3.5f;
			float t = horizontalDistance / falloffDistance;
			// Falloff is linear to zero at 3.5 units horizontal distance, for each object on its own.
			float objectForce = force * Mathf.Lerp(1f, 0f, t);
			if (objectForce > 0f)
			{
				// The push direction bends from the ray direction toward the away-from-origin
				// vector as t grows. At 1.75 units, for example, t is 0.5 and the force is halved.
				// The force is applied at the origin, so off-centre pushes also spin the body.
				Vector3 pushForce = Vector3.Slerp(ray.direction, from, t).normalized * objectForce;
				waterAffectedObject.rigidbody.AddForceAtPosition(pushForce, origin);
			}
		}
	}

	public void AddWaveIntensity(float intensity)
	{
		// The target caps at 1; for example, 0.8 plus 0.5 gives 1.
		if (_waveIntensityTarget < 1f)
		{
			_waveIntensityTarget += intensity;
			if (_waveIntensityTarget > 1f)
			{
				_waveIntensityTarget = 1f;
			}
		}
	}

	public void MoveWaveRotationPivotTo(Vector3 position)
	{
		// A zero vector is ignored, and other positions move the pivot a fraction of deltaTime
		// times 5 toward their x.
		if (position.sqrMagnitude != 0f)
		{
			rotationPivot.MoveTo(position, Time.deltaTime * 5f);
		}
	}

	public void Tick()
	{
		rotationPivot.Tick();
		waterRotationPivot = rotationPivot.position;
		// Visible intensity chases the target at 2.2 per second while the target decays at 0.15
		// per second, so a full target fades over about 6.7 seconds.
		waveIntensity = Mathf.MoveTowards(waveIntensity, _waveIntensityTarget, Time.deltaTime * 2.2f);
		_waveIntensityTarget = Mathf.MoveTowards(_waveIntensityTarget, 0f, Time.deltaTime * 0.15f);
	}

	public void Resolve(float waterLevelWorldY)
	{
		for (int i = 0; i < _objects.Length; i++)
		{
			WaterAffectedObject waterAffectedObject = _objects[i];
			if (!waterAffectedObject.rigidbody.gameObject.activeSelf)
			{
				continue;
			}
			Rigidbody rigid = waterAffectedObject.rigidbody;
			BoxCollider collider = waterAffectedObject.collider;
			Transform bodyTransform = rigid.transform;
			bool isBelowWater = waterLevelWorldY - collider.bounds.min.y > 0f;
			if (waterAffectedObject.bellowWater != isBelowWater || isBelowWater)
			{
				// Weight is 1 when entering, 0.05 when leaving, and 0.4 times deltaTime per pass
				// while staying under. Speed is divided by 5, so entering at 5 units/s adds 1 and
				// fills the target.
				float waveWeight = (waterAffectedObject.bellowWater == isBelowWater) ? (0.4f * Time.deltaTime) : (isBelowWater ? 1f : 0.05f);
				float speedFactor = rigid.velocity.magnitude / 5f;
				AddWaveIntensity(speedFactor * waveWeight);
				if (speedFactor > 0.5f)
				{
					MoveWaveRotationPivotTo(rigid.position);
				}
				// Splashes occur only on a crossing while the tank is above its starting level;
				// strength is speedFactor/5, reaching full at 25 units/s.
				if (waterAffectedObject.bellowWater != isBelowWater && _waterTank.waterLevel > _waterTank.startingWaterLevel)
				{
					Vector3 position = rigid.position;
					position.y = waterLevelWorldY;
					_waterTank.plantSplashFx.Play(position, Quaternion.identity, Mathf.Lerp(0f, 1f, speedFactor / 5f));
					AudioManager.PlayEffect(AudioHub.waterTank.waterSplash, position, -1f, -1f);
				}
			}
			waterAffectedObject.bellowWater = isBelowWater;
			Vector3 halfSize = collider.size * 0.5f;
			// floatingPointPercentage shifts the four points vertically from the collider centre:
			// 0.5 keeps them at the centre, and 1 lifts them by a quarter of the box height.
			float floatingPointOffset = halfSize.y * (waterAffectedObject.floatingPointPercentage - 0.5f);
			// With y zeroed, the points are the four corners of the box's horizontal
			// mid-rectangle, in local space.
			halfSize.y = 0f;
			Vector3 mirroredHalfSize = halfSize;
			mirroredHalfSize.z *= -1f;
			Vector3 floatingPointLift = Vector3.up * floatingPointOffset;
			_corners[0] = bodyTransform.TransformPoint(collider.center + halfSize + floatingPointLift);
			_corners[1] = bodyTransform.TransformPoint(collider.center - halfSize + floatingPointLift);
			_corners[2] = bodyTransform.TransformPoint(collider.center + mirroredHalfSize + floatingPointLift);
			_corners[3] = bodyTransform.TransformPoint(collider.center - mirroredHalfSize + floatingPointLift);
			Vector3 diagonalA = _corners[0] - _corners[2];
			Vector3 diagonalB = _corners[1] - _corners[3];
			// y is dropped from either corner-pair vector when its horizontal length squared
			// exceeds 0.5.
			if (new Vector3(diagonalB.x, 0f, diagonalB.z).sqrMagnitude > 0.5f)
			{
				diagonalB.y = 0f;
			}
			if (new Vector3(diagonalA.x, 0f, diagonalA.z).sqrMagnitude > 0.5f)
			{
				diagonalA.y = 0f;
			}
			float liftScale = 1f;
			if (rigid.mass > 0f)
			{
				// Equals the product of the two vector lengths over mass; for example, lengths 2
				// and 2 with mass 2 give 2.
				liftScale = 1f / (rigid.mass / (diagonalA.magnitude * diagonalB.magnitude));
			}
			waterAffectedObject.hasAppliedWaterForce = false;
			for (int j = 0; j < _corners.Length; j++)
			{
				// Lift is 1 at the surface, grows with depth, and reaches 0 at floatHeight above
				// it; for example, floatHeight 2 with a corner 1 unit under gives 1.5. Vertical
				// velocity times bounceDamp is subtracted to damp bobbing.
				float lift = 1f - (_corners[j].y - waterLevelWorldY) / floatHeight;
				if (lift > 0f)
				{
					Vector3 force = Vector3.up * (lift * liftScale - rigid.velocity.y * bounceDamp);
					rigid.AddForceAtPosition(force, _corners[j]);
					waterAffectedObject.hasAppliedWaterForce = true;
				}
			}
			// Righting applies only to clampRotation bodies that are under water with their up
			// axis pointing below horizontal.
			if (!waterAffectedObject.clampRotation || !waterAffectedObject.bellowWater)
			{
				continue;
			}
			if (!(bodyTransform.up.y < 0f))
			{
				continue;
			}
			Quaternion rotation = waterAffectedObject.rigidbody.rotation;
			if (!waterAffectedObject.isCorrectingUpsideDownness)
			{
				waterAffectedObject.correctingRotationStart = rotation;
				waterAffectedObject.correctingUpsideDownnessTime = 0f;
			}
			waterAffectedObject.isCorrectingUpsideDownness = true;
			// Progress grows by fixedDeltaTime per pass and completes at 0.5. The blend is
			// smoothstepped from the start rotation to upright facing the flattened forward
			// heading.
			waterAffectedObject.correctingUpsideDownnessTime += Time.fixedDeltaTime;
			Vector3 heading = rotation * Vector3.forward;
			heading.y = 0f;
			float correctionProgress = waterAffectedObject.correctingUpsideDownnessTime / 0.5f;
			Quaternion correctedRotation = Quaternion.Slerp(waterAffectedObject.correctingRotationStart, Quaternion.LookRotation(heading, Vector3.up), Mathf.SmoothStep(0f, 1f, correctionProgress));
			if (correctionProgress > 1f)
			{
				waterAffectedObject.isCorrectingUpsideDownness = false;
			}
			waterAffectedObject.rigidbody.MoveRotation(correctedRotation);
		}
	}

	private void ApplyCorrectingTorqueToRigidbody(Vector3 axis, Rigidbody rigid, float lerp)
	{
		// The cross product's length is the sine of the tilt, and Asin recovers angles up to 90
		// degrees. Divided by the fixed step, this gives an angular velocity, which the inertia
		// tensor scales into an impulse. NaN results, such as Asin of a length rounded past 1, are
		// skipped.
		Vector3 tiltAxis = Vector3.Cross(rigid.transform.rotation * axis, axis);
		float tiltAngle = Mathf.Asin(tiltAxis.magnitude);
		Vector3 angularVelocity = tiltAxis.normalized * tiltAngle / Time.fixedDeltaTime;
		Quaternion inertiaRotation = base.transform.rotation * rigid.inertiaTensorRotation;
		Vector3 torque = inertiaRotation * Vector3.Scale(rigid.inertiaTensor, Quaternion.Inverse(inertiaRotation) * angularVelocity);
		if (!torque.IsNaN())
		{
			rigid.AddTorque(torque * lerp, ForceMode.Impulse);
		}
	}
}
