using UnityEngine;

/// <summary>
/// Springy bone: a point at targetDistance along boneAxis is pulled toward where the animated
/// bone puts it and overshoots by its mass, and the bone turns to aim at that point. boneUpAxis
/// keeps its roll, boneFixRotation is added after, in degrees. Runs in LateUpdate unless
/// updateManually, then the owner calls ManualUpdate.
/// </summary>
public class JiggleBone : MonoBehaviour
{
	public Vector3 boneAxis = Vector3.forward;

	public Vector3 boneUpAxis = Vector3.up;

	public Vector3 boneFixRotation = Vector3.zero;

	public float targetDistance = 2f;

	public Vector3 axisStiffness = Vector3.one * 0.1f;

	public float bMass = 0.9f;

	public float bDamping = 0.75f;

	public bool updateManually;

	private Vector3 _dynamicPosition;

	private Vector3 _velocity;

	private bool _started;

	private void LateUpdate()
	{
		if (!updateManually)
		{
			ManualUpdate();
		}
	}

	public void ManualUpdate()
	{
		Vector3 target = transform.position + transform.TransformDirection(boneAxis * targetDistance);
		if (!_started)
		{
			Restart();
		}
		Vector3 localForce = transform.InverseTransformDirection(target - _dynamicPosition);
		Vector3 force = transform.TransformDirection(Vector3.Scale(localForce, axisStiffness));
		_velocity += force / bMass * (1f - bDamping);
		_velocity *= bDamping;
		_dynamicPosition += _velocity + force;
		Vector3 up = transform.TransformDirection(boneUpAxis);
		Quaternion aim = Quaternion.LookRotation(_dynamicPosition - transform.position, up);
		Quaternion axisToForward = Quaternion.Inverse(Quaternion.LookRotation(boneAxis, boneUpAxis));
		transform.rotation = aim * axisToForward * Quaternion.Euler(boneFixRotation);
	}

	/// <summary>
	/// Puts the point back on the bone's axis, at rest.
	/// </summary>
	public void Restart()
	{
		_dynamicPosition = transform.position + transform.TransformDirection(boneAxis * targetDistance);
		_velocity = Vector3.zero;
		_started = true;
	}

	/// <summary>
	/// Ends the motion; with resetToRest the point is put back on the bone's axis first.
	/// </summary>
	public void Stop(bool resetToRest)
	{
		if (resetToRest)
		{
			Restart();
		}
		_velocity = Vector3.zero;
		_started = false;
	}
}
