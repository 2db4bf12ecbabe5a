using UnityEngine;

/// <summary>
/// Turns its transform from the rest pose toward a point, by a weight that eases in and out.
/// localMovementAxisFactor scales the look direction in the parent's space, so an axis at 0 does
/// not follow the target.
/// </summary>
public class LookAtTransform : MonoBehaviour
{
	public Vector3 localMovementAxisFactor = Vector3.one;

	private Quaternion _restLocalRotation;

	private Vector3 _restLocalForward;

	private float _weight;

	public void Setup()
	{
		_restLocalRotation = transform.localRotation;
		_restLocalForward = _restLocalRotation * Vector3.forward;
		_weight = 0f;
	}

	/// <summary>
	/// speed is the share of the way to the wanted weight covered per 1/60 s. True once the
	/// weight has settled there.
	/// </summary>
	public bool LookAt(Vector3 position, float weight, float speed, Vector3? upVector = null)
	{
		_weight = Mathf.Lerp(_weight, weight, Mathf.Clamp01(speed * 60f));
		if (Mathf.Abs(_weight - weight) < 0.01f)
		{
			_weight = weight;
		}
		Transform parent = transform.parent;
		Vector3 direction = (parent != null) ? parent.InverseTransformDirection(position - transform.position) : (position - transform.position);
		direction = Vector3.Scale(direction, localMovementAxisFactor);
		Quaternion look = _restLocalRotation;
		if (direction.sqrMagnitude > 0.0001f)
		{
			look = Quaternion.FromToRotation(_restLocalForward, direction) * _restLocalRotation;
		}
		transform.localRotation = Quaternion.Slerp(_restLocalRotation, look, _weight);
		return _weight == weight;
	}

	public void Reset()
	{
		_weight = 0f;
		transform.localRotation = _restLocalRotation;
	}
}
