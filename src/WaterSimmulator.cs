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

		public void Tick()
		{
			// A spring pulls the pivot back to 0 with damping, only on frames with no MoveTo.
			if (!_moved)
			{
				// Damping fraction is capped at 1 so a long frame cannot reverse velocity.
				_velocity -= _velocity * Mathf.Min(damp * Time.deltaTime, 1f);
				_velocity += -position * toTarget * Time.deltaTime;
				position += _velocity * Time.deltaTime;
			}
			_moved = false;
		}

		public void MoveTo(Vector3 target, float speed)
		{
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
		// Requires at least one entry in objects.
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
			origin.z = position.z;
			Vector3 from = position - origin;
			float num = Mathf.Abs(from.x);
			float num2 = 3.5f;
			float t = num / num2;
			// Falloff is linear to zero at 3.5 units horizontal distance, for each object on its own.
			float objectForce = force * Mathf.Lerp(1f, 0f, t);
			if (objectForce > 0f)
			{
				Vector3 force2 = Vector3.Slerp(ray.direction, from, t).normalized * objectForce;
				waterAffectedObject.rigidbody.AddForceAtPosition(force2, origin);
			}
		}
	}

	public void AddWaveIntensity(float intensity)
	{
		// Target is capped at 1; calls made while it is already at 1 are dropped.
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
		if (position.sqrMagnitude != 0f)
		{
			rotationPivot.MoveTo(position, Time.deltaTime * 5f);
		}
	}

	public void Tick()
	{
		rotationPivot.Tick();
		waterRotationPivot = rotationPivot.position;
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
			Transform transform = rigid.transform;
			bool _bellowWater = waterLevelWorldY - collider.bounds.min.y > 0f;
			if (waterAffectedObject.bellowWater != _bellowWater || _bellowWater)
			{
				// Crossing into water adds full weight, leaving adds 0.05, and staying under adds
				// 0.4 per second.
				float num = (waterAffectedObject.bellowWater == _bellowWater) ? (0.4f * Time.deltaTime) : (_bellowWater ? 1f : 0.05f);
				float num2 = rigid.velocity.magnitude / 5f;
				AddWaveIntensity(num2 * num);
				if (num2 > 0.5f)
				{
					MoveWaveRotationPivotTo(rigid.position);
				}
				// Splashes play only when the water is above its starting level.
				if (waterAffectedObject.bellowWater != _bellowWater && _waterTank.waterLevel > _waterTank.startingWaterLevel)
				{
					Vector3 position = rigid.position;
					position.y = waterLevelWorldY;
					_waterTank.plantSplashFx.Play(position, Quaternion.identity, Mathf.Lerp(0f, 1f, num2 / 5f));
					AudioManager.PlayEffect(AudioHub.waterTank.waterSplash, position, -1f, -1f);
				}
			}
			waterAffectedObject.bellowWater = _bellowWater;
			Vector3 vector = collider.size * 0.5f;
			// floatingPointPercentage 0.5 puts the sample corners at the box middle; 1 moves them
			// up half the box height.
			float num3 = vector.y * (waterAffectedObject.floatingPointPercentage - 0.5f);
			vector.y = 0f;
			Vector3 vector2 = vector;
			vector2.z *= -1f;
			Vector3 vector3 = Vector3.up * num3;
			_corners[0] = transform.TransformPoint(collider.center + vector + vector3);
			_corners[1] = transform.TransformPoint(collider.center - vector + vector3);
			_corners[2] = transform.TransformPoint(collider.center + vector2 + vector3);
			_corners[3] = transform.TransformPoint(collider.center - vector2 + vector3);
			Vector3 vector4 = _corners[0] - _corners[2];
			Vector3 vector5 = _corners[1] - _corners[3];
			// The corner diagonals are flattened unless nearly vertical in the xz plane, keeping
			// area from tilt.
			if (new Vector3(vector5.x, 0f, vector5.z).sqrMagnitude > 0.5f)
			{
				vector5.y = 0f;
			}
			if (new Vector3(vector4.x, 0f, vector4.z).sqrMagnitude > 0.5f)
			{
				vector4.y = 0f;
			}
			float num4 = 1f;
			if (rigid.mass > 0f)
			{
				// Lift scales with footprint area over mass, so heavier bodies sink deeper.
				num4 = 1f / (rigid.mass / (vector4.magnitude * vector5.magnitude));
			}
			waterAffectedObject.hasAppliedWaterForce = false;
			for (int j = 0; j < _corners.Length; j++)
			{
				// Lift per corner is 1 at the water line and reaches 0 at floatHeight above it.
				float num5 = 1f - (_corners[j].y - waterLevelWorldY) / floatHeight;
				if (num5 > 0f)
				{
					Vector3 force = Vector3.up * (num5 * num4 - rigid.velocity.y * bounceDamp);
					rigid.AddForceAtPosition(force, _corners[j]);
					waterAffectedObject.hasAppliedWaterForce = true;
				}
			}
			if (!waterAffectedObject.clampRotation || !waterAffectedObject.bellowWater)
			{
				continue;
			}
			// Rotation is corrected only while the body is upside down and underwater.
			if (!(transform.up.y < 0f))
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
			waterAffectedObject.correctingUpsideDownnessTime += Time.fixedDeltaTime;
			Vector3 vector6 = rotation * Vector3.forward;
			vector6.y = 0f;
			// The flip back to upright with the same heading takes 0.5 seconds, eased by
			// SmoothStep.
			float num7 = waterAffectedObject.correctingUpsideDownnessTime / 0.5f;
			Quaternion quaternion = Quaternion.Slerp(waterAffectedObject.correctingRotationStart, Quaternion.LookRotation(vector6, Vector3.up), Mathf.SmoothStep(0f, 1f, num7));
			if (num7 > 1f)
			{
				waterAffectedObject.isCorrectingUpsideDownness = false;
			}
			waterAffectedObject.rigidbody.MoveRotation(quaternion);
		}
	}

	private void ApplyCorrectingTorqueToRigidbody(Vector3 axis, Rigidbody rigid, float lerp)
	{
		Vector3 vector = Vector3.Cross(rigid.transform.rotation * axis, axis);
		float num = Mathf.Asin(vector.magnitude);
		Vector3 vector2 = vector.normalized * num / Time.fixedDeltaTime;
		Quaternion quaternion = base.transform.rotation * rigid.inertiaTensorRotation;
		Vector3 vector3 = quaternion * Vector3.Scale(rigid.inertiaTensor, Quaternion.Inverse(quaternion) * vector2);
		if (!vector3.IsNaN())
		{
			rigid.AddTorque(vector3 * lerp, ForceMode.Impulse);
		}
	}
}
