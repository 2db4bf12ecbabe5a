/*
 * Helpers for Unity's Rect value type. Each modifier changes its own copy of the rect and returns
 * it, so the caller's rect is unchanged. Hit tests use strict, padded or tolerant edges. The
 * circular tests only work for square rects.
 */
using UnityEngine;

public static class RectExtensions
{
    /// <summary>
    /// Expands each side by size times (scale - 1), so the result is 2*scale - 1 times as large and
    /// keeps its centre. A 10 by 4 rect with scale 2 becomes 30 by 12.
    /// </summary>
    public static Rect Scale (this Rect rect, float scale)
    {
        return rect.Expand(rect.size * (scale - 1));
    }

    /// <summary>
    /// Moves every edge outward by expand, so width and height each grow by twice that amount. A
    /// negative value shrinks the rect.
    /// </summary>
    public static Rect Expand (this Rect rect, float expand)
    {
        rect.x -= expand;
        rect.y -= expand;
        rect.width += 2 * expand;
        rect.height += 2 * expand;
        return rect;
    }
    
    public static Rect Expand (this Rect rect, Vector2 expand)
    {
        rect.x -= expand.x;
        rect.y -= expand.y;
        rect.width += 2 * expand.x;
        rect.height += 2 * expand.y;
        return rect;
    }
    
    public static Rect Encapsulate (this Rect rect, Rect otherRect)
    {
        rect.xMin = Mathf.Min(rect.xMin, otherRect.xMin);
        rect.yMin = Mathf.Min(rect.yMin, otherRect.yMin);
        
        rect.xMax = Mathf.Max(rect.xMax, otherRect.xMax);
        rect.yMax = Mathf.Max(rect.yMax, otherRect.yMax);
        return rect;
    }
    
    public static Rect Encapsulate (this Rect rect, Vector2 point)
    {
        rect.xMin = Mathf.Min(rect.xMin, point.x);
        rect.yMin = Mathf.Min(rect.yMin, point.y);
        
        rect.xMax = Mathf.Max(rect.xMax, point.x);
        rect.yMax = Mathf.Max(rect.yMax, point.y);
        return rect;
    }
    
    public static Rect Translate (this Rect rect, float x = 0f, float y = 0f)
    {
        rect.x += x;
        rect.y += y;
        return rect;
    }
    
    public static Rect Translate (this Rect rect, Vector2 translation)
    {
        return rect.Translate(translation.x, translation.y);
    }
    
    public static bool HitTest (this Rect rect, Vector2 point)
    {
        // Edges are exclusive, so a point exactly on any edge is not a hit.
        return !(rect.xMin >= point.x || rect.xMax <= point.x || rect.yMin >= point.y || rect.yMax <= point.y);
    }

    public static bool HitTest (this Rect rect, Rect bounds)
    {
        // Rects that only share an edge do not count as overlapping.
        return !(rect.xMin >= bounds.xMax || rect.xMax <= bounds.xMin || rect.yMin >= bounds.yMax || rect.yMax <= bounds.yMin);
    }
    
    public static bool HitTest(this Rect rect, Vector2 point, float margin)
    {
        return !(rect.xMin - margin >= point.x || rect.xMax + margin <= point.x ||
                 rect.yMin - margin >= point.y || rect.yMax + margin <= point.y);
    }

    public static bool HitTest(this Rect rect, Rect bounds, float epsilon)
    {
        // Example with epsilon 1: rect spans 0 to 5 on x and bounds spans 5 to 8. Then xMin -
        // bounds.xMax = -3, which is not above 1, but xMax - bounds.xMin = 0, which is below 1, so
        // there is no hit whatever the y values.
        return !(rect.xMin - bounds.xMax >  epsilon || rect.xMax - bounds.xMin < epsilon
              || rect.yMin - bounds.yMax > epsilon || rect.yMax - bounds.yMin < epsilon);
    }

    public static bool Contains(this Rect rect, Rect bounds)
    {
        // Edges may coincide, so a rect contains itself.
        return rect.xMin <= bounds.xMin && rect.xMax >= bounds.xMax && rect.yMin <= bounds.yMin && rect.yMax >= bounds.yMax;
    }

    public static bool HitTestCircular(this Rect rect, Rect bounds)
    {
        // Width and height must agree within 0.0001; any other rect returns false. The circle has
        // diameter width. Bounds hit it when at least one of their four corners lies within the
        // radius.
        if (Mathf.Abs(rect.width - rect.height) < 0.0001f)// rect is square
        {
            float radiusSquared = Mathf.Pow(rect.width / 2f, 2f);
            return
                !(
                    (
                        ( rect.center - bounds.min ).sqrMagnitude > radiusSquared
                     && ( rect.center - bounds.max ).sqrMagnitude > radiusSquared
                     && ( rect.center - new Vector2(bounds.xMin, bounds.yMax) ).sqrMagnitude > radiusSquared
                     && ( rect.center - new Vector2(bounds.xMax, bounds.yMin) ).sqrMagnitude > radiusSquared
                    )
                );
        }
        return false;
    }

    public static bool HitTestCircular(this Rect rect, Vector2 position)
    {
        if (Mathf.Abs(rect.width - rect.height) < 0.0001f)// rect is square
        {
            float radiusSquared = Mathf.Pow(rect.width / 2f, 2f);
            return !( ( rect.center - position ).sqrMagnitude > radiusSquared );
        }
        return false;
    }

    public static float Displacement(this Rect rect, Rect bounds, Vector2 direction)
    {
        // Mathf.Sign of zero is 1, so a zero sum counts as positive. Example: direction (1, 0),
        // rect.min.x 0 and bounds.max.x 3 give 3. Negative projections clamp to 0.
        float sign = Mathf.Sign(direction.x + direction.y);
        Vector2 maxSpot = ( sign > 0f ) ? bounds.max : bounds.min;
        Vector2 minSpot = ( sign > 0f ) ? rect.min : rect.max;
        return Mathf.Max(0f, Vector2.Dot(direction, maxSpot - minSpot));
    }

    public static string DebugLimitsString(this Rect rect)
    {
        return "xMin: " + rect.xMin + " xMax: " + rect.xMax + " yMin: " + rect.yMin + " yMax: " + rect.yMax;
    }

    public static Rect BoundsFromCollider (Collider2D collider)
    {
        // The collider is enabled only long enough to read its bounds, then put back to its
        // previous state.
        bool wasEnabled = collider.enabled;
        collider.enabled = true;
        // The rect is relative to the transform's position, not world space. The z component is
        // dropped in the Vector3 to Vector2 conversion.
        Rect bounds = new Rect(collider.bounds.min - collider.transform.position, collider.bounds.size);
        collider.enabled = wasEnabled;
        return bounds;
    }

    public static Rect RectFromBounds (Bounds bounds)
    {
        return new Rect(bounds.min, bounds.size);
    }

    public static Rect RectWithCenterAndSize (Vector2 center, Vector2 size)
    {
        return new Rect(center - size / 2, size);
    }

    public static Rect Lerp(Rect rect, Rect otherRect, float val)
    {
        return new Rect(Vector2.Lerp(rect.min, otherRect.min, val), Vector2.Lerp(rect.size, otherRect.size, val));
    }
}
