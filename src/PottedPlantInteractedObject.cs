/*
 * Follows an object near a plant segment. Setup binds the object and, when it is a CharacterPlant,
 * plays its happy reaction and aims it in front of the segment. Each Tick makes the segment and
 * its neighbours look at the object, pokes the segment on a sharp change of velocity and reports
 * whether the object is still in range. UnSetup makes the next Tick skip the poke check.
 */
using UnityEngine;

[System.Serializable]
public class PottedPlantInteractedObject {

	public Transform poi;
	public PottedPlantSegment segment;

	public static float maxDist = 6f;

	Collider _poiCollider;
	CharacterPlant _plant;

	GameObject poiGO;
	Vector3 _prevPos, _velocity;

	bool _unsetup = true;

	public void Setup(Transform transform, PottedPlantSegment segment) {
		poi = transform;
		poiGO = transform.gameObject;
		this.segment = segment;

		_poiCollider = poi.GetComponent<Collider>();
		_plant = transform.GetComponent<CharacterPlant>();
		if (_plant != null) {
			_plant.AnimateHappyReaction();
			_plant.characterReactor.LookAtThenReact(segment.GetCenterPosition() + Vector3.forward * 5f, ReactionEnum.None, 0f, 1f, 0.3f, 1.5f, false);
		}
	}

	// return true if poi is close enough to plant
	public bool Tick() {
		if (poiGO == null || segment == null || segment.gameObject == null) {
			return false;
		}

		// The tracked object needs a Collider, because its bounds give the position.
		Bounds bounds = _poiCollider.bounds;
		Vector3 pos = bounds.center;

		Vector3 prevVelocity = _velocity;
		// Velocity uses the previous frame's centre; the first tick after setup reads against a
		// stale or zero position, hence the _unsetup guard below, which also drops that velocity.
		_velocity = (pos - _prevPos) / Time.deltaTime;
		_prevPos = pos;

		Vector3 segPos = segment.GetCenterPosition();
		Vector3 relPos = pos - segPos;
		// Depth counts a tenth and, above height 3, height counts triple. Example: an offset of
		// (3, 1, 10) at height 4 becomes (3, 3, 1), about 4.36, inside the 6.6 limit.
		relPos.z *= 0.1f;
		if (pos.y > 3) {
			relPos.y *= 3f;
		}
		float dist = relPos.magnitude;

		// The look target is moved to one unit in front of the segment on z.
		pos.z = segPos.z + 1;

		PropagateLookAt(pos, 5, 1f);

		if (!_unsetup) {
			if ((prevVelocity - _velocity).magnitude > 0.2f) {
				segment.PropagatePoke(0, 0, 1f);
			}
		} else {
			_unsetup = false;
			_velocity = Vector3.zero;
		}

		return dist < maxDist * 1.1f;
	}

	/// <summary>
	/// Asks GetSegment for offsets i and -i. Weight falls by 0.8 per level and stops under 0.05, so
	/// with 5 levels it ends near 0.33 and every level runs.
	/// </summary>
	void PropagateLookAt(Vector3 pos, int levels, float weight) {
		segment.LookAtPos(pos, weight);
		for (int i = 0; i < levels; i++) {
			weight *= 0.8f;
			if (weight < 0.05f) {
				break;
			}
			segment.pottedPlant.GetSegment(segment, i).LookAtPos(pos, weight);
			segment.pottedPlant.GetSegment(segment, -i).LookAtPos(pos, weight);
		}
	}
	
	public void UnSetup() {
		_unsetup = true;
	}
}
