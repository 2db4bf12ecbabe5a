// Engine stand-in: Collider and its box, sphere and capsule shapes, answering ray casts from their world bounds.
using System;

namespace UnityEngine
{
    public abstract class Collider : Behaviour
    {
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // The world-space box around the shape; empty (at the origin) while disabled or inactive.
        public Bounds bounds
        {
            get { return IsLive ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); }
        }

        internal bool IsLive
        {
            get { return !_destroyed && enabled && gameObject.activeInHierarchy; }
        }

        internal abstract Bounds WorldBounds();

        /// <summary>
        /// This tests the axis-aligned world bounds, not the shape, so a sphere, a capsule or a
        /// rotated box is also hit at its box corners. Unity tests the true shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return IsLive && Cast(ray, maxDistance, ref hitInfo);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        // Slab test against the world bounds; a ray that starts inside the bounds does not hit them.
        internal bool Cast(Ray ray, float maxDistance, ref RaycastHit hitInfo)
        {
            Bounds box = WorldBounds();
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 lower = box.min;
            Vector3 upper = box.max;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int nearAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float start = origin[axis];
                float step = direction[axis];
                if (Math.Abs(step) < 1e-12f)
                {
                    if (start < lower[axis] || start > upper[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lower[axis] - start) / step;
                float t2 = (upper[axis] - start) / step;
                float entry = Math.Min(t1, t2);
                if (entry > near)
                {
                    near = entry;
                    nearAxis = axis;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (nearAxis < 0 || far < near || near < 0f || near > maxDistance)
            {
                return false;
            }
            Vector3 normal = Vector3.zero;
            normal[nearAxis] = direction[nearAxis] > 0f ? -1f : 1f;
            hitInfo = new RaycastHit(this, ray.GetPoint(near), normal, near);
            return true;
        }

        internal static Bounds BoxAround(Transform transform, Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Bounds result = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 offset = new Vector3(
                    (corner & 1) == 0 ? -half.x : half.x,
                    (corner & 2) == 0 ? -half.y : half.y,
                    (corner & 4) == 0 ? -half.z : half.z);
                result.Encapsulate(transform.TransformPoint(center + offset));
            }
            return result;
        }

        internal static Vector3 AbsScale(Transform transform)
        {
            Vector3 scale = transform.lossyScale;
            return new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return BoxAround(transform, center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 scale = AbsScale(transform);
            float worldRadius = Math.Abs(radius) * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * worldRadius));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // The axis of the capsule: 0 for X, 1 for Y, 2 for Z.
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            int axis = Mathf.Clamp(direction, 0, 2);
            Vector3 scale = AbsScale(transform);
            float across = axis == 0 ? Mathf.Max(scale.y, scale.z) : axis == 1 ? Mathf.Max(scale.x, scale.z) : Mathf.Max(scale.x, scale.y);
            float worldRadius = Math.Abs(radius) * across;
            float halfHeight = Mathf.Max(Math.Abs(height) * scale[axis] * 0.5f, worldRadius);
            Vector3 localAxis = Vector3.zero;
            localAxis[axis] = 1f;
            Vector3 worldAxis = transform.TransformDirection(localAxis).normalized * (halfHeight - worldRadius);
            Vector3 worldCenter = transform.TransformPoint(center);
            Bounds result = new Bounds(worldCenter + worldAxis, Vector3.zero);
            result.Encapsulate(worldCenter - worldAxis);
            result.Expand(2f * worldRadius);
            return result;
        }
    }
}
