/*
 * Asset that holds a single PoseManager.Pose.
 */
using UnityEngine;

public class PoseBlueprint : ScriptableObject {
    public PoseManager.Pose pose;
}
