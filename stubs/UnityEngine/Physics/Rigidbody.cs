// Engine stand-in: Rigidbody, plain: it keeps its velocities and reads and writes its transform; forces change velocity at once.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has VelocityChange = 2; cast here, it falls to the default branch of
    /// VelocityChange and adds the amount unchanged, as Unity does.
    /// </summary>
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        Acceleration = 5
    }

    /// <summary>
    /// Unity also has FreezeRotation = 112 and FreezeAll = 126.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14
    }

    public class Rigidbody : Component
    {
        private float _mass = 1f;
        private Vector3? _inertiaTensor;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public bool detectCollisions { get; set; } = true;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public float maxAngularVelocity { get; set; } = 7f;

        public RigidbodyConstraints constraints { get; set; }

        public Vector3 centerOfMass { get; set; }

        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

        public float mass
        {
            get { return _mass; }
            set { _mass = Mathf.Max(value, 1e-7f); }
        }

        // Unless set, that of a solid box of the body's mass filling its collider's bounds (a unit cube without one).
        public Vector3 inertiaTensor
        {
            get { return _inertiaTensor ?? BoxInertia(); }
            set { _inertiaTensor = value; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Writes the transform at once, unlike Unity, where MovePosition and MoveRotation take
        /// effect through the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            Vector3 change = VelocityChange(force, mode, _mass);
            RigidbodyConstraints frozen = constraints;
            if ((frozen & RigidbodyConstraints.FreezePositionX) != 0)
            {
                change.x = 0f;
            }
            if ((frozen & RigidbodyConstraints.FreezePositionY) != 0)
            {
                change.y = 0f;
            }
            if ((frozen & RigidbodyConstraints.FreezePositionZ) != 0)
            {
                change.z = 0f;
            }
            velocity += change;
        }

        // The change of angular velocity is the torque through the inverse inertia tensor, in its principal frame.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            Vector3 impulse = VelocityChange(torque, mode, 1f);
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                Quaternion frame = transform.rotation * inertiaTensorRotation;
                Vector3 local = Quaternion.Inverse(frame) * impulse;
                Vector3 tensor = inertiaTensor;
                for (int axis = 0; axis < 3; axis++)
                {
                    local[axis] = tensor[axis] > 1e-7f ? local[axis] / tensor[axis] : 0f;
                }
                impulse = frame * local;
            }
            RigidbodyConstraints frozen = constraints;
            Vector3 change = impulse;
            if ((frozen & RigidbodyConstraints.FreezeRotationX) != 0)
            {
                change.x = 0f;
            }
            if ((frozen & RigidbodyConstraints.FreezeRotationY) != 0)
            {
                change.y = 0f;
            }
            if ((frozen & RigidbodyConstraints.FreezeRotationZ) != 0)
            {
                change.z = 0f;
            }
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + change, maxAngularVelocity);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
        }

        private static Vector3 VelocityChange(Vector3 amount, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    return amount * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration:
                    return amount * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return amount / mass;
                default:
                    return amount;
            }
        }

        /// <summary>
        /// Unity works the tensor out from the colliders' real shapes; here a mass of 12 in world
        /// bounds 1 by 2 by 3 gives (4+9, 1+9, 1+4) = (13, 10, 5).
        /// </summary>
        private Vector3 BoxInertia()
        {
            Collider collider = GetComponent<Collider>();
            Vector3 size = collider != null ? collider.WorldBounds().size : Vector3.one;
            Vector3 square = Vector3.Scale(size, size);
            return new Vector3(square.y + square.z, square.x + square.z, square.x + square.y) * (_mass / 12f);
        }
    }
}
