/*
 * Tracks the index of the current child waypoint, moving to the next (wrapping to the first) once
 * a given transform is within one unit, ignoring height.
 */
using UnityEngine;

public class Lane : MonoBehaviour
{
    Transform _target;
    int _child;

    public Transform Play(Transform header)
    {
        var waypoint = transform.GetChild(_child);

        var dir = header.transform.position - waypoint.transform.position;
        dir.y = 0;
        float dist = dir.magnitude;

        if (dist < 1)
        {
            _child = (_child + 1) % transform.childCount;
        }
    
        return transform.GetChild(_child);
    }
}
