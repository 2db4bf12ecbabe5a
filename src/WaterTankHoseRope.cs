/*
 * Simulates a hanging hose as a chain of Verlet points joined by distance edges, and drives the
 * transforms listed in points from top to bottom. Setup builds the points and edges from the
 * transforms' current positions and pins the top point. Tick integrates every point, relaxes the
 * edges once and re-aims each segment. PinEndTo and StopPinning attach and release the bottom
 * point, and both also move the top point's parent, so the top anchor follows the pinned end and
 * eases back after release. Setup must run before Tick, PinEndTo or StopPinning.
 */
using UnityEngine;

public class WaterTankHoseRope : UpdateManagedBehaviour,  ISetuppable
{
		[Tooltip ("Top to bottom")]
		public		Transform[]	points;
		public		JiggleBone	endJiggleBone;
		private		Vector3		_originalEndPos;
		private		Vector3		_originalStartPos;

		[System.NonSerialized]
		public		Vector3		originPos;
		[HideInInspector]
		public		Vector3		generalOffset;

		private		VerletPoint[]	_verletPoints;
		private		VerletEdge[]	_verletEdges;

		public		float		stiffness = 0.5f;
		public		float		damping = 1;
		public		float		mass = 1;
		public		float		gravityMultiplier = 1;
		public		float		maxLength = 1;

		#region Public

		public void Setup ()
		{
				_verletPoints = new VerletPoint[points.Length];
				for (int i = 0; i < _verletPoints.Length; i++) {
						_verletPoints [i] = new VerletPoint ();
						_verletPoints [i].trans = points [i];
						_verletPoints [i].acceleration = Vector3.zero;
						_verletPoints [i].oldPos = _verletPoints [i].trans.position;
						_verletPoints [i].origPos = _verletPoints [i].oldPos;
						// The last point weighs five times the others, so mass 1 gives 1, 1, ...,
						// 5.
						_verletPoints [i].mass = ((i != _verletPoints.Length - 1) ? 1f : 5f) * mass;
						if (i == 0) {
								_verletPoints [i].PinTo (_verletPoints [i].oldPos);
						}
				}
				// originPos and _originalEndPos hold the top point's start position, and
				// _originalStartPos holds the bottom point's; points must not be empty at this
				// step.
				originPos = _verletPoints [0].origPos;
				_originalEndPos = originPos;
				_originalStartPos = _verletPoints [_verletPoints.Length - 1].origPos;
				float totalLength = 0f;
				_verletEdges = new VerletEdge[_verletPoints.Length - 1];
				for (int i = 0; i < _verletEdges.Length; i++) {
						_verletEdges [i] = new VerletEdge ();
						_verletEdges [i].v1 = _verletPoints [i];
						_verletEdges [i].v2 = _verletPoints [i + 1];
						_verletEdges [i].origDistance = Vector3.Distance (_verletEdges [i].v1.pos, _verletEdges [i].v2.pos);
						totalLength += _verletEdges [i].origDistance;
				}
				// maxLength changes here from a factor into a length: 1.5 with segments summing to
				// 2 gives 3.
				maxLength *= totalLength;
				// Detaches the first point's parent from its own parent, so it can be placed
				// directly in world space.
				points [0].transform.parent.parent = null;
		}

		protected override void Destroy ()
		{
		}

		public void StopPinning ()
		{
				Transform parent = _verletPoints [0].trans.parent;
				// Each call closes only fixedDeltaTime*2 of the gap to the start position, so this
				// must be called repeatedly for the anchor to settle.
				parent.position = Vector3.Lerp (parent.position, _originalEndPos, Time.fixedDeltaTime * 2f);
				VerletPoint verletPoint = _verletPoints [_verletPoints.Length - 1];
				// The jiggle bone restarts only on the change from pinned to free.
				if (verletPoint.pinned) {
						endJiggleBone.Restart ();
				}
				verletPoint.StopPinning ();
				endJiggleBone.ManualUpdate ();
		}

		public void PinEndTo (Vector3 pos, Quaternion rot)
		{
				Vector3 anchorOffset = pos - _originalStartPos;
				// The anchor moves by a scaled share of the end's offset: (1, -2, 0) becomes (0.7,
				// 0.6, 0), so the anchor never drops below its start height.
				anchorOffset.y = Mathf.Max (0f, Mathf.Abs (anchorOffset.y) * 0.3f);
				anchorOffset.x *= 0.7f;
				_verletPoints [0].trans.parent.position = _originalEndPos + anchorOffset;
				_verletPoints [_verletPoints.Length - 1].trans.rotation = rot;
				_verletPoints [_verletPoints.Length - 1].MoveTo (pos);
		}

		public void Tick ()
		{
				// generalOffset is how far the top point has moved from originPos; adding it to
				// every point's pos lets the simulation see positions as if the anchor had not
				// moved.
				generalOffset = originPos - _verletPoints [0].trans.position;
				for (int i = 0; i < _verletPoints.Length; i++) {
						VerletPoint verletPoint = _verletPoints [i];
						verletPoint.offset = generalOffset;
						verletPoint.Update (damping, gravityMultiplier);
				}
				// A single relaxation pass per tick, bottom edge first.
				for (int i = _verletEdges.Length - 1; i >= 0; i--) {
						_verletEdges [i].Update (stiffness);
				}
				UpdateTransform ();
		}
		#endregion
		#region Private

		private void UpdateTransform ()
		{
				for (int i = 1; i < _verletPoints.Length; i++) {
						VerletEdge verletEdge = _verletEdges [i - 1];
						// Each segment's up axis points from the lower point to the upper one; the
						// last point is never aimed here.
						_verletPoints [i - 1].trans.up = (verletEdge.v1.pos - verletEdge.v2.pos).normalized;
				}
		}
		#endregion
}


class VerletPoint
{
		public Transform	trans;
		public Vector3		offset;
		public Vector3		speed;
		public float		mass;

		public Vector3		origPos;
		public Vector3		oldPos;
		public Vector3		acceleration;

		public Vector3		pinPosition;

		private Vector3 _accel;

		public bool pinned;
		public bool moveTo;

		#region Public
		public Vector3 pos {
				get { return trans.position + offset; }
		}

		public void Update (float damping, float gravityMultipliers)
		{
				Vector3 pos = this.pos;
				Vector3 gravity = Physics.gravity * gravityMultipliers;
				ApplyForce (gravity);
				speed = pos - oldPos;
				if (!pinned) {
						// Verlet step that keeps 98% of last tick's motion and adds
						// damping*acceleration*dt². With gravity -9.81, mass 1, damping 1 and
						// fixedDeltaTime 0.02, that adds about -0.0039 per tick.
						trans.position += speed * 0.98f + (damping * acceleration) * Mathf.Pow (Time.fixedDeltaTime, 2);
				} else if (moveTo) {
						trans.position = pinPosition;
				} else {
						// A point pinned by PinTo holds its local position, and one pinned by
						// MoveTo holds its world position.
						trans.localPosition = pinPosition;
				}
				oldPos = pos;
				// Forces act for one tick only.
				acceleration = Vector3.zero;
		}

		public void ApplyForce (Vector3 force)
		{
				acceleration += force * mass;
		}

		public void StopPinning ()
		{
				if (pinned) {
						pinned = false;
				}
				moveTo = false;
		}

		public void PinTo (Vector3 pos)
		{
				pinned = true;
				pinPosition = trans.InverseTransformPoint (pos);
		}

		public void MoveTo (Vector3 pos)
		{
				pinned = true;
				moveTo = true;
				pinPosition = pos;
		}
		#endregion
}


class VerletEdge
{
		public VerletPoint	v1;
		public VerletPoint	v2;
		public float		origDistance;

		private float modifier;

		#region Public
		public float elasticity {
				// Ratio of current length to 2.5 times rest length, so an edge at rest gives 0.4.
				get { return Vector3.Distance (v1.pos, v2.pos) / (origDistance * 2.5f); }
		}

		public void Update (float stiffness)
		{
				Vector3 pos = v2.pos - v1.pos;
				float magnitude = pos.magnitude;
				float stretch = magnitude - origDistance;
				pos /= magnitude;
				modifier = ((stretch * 0.5f) * stiffness);
				if (!v1.pinned) {
						// Each free end moves by half of stiffness times the stretch, and doubles
						// that when the other end is pinned. For example, rest 1, current 1.4 and
						// stiffness 0.5 move each end by 0.1, leaving a gap of 1.2, or move the
						// single free end by 0.2.
						v1.trans.position += pos * (modifier * (!v2.pinned ? 1f : 2f));
				}
				if (!v2.pinned) {
						v2.trans.position -= pos * (modifier * (!v1.pinned ? 1f : 2f));
				}
		}
		#endregion
}
