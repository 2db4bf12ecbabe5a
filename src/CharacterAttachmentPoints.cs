/*
 * Keeps the attachment points of one plant character and places accessories on them. Setup must
 * run first. It collects the points, binds each one to the character, creates the active list, and
 * resolves the particle, look-at and picked-accessory transforms from the layout of the points.
 * The Attach methods go through TryAttach, which fills the active list. Tick, LateTick, the
 * reaction animations and the renderer and mouth queries then work only on that list. A shuffled
 * index buffer lets the random queries visit the points in a new order without allocating.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterAttachmentPoints
{

	/// <summary>
	/// Pairs the highest free transform found during Setup with the attachment point on that
	/// transform, if there is one. A free transform here is one that is not prefilled, not an eye
	/// and not a mouth. AttachPickedAccessory hands this value back to callers.
	/// </summary>
	public struct PickedAccessoryAttachmentPointInfo
	{
		public Transform				transform;
		public AttachmentPoint 		attachmentPoint;
	}
	
	/// <summary>
	/// If this is left empty in the inspector, Setup fills it from the character's child
	/// components.
	/// </summary>
	[SerializeField] private AttachmentPoint[]				_attachmentPoints;
	/// <summary>
	/// Holds only the points that received an accessory through TryAttach. It is sized to the full
	/// point count, so adding to it never grows it.
	/// </summary>
	private List<AttachmentPoint>							_activeAttachmentPoints;
	private CharacterPlant 									_character;
	public Transform 										topParticleSystemAttachmentTransform;
	public Transform 										mainParticleSystemAttachTransform;
	public Transform 										lookAtTransform;
	/// <summary>
	/// An index buffer with the same length as the point array, shuffled in place by each random
	/// query.
	/// </summary>
	private int[] 											_spareRandomIndices;
	/// <summary>
	/// Only a reference is held. Unsetup frees it when it is an AttachingFlower and drops it
	/// otherwise.
	/// </summary>
	private Accessory 										_pickedAccessoryAttached;
	private PickedAccessoryAttachmentPointInfo				_pickedAccessoryAttachmentPointInfo;
	
	
	public void Setup(CharacterPlant character)
	{
		_character = character;

		if (_attachmentPoints == null || _attachmentPoints.Length == 0)
		{
			_attachmentPoints = _character.gameObject.GetComponentsInChildren<AttachmentPoint>();
		}

		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			attachmentPoint.character = character;
			attachmentPoint.plantTypeID = character.blueprint.type;

			// Algae plants shrink blob and branch points by multiplying their current scale by
			// 0.7, so a scale of 1 becomes 0.7.
			if (character.blueprint.group == PlantGroupID.Algae)
			{
				if (attachmentPoint.type == AttachmentPointType.Blob ||
				    attachmentPoint.type == AttachmentPointType.Branch)
				{
					attachmentPoint.transform.localScale *= 0.7f;
				}
			}

		}
		_activeAttachmentPoints = new List<AttachmentPoint>(_attachmentPoints.Length);

		// This must run after the point array and the character are set, because the transform
		// search reads both.
		SetupOptionalAttachmentTransforms();
		_spareRandomIndices = Utils.PopulateIndexArray(_attachmentPoints.Length);
	}


	public void Unsetup()
	{
		if (_pickedAccessoryAttached != null)
		{
			// Only AttachingFlower accessories are freed; an accessory of any other kind is just
			// forgotten.
			AttachingFlower flower = _pickedAccessoryAttached as AttachingFlower;
			if (flower)
				flower.Free();

			_pickedAccessoryAttached = null;
		}	
	}


	/// <summary>
	/// Stops at the first point, in array order, whose InterestedIn accepts the id. AttachAll
	/// instead offers the id to every point.
	/// </summary>
	public void Attach(AccessoryID attachmentID)
	{
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			if (TryAttach(attachmentID, attachmentPoint))
			{
				break;
			}
		}
	}


	public void AttachAll(AccessoryID attachmentID)
	{
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			TryAttach(attachmentID, attachmentPoint);
		}
	}


	public void AttachPrefilled(PlantBlueprint plantBlueprint)
	{
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			// Points that already hold an accessory are skipped, so calling this again does not
			// attach twice.
			if (attachmentPoint.prefilled && !attachmentPoint.HasAccessory())
			{
				// For a crossbred eye point, the saved eye is used first, then the parent
				// blueprint's eye. Only if both are None does the blueprint passed in choose the
				// accessory for the point's type.
				AccessoryID accessoryType = AccessoryID.None;
				if (
					attachmentPoint.type == AttachmentPointType.Eye &&
				    _character.parentPlant != null &&
				    _character.parentPlant.saveData != null &&
				    _character.parentPlant.saveData.isCrossBred
				)
				{
					accessoryType = _character.parentPlant.saveData.eyeID;
					if (accessoryType == AccessoryID.None)
					{
						accessoryType = _character.parentPlant.blueprint.eyeAccessory;
					}
				}
					
				if (accessoryType == AccessoryID.None)
				{
					accessoryType = plantBlueprint.GetAccessoryOfType(attachmentPoint.type);
				}
				
				
				TryAttach(accessoryType, attachmentPoint);
			}
		}
	}
	

	/// <summary>
	/// Only swaps the stored reference and returns the info computed during Setup; the attachment
	/// point itself is not touched here.
	/// </summary>
	public PickedAccessoryAttachmentPointInfo AttachPickedAccessory(Accessory accessory, out Accessory oldPickedAccessory)
	{
		oldPickedAccessory = _pickedAccessoryAttached;
		_pickedAccessoryAttached = accessory;
		return _pickedAccessoryAttachmentPointInfo;
	}


	public void SetGlobalConfigurations(PlantBlueprint plantBlueprint)
	{
		// One value is drawn per call and used by every eye unless the playback mode overrides it,
		// which keeps eyes in the default mode in step.
		float globalTime = Random.Range(0f, 1f);
		
		EyePlaybacksMode eyePlayback = _character.blueprint.eyePlayback;
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			EyeAccessory eye = attachmentPoint.GetAccessory<EyeAccessory>();
			if (eye != null)
			{
				float normalizedTime = globalTime;
				if (eyePlayback == EyePlaybacksMode.FullRandom)
				{
					normalizedTime = Random.Range(0f, 1f);
				}
				else if (eyePlayback == EyePlaybacksMode.RandomButKeepSegmentSynced) 
				{ 
					// Seeding from the grandparent transform gives every eye under the same
					// segment the same time, without touching the global random state.
					normalizedTime = (float)new System.Random(eye.transform.parent.parent.GetInstanceID()).NextDouble();
				}
				else if (eyePlayback == EyePlaybacksMode.VerticalOffset)
				{
					// The time cycles every 10 units of height above the character. An eye 13
					// units up gives 1.3 % 1 = 0.3, so 1 - 0.3 = 0.7. Below the character the
					// remainder is negative, so an eye 3 units below gives 1.3.
					normalizedTime = 1f - ((eye.transform.position.y - _character.transform.position.y) / 10 % 1f);
				}
				
				eye.SetStateNormalizedTime(normalizedTime); 
			}
		}
	}

	
	/// <summary>
	/// A successful attach also passes the character's personality to eye and mouth accessories and
	/// adds the point to the active list.
	/// </summary>
	private bool TryAttach(AccessoryID id, AttachmentPoint attachmentPoint)
	{
		if (attachmentPoint.InterestedIn(id))
		{
			attachmentPoint.Attach(id);
			SetPersonality(attachmentPoint, _character.GetPersonality());
			_activeAttachmentPoints.Add(attachmentPoint);
			return true;
		}
		return false;
	}
	
	public List<AttachmentPoint> GetActiveAttachmentPoints()
	{
		return _activeAttachmentPoints;
	}
	
	public AttachmentPoint[] GetAttachmentPoints()
	{
		return _attachmentPoints;
	}

	public int AttachmentPointsCount()
	{
		return _attachmentPoints.Length;
	}
	
	public List<T> GetAccessories<T>() where T: Accessory  
	{
		// Returns a new list on each call. Before Setup the active list is still null, so the
		// result is empty.
		List<T> accessoryList = new List<T>();
		if (_activeAttachmentPoints != null)
		{
			for (int i = 0; i < _activeAttachmentPoints.Count; i++)
			{
				AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];
				Accessory accessory = attachmentPoint.GetAccessory<Accessory>();
				if (accessory is T)
				{
					accessoryList.Add(accessory as T);
				}
			}
		}
		return accessoryList;
	}

	public AttachmentPoint GetRandomAvailableAttachmentPoint()
	{
		// Visits every point once in a shuffled order, so a free point is always found.
		Utils.ShuffleArray(_spareRandomIndices, null);
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[_spareRandomIndices[i]];
			if (!attachmentPoint.HasAccessory())
			{
				return attachmentPoint;
			}
		}
		// Null when every point already holds an accessory.
		return null;
	}

	
	public AttachmentPoint GetRandomAvailableAttachmentPointForType(AttachmentPointType type, bool selectAttachmentPointsWithPickedAccessories = false)
	{
		Utils.ShuffleArray(_spareRandomIndices, null);
		
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[_spareRandomIndices[i]];
			// With the flag set, a point that holds a picked accessory counts as free, but its
			// type must still match. Returns null if no point qualifies.
			if (!attachmentPoint.HasAccessory() || 
			    (selectAttachmentPointsWithPickedAccessories && attachmentPoint.hasPickedAttachedAccessory))
			{
				if (attachmentPoint.type == type)
				{
					return attachmentPoint;
				}
			}			
		}
		return null;
	}


	public void Tick()
	{
		// Points without an accessory are never ticked, since only TryAttach adds to this list.
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			_activeAttachmentPoints[i].Tick();
		}
	}


	public void LateTick()
	{
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			_activeAttachmentPoints[i].LateTick();
		}
	}


	public void AnimateHappyReaction()
	{
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];			
			AnimatedAccessory animatedAccessory = attachmentPoint.GetAccessory<AnimatedAccessory>();
			if (animatedAccessory != null)
			{
				animatedAccessory.AnimateHappyReaction();
			}
		}
	}


	public void AnimateEyeReaction(int animID)
	{
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];
			EyeAccessory eye = attachmentPoint.GetAccessory<EyeAccessory>();
			if (eye != null)
			{
				eye.AnimateID(animID, false);
			}
		}
	}


	public void AnimateMouthReaction(int animID)
	{
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];			
			MouthAccessory mouth = attachmentPoint.GetAccessory<MouthAccessory>();
			if (mouth != null)
			{
				mouth.AnimateID(animID, false);
			}
		}
	}


	public Renderer[] GetActiveColorSwapRenderers()
	{
		List<Renderer> colorSwapRenderers = new List<Renderer>();
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];
			// Each active point is checked again, so one whose accessory is gone adds no
			// renderers.
			if (attachmentPoint.HasAccessory())
			{
				colorSwapRenderers.AddRange(attachmentPoint.GetAccessory<Accessory>().GetColorSwapRenderers());
			}
		}
		return colorSwapRenderers.ToArray();
	}


	public Transform GetMouthTransform()
	{
		// Returns the first mouth accessory in attach order, or null when there is none.
		for (int i = 0; i < _activeAttachmentPoints.Count; i++)
		{
			AttachmentPoint attachmentPoint = _activeAttachmentPoints[i];
			MouthAccessory mouth = attachmentPoint.GetAccessory<MouthAccessory>();
			if (mouth != null)
			{
				return mouth.transform;
			}
		}
		return null;
	}

	public Vector3 CentroidOfMouthAndEyeAttachments()
	{
		Vector3 centroid = Vector3.zero;
		int attachmentPointCount = 0;

		// Scans all points, not only the active ones, and selects by class rather than by the type
		// field. For example, eyes at y 1 and y 3 with no mouth give y 2.
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			// Mouth and eye points are averaged. With none, it falls back to the character
			// position, or zero before Setup has run.
			if (attachmentPoint as MouthAttachmentPoint != null || attachmentPoint as EyeAttachmentPoint != null)
			{
				centroid += attachmentPoint.transform.position;
				attachmentPointCount++;
			}
		}

		if (attachmentPointCount == 0)
		{
			return _character != null ? _character.transform.position : Vector3.zero;
		}
		return centroid / (float)attachmentPointCount;
	}


	private void SetupOptionalAttachmentTransforms()
	{
		// Transforms assigned in the inspector are kept. Otherwise the mouth is used, then the
		// first eye, then the character transform.
		if (mainParticleSystemAttachTransform == null)
		{
			Transform defaultAttachTransform = DefaultMainParticleSystemAttachmentTransform();
			mainParticleSystemAttachTransform = defaultAttachTransform != null ? 
			                                    defaultAttachTransform : _character.transform;
		}

		Transform topValidAttachmentTransform = null;
		if (topParticleSystemAttachmentTransform == null)
		{
			Transform topParticleSystemAttachTransform = TopParticleSystemAttachmentTransform(_character.transform, 
			                                                                                  out topValidAttachmentTransform);
			this.topParticleSystemAttachmentTransform = topParticleSystemAttachTransform != null ?
			                                       topParticleSystemAttachTransform : _character.transform;
		}
		// When the top transform came from the inspector, the search above was skipped, so it runs
		// here only to get the free top transform.
		if (topValidAttachmentTransform == null)
		{
			TopParticleSystemAttachmentTransform(_character.transform, out topValidAttachmentTransform);
		}
		_pickedAccessoryAttachmentPointInfo.transform = topValidAttachmentTransform;
		// Links the info to the point on that transform and clears that point's picked accessory.
		// If no point matches, the info keeps its previous point, which is null at first.
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			if (topValidAttachmentTransform == _attachmentPoints[i].transform)
			{
				_pickedAccessoryAttachmentPointInfo.attachmentPoint = _attachmentPoints[i];
				Accessory oldAccessory;
				_pickedAccessoryAttachmentPointInfo.attachmentPoint.AttachPickedAccessory(null, out oldAccessory);
				break;
			}
		}

		if (lookAtTransform == null)
		{
			Transform lookAtTransform = LookAtTransform();
			this.lookAtTransform = lookAtTransform != null ? lookAtTransform : _character.transform;
		}
   	}

	
	public Transform LookAtTransform()
	{
		List<Transform> eyeTransforms = new List<Transform>();
		Transform mouthTransform = null;
		Vector3 eyesCentroid = Vector3.zero;

		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			if (attachmentPoint as MouthAttachmentPoint != null)
			{
				mouthTransform = attachmentPoint.transform;
			}
			else if (attachmentPoint as EyeAttachmentPoint != null)
			{
				eyeTransforms.Add(attachmentPoint.transform);
				eyesCentroid += attachmentPoint.transform.position;
			}
		}
		
		// The mouth is the target when the eye count is even, zero included. With several mouths,
		// the last one in the array wins. For example, two eyes and a mouth give the mouth.
		if (mouthTransform != null)
		{
			if (eyeTransforms.Count % 2 == 0 || eyeTransforms.Count == 0)
			{
				return mouthTransform;
			}
		}

		if (eyeTransforms.Count == 0)
		{
			return null;
		}
		
		// With an odd eye count, or with no mouth, the eye nearest the centroid of the eyes wins.
		// Three eyes at x -1, 0 and 1 give the middle one. Only eyes within a squared distance of
		// 10000 qualify, and on a tie the first eye in order is kept.
		float minDistSqr = 10000f;
		Vector3 centroid = eyesCentroid / (float)eyeTransforms.Count;
		Transform lookAt = null;
		
		for (int i = 0; i < eyeTransforms.Count; i++)
		{
			float distSqr = (centroid - eyeTransforms[i].transform.position).sqrMagnitude;
			if (distSqr < minDistSqr)
			{
				minDistSqr = distSqr;
				lookAt = eyeTransforms[i].transform;
			}
		}		
		return lookAt;
	}


	/// <summary>
	/// Walks the whole hierarchy depth first. It returns the highest transform by world y, starting
	/// from parent itself, and outputs the highest transform that passes
	/// IsAvailableAttachmentPoint. For example, with parent at y 0, an eye child at y 2 and a
	/// branch child at y 1.5, it returns the eye and outputs the branch.
	/// </summary>
	public Transform TopParticleSystemAttachmentTransform(Transform parent, out Transform nonPrefilledAccessoryTopTransform)
	{
		float topTransformPositionY = parent.position.y;
		Transform topTransform = parent;
		
		// When parent itself is not available, a child candidate must be above y -1 to be picked.
		float nonPrefilledAccessoryTransformPositionY = -1f;			
		nonPrefilledAccessoryTopTransform = null;

		if (IsAvailableAttachmentPoint(parent))
		{
			nonPrefilledAccessoryTransformPositionY = topTransformPositionY;
			nonPrefilledAccessoryTopTransform = parent;			
		}
		
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			
			Transform childNonPrefilledAccessoryTopTransform;
			Transform childTopTransform = TopParticleSystemAttachmentTransform(child, out childNonPrefilledAccessoryTopTransform);
			if (childTopTransform.position.y > topTransformPositionY)
			{
				topTransformPositionY = childTopTransform.position.y;
				topTransform = childTopTransform;
			}

			if (childNonPrefilledAccessoryTopTransform != null)
			{
				if (IsAvailableAttachmentPoint(childNonPrefilledAccessoryTopTransform))
				{
					float childTransformPositionY = childNonPrefilledAccessoryTopTransform.position.y;
					if (childTransformPositionY > nonPrefilledAccessoryTransformPositionY)
					{
						nonPrefilledAccessoryTopTransform = childNonPrefilledAccessoryTopTransform;
						nonPrefilledAccessoryTransformPositionY = childTransformPositionY;
					}
				}
			}
		}

		return topTransform;
	}
	
	/// <summary>
	/// Returns false only for a listed point that is prefilled, an eye or a mouth. Any transform
	/// that matches no listed point counts as available.
	/// </summary>
	private bool IsAvailableAttachmentPoint(Transform transform)
	{
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			if (attachmentPoint.transform == transform)
			{
				if (attachmentPoint.prefilled || attachmentPoint.type == AttachmentPointType.Eye ||
				    attachmentPoint.type == AttachmentPointType.Mouth)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The first mouth in array order returns at once. Otherwise the first eye is returned, or null
	/// if neither exists, which Setup replaces with the character transform.
	/// </summary>
	public Transform DefaultMainParticleSystemAttachmentTransform()
    {
		Transform eyeTransform = null;
		
		for (int i = 0; i < _attachmentPoints.Length; i++)
		{
			AttachmentPoint attachmentPoint = _attachmentPoints[i];
			if (attachmentPoint.type == AttachmentPointType.Mouth)
			{
				return attachmentPoint.transform;
			}
			else if (attachmentPoint.type == AttachmentPointType.Eye && eyeTransform == null)
			{
				eyeTransform = attachmentPoint.transform;
			}
		}
		return eyeTransform; 
    }
	
	
	/// <summary>
	/// Eye and mouth points pass the personality to their accessory; other point types ignore it.
	/// </summary>
	private void SetPersonality(AttachmentPoint attachmentPoint, PersonalityType personalityType)
	{
		EyeAttachmentPoint eyeAttachmentpoint = attachmentPoint as EyeAttachmentPoint;
		if (eyeAttachmentpoint != null)
		{
			eyeAttachmentpoint.eyeAccessory.SetPersonality(personalityType);
		}
		MouthAttachmentPoint mouthAttachmentPoint = attachmentPoint as MouthAttachmentPoint;
		if (mouthAttachmentPoint != null)
		{
			mouthAttachmentPoint.mouthAccessory.SetPersonality(personalityType);
		}
	}
	
} //End CharacterAttachmentPoints class
