// Engine stand-in: Collider2D and its box shape, lying in the XY plane at the transform's depth.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        // The world-space box around the shape, flat in Z; empty (at the origin) while disabled or inactive.
        public Bounds bounds
        {
            get
            {
                if (_destroyed || !enabled || !gameObject.activeInHierarchy)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return WorldBounds();
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (_destroyed || !enabled || !gameObject.activeInHierarchy)
            {
                return false;
            }
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return ContainsLocal(new Vector2(local.x - offset.x, local.y - offset.y));
        }

        internal abstract Bounds WorldBounds();

        internal abstract bool ContainsLocal(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>
        /// This stub's box has no edgeRadius; Unity's box collider 2D can also grow and round its
        /// shape by edgeRadius, which starts at zero.
        /// </summary>
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds WorldBounds()
        {
            Bounds box = Collider.BoxAround(transform, new Vector3(offset.x, offset.y, 0f), new Vector3(size.x, size.y, 0f));
            Vector3 center = box.center;
            Vector3 extents = box.extents;
            center.z = transform.position.z;
            extents.z = 0f;
            box.center = center;
            box.extents = extents;
            return box;
        }

        internal override bool ContainsLocal(Vector2 point)
        {
            return Math.Abs(point.x) <= Math.Abs(size.x) * 0.5f && Math.Abs(point.y) <= Math.Abs(size.y) * 0.5f;
        }
    }
}
