// Engine stand-in: touches and keys, fed by the driver from a plan of timed gestures.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>
    /// Only three keys here; Unity's KeyCode has many more, with these same values.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Y = 121
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private sealed class Gesture
        {
            public int Finger;
            public float Start;
            public float Duration;
            public Vector2 From;
            public Vector2 To;
            public bool Began;
            public bool Ended;
            public Vector2 Last;
        }

        private static readonly List<Gesture> _gestures = new List<Gesture>();
        private static readonly List<KeyValuePair<KeyCode, float>> _keys = new List<KeyValuePair<KeyCode, float>>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        private static Touch[] _touches = new Touch[0];
        private static int _nextFinger;

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return _up.Contains(key);
        }

        /// <summary>A finger put down at a screen point at the given time and moved to another over the duration (at most its first half second), then lifted.</summary>
        internal static void AddGesture(Vector2 from, Vector2 to, float start, float duration)
        {
            _gestures.Add(new Gesture { Finger = _nextFinger++, From = from, To = to, Start = start, Duration = duration });
        }

        /// <summary>A key pressed at the given time and released on the next frame.</summary>
        internal static void AddKey(KeyCode key, float time)
        {
            _keys.Add(new KeyValuePair<KeyCode, float>(key, time));
        }

        internal static void Reset()
        {
            _gestures.Clear();
            _keys.Clear();
            _down.Clear();
            _up.Clear();
            _touches = new Touch[0];
        }

        internal static void Advance()
        {
            // Each planned key reads as down on one frame and up on the next, unlike Unity, where
            // up comes only when the key is let go.
            _up.Clear();
            _up.UnionWith(_down);
            _down.Clear();
            foreach (KeyValuePair<KeyCode, float> key in _keys.FindAll(k => k.Value <= Time.time))
            {
                _down.Add(key.Key);
            }
            _keys.RemoveAll(k => k.Value <= Time.time);
            List<Touch> touches = new List<Touch>();
            foreach (Gesture g in _gestures)
            {
                if (g.Ended || Time.time < g.Start)
                {
                    continue;
                }
                float t = g.Duration > 0f ? Mathf.Clamp01((Time.time - g.Start) / Mathf.Min(g.Duration, 0.5f)) : 1f;
                Vector2 position = Vector2.Lerp(g.From, g.To, t);
                TouchPhase phase;
                if (!g.Began)
                {
                    g.Began = true;
                    position = g.From;
                    phase = TouchPhase.Began;
                }
                else if (Time.time >= g.Start + g.Duration)
                {
                    g.Ended = true;
                    phase = TouchPhase.Ended;
                }
                else
                {
                    phase = (position - g.Last).sqrMagnitude < 1e-6f ? TouchPhase.Stationary : TouchPhase.Moved;
                }
                touches.Add(new Touch { fingerId = g.Finger, position = position, deltaPosition = position - g.Last, phase = phase });
                g.Last = position;
            }
            _gestures.RemoveAll(g => g.Ended);
            _touches = touches.ToArray();
        }
    }
}
