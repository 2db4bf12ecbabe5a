// Engine stand-in: what an animator reports about a state it plays.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int _shortNameHash;
        private readonly int _fullPathHash;
        private readonly float _normalizedTime;
        private readonly float _length;
        private readonly float _speed;
        private readonly bool _loop;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length, float speed, bool loop)
        {
            _shortNameHash = shortNameHash;
            _fullPathHash = fullPathHash;
            _normalizedTime = normalizedTime;
            _length = length;
            _speed = speed;
            _loop = loop;
        }

        public int shortNameHash
        {
            get { return _shortNameHash; }
        }

        /// <summary>Time in the state over its length: the integer part counts the loops.</summary>
        public float normalizedTime
        {
            get { return _normalizedTime; }
        }

        public float length
        {
            get { return _length; }
        }

        public bool loop
        {
            get { return _loop; }
        }
    }
}
