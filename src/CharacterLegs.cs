using System;
using UnityEngine;

/// <summary>
/// Base of a plant's legs: the body stands legLength above the floor. Plants without stepping
/// legs keep the defaults.
/// </summary>
public class CharacterLegs : CharacterSubcomponent
{
	[NonSerialized]
	public float legLength = 1f;

	[NonSerialized]
	public float legLengthMultiplier = 1f;

	public virtual bool IsDoingFootstep()
	{
		return false;
	}

	public virtual bool WantsToUpdatePosition()
	{
		return false;
	}

	public virtual void OnScaleChange()
	{
	}

	public virtual void FixAnimatedLegLength(float animationWeight)
	{
	}

	public virtual void ForceStep()
	{
	}
}
