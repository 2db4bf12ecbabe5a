// Engine stand-in: Collision and ContactPoint, what an OnCollision message tells about the other side.

namespace UnityEngine
{
    public struct ContactPoint
    {
        /// <summary>
        /// Only point is readable here; Unity's ContactPoint also exposes normal, thisCollider,
        /// otherCollider and separation.
        /// </summary>
        private Vector3 _point;
        private Vector3 _normal;
        private Collider _thisCollider;
        private Collider _otherCollider;

        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            _point = point;
            _normal = normal;
            _thisCollider = thisCollider;
            _otherCollider = otherCollider;
        }

        public Vector3 point
        {
            get { return _point; }
        }
    }

    public class Collision
    {
        private readonly Collider _collider;
        private readonly Vector3 _relativeVelocity;
        private readonly ContactPoint[] _contacts;

        internal Collision(Collider collider, Vector3 relativeVelocity, ContactPoint[] contacts)
        {
            _collider = collider;
            _relativeVelocity = relativeVelocity;
            _contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider
        {
            get { return _collider; }
        }

        public Rigidbody rigidbody
        {
            get { return _collider != null ? _collider.attachedRigidbody : null; }
        }

        // The body's object and transform when the other collider belongs to one, else the collider's.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : _collider != null ? _collider.transform : null;
            }
        }

        public GameObject gameObject
        {
            get
            {
                Transform t = transform;
                return t != null ? t.gameObject : null;
            }
        }

        public Vector3 relativeVelocity
        {
            get { return _relativeVelocity; }
        }

        /// <summary>
        /// Returns one shared array on every read, where Unity's builds a new array each time.
        /// </summary>
        public ContactPoint[] contacts
        {
            get { return _contacts; }
        }
    }
}
