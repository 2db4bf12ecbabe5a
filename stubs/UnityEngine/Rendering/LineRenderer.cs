// Engine stand-in: a line renderer that keeps its points and width curve.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's class also has useWorldSpace and start and end widths and colours; this stub keeps
    /// only the points and the width curve.
    /// </summary>
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];
        private AnimationCurve _widthCurve = new AnimationCurve(new Keyframe(0f, 1f));

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public int numPositions
        {
            get { return positionCount; }
            set { positionCount = value; }
        }

        // Reads and writes copies, as Unity does.
        public AnimationCurve widthCurve
        {
            get { return new AnimationCurve(_widthCurve.keys); }
            set { _widthCurve = new AnimationCurve(value != null ? value.keys : new Keyframe[0]); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return _positions[index];
        }

        // Sets as many points as fit in positionCount.
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }

        // The points are in world space.
        internal override Bounds WorldBounds()
        {
            if (_positions.Length == 0)
            {
                return base.WorldBounds();
            }
            Bounds result = new Bounds(_positions[0], Vector3.zero);
            foreach (Vector3 p in _positions)
            {
                result.Encapsulate(p);
            }
            return result;
        }
    }
}
