// Engine stand-in: RaycastHit, what a ray cast found.

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit also has transform, triangleIndex and texture coordinate members, which
    /// this stub lacks.
    /// </summary>
    public struct RaycastHit
    {
        private Collider _collider;
        private Vector3 _point;
        private Vector3 _normal;
        private float _distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            _collider = collider;
            _point = point;
            _normal = normal;
            _distance = distance;
        }

        public Collider collider
        {
            get { return _collider; }
        }

        public Vector3 point
        {
            get { return _point; }
        }

        public Vector3 normal
        {
            get { return _normal; }
        }

        public float distance
        {
            get { return _distance; }
        }

        public Rigidbody rigidbody
        {
            get { return _collider != null ? _collider.attachedRigidbody : null; }
        }
    }
}
