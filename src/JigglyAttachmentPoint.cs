/*
 * Slot that jiggles its accessory through a JiggleBone, which this slot updates itself each tick
 * instead of leaving it to the component's own update.
 */
using UnityEngine;

[RequireComponent(typeof(JiggleBone))]
public class JigglyAttachmentPoint : AttachmentPoint
{
	public JiggleBone jiggleBone;

	private bool _jiggleEnabled = false;

	public override void Config()
	{
		jiggleBone = GetComponent<JiggleBone>();
		jiggleBone.enabled = false;
		jiggleBone.updateManually = true;
	}

	public override void Setup()
	{
		// The bone axes are expressed in the parent's space, taken from the point's current up and
		// forward.
		jiggleBone.boneUpAxis = transform.parent.InverseTransformDirection(transform.up);
		jiggleBone.boneAxis = transform.parent.InverseTransformDirection(transform.forward);
		jiggleBone.boneFixRotation = Vector3.zero;
		jiggleBone.Restart();
		jiggleBone.enabled = false;
		jiggleBone.updateManually = true;
	}

	public override void OnAttach()
	{
		AccessoryBlueprint blueprint = _accessory.blueprint;
		// Only blueprints with stiffness below 1 jiggle. Mass scales with weight and local x
		// scale, and a stiffness of 0.5 gives a target distance of 3.
		_jiggleEnabled = blueprint.stiffness < 1f;

		if(_jiggleEnabled)
		{
			jiggleBone.bMass = blueprint.weight * transform.localScale.x;
			jiggleBone.axisStiffness = Vector3.one * blueprint.stiffness;
			jiggleBone.targetDistance = Mathf.Lerp(4f, 2f, blueprint.stiffness);
			jiggleBone.Restart();
		}
	}

	public override void Tick()
	{
		base.Tick();
		if(_jiggleEnabled)
		{
			jiggleBone.ManualUpdate();
		}
	}
}
