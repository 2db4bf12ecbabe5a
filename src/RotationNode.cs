/*
 * Setup stores the base rotation; SetZRotation sets that base turned by the given z degrees, so
 * calls never accumulate.
 */
using UnityEngine;

[System.Serializable]
public class RotationNode {
	public Transform transform;

	Quaternion _originalRotation;

	public void Setup() {
		_originalRotation = transform.localRotation;
	}

	public void SetZRotation(float zRotation) {
		transform.localRotation = _originalRotation * Quaternion.Euler(0, 0, zRotation);
	}
}
