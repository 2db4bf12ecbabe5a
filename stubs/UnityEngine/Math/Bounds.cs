// Engine stand-in: 3D axis-aligned bounding box given by centre and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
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

        public Vector3 extents
        {
            get => _extents;
            set => _extents = value;
        }

        public Vector3 size
        {
            get => _extents * 2f;
            set => _extents = value * 0.5f;
        }

        public Vector3 min
        {
            get => _center - _extents;
            set => SetMinMax(value, max);
        }

        public Vector3 max
        {
            get => _center + _extents;
            set => SetMinMax(min, value);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            _extents = (max - min) * 0.5f;
            _center = min + _extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public void Expand(float amount)
        {
            _extents += new Vector3(amount, amount, amount) * 0.5f;
        }

        public void Expand(Vector3 amount)
        {
            _extents += amount * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            return point.x >= lower.x && point.x <= upper.x
                && point.y >= lower.y && point.y <= upper.y
                && point.z >= lower.z && point.z <= upper.z;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            Vector3 otherLower = bounds.min;
            Vector3 otherUpper = bounds.max;
            return lower.x <= otherUpper.x && upper.x >= otherLower.x
                && lower.y <= otherUpper.y && upper.y >= otherLower.y
                && lower.z <= otherUpper.z && upper.z >= otherLower.z;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lower = min;
            Vector3 upper = max;
            return new Vector3(
                Mathf.Clamp(point.x, lower.x, upper.x),
                Mathf.Clamp(point.y, lower.y, upper.y),
                Mathf.Clamp(point.z, lower.z, upper.z));
        }

        public float SqrDistance(Vector3 point)
        {
            return (ClosestPoint(point) - point).sqrMagnitude;
        }

        public bool IntersectRay(Ray ray)
        {
            return IntersectRay(ray, out _);
        }

        // Slab test; a ray that starts inside hits at distance 0.
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 lower = min;
            Vector3 upper = max;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float start = origin[axis];
                float step = direction[axis];
                if (Math.Abs(step) < 1e-12f)
                {
                    if (start < lower[axis] || start > upper[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lower[axis] - start) / step;
                float t2 = (upper[axis] - start) / step;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (far < near || far < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = Math.Max(near, 0f);
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs._center == rhs._center && lhs._extents == rhs._extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Bounds other)
        {
            return _center.Equals(other._center) && _extents.Equals(other._extents);
        }

        public override bool Equals(object other)
        {
            return other is Bounds bounds && Equals(bounds);
        }

        public override int GetHashCode()
        {
            return _center.GetHashCode() ^ (_extents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _center, _extents);
        }
    }
}
