/*
 * Connects two verlet points by index into a shared list, acting as a damped spring. Each Update
 * pulls or pushes both ends along the edge toward the rest length, adds friction from their
 * relative velocity, and moves the local position of each end that isn't pinned.
 */
using UnityEngine;
using System.Collections.Generic;

class SeedVerletEdge
{
	public int v1Index, v2Index;
	public List<SeedVerletPoint> verletPoints;
	public float origDistance;
	
	public SeedVerletPoint v1 {
		get {
			return this.verletPoints[v1Index];
		}
	}
	
	public SeedVerletPoint v2 {
		get {
			return this.verletPoints[v2Index];
		}
	}
	
	public void Update(float stiffness, float friction, float elasticity)
	{
		var d = this.v2.pos - this.v1.pos;
		float m = d.magnitude;
		// A zero-length edge has no direction and is skipped.
		if(m != 0) {
			// The force is proportional to the stretch beyond the rest length. With rest length 1,
			// length 1.5, elasticity 1 and stiffness 2, it is 1 unit along the edge.
			var f = d/m * (m * elasticity - origDistance) * stiffness;
			f += (this.v2.velocity - this.v1.velocity) * friction;
			if(!v1.IsPinned()) {
				// v1 moves along the force and v2 against it, giving equal and opposite moves,
				// each scaled by that point's own dampen factor.
				var amount = this.v1.OnCancelGoingToIdleDampen() * f * Time.fixedDeltaTime;
				this.v1.trans.localPosition += amount;
			}
			if(!v2.IsPinned()) {
				var amount = this.v2.OnCancelGoingToIdleDampen() * f * Time.fixedDeltaTime;
				this.v2.trans.localPosition -= amount;
			}
		}
	}
}
