/*
 * Decides when each leg of a multi-legged plant starts a footstep, then ticks every leg and
 * records the largest deformation. Setup wires the legs, takes the shortest leg length, sets how
 * many legs may step at once and records the leg group's pose relative to its parent, which Tick
 * reapplies each frame. Tick drops finished steps from the stepping list, then, while the plant is
 * grounded, waits a speed-based cooldown and starts steps on the legs that FindLegToStepToBalance
 * rates furthest from rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterProceduralLegs : CharacterLegs
{
	public CharacterLeg[] legs;
	
	/// <summary>
	/// Index of the leg most recently chosen to step; -1 after a tracked step finishes or when no
	/// leg is found.
	/// </summary>
	int _footSteppingLeg = 0;
	float _lastFootStepTime = 0f;
	int _lastFootStepLeg = 0;
	float _stoppedMovingTime = 0f;
	int _maxFootstepingLegs = 0;
	/// <summary>
	/// Steps started since the plant went idle, reset as soon as it moves.
	/// </summary>
	int _footstepCountWhileStopped = 0;
	[System.NonSerialized]
	public float maxLegDeformation = 0f;

	[Header("Leg group corrector")]
	public Transform legsGroup = null;
	public Transform legsGroupParent = null;
	Quaternion _legsLocalRotation;
	Vector3 _legLocalPosition;

	List<CharacterLeg> _footSteppingLegs;

	public override void Setup()
	{
		if (legs != null)
		{
			for (int i = 0; i < legs.Length; i++)
			{
				var leg = legs[i];
				leg.character = character;
				leg.legs = this;
				leg.Setup();
			}
			
			// The minimum starts at 10, so the result never exceeds 10 and an empty array yields
			// 10.
			legLength = ComputeLegLength();
			legLengthMultiplier = 1;

			_footSteppingLegs = new List<CharacterLeg>(legs.Length);
			// At most half the legs (rounded down) may step together, and at least one, so a
			// single leg can step.
			_maxFootstepingLegs = Mathf.Max( Mathf.FloorToInt( legs.Length / 2  ), 1 );
		}

		if (legsGroup != null)
		{
			// Stored in the parent's space so Tick can pin the group back onto the parent every
			// frame.
			_legLocalPosition = legsGroupParent.transform.InverseTransformPoint( legsGroup.transform.position );
			_legsLocalRotation = Quaternion.Inverse( legsGroupParent.rotation) * legsGroup.rotation;
		}

		if (character.characterAnimator != null && legsGroup != null)
		{
			character.characterAnimator.AddAnimationWeightedTransform(legsGroup, CharacterMaskType.BodyOnly);
		}
	}

	public override bool IsDoingFootstep()
	{
		return _footSteppingLegs.Count > 0;
	}

	float ComputeLegLength()
	{
		float min = 10f;

		for (int i = 0; i < legs.Length; i++)
		{
			min = Mathf.Min( legs[i].legLength, min );
		}

		return min;
	}

	public override void Tick()
	{
		if (!shouldUpdate)
			return;

		if (legsGroup != null)
		{
			legsGroup.transform.position = legsGroupParent.transform.TransformPoint(_legLocalPosition );
			legsGroup.transform.rotation = legsGroupParent.transform.rotation * _legsLocalRotation;
		}
		
		var curveBlueprint = character.animationCurveBlueprint;

		if (character.state == CharacterPlant.State.Idle)
		{
			_stoppedMovingTime += Time.deltaTime;
		}
		else
		{
			_stoppedMovingTime = 0f;
			_footstepCountWhileStopped = 0;
		}

		if (_footSteppingLegs.Count > 0)
		{
			// Iterates backwards so RemoveAt does not skip the following entry.
			for (int i = _footSteppingLegs.Count - 1; i >= 0; i--)
			{
				if (_footSteppingLegs[i].doingFootstep == false)
				{
					// The recorded last leg is whichever leg was chosen most recently, which may
					// not be the leg that just finished when several step together.
					_lastFootStepLeg = _footSteppingLeg;
					_footSteppingLeg = -1;
					_lastFootStepTime = Time.time;
					_footSteppingLegs.RemoveAt(i);
				}
			}
		}

		// New steps need the plant grounded and idle for under 1 s; while idle they also stop once
		// more than legs.Length steps have begun.
		if ( !character.IsInAirState() && _stoppedMovingTime < 1f && ( _stoppedMovingTime <= 0f || _footstepCountWhileStopped <= legs.Length ) )
		{
			float cooldownMultiplier = 1f / character.speedBoostModifier;
			// The cooldown is the speed curve value divided by the stepping cap and by the speed
			// boost; e.g. curve 0.4, cap 2 and boost 2 give 0.4 × 0.5 / 2 = 0.1 s since the last
			// finished step.
			if (Time.time - _lastFootStepTime >= cooldownMultiplier * curveBlueprint.footStepCooldownBasedOnSpeed.Evaluate(character.NormalizedSpeed) / _maxFootstepingLegs)
			{
				float factor = curveBlueprint.speedToMaxFootstepStartPerFrame.Evaluate(character.NormalizedSpeed);
				
				// Steps startable this frame: e.g. cap 2 and factor 0.6 give floor(1.2) = 1, and
				// never fewer than 1.
				var maxLegSteptsInFrame = Mathf.Max(Mathf.FloorToInt( _maxFootstepingLegs * factor ), 1);
				
				for (int i = maxLegSteptsInFrame; i > 0; i--)
				{
					if (_footSteppingLegs.Count < _maxFootstepingLegs)
					{
						_footSteppingLeg = FindLegToStepToBalance();
						
						
						if (_footSteppingLeg != -1)
						{
							_footSteppingLegs.Add(legs[_footSteppingLeg]);
							
							StartFootstepOnLeg( legs[_footSteppingLeg] );
						}
						else
							break;
					}
					else
						break;
				}


				// With a single stepper, a leg stretched past a length-based threshold also steps:
				// leg length 0.75 gives 2 × Lerp(3, 1.2, 0.5) = 4.2, and 1.5 or longer gives 2.4,
				// halved for the coconut tree.
				if (_maxFootstepingLegs == 1)
				{
					for (int i = 0; i < legs.Length; i++)
					{
						var leg = legs[i];

						float stretchThreshold = 2f * Mathf.Lerp(3f, 1.2f, leg.legLength / 1.5f);

						if ( character.blueprint.type == PlantTypeID.TreeCoconut)
						{
							stretchThreshold *= 0.5f;
						}

						if (leg.doingFootstep == false && leg.DeformationFactor() > stretchThreshold)
						{
							_footSteppingLegs.Add( leg );
							
							StartFootstepOnLeg( leg );
							break;
						}
					}
				}
			}
		}

		// Legs tick after the step decisions, so a step started this frame already advances.
		maxLegDeformation  = 0f;
		for (int i = 0; i < legs.Length; i++)
		{
			var leg = legs[i];
			leg.Tick();
			var deformation = leg.DeformationFactor();
			if (deformation > maxLegDeformation)
				maxLegDeformation = deformation;

		}
	}

	void StartFootstepOnLeg(CharacterLeg leg)
	{
		leg.StartFootstep();

		// Only steps started while idle count toward the stopped-step limit.
		if (_stoppedMovingTime > 0f)
		{
			_footstepCountWhileStopped++;
		}
	}
	
	public override void OnJumpStart()
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].OnJumpStart();
		}
	}

	public override void OnJumpEnd()
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].OnJumpEnd();
		}
	}

	public override void OnFlyStart()
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].OnFlyStart();
		}
	}

	public override void OnFlyEnd()
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].OnFlyEnd();
		}
	}

	public override void OnScaleChange()
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].RecomputeLegLength();
		}
	}
	
	public override void FixAnimatedLegLength(float animationWeight)
	{
		for(int i = 0; i < legs.Length; i++)
		{
			legs[i].FixAnimatedLegLength(animationWeight);
		}
	}

	public override void ForceStep()
	{
		// Does nothing while the last stepped leg is still stepping.
		if (_lastFootStepLeg >= 0 && _lastFootStepLeg < legs.Length && legs[_lastFootStepLeg].doingFootstep)
			return;

		for (int i = 0; i < legs.Length; i++)
		{
			// Round-robin from the leg after the last one: with 4 legs and last leg 3 it tries 0,
			// 1, 2, 3. These steps are not added to the stepping list, so IsDoingFootstep does not
			// report them.
			int nextLeg = (_lastFootStepLeg + i + 1) % legs.Length;
			var l = legs[nextLeg];
			if (!l.doingFootstep)
			{
				l.doingFootstep = true;
				l.StartFootstep();
				_lastFootStepLeg = nextLeg;
				break;
			}
		}
	}
	
	
	/// <summary>
	/// The first pass checks whether any free leg is further from its rest position than half its
	/// length times the trigger curve, divided by the stepping cap; only then does the second pass
	/// score the free legs.
	/// </summary>
	int FindLegToStepToBalance()
	{
		Vector3 bodyPosition = character.body.transform.position;
		
		bool needsStep = false;
		int iter = 0;
		
		for (iter = 0; iter < legs.Length; iter++)
		{
			var l = legs[iter];
			
			if (!l.doingFootstep && l.DistanceToIdlePosition() > l.legLength * 0.5f * character.animationCurveBlueprint.distanceToTriggerFootStep.Evaluate(character.NormalizedSpeed) / _maxFootstepingLegs)
			{
				needsStep = true;
				break;
			}
		}
		
		int index = -1;
		
		if (needsStep)
		{
			float maxDistanceFromIdlePos = 0f;
			
			for (int i = 0; i < legs.Length; i++)
			{
				var leg = legs[i];
				
				if (!leg.doingFootstep)
				{
					var foot = leg.footPosition;
					foot.y = bodyPosition.y;
					
					// Score is the distance from rest, multiplied by deformation when that is
					// above 1, and zero for the last stepped leg while the plant moves; a leg
					// needs a positive score to win, so -1 comes back when none has one.
					var score = leg.DistanceToIdlePosition();
					var deform = leg.DeformationFactor();
					
					if (i == _lastFootStepLeg && _stoppedMovingTime < 0.01f)
					{
						score *= 0;
					}

					if (deform > 1)
					{
						score *= deform;
					}
					
					if (score > maxDistanceFromIdlePos)
					{
						index = i;
						maxDistanceFromIdlePos = score;
					}
				}
			}
		}
		
		
		
		return index;
	}

	public bool IsDominantLeg(CharacterLeg leg)
	{
		// Mathf.Sign returns 1 for zero, so no horizontal jump force counts as facing the positive
		// side.
		float facingDir = Mathf.Sign(character.jumpState.jumpForce.x);

		return leg.legDirectionSign == facingDir;
	}

	public void DestroyDueToError()
	{
		// Paints every child renderer flat yellow with a new material, then puts a
		// CharacterEmptyLegs in this component's place, both in the subcomponent order and in
		// character.legs.
		var rends = character.GetComponentsInChildren<Renderer>();

		var mat = new Material( Shader.Find("Custom/Std/ColorOnly")  );
		mat.color = Color.yellow;

		for (int i = 0; i < rends.Length; i++)
		{
			rends[i].material = mat;
		}

		var subcomp = new List<CharacterSubcomponent>(character.subcomponentsExecutionOrder);
		subcomp.Remove( character.legs );
		var emptyLegs = character.gameObject.AddComponent<CharacterEmptyLegs>();
		subcomp.Add(emptyLegs);

		emptyLegs.character = character;

		character.subcomponentsExecutionOrder = subcomp.ToArray();

		character.legs = emptyLegs;
	}
}
