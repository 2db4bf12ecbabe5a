// Engine stand-in: a mesh that keeps its vertices, triangles and bounds, and the filter holding it.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[] _triangles = new int[0];
        internal MeshFilter _owner;

        public Mesh()
        {
            name = string.Empty;
        }

        // Reads and writes copies; writing recalculates the bounds.
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                // Any vertex array is taken here, even one smaller than the current triangles
                // reference, while Unity logs an error when the vertices are fewer than the
                // triangles use.
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set
            {
                int[] triangles = value ?? new int[0];
                // Only the index range is checked here; Unity also logs an error and keeps the old
                // triangles when the index count is not a multiple of three.
                foreach (int index in triangles)
                {
                    if (index < 0 || index >= _vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                _triangles = (int[])triangles.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            Bounds result = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                result.Encapsulate(v);
            }
            bounds = result;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _triangles = new int[0];
            bounds = default(Bounds);
        }

        internal void CopyFrom(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            _triangles = (int[])source._triangles.Clone();
            bounds = source.bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Reading gives this filter its own copy of the shared mesh, made once; writing shares.
        public Mesh mesh
        {
            get
            {
                Mesh shared = sharedMesh;
                if (shared != null && shared._owner != this)
                {
                    Mesh copy = new Mesh();
                    copy.CopyFrom(shared);
                    copy.name = shared.name + " Instance";
                    copy._owner = this;
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
