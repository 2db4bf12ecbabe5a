// Engine stand-in: 3D axis-aligned bounding box given by centre and extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        public Vector3 size
        {
            get => _extents * 2f;
            set => _extents = value * 0.5f;
        }

        public Vector3 extents
        {
            get => _extents;
            set => _extents = value;
        }

        public Vector3 min => _center - _extents;

        public Vector3 max => _center + _extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            SetMinMax(
                new Vector3(Math.Min(lower.x, point.x), Math.Min(lower.y, point.y), Math.Min(lower.z, point.z)),
                new Vector3(Math.Max(upper.x, point.x), Math.Max(upper.y, point.y), Math.Max(upper.z, point.z)));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        // Grows the size by amount, half on each side.
        public void Expand(Vector3 amount)
        {
            _extents += amount * 0.5f;
        }

        public void Expand(float amount)
        {
            Expand(new Vector3(amount, amount, amount));
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            return new Vector3(Mathf.Clamp(point.x, lower.x, upper.x), Mathf.Clamp(point.y, lower.y, upper.y), Mathf.Clamp(point.z, lower.z, upper.z));
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            return point.x >= lower.x && point.x <= upper.x
                && point.y >= lower.y && point.y <= upper.y
                && point.z >= lower.z && point.z <= upper.z;
        }

        public float SqrDistance(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            Vector3 closest = new Vector3(
                Mathf.Clamp(point.x, lower.x, upper.x),
                Mathf.Clamp(point.y, lower.y, upper.y),
                Mathf.Clamp(point.z, lower.z, upper.z));
            return (closest - point).sqrMagnitude;
        }

        // Slab test: true when the ray, or its start point, meets the box.
        public bool IntersectRay(Ray ray)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 lower = min;
            Vector3 upper = max;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            return ClipSlab(origin.x, direction.x, lower.x, upper.x, ref near, ref far)
                && ClipSlab(origin.y, direction.y, lower.y, upper.y, ref near, ref far)
                && ClipSlab(origin.z, direction.z, lower.z, upper.z, ref near, ref far)
                && far >= 0f;
        }

        private static bool ClipSlab(float start, float step, float lower, float upper, ref float near, ref float far)
        {
            if (Math.Abs(step) < 1e-12f)
            {
                return start >= lower && start <= upper;
            }
            float t1 = (lower - start) / step;
            float t2 = (upper - start) / step;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        /// <summary>
        /// Private here, unlike Unity, where SetMinMax is public.
        /// </summary>
        private void SetMinMax(Vector3 lower, Vector3 upper)
        {
            _extents = (upper - lower) * 0.5f;
            _center = lower + _extents;
        }
    }
}
