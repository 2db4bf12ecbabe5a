/*
 * Lets a touch drag objects on the WaterObject layer through a spring joint. ShouldReceiveTouch
 * picks the rigidbody under the touch, and ReceiveTouch connects it to the joint. FixedTick then
 * moves the joint's own body toward the touch until release, when the connection and the retained
 * touch state are dropped.
 */
using UnityEngine;

public class WaterTankObjectManipulator : UpdateManagedBehaviour,  ISetuppable, IFixedTickable, ITouchReceiver
{
		public	SpringJoint	springJoint;

		private Rigidbody	_springJointRigidBody;
		private	PanState	panState;
		private	Rigidbody	_rigidbody;
		private	int		_objectLayerMask;

		#region Public
		public void Setup ()
		{
				_springJointRigidBody = springJoint.GetComponent<Rigidbody> ();
			    _objectLayerMask = 1 << LayerMask.NameToLayer("WaterObject");
		}

        public void FixedTick()
        {
            if(panState != null)
            {
                // The joint body closes 20*fixedDeltaTime of the gap each step, toward the touch
                // point clamped to the walls.
                if (panState.IsHeld ())
                {
                    Vector3 pos = panState.CurrentTransformedPosition;
                    CollisionManager.Instance.ClampPositionToWalls(ref pos, default(Bounds));
                    _springJointRigidBody.MovePosition(Vector3.Lerp(_springJointRigidBody.position, pos, Time.fixedDeltaTime * 20f));
                }
                else if (panState.IsReleased ())
                {
                    springJoint.connectedBody = null;
                    panState.Unretain();
                    panState = null;
                }
            }
        }

		protected override void Destroy()
		{
		}

		public bool ShouldReceiveTouch (STTouch touch)
		{
				// A new grab is accepted only when no drag is in progress; the hit rigidbody is
				// kept for ReceiveTouch.
				if (panState == null) {
						_rigidbody = null;
						RaycastHit hitInfo;
						if (Physics.Raycast (touch.ToRay (), out hitInfo, 100f, _objectLayerMask)) {
								_rigidbody = hitInfo.rigidbody;
								return true;
						}
				}
				return false;
		}

		public void ReceiveTouch (STTouch touch)
		{
				panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState <PanState> ();
				panState.Setup (touch, TouchToPosition, TouchOffset);
				springJoint.transform.position = _rigidbody.transform.position;
				springJoint.connectedBody = _rigidbody;
				// The spring falls from 5 at mass 0 to 0 at mass 5 and above, so mass 2 gives 3.
				springJoint.spring = Mathf.Lerp(5f, 0f, _rigidbody.mass / 5f);
				_springJointRigidBody.mass = _rigidbody.mass;
		}

		public int GetTouchPriority ()
		{
				return 2;
		}

		public Vector3 TouchToPosition (STTouch touch)
		{
				// Touches map onto the z = 0 plane.
				return SimplyTouch.PositionAtZPerspective (touch.Position, 0f, null);
		}

		public Vector3 TouchOffset (Vector3 touchPos)
		{
				return Vector3.zero;
		}
		#endregion
}
