// Engine stand-in: renderers, their materials (.material makes an own copy once) and world bounds.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Reading gives this renderer its own copy of the first material, made once.
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0)
                {
                    return null;
                }
                return _sharedMaterials[0] = OwnCopy(_sharedMaterials[0]);
            }
            set { sharedMaterial = value; }
        }

        // The world axis-aligned box around what it draws; an empty box at its position when it
        // has nothing to draw.
        public Bounds bounds
        {
            get
            {
                Bounds? local = LocalBounds();
                if (!local.HasValue)
                {
                    return WorldBounds();
                }
                Vector3 min = local.Value.min;
                Vector3 max = local.Value.max;
                Bounds result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    result.Encapsulate(transform.TransformPoint(corner));
                }
                return result;
            }
        }

        // The box in the renderer's own space, or null when it draws nothing that has one.
        internal virtual Bounds? LocalBounds()
        {
            return null;
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        private Material OwnCopy(Material shared)
        {
            if (shared == null || shared._owner == this)
            {
                return shared;
            }
            Material copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            copy._owner = this;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            return mesh != null ? mesh.bounds : (Bounds?)null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public bool updateWhenOffscreen { get; set; }

        // Bones move nothing here: the baked mesh is the shared mesh as it is.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null)
            {
                mesh.Clear();
                return;
            }
            mesh.CopyFrom(sharedMesh);
        }

        internal override Bounds? LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : (Bounds?)null;
        }
    }

    public class SpriteRenderer : Renderer
    {
    }
}
