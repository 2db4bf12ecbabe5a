/*
 * Grows a plant in a pot as a stack of segment prefabs, rebuilt from saved plant data and
 * decorated with accessories in proportions copied from that plant. LateSetup loads the pot's save
 * data and creates the MaterialCache, so it has to run before any other entry point. With a saved
 * plant it calls PotPlantID, which rebuilds every saved segment at once. Tick runs the growth
 * state machine: watering or elapsed time calls Grow, which arms a short timer, and when the timer
 * expires PerformGrow inserts one segment and animates it. LateTick feeds the pot position to the
 * materials, ticks the segments, plays the movement sound, handles nearby plants and drives the
 * silhouette animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PottedPlant : UpdateManagedBehaviour, ILateSetuppable, ITickable, ILateTickable, ITouchReceiver, IUpdateManaged {
	/// <summary>
	/// Accessory tally kept in two copies: _plantDNA describes the source plant and _potDNA what
	/// has already been placed in this pot. Both are struct fields whose methods are called
	/// directly on the field, so their changes stay in the field. Setup must run before
	/// AddAccessory, because the list starts out null.
	/// </summary>
	private struct PlantDNA {
		public List<AccessoryDNA> accessoriesDNA;

		public float accessoriesCount;

		public float attachmentPointsCount;

		/// <summary>
		/// Set when the save data had no per-accessory info; GetAccessoryUsage then returns a fixed
		/// ratio instead of dividing.
		/// </summary>
		private bool _bypassedData;

		public void Setup() {
			accessoriesDNA = new List<AccessoryDNA>();
			accessoriesCount = 0f;
			attachmentPointsCount = 0f;
			_bypassedData = false;
		}

		/// <summary>
		/// Rebuilds the tally from scratch. With no accessoriesInfo it falls back to the branch,
		/// blob, eye and mouth lists and assumes 5 attachment points. Otherwise each entry's id is
		/// added count times, and totalAttachmentPointsCount from the save data is used.
		/// </summary>
		public void UpdateDNA(PlantSaveData plantSaveData) {
			Setup();
			if (plantSaveData.accessoriesInfo.Count == 0) {
				attachmentPointsCount = 5f;
				_bypassedData = true;
				AddAccessories(plantSaveData.branchAccessories);
				AddAccessories(plantSaveData.blobAccessories);
				if (plantSaveData.eyeID != 0) {
					AddAccessory(plantSaveData.eyeID);
				}
				if (plantSaveData.mouthID != 0) {
					AddAccessory(plantSaveData.mouthID);
				}
			} else {
				attachmentPointsCount = plantSaveData.totalAttachmentPointsCount;
				for (int i = 0; i < plantSaveData.accessoriesInfo.Count; i++) {
					PlantSaveData.AccessoryInfo accessoryInfo = plantSaveData.accessoriesInfo[i];
					for (int j = 0; j < accessoryInfo.count; j++) {
						AddAccessory(accessoryInfo.accessoryId);
					}
				}
			}
		}

		public void AddAccessories(List<AccessoryID> accessoryList) {
			for (int i = 0; i < accessoryList.Count; i++) {
				AddAccessory(accessoryList[i]);
			}
		}

		/// <summary>
		/// Always raises the overall total. It also raises the per-id count, or appends a new entry
		/// that starts at 1. The in-place count++ works because AccessoryDNA is a class, so the
		/// list holds references.
		/// </summary>
		public void AddAccessory(AccessoryID accessoryID) {
			accessoriesCount += 1f;
			for (int i = 0; i < accessoriesDNA.Count; i++) {
				if (accessoriesDNA[i].accessoryID == accessoryID) {
					accessoriesDNA[i].count++;
					return;
				}
			}
			accessoriesDNA.Add(new AccessoryDNA(accessoryID));
		}

		/// <summary>
		/// Returns null when the id has never been added; PopulateSegmentWithAccessories treats
		/// that as a share of zero.
		/// </summary>
		public AccessoryDNA AccessoryIDToDNA(AccessoryID accessoryID) {
			for (int i = 0; i < accessoriesDNA.Count; i++) {
				if (accessoriesDNA[i].accessoryID == accessoryID) {
					return accessoriesDNA[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Fraction of attachment points the source plant fills. For example, 3 accessories over 6
		/// points gives 0.5, and the fallback path always gives 0.5.
		/// </summary>
		public float GetAccessoryUsage() {
			if (!_bypassedData) {
				return accessoriesCount / attachmentPointsCount;
			}
			return 0.5f;
		}
	}

	private class AccessoryDNA {
		public AccessoryID accessoryID;

		public int count;

		public AccessoryDNA(AccessoryID id) {
			accessoryID = id;
			count = 1;
		}
	}

	/// <summary>
	/// Per-pot store of material copies, keyed by source shared material plus the matching material
	/// blueprint. Every copy gets this pot's time offset, push-Z, colour set and position, so
	/// segments that share a source material also share one copy.
	/// </summary>
	private class MaterialCache {
		private class MaterialCacheInfo {
			public Material sharedMaterial;

			public Material material;

			public PottedPlantMaterialBlueprint materialBlueprint;

			public MaterialCacheInfo(Material sharedMaterial, Material material, PottedPlantMaterialBlueprint materialBlueprint) {
				this.sharedMaterial = sharedMaterial;
				this.material = material;
				this.materialBlueprint = materialBlueprint;
			}
		}

		private List<MaterialCacheInfo> _materialInfos;

		private Color32[] _colorSet;

		private Color32[] _originalColorSet;

		private int _color1ID;

		private int _color2ID;

		private int _color3ID;

		private int _color4ID;

		private int _pushZID;

		private int _positionID;

		/// <summary>
		/// One random value between 0 and 20, chosen when the cache is built and written to every
		/// copy it makes.
		/// </summary>
		private float _plantTimeOffset;

		private int _plantTimeOffsetID;

		private float _pushZ;

		public MaterialCache() {
			_materialInfos = new List<MaterialCacheInfo>();
			_color1ID = Shader.PropertyToID("_Color1");
			_color2ID = Shader.PropertyToID("_Color2");
			_color3ID = Shader.PropertyToID("_Color3");
			_color4ID = Shader.PropertyToID("_Color4");
			_pushZID = Shader.PropertyToID("_PushZ");
			_positionID = Shader.PropertyToID("_PottedPlantPosition");
			_plantTimeOffsetID = Shader.PropertyToID("_PlantTimeOffset");
			_plantTimeOffset = UnityEngine.Random.Range(0f, 20f);
		}

		/// <summary>
		/// Destroys every cached copy except those still assigned to one of keptRenderers, then
		/// forgets all entries. Kept copies are no longer tracked afterwards, so Update stops
		/// touching them.
		/// </summary>
		public void Setup(Renderer[] keptRenderers) {
			for (int i = 0; i < _materialInfos.Count; i++) {
				Material material = _materialInfos[i].material;
				// The pot's own copies stay on its renderers; the plant's are released.
				if (!Array.Exists(keptRenderers, renderer => renderer.sharedMaterial == material)) {
					UnityEngine.Object.Destroy(material);
				}
			}
			_materialInfos.Clear();
		}

		/// <summary>
		/// Stored for copies made later by Get, and pushed at once to every copy already cached.
		/// </summary>
		public void SetColorSet(Color32[] colorSet, Color32[] originalColorSet) {
			_colorSet = colorSet;
			_originalColorSet = originalColorSet;
			for (int i = 0; i < _materialInfos.Count; i++) {
				Material material = _materialInfos[i].material;
				SetColorSetOnMaterial(material, colorSet, originalColorSet);
			}
		}

		/// <summary>
		/// Only read when Get creates a copy, so it must be set before the first Get; existing
		/// copies keep their old value.
		/// </summary>
		public void SetPushZ(float pushz) {
			_pushZ = pushz;
		}

		/// <summary>
		/// The colour set must hold at least four colours. Copies of the hub's mouth-keep-original
		/// material, matched by name with ordinal comparison, get the original set instead of the
		/// plant's.
		/// </summary>
		public void SetColorSetOnMaterial(Material material, Color32[] colorSet, Color32[] originalColorSet) {
			Color32[] appliedColorSet = colorSet;
			if (material.name.Equals(SingleBehaviour<MaterialHub>.Instance.pottedPlantMouthKeepOriginalColorsMaterial.name, StringComparison.Ordinal)) {
				appliedColorSet = originalColorSet;
			}
			material.SetColor(_color1ID, appliedColorSet[0]);
			material.SetColor(_color2ID, appliedColorSet[1]);
			material.SetColor(_color3ID, appliedColorSet[2]);
			material.SetColor(_color4ID, appliedColorSet[3]);
		}

		/// <summary>
		/// A null source returns null, which lets mouths pass a null secondary material.
		/// </summary>
		public Material Get(Material sharedMaterial, PottedPlantSegmentBlueprint segmentBlueprint) {
			if (sharedMaterial == null) {
				return null;
			}
			PottedPlantMaterialBlueprint pottedPlantMaterialBlueprint = null;
			if (segmentBlueprint != null) {
				PottedPlantMaterialBlueprint[] materialConfigs = segmentBlueprint.materialConfigs;
				// There is no break, so the last config whose AppliesTo matches wins.
				foreach (PottedPlantMaterialBlueprint materialConfig in materialConfigs) {
					if (materialConfig.AppliesTo(sharedMaterial)) {
						pottedPlantMaterialBlueprint = materialConfig;
					}
				}
			}
			// Lookup is a linear scan on the (shared material, blueprint) pair; a hit returns the
			// same copy for every renderer using that pair.
			for (int j = 0; j < _materialInfos.Count; j++) {
				MaterialCacheInfo materialCacheInfo = _materialInfos[j];
				if (materialCacheInfo.sharedMaterial == sharedMaterial && materialCacheInfo.materialBlueprint == pottedPlantMaterialBlueprint) {
					return materialCacheInfo.material;
				}
			}
			Material material = new Material(sharedMaterial);
			material.SetFloat(_plantTimeOffsetID, _plantTimeOffset);
			// Only segment materials keep their own _PushZ as a base; pot renderers (null
			// blueprint) get just the pot offset. With pushZIndex 2 the offset is 0.0433, so a
			// segment material with _PushZ 0.1 ends at about 0.1433.
			float basePushZ = 0f;
			if (material.HasProperty(_pushZID) && segmentBlueprint != null) {
				basePushZ = material.GetFloat(_pushZID);
			}
			material.SetFloat(_pushZID, basePushZ + _pushZ);
			if (_colorSet != null) {
				SetColorSetOnMaterial(material, _colorSet, _originalColorSet);
			}
			// Applied last, after the colours, so the blueprint's settings are the final ones on
			// the copy.
			if (pottedPlantMaterialBlueprint != null) {
				pottedPlantMaterialBlueprint.Apply(material, segmentBlueprint);
			}
			_materialInfos.Add(new MaterialCacheInfo(sharedMaterial, material, pottedPlantMaterialBlueprint));
			return material;
		}

		/// <summary>
		/// Writes the same position vector into every tracked copy; LateTick calls it each frame.
		/// </summary>
		public void Update(Vector3 pottedPlantPosition) {
			for (int i = 0; i < _materialInfos.Count; i++) {
				_materialInfos[i].material.SetVector(_positionID, pottedPlantPosition);
			}
		}
	}

	private enum State {
		None,
		Growing,
		Poking,
		Idle
	}

	public Transform growingPivot;

	/// <summary>
	/// Inspector choice of pot slot 0 to 2; it also selects this pot's save data and goes into the
	/// random seed.
	/// </summary>
	[IntList(new string[] { "Left", "Center", "Right" }, new int[] { 0, 1, 2 })]
	public int potID;

	private PotSaveData _saveData;

	private PlantSaveData _plantSaveData;

	public PottedPlantBlueprint _blueprint;

	private PlantBlueprint _plantBlueprint;

	private PlantDNA _plantDNA;

	private PlantDNA _potDNA;

	/// <summary>
	/// Set when Grow calls PrepareGrow on the base segment, so that AnimateGrowth later calls
	/// PrepareGrowEnd on it exactly once.
	/// </summary>
	private bool _endPrepareGrow;

	private bool _isSillhouetteModifierPendingToApply;

	private bool _isShillhoueteModifierAnimating;

	private float _sillhoueteAnimationTime;

	private float _sillhoueteAnimationDuration;

	private AnimationCurve _sillhoueteChangeScaleCurve;

	private State _state;

	private PottedPlantManager _manager;

	public PottedPlantHalo halo;

	[NonSerialized]
	public int maxPottedPlantGrowHeight;

	public int pushZIndex = 1;

	public Renderer[] pushZRenderers;

	[NonSerialized]
	public List<PottedPlantSegment> segments;

	[NonSerialized]
	public PottedPlantSegmentAnimations segmentsAnimations;

	/// <summary>
	/// -1 means no growth is pending; 0 or more is the countdown in seconds before PerformGrow
	/// runs.
	/// </summary>
	private float _growTime = -1f;

	private Transform _currentPivot;

	private MaterialCache _materialCache;

	private float _pottedPlantRandom;

	/// <summary>
	/// Accumulated by Water; Tick triggers one Grow once it reaches 1 and drops it back to 0,
	/// discarding any excess.
	/// </summary>
	private float _wateringValue;

	/// <summary>
	/// Seeded from pot, plant id and base type, so a rebuild of the same plant in the same pot
	/// repeats its prefab and accessory choices.
	/// </summary>
	[NonSerialized]
	private System.Random random;

	private SASource _movementLoop;

	/// <summary>
	/// Trackers for plants currently reacting with segments, added and expired by InteractionTick.
	/// </summary>
	private List<PottedPlantInteractedObject> _interactedObjects = new List<PottedPlantInteractedObject>();

	private CharacterPlant[] _plantsToCheck = new CharacterPlant[2];

	public bool HasPlant => _blueprint != null;

	/// <summary>
	/// Leaves the pot inert when no save data exists: segments and the cache stay null, and
	/// HasPlant stays false because _blueprint is never set.
	/// </summary>
	public void LateSetup() {
		ApplicationDataManager applicationDataManager = GameManager.Instance.applicationDataManager;
		_saveData = applicationDataManager.GetDataForPotID(potID);
		if (_saveData == null) {
			return;
		}
		_sillhoueteChangeScaleCurve = SingleBehaviour<AnimationCurveManager>.Instance.sillhoueteChangeScaleCurve;
		_sillhoueteAnimationDuration = _sillhoueteChangeScaleCurve.Duration();
		segments = new List<PottedPlantSegment>();
		_materialCache = new MaterialCache();
		// Push-Z grows by 0.021666666 per pushZIndex step and is fixed before any copy is made.
		_materialCache.SetPushZ(0.021666666f * pushZIndex);
		for (int i = 0; i < pushZRenderers.Length; i++) {
			Renderer renderer = pushZRenderers[i];
			// The pot's own renderers switch to cached copies with no segment blueprint;
			// PotPlantID later keeps these copies when it clears the cache.
			renderer.sharedMaterial = _materialCache.Get(renderer.sharedMaterial, null);
		}
		_currentPivot = growingPivot;
		// A plantID of 0 or less means an empty pot.
		if (_saveData.plantID > 0) {
			PotPlantID(_saveData.plantID, 0, setup: true);
		}
		_manager = GameManager.Instance.GetCurrentSceneController<LabController>().pottedPlantManager;
		_pottedPlantRandom = UnityEngine.Random.Range(0f, 1f);
	}

	/// <summary>
	/// Replaces the pot's plant. With setup false it first clears the old segments and starts an
	/// animated first segment; with setup true it catches up on growth missed while away and
	/// rebuilds every saved segment at once.
	/// </summary>
	public void PotPlantID(int plantID, int count = 0, bool setup = false) {
		if (!setup) {
			RemoveCurrentPlant();
		}
		ApplicationDataManager applicationDataManager = GameManager.Instance.applicationDataManager;
		_plantSaveData = applicationDataManager.GetDataForPlantId(plantID);
		// Seeded before any segment is built, so every random choice during a rebuild follows the
		// same sequence.
		random = new System.Random(potID + plantID + (int)_plantSaveData.baseType);
		_potDNA.Setup();
		// Releases the previous plant's material copies but keeps the pot renderers' copies.
		_materialCache.Setup(pushZRenderers);
		Color32[] colorSet = PlantManager.GetColorSets()[_plantSaveData.colorSetIndex];
		// The original colour set comes from the base type's blueprint and is only used for mouths
		// that keep their original colours.
		int originalColorSetIndex = GameManager.Instance.plantHub.IDToBlueprint(_plantSaveData.baseType, true).colorSetIndex;
		Color32[] originalColorSet = PlantManager.GetColorSets()[originalColorSetIndex];
		_materialCache.SetColorSet(colorSet, originalColorSet);
		_plantBlueprint = GameManager.Instance.plantHub.IDToBlueprint(_plantSaveData.baseType, true);
		_blueprint = _plantBlueprint.pottedPlantBlueprint;
		// A plant blueprint without a potted version leaves HasPlant false, so Tick and LateTick
		// do nothing.
		if (!(_blueprint == null)) {
			_blueprint.Setup();
			maxPottedPlantGrowHeight = ComputeMaxGrowHeight(_blueprint);
			TransitionToState(State.Idle);
			// Grow runs while the segment list is empty, so it arms a zero timer and the first
			// segment appears on the next Growing tick.
			if (!setup) {
				Grow();
				_saveData.plantID = plantID;
				_saveData.lastUsedTimestamp = Timestamp.Now();
				SetGrowthProgress(count);
			} else {
				// Progress must be brought up to date before GrowUnanimated, which builds exactly
				// growthProgress segments.
				UpdateGrowthProgressBasedOnTime();
				GrowUnanimated();
			}
		}
	}

	/// <summary>
	/// An empty pot returns the negated current time, which is below any non-negative timestamp.
	/// </summary>
	public long GetPottedTime() {
		if (HasPlant) {
			return _saveData.lastUsedTimestamp;
		}
		return -Timestamp.Now();
	}

	/// <summary>
	/// Starting from growthInterval, the interval is multiplied by growthIncreaseFactor once per
	/// level and capped at growthMaxInterval. If those were 60, 2 and 600, level 3 gives 480 and
	/// level 4 gives 600. The loop stops once the cap is reached, so large levels never keep
	/// multiplying.
	/// </summary>
	private int SecondsToGrowToNextLevel(int level) {
		int interval = PottedPlantManager.growthInterval;
		while (level > 0 && interval < PottedPlantManager.growthMaxInterval) {
			interval *= PottedPlantManager.growthIncreaseFactor;
			level--;
		}
		return Mathf.Min(interval, PottedPlantManager.growthMaxInterval);
	}

	public PlantTypeID GetPottedPlantTypeID() {
		if (_plantSaveData == null) {
			return PlantTypeID.None;
		}
		return _plantSaveData.baseType;
	}

	/// <summary>
	/// Segment blueprint 0 is the base, 1 the top and 2 the middle; the middle height is the
	/// tallest of its prefabs. The silhouette and cross-breed factor scale every height. With 92%
	/// of scene height at 9.2, base plus top at 2 and middle at 1.2, the result is 2 + floor(7.2 /
	/// 1.2) = 8.
	/// </summary>
	private int ComputeMaxGrowHeight(PottedPlantBlueprint blueprint) {
		float baseAndTopHeight = SegmentHeight(_blueprint.GetSegmentBlueprint(0).prefab) + SegmentHeight(_blueprint.GetSegmentBlueprint(1).prefab);
		float middleHeight = 0f;
		float factor = 1f;
		if (_blueprint.silhouetteModifier != null) {
			factor = _blueprint.silhouetteModifier.GetApproxScaleFactor();
		}
		if (_plantSaveData.isCrossBred) {
			factor *= CrossBreedManager.GetSizeChangeBasedOnInfluenceType(_plantSaveData, InfluenceType.Size, -1f, -1f);
		}
		baseAndTopHeight *= factor;
		PottedPlantSegmentBlueprint segmentBlueprint = _blueprint.GetSegmentBlueprint(2);
		for (int i = 0; i < segmentBlueprint.prefabs.Length; i++) {
			middleHeight = Mathf.Max(SegmentHeight(segmentBlueprint.prefabs[i]), middleHeight);
		}
		float usableHeight = SingleBehaviour<CollisionManager>.Instance.sceneBounds.size.y * 0.92f;
		return 2 + Mathf.FloorToInt((usableHeight - baseAndTopHeight) / (middleHeight * factor));
	}

	/// <summary>
	/// Measured from the segment to its growing pivot, plus 5%. Below 0.1 (no pivot, or one almost
	/// at the origin) it uses the height of the combined child renderer bounds instead.
	/// </summary>
	private float SegmentHeight(PottedPlantSegment segment) {
		float height = 0f;
		if (segment.growingPivot != null) {
			height = Mathf.Abs(segment.growingPivot.position.y - segment.transform.position.y) * 1.05f;
		}
		if (height < 0.1f) {
			Renderer[] renderers = segment.GetComponentsInChildren<Renderer>();
			Bounds bounds = renderers[0].bounds;
			for (int i = 1; i < renderers.Length; i++) {
				bounds.Encapsulate(renderers[i].bounds);
			}
			height = bounds.size.y;
		}
		return height;
	}

	/// <summary>
	/// Clamps to the maximum height and sends the tracking event only on the call that first
	/// crosses it. The pot position is reported counting from 1.
	/// </summary>
	private void SetGrowthProgress(int growthProgress) {
		int previousGrowthProgress = _saveData.growthProgress;
		growthProgress = Mathf.Min(growthProgress, maxPottedPlantGrowHeight);
		_saveData.SetGrowthProgress(growthProgress);
		if (previousGrowthProgress < maxPottedPlantGrowHeight && _saveData.growthProgress >= maxPottedPlantGrowHeight) {
			Tracking.SendEvent("[In-App]-Potted Plant Max", "Plant Name", _plantSaveData.baseType.ToString(), "Pot Position", potID + 1 + "");
		}
	}

	/// <summary>
	/// Each segment gets a poof at a random scale between 0.5 and 1 before it is destroyed. The
	/// pivot goes back to the pot's so the next first segment attaches there.
	/// </summary>
	public void RemoveCurrentPlant() {
		_saveData.ResetProgress();
		LabController currentSceneController = GameManager.Instance.GetCurrentSceneController<LabController>();
		for (int i = 0; i < segments.Count; i++) {
			currentSceneController.poofParticles.Get().Play(segments[i].transform.position, Quaternion.identity, UnityEngine.Random.Range(0.5f, 1f));
			UnityEngine.Object.Destroy(segments[i].gameObject);
		}
		segments.Clear();
		_currentPivot = growingPivot;
	}

	public void Water(float waterValue) {
		_wateringValue += waterValue;
	}

	/// <summary>
	/// Does nothing while a timer is pending, without a blueprint, at the maximum segment count, or
	/// while the newest segment is still growing. The newest segment is at index 0 when only one
	/// exists and at index 1 otherwise, because later segments are always inserted at 1.
	/// </summary>
	public void Grow() {
		if (_growTime != -1f || _blueprint == null) {
			return;
		}
		if (segments.Count >= maxPottedPlantGrowHeight) {
			return;
		}
		if (segments.Count > 0) {
			int index;
			if (segments.Count == 1) {
				index = 0;
			} else {
				index = 1;
			}
			if (segments[index].IsGrowing()) {
				return;
			}
		}
		if (_state != State.Growing) {
			TransitionToState(State.Growing);
		}
		// Saved progress rises by at least one past the current segment count, so Tick's Idle
		// check sees the new level right away.
		SetGrowthProgress(Mathf.Max(segments.Count + 1, _saveData.growthProgress));
		_saveData.lastGrownTimestamp = Timestamp.Now();
		// With existing segments the base first plays PrepareGrow for 0.5 to 1 seconds; the very
		// first segment needs no wind-up.
		if (segments.Count > 0) {
			_growTime = UnityEngine.Random.Range(0.5f, 1f);
			_endPrepareGrow = true;
			segments[0].PrepareGrow();
		} else {
			_growTime = 0f;
		}
		_state = State.Growing;
		AudioManager.PlayEffect(AudioHub.general.plantFootstepsMedium, base.transform.position, -1f, -1f);
	}

	/// <summary>
	/// Reads saved progress rather than the segment count, so it can report true before the
	/// segments catch up.
	/// </summary>
	public bool HasReachedMaxGrowth() {
		return _saveData.growthProgress >= maxPottedPlantGrowHeight;
	}

	/// <summary>
	/// Builds exactly growthProgress segments with no animation. The first goes at index 0 and each
	/// later one at index 1. The silhouette modifier is left for the next LateTick.
	/// </summary>
	public void GrowUnanimated() {
		_plantDNA.UpdateDNA(_plantSaveData);
		for (int i = 0; i < _saveData.growthProgress; i++) {
			int index;
			if (i == 0) {
				index = 0;
			} else {
				index = 1;
			}
			AddNewSegmentAtIndex(index);
		}
		_isSillhouetteModifierPendingToApply = true;
	}

	/// <summary>
	/// Only the first segment refreshes the plant tally, so each plant's accessories are read once
	/// per planting. The modifier is applied, every segment resets to silhouette 0, and LateTick
	/// then animates them along the curve.
	/// </summary>
	private void PerformGrow() {
		int newSegmentIndex = 1;
		int count = segments.Count;
		if (count == 0) {
			newSegmentIndex = 0;
			_plantDNA.UpdateDNA(_plantSaveData);
		}
		PottedPlantSegment newSegment = AddNewSegmentAtIndex(newSegmentIndex);
		_isShillhoueteModifierAnimating = true;
		_sillhoueteAnimationTime = 0f;
		_blueprint.silhouetteModifier.Apply(this);
		for (int i = 0; i < segments.Count; i++) {
			segments[i].AnimateSillhouete(0f);
		}
		AnimateGrowth(newSegment, newSegmentIndex);
	}

	/// <summary>
	/// The segment blueprint is picked by how many segments already exist, before insertion. The
	/// list stays ordered bottom to top: the base at 0, the second segment last as the top, and
	/// each new middle inserted at index 1, directly above the base.
	/// </summary>
	private PottedPlantSegment AddNewSegmentAtIndex(int index) {
		int count = segments.Count;
		PottedPlantSegmentBlueprint segmentBlueprint = _blueprint.GetSegmentBlueprint(count);
		PottedPlantSegment pottedPlantSegment = InstantiateSegment(segmentBlueprint);
		PottedPlantSegmentAnimationOverride segmentAnimationOverride = default(PottedPlantSegmentAnimationOverride);
		segmentAnimationOverride.Set(segmentsAnimations);
		segmentAnimationOverride.Set(_blueprint.overrideAnimation);
		pottedPlantSegment.Setup(this, segmentAnimationOverride);
		// Adds this segment's points to the pot tally before choosing accessories, so the budget
		// covers this segment too.
		_potDNA.attachmentPointsCount += pottedPlantSegment.AttachmentPointsCount();
		PopulateSegmentWithAccessories(pottedPlantSegment, count);
		if (_plantSaveData.isCrossBred) {
			CrossBreedManager.LoadPottedPlantBreedData(pottedPlantSegment, count, _plantSaveData, _plantBlueprint);
		}
		// Every new segment hangs from the base's growing pivot. From the third one on, the
		// segment that was at index 1 is re-parented onto the newcomer's pivot, which keeps the
		// chain of pivots going from bottom to top.
		pottedPlantSegment.SetParentPivot(_currentPivot);
		if (count == 0) {
			_currentPivot = pottedPlantSegment.growingPivot;
		} else if (count > 1) {
			segments[index].SetParentPivot(pottedPlantSegment.growingPivot);
		}
		pottedPlantSegment.transform.parent = base.transform;
		segments.Insert(index, pottedPlantSegment);
		return pottedPlantSegment;
	}

	/// <summary>
	/// Segments above the new one react with growing delay and speed. With 5 segments and the new
	/// one at index 1, indices 2 to 4 get t of 0, 1/3 and 2/3, delays of 0, 0.17 and 0.33 s, and
	/// speeds of 1, 1.33 and 1.67.
	/// </summary>
	private void AnimateGrowth(PottedPlantSegment newSegment, int newSegmentIndex) {
		AudioManager.PlayEffect(AudioHub.lab.labPottedPlantGrow, newSegment.transform.position, -1f, -1f);
		newSegment.Grow();
		int reactionIndex = 0;
		int segmentsAbove = segments.Count - newSegmentIndex - 1;
		for (int i = newSegmentIndex + 1; i < segments.Count; i++) {
			float t = (float)reactionIndex / segmentsAbove;
			reactionIndex++;
			float delay = Mathf.Lerp(0f, segments.Count / 10f, t);
			float speed = Mathf.Lerp(1f, 2f, t);
			StartCoroutine(segments[i].PlayGrowReaction(delay, speed));
			segments[i].AnimateHappyReaction();
		}
		if (_endPrepareGrow) {
			segments[0].PrepareGrowEnd();
			_endPrepareGrow = false;
		}
	}

	private void TransitionToState(State newState) {
		_state = newState;
	}

	public void Tick() {
		if (!HasPlant) {
			return;
		}
		// Max_Reached is read after Grow has already raised the saved progress.
		if (_wateringValue >= 1f) {
			_wateringValue = 0f;
			Grow();
			Tracking.SendEvent("[In-App]-Plant Watering Success", "Plant Name", _plantSaveData.baseType.ToString(), "Pot Position", (potID + 1).ToString(), "Max_Reached", (!HasReachedMaxGrowth()) ? "No" : "Yes");
		}
		switch (_state) {
			case State.Growing:
				// A running timer counts down and fires PerformGrow once, then goes back to the
				// idle value -1.
				if (_growTime >= 0f) {
					_growTime -= Time.deltaTime;
					if (_growTime <= 0f) {
						PerformGrow();
						_growTime = -1f;
					}
				} else if (segments.Count == _saveData.growthProgress) {
					// With no timer, growth stops once the segments match saved progress;
					// otherwise Grow keeps adding segments until they catch up.
					TransitionToState(State.Idle);
				} else {
					Grow();
				}
				break;
			case State.Idle:
				// Grows when the interval for the current level has passed, or when saved progress
				// is ahead of the segments, for example after OnApplicationFocus catches up.
				if (Timestamp.Now() - _saveData.lastGrownTimestamp > SecondsToGrowToNextLevel(_saveData.growthProgress) || _saveData.growthProgress > segments.Count) {
					Grow();
				}
				break;
		}
	}

	/// <summary>
	/// x is the number of seconds since the last growth and y is the interval needed for the next
	/// level.
	/// </summary>
	public Vector2 SecondsLeftToGrowNextSegment() {
		return new Vector2(Timestamp.Now() - _saveData.lastGrownTimestamp, SecondsToGrowToNextLevel(_saveData.growthProgress));
	}

	public void LateTick() {
		if (!HasPlant) {
			return;
		}
		// The position comes from growingPivot, the pot's own pivot, and goes to every cached
		// material.
		_materialCache.Update(growingPivot.position);
		float movement = 0f;
		int i = 0;
		for (int count = segments.Count; i < count; i++) {
			segments[i].Tick();
			movement += segments[i].GetMovementRef();
		}
		// The loop sound starts only once total movement passes 1; its volume is the average per
		// segment, clamped to 0 to 1.
		if (movement > 1f) {
			movement /= segments.Count;
			_movementLoop = AudioManager.PlayLoop(AudioHub.lab.labPottedPlantMoves, _movementLoop, base.transform.position, Mathf.Clamp01(movement), 1f);
		}
		// Interactions with nearby plants are skipped while the plant is growing.
		if (_state != State.Growing) {
			InteractionTick();
		}
		if (_isSillhouetteModifierPendingToApply) {
			_blueprint.silhouetteModifier.Apply(this);
			_isSillhouetteModifierPendingToApply = false;
		}
		// The flag clears once time passes the curve's duration, but that frame still evaluates
		// the curve, so the segments finish at its end.
		if (_isShillhoueteModifierAnimating) {
			_sillhoueteAnimationTime += Time.deltaTime;
			if (_sillhoueteAnimationTime > _sillhoueteAnimationDuration) {
				_isShillhoueteModifierAnimating = false;
			}
			float t = _sillhoueteChangeScaleCurve.Evaluate(_sillhoueteAnimationTime);
			int j = 0;
			for (int count2 = segments.Count; j < count2; j++) {
				segments[j].AnimateSillhouete(t);
			}
		}
	}

	/// <summary>
	/// From the third segment on (middleIndex 0 or more), the comma-separated pattern picks prefab
	/// indices in a cycle. With "0,2,1", the fourth segment reads "2" and uses prefab 2 modulo the
	/// prefab count. Without a pattern, or with an entry that does not parse, the prefab comes from
	/// the seeded random.
	/// </summary>
	private PottedPlantSegment InstantiateSegment(PottedPlantSegmentBlueprint segmentBlueprint) {
		PottedPlantSegment prefab = null;
		int middleIndex = segments.Count - 2;
		if (middleIndex >= 0) {
			string pattern = _blueprint.segmentStructureModifier.pattern;
			if (pattern != null && pattern.Length > 0) {
				string[] prefabIndices = pattern.Split(',');
				middleIndex %= prefabIndices.Length;
				if (int.TryParse(prefabIndices[middleIndex], out int prefabIndex)) {
					prefabIndex %= segmentBlueprint.prefabs.Length;
					prefab = segmentBlueprint.prefabs[prefabIndex];
				}
			}
		}
		if (prefab == null) {
			prefab = segmentBlueprint.prefabs[random.Next(0, segmentBlueprint.prefabs.Length)];
		}
		PottedPlantSegment segment = UnityEngine.Object.Instantiate(prefab);
		segment.segmentBlueprint = segmentBlueprint;
		// Every child renderer gets the cached copy for its source material and this segment
		// blueprint, so alike renderers share one copy.
		Renderer[] renderers = segment.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			renderer.material = _materialCache.Get(renderer.sharedMaterial, segmentBlueprint);
		}
		return segment;
	}

	/// <summary>
	/// Target = floor(usage × pot attachment points), and the budget is the target minus
	/// accessories already placed. For example, 0.5 × 6 points with 1 placed gives 2. A budget of
	/// zero or less places nothing chosen, but prefilled points are still handled.
	/// </summary>
	private void PopulateSegmentWithAccessories(PottedPlantSegment segment, int segmentCount) {
		float accessoryUsage = _plantDNA.GetAccessoryUsage();
		int targetAccessoryCount = Mathf.FloorToInt(accessoryUsage * _potDNA.attachmentPointsCount);
		int budget = Mathf.FloorToInt(targetAccessoryCount - _potDNA.accessoriesCount);
		// Middle segments scale the budget by a random factor between lerp(1, 0.8, budget/5) and
		// 1. A budget of 2 gives 0.92 to just under 1, which floors to 1. A probability roll may
		// then cancel the budget, or it is capped by the blueprint.
		if (segmentCount > 1) {
			budget = Mathf.FloorToInt(budget * Mathf.Lerp(Mathf.Lerp(1f, 0.8f, budget / 5f), 1f, (float)random.NextDouble()));
			if (random.NextDouble() > _blueprint.probabilityOfAccessoryInMiddleSegment) {
				budget = 0;
			} else {
				budget = Mathf.Min(budget, _blueprint.maxAccessorySpawnInMiddleSegment);
			}
		}
		budget = Mathf.Min(budget, segment.AttachmentPointsCount());
		int attachmentPointsTypeMask = segment.GetAttachmentPointsTypeMask();
		for (int i = 0; i < budget; i++) {
			List<AccessoryDNA> accessoriesDNA = _plantDNA.accessoriesDNA;
			AccessoryDNA chosenDNA = null;
			float bestScore = -1f;
			// Only accessories whose attachment type is in this segment's mask compete.
			for (int j = 0; j < accessoriesDNA.Count; j++) {
				AccessoryDNA candidateDNA = accessoriesDNA[j];
				if ((attachmentPointsTypeMask & (1 << (int)AccessoryIDUtil.AccessoryIDToAttachmentPointType(candidateDNA.accessoryID))) != 0) {
					float plantShare = candidateDNA.count / _plantDNA.accessoriesCount;
					AccessoryDNA potDNA = _potDNA.AccessoryIDToDNA(candidateDNA.accessoryID);
					float potShare = 0f;
					if (potDNA != null) {
						potShare = potDNA.count / _potDNA.accessoriesCount;
					}
					// Favours accessories the pot has fewer of than the plant. If the plant has
					// eyes and leaves at 0.5 each and the pot holds one eye, eyes score 0.5 - 1 =
					// -0.5 and leaves 0.5. A 40% roll doubles a score; nothing scoring -1 or less
					// can win.
					float score = plantShare - potShare;
					if (random.NextDouble() > 0.6f) {
						score *= 2f;
					}
					if (score > bestScore) {
						chosenDNA = candidateDNA;
						bestScore = score;
					}
				}
			}
			// When no point of the chosen type is free, that slot of the budget goes unused.
			if (chosenDNA != null) {
				AttachmentPoint attachmentPoint = segment.GetRandomAvailableAttachmentPointForAccessory(chosenDNA.accessoryID, random);
				if (attachmentPoint != null) {
					AttachAccessoryToAttachmentPoint(chosenDNA.accessoryID, attachmentPoint, segment);
				}
			}
		}
		AttachPrefilled(segment);
	}

	/// <summary>
	/// A plant without a personality takes its base blueprint's. Eyes use the eye and lid
	/// materials. Mouths use a single material, either the plain mouth or the one keeping original
	/// colours. Other accessories use the plain or colour-swapped material plus the transparent
	/// one.
	/// </summary>
	private void AttachAccessoryToAttachmentPoint(AccessoryID accessoryId, AttachmentPoint attachmentPoint, PottedPlantSegment segment) {
		Accessory accessory = attachmentPoint.Attach(accessoryId);
		Material sharedMaterial;
		Material secondarySharedMaterial;
		PersonalityType personalityType = _plantSaveData.personality;
		if (personalityType == PersonalityType.None) {
			PlantBlueprint plantBlueprint = GameManager.Instance.plantHub.IDToBlueprint(_plantSaveData.baseType, true);
			personalityType = plantBlueprint.personalityType;
		}
		if (accessory is EyeAccessory eyeAccessory) {
			eyeAccessory.SetPersonality(personalityType);
			sharedMaterial = SingleBehaviour<MaterialHub>.Instance.pottedPlantEyeMaterial;
			secondarySharedMaterial = SingleBehaviour<MaterialHub>.Instance.pottedPlantEyeLidMaterial;
		} else {
			PlantBlueprint blueprint = GameManager.Instance.plantHub.IDToBlueprint(_plantSaveData.baseType, true);
			if (accessory is MouthAccessory mouthAccessory) {
				mouthAccessory.SetPersonality(personalityType);
				sharedMaterial = ((!SingleBehaviour<AccessoryManager>.Instance.ShouldUseOriginalColorOnMouth(blueprint)) ? SingleBehaviour<MaterialHub>.Instance.pottedPlantMouthMaterial : SingleBehaviour<MaterialHub>.Instance.pottedPlantMouthKeepOriginalColorsMaterial);
				secondarySharedMaterial = null;
			} else {
				sharedMaterial = ((!SingleBehaviour<AccessoryManager>.Instance.ShouldColorSwapAccessory(accessory.blueprint.id, blueprint)) ? SingleBehaviour<MaterialHub>.Instance.pottedPlantAccessoryMaterial : SingleBehaviour<MaterialHub>.Instance.pottedPlantColorSwappedAccessoryMaterial);
				secondarySharedMaterial = SingleBehaviour<MaterialHub>.Instance.pottedPlantTransparentAccessoryMaterial;
			}
		}
		accessory.SetMaterials(_materialCache.Get(sharedMaterial, segment.segmentBlueprint), _materialCache.Get(secondarySharedMaterial, segment.segmentBlueprint));
		// Records the id held by the attachment point in the pot tally, which later picks use as
		// the pot share.
		_potDNA.AddAccessory(attachmentPoint.accessoryID);
	}

	/// <summary>
	/// Fills the segment's remaining points from the plant's own eye and mouth choices or from the
	/// blueprint.
	/// </summary>
	private void AttachPrefilled(PottedPlantSegment segment) {
		PlantBlueprint plantBlueprint = GameManager.Instance.plantHub.IDToBlueprint(_plantSaveData.baseType, true);
		int attachmentPointsCount = segment.AttachmentPointsCount();
		float sharedEyeTime = UnityEngine.Random.Range(0f, 1f);
		EyePlaybacksMode eyePlayback = plantBlueprint.eyePlayback;
		for (int i = 0; i < attachmentPointsCount; i++) {
			AttachmentPoint attachmentPoint = segment.GetAttachmentPoint(i);
			// Prefilled points are filled; empty eye points fill by probability; blob points never
			// fill, even when prefilled.
			bool shouldFill = attachmentPoint.prefilled;
			if (!shouldFill && attachmentPoint.type == AttachmentPointType.Eye) {
				shouldFill = (random.NextDouble() < _blueprint.eyePrefilledProbability);
			} else if (attachmentPoint.type == AttachmentPointType.Blob) {
				shouldFill = false;
			}
			// The eye and mouth scale multipliers apply to every point of that type, filled or
			// not.
			if (attachmentPoint.type == AttachmentPointType.Eye) {
				attachmentPoint.transform.localScale *= _blueprint.eyeScaleMultiplier;
			}
			if (attachmentPoint.type == AttachmentPointType.Mouth) {
				attachmentPoint.transform.localScale *= _blueprint.mouthScaleMultiplier;
			}
			if (!attachmentPoint.HasAccessory() && shouldFill) {
				AccessoryID accessoryID = AccessoryID.None;
				if (attachmentPoint.type == AttachmentPointType.Eye) {
					accessoryID = _plantSaveData.eyeID;
				} else if (attachmentPoint.type == AttachmentPointType.Mouth) {
					accessoryID = _plantSaveData.mouthID;
				}
				// A saved eye or mouth id takes priority; otherwise the blueprint supplies one for
				// the point's type.
				if (accessoryID == AccessoryID.None) {
					accessoryID = plantBlueprint.GetAccessoryOfType(attachmentPoint.type);
				}
				if (!(accessoryID == AccessoryID.None)) {
					AttachAccessoryToAttachmentPoint(accessoryID, attachmentPoint, segment);
					EyeAccessory accessory = attachmentPoint.GetAccessory<EyeAccessory>();
					if (accessory != null) {
						// Eyes share one random time per segment by default. FullRandom gives each
						// eye its own time. VerticalOffset uses the segment count before
						// insertion, so 13 gives 0.3. Individual uses one value per pot.
						float eyeTime = sharedEyeTime;
						if (eyePlayback == EyePlaybacksMode.FullRandom) {
							eyeTime = UnityEngine.Random.Range(0f, 1f);
						} else if (eyePlayback == EyePlaybacksMode.VerticalOffset) {
							eyeTime = (segments.Count / 10f % 1f);
						} else if (eyePlayback == EyePlaybacksMode.Individual) {
							eyeTime = _pottedPlantRandom;
						}
						accessory.SetStateNormalizedTime(eyeTime);
					}
				}
			}
		}
	}

	/// <summary>
	/// Unity calls this on focus changes; regaining focus catches up on growth missed while the app
	/// was away.
	/// </summary>
	public void OnApplicationFocus(bool focus) {
		if (focus && HasPlant) {
			UpdateGrowthProgressBasedOnTime();
		}
	}

	/// <summary>
	/// Negative elapsed time counts as zero.
	/// </summary>
	private void UpdateGrowthProgressBasedOnTime() {
		long elapsedSeconds = Timestamp.Now() - _saveData.lastGrownTimestamp;
		int secondsLeft = Mathf.Max(0, (int)elapsedSeconds);
		int levelsGrown = 0;
		int interval = SecondsToGrowToNextLevel(_saveData.growthProgress);
		// Spends successive intervals while strictly more time remains, up to the maximum height.
		// If the intervals were 60 doubling to a cap of 600, 200 s from level 0 gives two levels,
		// with 20 s left.
		while (secondsLeft > interval && _saveData.growthProgress + levelsGrown < maxPottedPlantGrowHeight) {
			levelsGrown++;
			secondsLeft -= interval;
			interval *= PottedPlantManager.growthIncreaseFactor;
			interval = Mathf.Min(interval, PottedPlantManager.growthMaxInterval);
		}
		SetGrowthProgress(_saveData.growthProgress + levelsGrown);
		// The leftover seconds move the last-growth time back, so partial progress carries into
		// the next interval.
		_saveData.lastGrownTimestamp = Timestamp.Now() - secondsLeft;
	}

	public PottedPlantSegment AboveSegment(PottedPlantSegment segment) {
		return GetSegment(segment, 1);
	}

	public PottedPlantSegment BellowSegment(PottedPlantSegment segment) {
		return GetSegment(segment, -1);
	}

	/// <summary>
	/// The neighbour is found by list position. An offset outside the list, or a segment not in it,
	/// returns the manager's nullSegment rather than null.
	/// </summary>
	public PottedPlantSegment GetSegment(PottedPlantSegment segment, int diff) {
		for (int i = 0; i < segments.Count; i++) {
			if (segments[i] == segment) {
				int index = i + diff;
				return (index >= 0 && index < segments.Count) ? segments[index] : _manager.nullSegment;
			}
		}
		return _manager.nullSegment;
	}

	/// <summary>
	/// Follows the scene's current plant, or a seedling closer than 70% of its XZ distance. If the
	/// current plant has no collider, nothing is added or ticked this frame.
	/// </summary>
	public void InteractionTick() {
		Vector3 position = base.transform.position;
		int plantsToCheckCount = 1;
		_plantsToCheck[0] = GameManager.Instance.currentSceneController.currentPlant;
		if (_plantsToCheck[0].collider == null) {
			return;
		}
		float dist = Utils.XZDistance(_plantsToCheck[0].GetCenterPosition(), position);
		CharacterPlant closestSeedling = (GameManager.Instance.currentSceneController as LabController).seedlingManager.GetClosestSeedlingTo(position, dist * 0.7f);
		if (closestSeedling != null) {
			_plantsToCheck[0] = closestSeedling;
		}
		for (int i = 0; i < plantsToCheckCount; i++) {
			CharacterPlant characterPlant = _plantsToCheck[i];
			Vector3 centerPosition = characterPlant.GetCenterPosition();
			// Only plants within 4 units on x count, not already tracked, and within twice the
			// tracker's maximum distance of some segment.
			if (!(Mathf.Abs(position.x - centerPosition.x) >= 4f)) {
				Transform plantTransform = characterPlant.transform;
				if (InterestedIn(plantTransform)) {
					PottedPlantSegment pottedPlantSegment = PositionToSegment(centerPosition, PottedPlantInteractedObject.maxDist * 2f);
					if (pottedPlantSegment != null) {
						PottedPlantInteractedObject pottedPlantInteractedObject = new PottedPlantInteractedObject();
						pottedPlantInteractedObject.Setup(plantTransform, pottedPlantSegment);
						_interactedObjects.Add(pottedPlantInteractedObject);
					}
				}
			}
		}
		// Walks backwards so that RemoveAt does not skip the next tracker.
		for (int j = _interactedObjects.Count - 1; j >= 0; j--) {
			PottedPlantInteractedObject interactedObject = _interactedObjects[j];
			if (!interactedObject.Tick()) {
				interactedObject.UnSetup();
				_interactedObjects.RemoveAt(j);
			}
		}
	}

	/// <summary>
	/// Compares only x and y, since the Vector3 values convert to Vector2. minDist shrinks to the
	/// best distance so far, and null comes back when nothing is closer than the starting value.
	/// </summary>
	private PottedPlantSegment PositionToSegment(Vector3 pos, float minDist = 666f) {
		int closestIndex = -1;
		int i = 0;
		for (int count = segments.Count; i < count; i++) {
			PottedPlantSegment pottedPlantSegment = segments[i];
			float distance = Vector2.Distance(pottedPlantSegment.GetCenterPosition(), pos);
			if (distance < minDist) {
				minDist = distance;
				closestIndex = i;
			}
		}
		if (closestIndex != -1) {
			return segments[closestIndex];
		}
		return null;
	}

	/// <summary>
	/// False when the transform already has a tracker, which keeps duplicates out.
	/// </summary>
	private bool InterestedIn(Transform trans) {
		int i = 0;
		for (int count = _interactedObjects.Count; i < count; i++) {
			if (_interactedObjects[i].poi == trans) {
				return false;
			}
		}
		return true;
	}

	public int GetTouchPriority() {
		return 2;
	}

	/// <summary>
	/// Pokes the segment under the touch, projected to the pot's depth, then returns false so the
	/// touch goes on to other receivers.
	/// </summary>
	public bool ShouldReceiveTouch(STTouch touch) {
		if (HasPlant) {
			Vector3 pos = SimplyTouch.PositionAtZPerspective(touch.Position, base.transform.position.z, null);
			PokeSegmentAtPos(pos);
		}
		return false;
	}

	/// <summary>
	/// Never reached through this class, since ShouldReceiveTouch always returns false.
	/// </summary>
	public void ReceiveTouch(STTouch touch) {
	}

	/// <summary>
	/// Only a segment within 1.5 units in x and y is poked.
	/// </summary>
	private void PokeSegmentAtPos(Vector3 pos) {
		PottedPlantSegment pottedPlantSegment = PositionToSegment(pos, 1.5f);
		if (pottedPlantSegment != null) {
			pottedPlantSegment.PropagatePoke(10, 0.1f, 1.1f);
		}
	}

	/// <summary>
	/// An empty kept list destroys every cached copy, including those on the pot's own renderers.
	/// </summary>
	protected override void Destroy() {
		if (_materialCache != null) {
			_materialCache.Setup(new Renderer[0]);
		}
	}
}
