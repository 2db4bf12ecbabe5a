using UnityEngine;

public class CharacterLegs : CharacterSubcomponent
{
	public virtual bool WantsToUpdatePosition() { return false; }
	public virtual void OnScaleChange() { }
	public virtual void FixAnimatedLegLength(float f) { }
	public virtual void ForceStep() { }
	public virtual bool IsDoingFootstep() { return false; }
}
