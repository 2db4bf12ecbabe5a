// Engine stand-in: keyed curve evaluated as cubic Hermite segments, clamped outside its keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve()
        {
            _keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Reads and writes copies; writing sorts the keys by time.
        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set
            {
                Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                _keys = sorted;
            }
        }

        public int length => _keys.Length;

        /// <summary>
        /// Always holds the first or last value outside the keys here; Unity's curve can also loop
        /// or ping-pong there through its wrap modes.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = _keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = _keys[0];
            Keyframe last = _keys[count - 1];
            if (count == 1 || time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int index = 1;
            while (index < count - 1 && _keys[index].time <= time)
            {
                index++;
            }
            Keyframe start = _keys[index - 1];
            Keyframe end = _keys[index];
            return EvaluateSegment(start, end, time);
        }

        private static float EvaluateSegment(Keyframe start, Keyframe end, float time)
        {
            float span = end.time - start.time;
            if (span <= 0f)
            {
                return end.value;
            }
            // An infinite tangent makes the segment a step that holds the start value.
            if (float.IsInfinity(start.outTangent) || float.IsInfinity(end.inTangent))
            {
                return start.value;
            }
            float t = (time - start.time) / span;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * start.value + h10 * span * start.outTangent + h01 * end.value + h11 * span * end.inTangent;
        }
    }
}
