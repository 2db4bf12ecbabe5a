/*
 * Spawns, steers and finally pots the lab seedlings of a parent plant. A static counter, raised by
 * IncrementSeedlings up to the cap and reset by ClearSeedlings, sets how many seedlings Init
 * creates; each one gets a SeedlingInfo and joins a follow chain. Each Tick while updates are on,
 * UpdateSeedlings adds or drops seedlings from the chain and queues greeting reactions, then
 * UpdatePlantPositions steers every free TouchLocomotion plant either to a spot behind the plant
 * ahead in the chain or away from crowded neighbours. MoveSeedlingsToPot stops the per-tick
 * updates, locks touch input and flies each seedling along its own spline into the pot; the last
 * one to land registers the pot and unlocks input. Init must run before Tick, and
 * MoveSeedlingsToPot needs at least one spawned seedling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SeedlingManager : ITickable, ITouchReceiver, IUpdateManaged
{
	/// <summary>
	/// Caps the static counter in IncrementSeedlings and sizes the info list; the angle table in
	/// MoveSeedlingsToPot has five entries, one per seedling at this cap.
	/// </summary>
	public static int MAX_NUMBER_OF_SEEDLINGS = 5;

	/// <summary>
	/// Cleared by MoveSeedlingsToPot; nothing in this class sets it back to true, so Tick stops
	/// updating after potting starts.
	/// </summary>
	private bool shouldUpdate = true;

	public Transform[] spawnPoints;
	public float pottingDuration = 3f;

	public PlaygroundSplines.PlaygroundSpline pottingSplinePrefab;
	public AnimationCurve pottedTimeToSplineCurve;
	public AnimationCurve pottedSplineToScaleCurve;

	[Header("Following")]
	public float startFollowDistance;
	public float updateFollowPositionDistance;
	public float followDistance;
	
	[Header("Avoiding")]
	public float startAvoidDistance;
	public float avoidDistance;

	/// <summary>
	/// Once a follower comes within this XZ distance of the plant it trails, hasCaughtUp stays true
	/// until RemoveFollower resets it.
	/// </summary>
	public float caughtUpDistance = 2.5f;

	/// <summary>
	/// The number of seedlings to spawn in labs
	/// </summary>
	private static int numberOfSeedlings = 0;

	/// <summary>
	/// Every spawned seedling in spawn order; this list is never shrunk, so after potting it still
	/// counts all seedlings that were spawned.
	/// </summary>
	private List<SeedlingInfo> _seedlingInfo = new List<SeedlingInfo>(MAX_NUMBER_OF_SEEDLINGS);

	/// <summary>
	/// Kept parallel to _seedlingInfo until potting; each potting completion removes its plant
	/// here, and an empty list marks the last arrival.
	/// </summary>
	private List<CharacterPlant> _seedlings = new List<CharacterPlant>();
	
	/// <summary>
	/// The follow chain: the entry at position k trails entry k-1, and position 0 trails the
	/// current plant. Each entry's followIndex must equal its position here.
	/// </summary>
	private List<SeedlingInfo> _followingSeedlings = new List<SeedlingInfo>();

	public class SeedlingInfo
	{
		/// <summary>
		/// -1 means the seedling is not in the follow chain.
		/// </summary>
		public int followIndex = -1;
		public CharacterPlant seedling;
		public PlaygroundSplines.PlaygroundSpline pottingSpline;
		/// <summary>
		/// Chain length from this seedling to the current plant, used to scale the animation blend
		/// in UpdatePlantPositions.
		/// </summary>
		public int followParentDistance;
		public float stopTime;
		/// <summary>
		/// With the default -1, ShouldUpdateFollow passes as soon as the seedling is in the chain;
		/// after a jump, follow steering waits stopDuration seconds from stopTime.
		/// </summary>
		public float stopDuration = -1;
		public bool hasCaughtUp;
		
		public bool ShouldUpdateFollow()
		{return followIndex != -1 && Time.time - stopTime >= stopDuration;}
		
	}

	/// <summary>
	/// Registers for updates, then spawns min(counter, spawnPoints.Length) seedlings at the spawn
	/// points in order. Each is appended to the follow chain as it spawns, so seedling i starts
	/// with followIndex i and follows the one before it.
	/// </summary>
	public void Init(CharacterPlant parentPlant)
	{
		UpdateManager.Add(this);

		if(numberOfSeedlings > 0)
		{
			PlantManager pm = GameManager.Instance.plantManager;
			int seedlingTypeId = pm.GetPlantIdForType(parentPlant.blueprint.seedlingType);
			List<Transform> spawnPointList = new List<Transform>(spawnPoints);
			for(int i = 0; i < numberOfSeedlings && i < spawnPoints.Length; ++i)
			{
				CharacterPlant seedling = pm.InstantiatePlant(seedlingTypeId, spawnPointList[i]);
				seedling.parentPlant = parentPlant;
				Transform t = seedling.transform;
				// Appends a per-index suffix, e.g. "Seedling0", so spawned seedlings have distinct
				// names.
				t.name = t.name + "Seedling" + i;

				LabLocomotion ll = new LabLocomotion();
				ll.isProxied = true;
				ll.shouldFollowCamera = false;
				seedling.SetLocomotion(ll);

				_seedlings.Add(seedling);

				var seedlingInfo = new SeedlingInfo();
				seedlingInfo.seedling = seedling;
				seedlingInfo.pottingSpline = GameObject.Instantiate(pottingSplinePrefab);

				_seedlingInfo.Add(seedlingInfo);

				AddFollower(seedlingInfo);
			}
			
		}
	}

	/// <summary>
	/// Only unregisters from UpdateManager; spawned seedlings and splines are left in place.
	/// </summary>
	public void Destroy()
	{
		UpdateManager.Remove(this);
	}

	/// <summary>
	/// Combines the per-instance update flag with the static counter, so it turns false once
	/// potting clears the counter.
	/// </summary>
	public bool IsActive()
	{
		return shouldUpdate && HasSeedlings();
	}

	public List<CharacterPlant> GetSeedlings()
	{
		return _seedlings;
	}

	public static void IncrementSeedlings()
	{
		// Saturates at the cap: at 5, a further call keeps 5.
		numberOfSeedlings = Math.Min(numberOfSeedlings + 1, MAX_NUMBER_OF_SEEDLINGS);
	}

	/// <summary>
	/// Sets the number of additional seedlings that spawn in labs to 0
	/// </summary>
	public static void ClearSeedlings()
	{
		numberOfSeedlings = 0;
	}

	public static bool HasSeedlings()
	{
		return numberOfSeedlings > 0;
	}

	public static int GetNumberOfSeedlings()
	{return numberOfSeedlings;}
	
	public bool IsPlantFollowing(CharacterPlant plant)
	{
		for(int i = 0; i < _followingSeedlings.Count; ++i)
		{if(_followingSeedlings[i].seedling == plant)
		{
			return true;
		}}

		return false;
	}

	public void Tick()
	{
		if(shouldUpdate)
		{
			UpdateSeedlings();
		}
	}
	
	/// <summary>
	/// minDist is an exclusive cutoff that shrinks to each better match, measured on XZ only;
	/// returns null when no seedling is strictly closer than the given value.
	/// </summary>
	public CharacterPlant GetClosestSeedlingTo(Vector3 position, float minDist)
	{
		CharacterPlant closestSeedling = null;
		
		for(int i = 0; i < _seedlings.Count; ++i)
		{
			CharacterPlant s = _seedlings[i];
			float dist = Utils.XZDistance(s.transform.position, position);
			if(dist < minDist)
			{
				minDist = dist;
				closestSeedling = s;
			}
		}

		return closestSeedling;
	}

	/// <summary>
	/// Returns -1 when absent; UpdateFollowPosition relies on -1 being below any valid followIndex.
	/// </summary>
	private int IndexOfPlantInSeedlingInfoList(CharacterPlant plant, List<SeedlingInfo> seedlingInfoList)
	{
		for(int i = 0; i < seedlingInfoList.Count; ++i)
		if(seedlingInfoList[i].seedling == plant)
		{return i;}

		return -1;
	}

	/// <summary>
	/// True when the seedling is untouched, a lab scene is loaded, and its vicinity-graph distance
	/// to the current plant or to any chain member is below startFollowDistance.
	/// </summary>
	private bool ShouldFollow(CharacterPlant seedling)
	{
		if(seedling.HasTouch())
		{return false;}

		LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
		if(lab == null)
		{return false;}

		VicinityGraph.Node node = lab.vicinityGraph.GetNodeForPlant(seedling);

		CharacterPlant currentPlant = lab.currentPlant;
		if(node.VicinityInfoForPlant(currentPlant).distance < startFollowDistance)
		{return true;}
	
		for(int i = 0; i < _followingSeedlings.Count; ++i)
		{
			CharacterPlant followingPlant = _followingSeedlings[i].seedling;
			if(node.VicinityInfoForPlant(followingPlant).distance < startFollowDistance)
			{return true;}
		}

		return false;
	}

	/// <summary>
	/// Removes the entry from the chain, then renumbers and re-measures everything that was behind
	/// it.
	/// </summary>
	private void RemoveFollower(SeedlingInfo seedlingInfo)
	{
		int followIndex = seedlingInfo.followIndex;
		_followingSeedlings.RemoveAt(followIndex);
		seedlingInfo.followIndex = -1;
		seedlingInfo.followParentDistance = 42;
		seedlingInfo.hasCaughtUp = false;

		// Renumbering must finish before the next loop, because GetFollowDistanceToParent reads
		// predecessors' followIndex.
		for(int i = followIndex; i < _followingSeedlings.Count; ++i)
		{
			SeedlingInfo followed = _followingSeedlings[i];
			followed.followIndex = i;
		}

		for(int i = followIndex; i < _followingSeedlings.Count; ++i)
		{
			SeedlingInfo followed = _followingSeedlings[i];
			followed.followParentDistance = GetFollowDistanceToParent(followed.followIndex);
		}
	}

	/// <summary>
	/// Appends to the end of the chain. The parent distance is computed before the Add, so the
	/// chain count equals the new index and the walk reads only existing entries.
	/// </summary>
	private void AddFollower(SeedlingInfo seedlingInfo)
	{
		if(_followingSeedlings.Contains(seedlingInfo))
		{
			Debug.LogError("Trying to add same seedling as follower twice");
			return;
		}

		seedlingInfo.followIndex = _followingSeedlings.Count;
		seedlingInfo.followParentDistance = GetFollowDistanceToParent(seedlingInfo.followIndex);
		_followingSeedlings.Add(seedlingInfo);
	}

	/// <summary>
	/// Walks back through predecessors; with the chain invariant this yields startIndex + 1, capped
	/// at the chain count + 1. Example: startIndex 2 with two followers gives 2, then 3, and stops
	/// when startIndex reaches 0.
	/// </summary>
	private int GetFollowDistanceToParent(int startIndex)
	{
		int distance = 1;

		int numberOfFollowers = _followingSeedlings.Count;
		while(startIndex != 0 && numberOfFollowers > 0)
		{
			++distance;
			--numberOfFollowers;
			startIndex = _followingSeedlings[startIndex-1].followIndex;
		}
		
		return distance;
	}

	/// <summary>
	/// Per seedling: a touched follower leaves the chain; an idle non-follower near the chain jumps
	/// for one second with movement locked and then joins, with stopTime delaying its follow
	/// steering until the jump ends. Seedlings not reacting and not in a cutscene then get a
	/// greeting aimed at the current plant: HelloJump when idle, Hello otherwise. Positions are
	/// updated last.
	/// </summary>
	private void UpdateSeedlings()
	{
		CharacterPlant currentPlant = GameManager.Instance.GetCurrentSceneController<SceneController>().currentPlant;

		for(int i = 0; i < _seedlingInfo.Count; ++i)
		{
			SeedlingInfo seedlingInfo = _seedlingInfo[i];
			CharacterPlant seedling = seedlingInfo.seedling;

			bool startedFollow = false;
			int followIndex = seedlingInfo.followIndex;
			if(followIndex != -1)
			{
				startedFollow = !seedling.HasTouch();
				if(!startedFollow)
				{RemoveFollower(seedlingInfo);}
			}
			else if(ShouldFollow(seedling) && seedling.state == CharacterPlant.State.Idle)
			{
				startedFollow = true;

				float jumpDuration = 1f;
				seedling.characterReactor.React(ReactionEnum.Jump, 0, jumpDuration, lockMovement: true);
				seedlingInfo.stopTime = Time.time;
				seedlingInfo.stopDuration = jumpDuration;
				
				AddFollower(seedlingInfo);
			}

			if(seedling.characterReactor.IsReacting()
			|| seedling.locomotion is CutSceneLocomotion)
			{continue;}

			ReactionEnum reaction = ReactionEnum.HelloJump;
			float poseAndPlayTime = UnityEngine.Random.Range(0.2f, 0.5f);
			float reactionTime = UnityEngine.Random.Range(2f, 5f);
			if(seedling.state != CharacterPlant.State.Idle)
			{
				reaction = ReactionEnum.Hello;
			}

			// The final argument adds 1.5 s to the combined random times, e.g. 3 + 0.3 + 1.5 = 4.8
			// s.
			seedling.characterReactor.LookAtThenReact(currentPlant.GetLookAtTransform(), reaction, poseAndPlayTime, reactionTime, 0.5f, reactionTime + poseAndPlayTime + 1.5f);
		}

		UpdatePlantPositions();
	}

	/// <summary>
	/// Indexes _seedlingInfo[0], so at least one seedling must exist. Each seedling gets a random
	/// 0.2–0.5 s delay added to the previous one, so launches are staggered.
	/// </summary>
	public void MoveSeedlingsToPot(PottedPlant pottedPlant)
	{
		AudioManager.PlayEffect(AudioHub.general.plantThrown, _seedlingInfo[0].seedling.transform.position);
		AudioManager.PlayEffect(AudioHub.lab.labPlantingJingle, 0);

		shouldUpdate = false;
		SetTouchLockOn();
		
		LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
		LabCameraController cc = lab.labCameraController;
		cc.SetFixedCameraFollow(_seedlingInfo[0].seedling.transform);
		cc.ForceFollow();

		float delay = 0;

		float fifthTurn = Mathf.PI * 2 / 5;
		// Order of fifth turns (72°, 216°, 144°, 0°, 288°) spreads consecutive seedlings around
		// the pot rather than placing neighbours side by side.
		float[] angles = { fifthTurn, fifthTurn * 3, fifthTurn * 2, 0, fifthTurn * 4 };

		for(int i = 0; i < _seedlingInfo.Count; ++i)
		{
			delay += UnityEngine.Random.Range(0.2f, 0.5f);
			MoveSeedlingToPot(_seedlingInfo[i], pottedPlant, delay, angles[i]);
			// Taking seedlings out of allPlants keeps UpdateFollowPosition's avoidance from
			// reacting to them during the flight.
			lab.allPlants.Remove(_seedlings[i]);
		}

		Vector3 lookAtPoint = pottedPlant.transform.position;
		lookAtPoint.y += 3f;
		lookAtPoint.z += 5f;

		Vector3 playerPosition = lab.currentPlant.transform.position;
		ReactionEnum playerReaction = ReactionEnum.None;
		float xDistToPlayer = Math.Abs(lookAtPoint.x - playerPosition.x);
		// Within 10 units on x the player reacts too. The look weight goes from 0.5 at x-distance
		// 3 to 0.1 at 7, and Mathf.Lerp clamps the weight outside that range.
		if(xDistToPlayer < 10)
		{playerReaction = ReactionEnum.StationLike;}


		lab.currentPlant.characterReactor.LookAtThenReact(lookAtPoint, playerReaction, 0, 4.3f, 
			totalLookAtWeight:Mathf.Lerp(0.5f, 0.1f, (xDistToPlayer-3)/4f), autoStopAfterXSeconds:10);

		// Resets the static count, so a later Init spawns nothing unless seedlings are incremented
		// again.
		ClearSeedlings();

		// Holds the camera on the pot until roughly the last landing: e.g. last delay 1.1 +
		// pottingDuration 3 + 0.5 + 0.1 × 3 seedlings = 4.9 s.
		lab.labCameraController.QueueTemporaryCameraFollow(
			pottedPlant.transform, 
			delay + pottingDuration + 0.5f + 0.1f * _seedlingInfo.Count);
	}

	/// <summary>
	/// Reshapes the seedling's spline: it is moved to the pot pivot, control point 0 is set to the
	/// seedling's local position, and control point 3 is placed from point 6 in the direction given
	/// by angle, at 0.8–1.1 times their horizontal gap.
	/// </summary>
	private void MoveSeedlingToPot(SeedlingInfo seedlingInfo, PottedPlant pottedPlant, float delay, float angle)
	{
		seedlingInfo.seedling.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.happyEvolution, delay);

		CharacterPlant plant = seedlingInfo.seedling;
		PlaygroundSplines.PlaygroundSpline pottingSpline = seedlingInfo.pottingSpline;

		pottingSpline.transform.position = pottedPlant.growingPivot.position;
		pottingSpline.UpdateSpline();
		pottingSpline.SetControlPoint(0, pottingSpline.transform.InverseTransformPoint(plant.transform.position));

		Vector3 fromPoint = pottingSpline.GetControlPoint(6);
		Vector3 toPoint = pottingSpline.GetControlPoint(3);

		Vector3 toDir = toPoint-fromPoint;
		toDir.y = 0;

		float distanceToPoint = toDir.magnitude * UnityEngine.Random.Range(0.8f, 1.1f);

		Vector3 offset = new Vector3(
			Mathf.Sin(angle) * distanceToPoint,
			toPoint.y - fromPoint.y,
			Mathf.Cos(angle) * distanceToPoint
		);

		// Scales the height step by angle: for 72°, 4 × 2π/5 = 8π/5, giving 0.8 of the range, so
		// the factor is 1.06; angle 0 gives 0.9.
		float angleFromZero = angle * 4 % (float)(2 * Math.PI);

		offset.y *= Mathf.Lerp(0.9f, 1.1f, Mathf.Abs(angleFromZero) / (float)Math.PI / 2);

		pottingSpline.SetControlPoint(3, fromPoint + offset);

		plant.RemoveShadow();
		
		CutSceneLocomotion.CutsceneSubSet cutscenePart 
		= new CutSceneLocomotion.CutsceneSubSet()
		{
			delay = delay,
			walkingTime = pottingDuration,
			spline = pottingSpline,
			timeToSplineCurve = pottedTimeToSplineCurve,
			splineToScaleCurve = pottedSplineToScaleCurve,
			lookAt = pottedPlant.transform,
			lookAtOffset = new Vector3(0, 4, 3),
			lookAtWeight = 0.8f
		};

		CutSceneLocomotion cl = new CutSceneLocomotion();

		cl.SetCutscene(new LocomotionIdle(), new CutSceneLocomotion.CutsceneSubSet[] { cutscenePart });
		cl.canFly = true;
		cl.shouldCollide = false;
		cl.plant = plant;
		// Runs when each flight ends. Only the final arrival restores the camera, pots the plant
		// with the full spawned count, reports a one-based pot position and unlocks input; every
		// arrival plays a sound and destroys its seedling.
		cl.OnComplete += () => {
			LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
			LabCameraController cc = lab.labCameraController;

			_seedlings.Remove(plant);

			if (_seedlings.Count < 1)
			{
				cc.SetFixedCameraFollow(lab.currentPlant.transform);
				pottedPlant.PotPlantID(lab.currentPlant.saveData.id, _seedlingInfo.Count);
				Tracking.SendEvent("[In-App]-Potted Plant", new string[] { "Plant Name", lab.currentPlant.blueprint.type.ToString() ,
						"Pot Position", (pottedPlant.potID+1).ToString()});
				SetTouchLockOff();
				AudioManager.PlayEffect(AudioHub.lab.labPottedPlantAppears, 0);
			}
			AudioManager.PlayEffect(AudioHub.lab.labSeedlingPotted, plant.transform.position);
			GameObject.Destroy(plant.gameObject);
		};
		plant.SetLocomotion(cl);
	}

	/// <summary>
	/// Only untouched plants driven by TouchLocomotion are steered, which lets the later cast to
	/// TouchLocomotion succeed.
	/// </summary>
	private bool ShouldUpdatePlantPosition(CharacterPlant plant)
	{
		if(plant.HasTouch())
		{return false;}

		TouchLocomotion tl = plant.locomotion as TouchLocomotion;
		return tl != null;
	}

	/// <summary>
	/// The current plant only gets crowd avoidance. Chain members past their stop time steer to
	/// follow targets and blend their animation toward 1; all other seedlings get avoidance.
	/// </summary>
	private void UpdatePlantPositions()
	{
		LabController lab = GameManager.Instance.GetCurrentSceneController<LabController>();
		if(lab == null)
		{return;}

		CharacterPlant currentPlant = lab.currentPlant;
		
		if(ShouldUpdatePlantPosition(currentPlant))
		{UpdateNormalPosition(currentPlant, lab.vicinityGraph.GetNodeForPlant(currentPlant));}

		for(int i = 0; i < _seedlingInfo.Count; ++i)
		{
			SeedlingInfo seedlingInfo = _seedlingInfo[i];
			CharacterPlant seedling = seedlingInfo.seedling;

			if(!ShouldUpdatePlantPosition(seedling))
			{continue;}

			int followIndex = seedlingInfo.followIndex;
			if(seedlingInfo.ShouldUpdateFollow())
			{
				UpdateFollowPosition(seedlingInfo, followIndex);

				// Clamped speed ramp: 0.1 gives 0, 0.6 or more gives 1. E.g. speed 0.35 gives 0.5,
				// divided over parent distance 2 gives 0.05 per second; chains longer than 3 slow
				// it tenfold and cross-bred parents double it.
				float windowsStickCorrection = Mathf.Lerp(0, 1, (seedling.NormalizedSpeed-0.1f)/0.5f);
				windowsStickCorrection *= 0.2f / seedlingInfo.followParentDistance;
				if(seedlingInfo.followParentDistance > 3)
				{windowsStickCorrection *= 0.1f;}

				if(seedling.parentPlant.saveData.isCrossBred)
				{windowsStickCorrection *= 2;}

				seedling.animationCurveCombiner.value = Mathf.MoveTowards(
					seedling.animationCurveCombiner.value, 1, Time.deltaTime * windowsStickCorrection
				);
			}
			else
			{UpdateNormalPosition(seedling, lab.vicinityGraph.GetNodeForPlant(seedling));}
		}
	}

	private CharacterPlant GetFollowedPlantForIndex(int followIndex)
	{
		if(followIndex == 0)
		{return GameManager.Instance.currentSceneController.currentPlant;}

		return _followingSeedlings[followIndex-1].seedling;
	}

	/// <summary>
	/// Target sits followDistance from the followed plant on the seedling's current XZ side, or
	/// straight forward when they coincide. Height comes from the followed plant if it is airborne,
	/// from the floor below minus 1 if the seedling is airborne, otherwise from the seedling's
	/// floor.
	/// </summary>
	private void UpdateFollowPosition(SeedlingInfo seedlingInfo, int followIndex)
	{
		CharacterPlant plant = seedlingInfo.seedling;
		CharacterPlant followed = GetFollowedPlantForIndex(followIndex);

		Vector3 followedPos = followed.transform.position;
		Vector3 plantPos = plant.transform.position;
		Vector3 fromFollowedPos = plantPos - followedPos;
		fromFollowedPos.y = 0;
		float distToFollowed = fromFollowedPos.magnitude;
		
		Vector3 followDir = distToFollowed != 0f ? fromFollowedPos / distToFollowed : Vector3.forward;
		followDir *= followDistance;

		seedlingInfo.hasCaughtUp = seedlingInfo.hasCaughtUp || distToFollowed < caughtUpDistance;

		Vector3 targetPos = followedPos + followDir;
		targetPos.y = followed.IsInAirState() ?
		followedPos.y
		: plant.IsInAirState() ?
		SingleBehaviour<CollisionManager>.Instance.GetFloorInfoBelowPosition(plantPos).point.y - 1
		: plant.floorInfo.point.y;

		if(plant.IsInAirState())
		{
			float extent = GameManager.Instance.currentSceneController.currentPlant.bodyBounds.size.z;
			// Airborne followers are lined up in z across the current plant's depth: with extent
			// 2, index 1 goes to -3.5 and index 2 goes to 5.
			targetPos.z = seedlingInfo.followIndex < 2 ?	-extent - 1.5f * seedlingInfo.followIndex
													: extent + 1.5f * seedlingInfo.followIndex;
		}
		
		List<CharacterPlant> allPlants = GameManager.Instance.GetCurrentSceneController<LabController>().allPlants;
		
		Vector3 accumulatedPoints = Vector3.zero;

		int numberOfAvoidPoints = 0;

		for(int i = 0; i < allPlants.Count; ++i)
		{
			CharacterPlant other = allPlants[i];
			if(other == plant)
			{continue;}

			int indexInFollowers = IndexOfPlantInSeedlingInfoList(other, _followingSeedlings);
			// Only non-followers, followers ahead of this one, and the main plant push the target;
			// plants behind in the chain are ignored, so the chain does not deadlock.
			if(indexInFollowers < followIndex || other.IsMainPlant())
			{
				Vector3 otherPlantPos = other.transform.position;
				Vector3 otherDiff = targetPos - otherPlantPos;

				float otherDiffMagnitude = otherDiff.magnitude;
				Vector3 normalizedOtherDiff = otherDiffMagnitude != 0f ? otherDiff / otherDiffMagnitude : Vector3.forward;
				if(otherDiffMagnitude < avoidDistance)
				{
					// Each close plant proposes a point avoidDistance away from it along the 3D
					// line to the target; the target becomes the average of these points.
					accumulatedPoints += otherPlantPos + normalizedOtherDiff * avoidDistance;
					++numberOfAvoidPoints;
				}
			}
		}

		if(numberOfAvoidPoints > 0)
		{
			Vector3 avoidTarget = accumulatedPoints / numberOfAvoidPoints;
			if(plant.IsInAirState())
			{avoidTarget.z = targetPos.z;}
			targetPos = avoidTarget;
		}

		TouchLocomotion tl = plant.locomotion as TouchLocomotion;
		tl.SetTarget(targetPos, Vector3.forward);
	}

	/// <summary>
	/// Averages, over vicinity edges closer than startAvoidDistance, points avoidDistance back from
	/// each neighbour; a non-seedling ignores chain members. The target is left unchanged when no
	/// neighbour qualifies.
	/// </summary>
	private void UpdateNormalPosition(CharacterPlant plant, VicinityGraph.Node node)
	{
		Vector3 accumulatedPoints = Vector3.zero;

		int numberOfAvoidPoints = 0;
		
		for(int i = 0; i < node.edges.Count; ++i)
		{
			VicinityGraph.VicinityInfo info = node.edges[i];
			if(info.toPlant == plant || info.distance >= startAvoidDistance)
			{continue;}

			if(plant.IsSeedling() || !IsPlantFollowing(info.toPlant))
			{
				accumulatedPoints += info.toPlant.transform.position - info.direction * avoidDistance;
				++numberOfAvoidPoints;
			}
		}

		if(numberOfAvoidPoints > 0)
		{
			Vector3 avoidTarget = accumulatedPoints / numberOfAvoidPoints;

			TouchLocomotion tl = plant.locomotion as TouchLocomotion;
			tl.SetTarget(avoidTarget, Vector3.forward);
		}
	}

	/// <summary>
	/// Returns true only while the lock is on; ReceiveTouch does nothing with touches it gets.
	/// </summary>
	public bool ShouldReceiveTouch(STTouch touch)
	{
		return _lockInput;
	}

	public void ReceiveTouch(STTouch touch)
	{}

	public int GetTouchPriority()
	{
		return 5;
	}

	private bool _lockInput;
	private bool _touchReceiverRegistered;

	/// <summary>
	/// Guarded so the receiver is added once. It releases all current touches so a drag in progress
	/// ends when potting starts.
	/// </summary>
	private void SetTouchLockOn()
	{
		if(_lockInput) return;
		TouchSystem.AddTouchReceiver(this);
		_lockInput = true;
		SingleBehaviour<SimplyTouch>.Instance.ReleaseAll();
	}
	private void SetTouchLockOff()
	{
		if(!_lockInput) return;
		TouchSystem.RemoveTouchReceiver(this);
		_lockInput = false;
	}

	/// <summary>
	/// Removes the touch receiver if the lock is still on.
	/// </summary>
	void OnDestroy()
	{
		SetTouchLockOff();
	}
}
