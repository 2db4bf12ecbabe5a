/*
 * Measures the play space by raycasting from a center point toward walls, ceiling and floor on
 * Awake or Reset. It stores the result in sceneBounds, the wall extremes and the static floor
 * height. Callers then use those extremes and the Floor and Wall layer masks built here to clamp
 * positions, find floor below or above a point, and resolve moves against pushing shelves or
 * during jumps. ComputeWallBounds must run before GetFloorInfoOnMainFloor, because it records the
 * main floor collider that method casts against.
 */
using UnityEngine;

public class CollisionManager : SingleBehaviour<CollisionManager> {

	/// <summary>
	/// Awake fills the layer indices from layer names, and the masks are single-bit values built
	/// from them for Physics.Raycast.
	/// </summary>
	[System.NonSerialized] public int floorLayer;
    [System.NonSerialized] public int wallLayer;
    [System.NonSerialized] public int floorLayerMask;
    [System.NonSerialized] public int wallLayerMask;
    public Transform center;
    public Collider[] pushingShelfs;        // this are the shelfs the player directly interacts with
    public Collider[] shelfs;               // this are all shelf colliders (both pushing and not)
    /// <summary>
    /// ComputeWallBounds grows this box, and its min and max are copied into _wallMin and _wallMax.
    /// </summary>
    [System.NonSerialized] public Bounds sceneBounds;

    private Vector3 _wallMin;
    private Vector3 _wallMax;
    private Camera _mainCamera;
    private Collider _mainFloorCollider;
    /// <summary>
    /// Static copy of the lowest scene bound, refreshed on every Awake and Reset.
    /// </summary>
    public static float sFloorLevelY = 0f;

    public void Awake() {
        floorLayer = LayerMask.NameToLayer("Floor");
        floorLayerMask = 1 << floorLayer;

        wallLayer = LayerMask.NameToLayer("Wall");
        wallLayerMask = 1 << wallLayer;

        ComputeWallBounds();
        sFloorLevelY = _wallMin.y;
        _mainCamera = Camera.main;
    }

    public void Reset() {
        ComputeWallBounds();
        sFloorLevelY = _wallMin.y;
    }

    /// <summary>
    /// Hit data is copied only for a valid result, but isMainFloor is computed either way, from
    /// whatever collider floorInfo already holds.
    /// </summary>
    private void PopulateFloorInfoWithHit(ref FloorInfo floorInfo, RaycastHit hit) {
        if (floorInfo.isValid) {
            floorInfo.point = hit.point;
            floorInfo.normal = hit.normal;
            floorInfo.collider = hit.collider;
        }
        floorInfo.isMainFloor = floorInfo.collider == _mainFloorCollider;
    }

    public FloorInfo GetFloorInfoOnMainFloor(Vector3 position) {
        Ray r = new Ray(position, Vector3.down);
        RaycastHit hit = new RaycastHit();
        FloorInfo floorInfo = new FloorInfo { isValid = false };

        // Casts 100 units down against the main floor collider alone, ignoring everything else on
        // the Floor layer.
        if (_mainFloorCollider.Raycast(r, out hit, 100f)) {
            floorInfo.isValid = true;
        }

        PopulateFloorInfoWithHit(ref floorInfo, hit);

        return floorInfo;
    }

    public bool IsShelfIndexBottomShelf(int index)
    {
        // Indices are positions in shelfs, as returned by IndexOfShelf.
        return index == 2 || index == 5;
    }

    public int IndexOfShelf(Collider collider)
    {
        // Linear search by collider identity that returns -1 when the collider is not in shelfs.
        for (int i = 0; i < shelfs.Length; i++)
        {
            if (shelfs[i] == collider)
            {
                return i;
            }
        }
        return -1;
    }

    public bool IsShelfCollider(Collider collider)
    {
        return this.IndexOfShelf(collider) >= 0;
    }

    public FloorInfo GetFloorInfoAbovePosition(Vector3 position)
    {
        return GetFloorInfoBelowPosition(position:position, direction:Vector3.up);
    }

    public FloorInfo GetFloorInfoBelowPosition(Vector3 position, Collider collider = null, Vector3 direction = default(Vector3))
    {
        // A default zero direction becomes straight down, so callers may omit it.
        if (direction.sqrMagnitude == 0) {
            direction.y = -1;
        }

        Ray r = new Ray(position, direction);
        RaycastHit hit = new RaycastHit();

        FloorInfo floorInfo = new FloorInfo { isValid = false };

        // The given collider is tried first, and only if it is absent or missed does the cast fall
        // back to any Floor-layer collider within 100 units.
        if (collider != null && collider.Raycast(r, out hit, 100f)) {
            floorInfo.isValid = true;
        }

        if (!floorInfo.isValid && Physics.Raycast(r, out hit, 100f, floorLayerMask))
        {
            floorInfo.isValid = true;
        }

        PopulateFloorInfoWithHit(ref floorInfo, hit);

        return floorInfo;
    }

    public Vector2 ComputeFloorDepthBoundsToScreenPos() {
        Camera c = _mainCamera;
        float minX = 0f;
        float minY = 0f;
        var theMax = sceneBounds.max;
        // Projects the origin column at the back (max z) and the front (min z) of the scene. The
        // result's x is the back point's screen y and its y is the front point's, giving the
        // vertical screen range the floor depth covers.
        Vector3 backTopPos = c.WorldToScreenPoint(new Vector3(minX, minY, theMax.z));
        Vector3 frontTopPos = c.WorldToScreenPoint(new Vector3(minX, minY, sceneBounds.min.z));

        return new Vector2(backTopPos.y, frontTopPos.y);
    }

    public bool RaycastWall(Vector3 position, Vector3 direction, out RaycastHit raycastHit) {
        Ray r = new Ray(position, direction);

        return Physics.Raycast(r, out raycastHit, 100f, wallLayerMask);
    }

    public bool ClampPositionToWalls(ref Vector3 position, Bounds bounds) {
        Vector3 extents = bounds.size;
        extents *= 0.5f;
        Vector3 newPosition = position;

        // X and z keep the whole bounds inside the walls: with walls at x 0 to 10 and width 2, x
        // is clamped to 1..9, so 9.5 becomes 9 and the method returns true. Y is only capped from
        // above, at the ceiling minus the full height, with no lower limit.
        newPosition.x = Mathf.Clamp(position.x, _wallMin.x + extents.x, _wallMax.x - extents.x);
        newPosition.y = Mathf.Min(position.y, _wallMax.y - extents.y*2);
        newPosition.z = Mathf.Clamp(position.z, _wallMin.z + extents.z, _wallMax.z - extents.z);

        bool movementCut = (newPosition - position).sqrMagnitude != 0;

        position.x = newPosition.x;
        position.y = newPosition.y;
        position.z = newPosition.z;

        return movementCut;
    }

    public bool IsPositionOverShelfSpace(Vector3 position)
    {
        for (int i=0; i<pushingShelfs.Length; i++)
        {
            Bounds bounds = pushingShelfs[i].bounds;
            // Pinning y and z to the shelf center makes the test depend on x alone, and because
            // position is a copy the caller's value is unchanged.
            position.y = bounds.center.y;
            position.z = bounds.center.z;
            if (bounds.Contains(position)) {
                return true;
            }
        }
        return false;
    }

    public Vector3 SolveShelfCollision(Vector3 oldPos, Vector3 newPos, bool flying = false) {
        RaycastHit info;
        // A correction happens only when a pushing shelf lies within 10 units above newPos; any
        // other hit, or none, leaves newPos as is.
        if (Physics.Raycast(newPos, Vector3.up, out info, 10f, CollisionManager.Instance.floorLayerMask))
        {
            bool found = false;
            for (var i=0; i<pushingShelfs.Length; i++)
            {
                if (pushingShelfs[i] == info.collider)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return newPos;
            }

            Bounds shelfBounds = info.collider.bounds;
            if (!flying) {
                // Coming from the left edge, x stops at the edge and the x distance travelled is
                // added to z instead: old x 0.9, new x 1.3 and edge 1 give z += 0.4 and x = 1.
                if (oldPos.x <= shelfBounds.min.x) {
                    newPos.z += Mathf.Abs(newPos.x - oldPos.x);
                    newPos.x = shelfBounds.min.x;
                }

                if (oldPos.x >= shelfBounds.max.x) {
                    newPos.z += Mathf.Abs(newPos.x - oldPos.x);
                    newPos.x = shelfBounds.max.x;
                }

                // Coming from behind the shelf, z is held at its back face.
                if (oldPos.z >= shelfBounds.max.z) {
                    newPos.z = shelfBounds.max.z;
                }
            } else {
                // Flying movement is lifted to the shelf top instead of being slid.
                newPos.y = shelfBounds.max.y;
            }
        }

        return newPos;
    }

    public Vector3 SolveJumpCollision(Vector3 oldPos, Vector3 newPos, FloorInfo floorInfo) {
        Vector3 newPosDir = newPos - oldPos;

        Ray r = new Ray(oldPos, newPosDir);
        RaycastHit hit;
        // The cast spans exactly the move. If it crosses floor, the landing point comes from
        // casting down from 20 units above newPos onto floorInfo.collider, which must therefore be
        // set.
        if (Physics.Raycast(r, out hit, newPosDir.magnitude, floorLayerMask))
        {
            Vector3 pos = newPos + Vector3.up * 20f;
            r.origin = pos;
            r.direction = Vector3.down;

            if (floorInfo.collider.Raycast(r, out hit, 100f))
            {
                return hit.point;
            }
            
            return newPos;
        }

        return newPos;
    }

    private void ComputeWallBounds() {
        // The box starts thin, 0.5 deep in z, at center or at (0,1,0) when none is assigned, and
        // each cast below can only grow it.
        sceneBounds = new Bounds(center != null ? center.position : Vector3.up, Vector3.forward * 0.5f);

        // The ray origin is copied here and stays fixed while sceneBounds grows.
        Ray r = new Ray(sceneBounds.center, Vector3.right);
        UpdateWallBoundInfo(r, wallLayerMask, "'Right wall'", 20f);

        r.direction = Vector3.left;
        UpdateWallBoundInfo(r, wallLayerMask, "'Left wall'", 20f);

        // The ceiling is found with the Floor layer mask, not the Wall mask.
        r.direction = Vector3.up;
        UpdateWallBoundInfo(r, floorLayerMask, "'Ceiling wall'", 20f);

        bool hitDepthWall = false;

        r.direction = Vector3.forward;
        hitDepthWall = UpdateWallBoundInfo(r, wallLayerMask, "'Forward wall'", 0f);

        r.direction = Vector3.back;
        hitDepthWall = UpdateWallBoundInfo(r, wallLayerMask, "'Back wall'", 0f) || hitDepthWall;

        // The floor cast runs last because it needs to know whether any depth wall was hit; if
        // none was, the floor collider's own z extent sets the scene depth.
        r.direction = Vector3.down;
        UpdateWallBoundInfo(r, floorLayerMask, "'Floor wall'", 0f, !hitDepthWall);

        _wallMax = sceneBounds.max;
        _wallMin = sceneBounds.min;

        Utils.DrawWireCube(sceneBounds.center, sceneBounds.size, Color.blue, 10f);
    }

    private bool UpdateWallBoundInfo(Ray r, int layerMask, string wallName, float boundOffset, bool floorEncapsulation=false) {
        RaycastHit hit;
        if (Physics.Raycast(r, out hit, 100f, layerMask)) {
            // Only the downward cast has a y of -1, so it alone records the main floor collider.
            if (r.direction.y == -1) {
                _mainFloorCollider = hit.collider;
            }

            if(floorEncapsulation) {
                // Adds the hit point twice, with z moved to the floor collider's front and back,
                // so the bounds span the floor's full depth.
                Vector3 edgePoint = hit.point;
                var theMax = hit.collider.bounds.max;
                edgePoint.z = theMax.z;
                sceneBounds.Encapsulate(edgePoint);
                edgePoint.z = hit.collider.bounds.min.z;
                sceneBounds.Encapsulate(edgePoint);
            } else {
                sceneBounds.Encapsulate(hit.point);
            }
            return true;
        }

        // On a miss the bounds take in a point boundOffset units along the ray from the current
        // center; with an offset of 0 that point is the center itself, so nothing changes.
        sceneBounds.Encapsulate(sceneBounds.center + r.direction * boundOffset);
        return false;
    }

}
