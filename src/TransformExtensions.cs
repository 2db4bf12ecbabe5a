/*
 * Transform helpers that reset local values, copy world placement, and search the hierarchy by
 * exact name or regular expression. The recursive searches are depth-first: a node is checked
 * before its children, and children in index order, so the first match in that order wins. The
 * starting transform is tested only when includeThisTransform is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class TransformExtensions
{
    public static void ResetToPivot (this Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;
        trans.localRotation = Quaternion.identity;
    }

    public static void CopyTRS (this Transform trans, Transform transToCopy)
    {
        // Scale is not copied, only world position and rotation.
        trans.position = transToCopy.position;
        trans.rotation = transToCopy.rotation;
    }

    public static Transform FindRecursively (this Transform trans, string name, bool includeThisTransform = false)
    {
        // Ordinal comparison is case-sensitive and ignores culture.
        if (includeThisTransform && trans.name.Equals(name, StringComparison.Ordinal))
        {
            return trans;
        }

        int count = trans.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = trans.GetChild(i);
            Transform result = child.FindRecursively(name, true);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks direct children only, not deeper descendants or this transform, and returns the first
    /// match by index.
    /// </summary>
    public static Transform FindMatchingInChildren (this Transform trans, string expression)
    {
        int count = trans.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = trans.GetChild(i);
            // Regex.IsMatch finds the pattern anywhere in the name unless it is anchored with ^
            // and $.
            if (Regex.IsMatch(child.name, expression))
            {
                return child;
            }
        }
        return null;
    }

    public static Transform FindMatchingRecursively(this Transform trans, string expression, bool includeThisTransform = false)
    {
        if (includeThisTransform && Regex.IsMatch(trans.name, expression))
        {
            return trans;
        }

        int count = trans.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = trans.GetChild(i);
            Transform result = child.FindMatchingRecursively(expression, true);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Every level adds to one shared list. Children always pass true, so only the top call can
    /// skip the root.
    /// </summary>
    static void InternalFindAllMatchingRecursively(this Transform trans, string expression, List<Transform> res, bool includeThisTransform)
    {
        if (includeThisTransform && Regex.IsMatch(trans.name, expression))
        {
            res.Add(trans);
        }

        int count = trans.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = trans.GetChild(i);
            child.InternalFindAllMatchingRecursively(expression, res, true);
        }
    }

    public static List<Transform> FindAllMatchingRecursively(this Transform trans, string expression, bool includeThisTransform = false)
    {
        var res = new List<Transform>();
        trans.InternalFindAllMatchingRecursively(expression, res, includeThisTransform);
        return res;
    }
}
