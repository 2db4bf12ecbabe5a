/*
 * Target position and local movement direction written by locomotion controllers and returned by
 * GetOrder.
 */
using UnityEngine;

public class LocomotionOrder
{
    public Vector3 position;
    public Vector3 localMovementDirection = Vector3.forward;
}
