/*
 * Serializable settings that describe how breeding influences may move, rotate and scale named
 * joints, and the limits those changes must stay within. BreedConstraintsContainer groups
 * AttributeModificationInfo entries by InfluenceType. Each of those lists JointModicationInfo
 * entries that pair a joint name with a JointConstraintContainer.
 */
using System;
using Altered.Colossus;
using UnityEngine;

[Serializable]
public class JointConstraintLimiter
{
	public string jointName;

	[Header("If you want a joint to not be bellow or above another one set these. For Algae bubbles mostly")]
	public string atLeastAsHighAsJointName;
	public string atLeastAsLowAsJointName;

	public Vector3 offsetLimits = new Vector3(20f,20f,20f);
	public Vector3 rotationLimits = new Vector3(360f, 360f, 360f);
	[MinMaxRange(0.2f, 4f)]
	public Vector2 scaleLimits = new Vector2(0.2f, 2f);

	/// <summary>
	/// Narrows these limits using another limiter. For scale, the range becomes the overlap of
	/// both: 0.2..2 combined with 0.5..4 gives 0.5..2. If the ranges do not overlap, x ends up
	/// above y.
	/// </summary>
	public void EncapsulateLimits(JointConstraintLimiter limits)
	{
		offsetLimits = offsetLimits.ComponentWiseMin(limits.offsetLimits);
		rotationLimits = rotationLimits.ComponentWiseMin(limits.rotationLimits);
		scaleLimits = new Vector2(Mathf.Max(scaleLimits.x, limits.scaleLimits.x), Mathf.Min(scaleLimits.y, limits.scaleLimits.y));
	}
}

[Serializable]
public class BreedConstraintsContainer
{
    public AttributeModificationInfo[] attributeModificables;

    /// <summary>
    /// Linear search that returns the first entry for the type, or null when nothing matches. Later
    /// duplicates are never reached.
    /// </summary>
    public AttributeModificationInfo GetAttributeModificationOfType(InfluenceType type)
    {
        for(int i = 0; i < attributeModificables.Length; i++)
        {
            if (attributeModificables[i].influence == type)
                return attributeModificables[i];
        }
        return null;
    }
}

[Serializable]
public class JointModicationInfo
{
	public string jointName;
	[Tooltip("If you want to ONLY affect the specified transform check this")]
	public bool counterModification;
	public JointConstraintContainer constraint;
}

[Serializable]
public class AttributeModificationInfo
{
    public InfluenceType influence;

    public JointModicationInfo[] constraints;
}

[Serializable]
public class JointConstraintContainer
{
    [Tooltip("If you want the offset to be positive when influence is positive and negative when it's -1 check this box")]
    public bool offsetSignBasedOnInfluenceSign = false;

    [Tooltip("If you want the influence mirrored regardless of sign with 1 being the default, check this box")]
    public bool mirrorInfluence = false;

    public Vector3 offsetConstraints;
    public Vector3 rotationConstraints;

    [Range(0.2f, 2f)]
    public float minScaleModifier = 1f;
    [Range(0.2f, 2f)]
    public float maxScaleModifier = 1f;

    public Vector3 minScaleAxisAffectance = Vector3.one;
    public Vector3 maxScaleAxisAffectance = Vector3.one;
}
