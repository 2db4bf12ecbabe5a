/*
 * TintAnimationInfo eases a tint amount from a start to a target along a curve, advanced by
 * calling Update each frame. ChartPlant sets up one plant on the chart. Its Setup caches the
 * transform and rest pose, swaps the renderer's materials for ones from a MaterialCache and gives
 * them the plant's colour set. Tint values, material swaps, selection wobble and the eased return
 * to rest all act on that cached material array and transform. After Release, ReturnOriginalValues
 * must be called each frame until IsAtOriginalPosition is true.
 */
using System;
using PlaygroundSplines;
using UnityEngine;

[Serializable]
public class TintAnimationInfo {
	public float GetTintDuration() {
		// A negative value means not yet measured, so the curve's length is computed once and
		// kept.
		if (this._tintDuration < 0f) {
			this._tintDuration = this.tintFadeInCurve.Duration();
		}
		return this._tintDuration;
	}

	public void StartTintTo(float targetTintAmount, float startTintAmount = -1f, AnimationCurve animationCurve = null) {
		this.tintStartTime = Time.time;
		this.targetTintAmount = targetTintAmount;
		// A negative start means the tint carries on from the amount it has now.
		this.startTintAmount = ((startTintAmount >= 0f) ? startTintAmount : this.tintAmount);
		this.tintAmount = this.startTintAmount;
		this.isActive = true;
		// Without a curve the current one is kept.
		if (animationCurve != null) {
			this.tintFadeInCurve = animationCurve;
		}
	}

	public void Update() {
		if (this.isActive) {
			// Elapsed time is capped at the duration, so the last update lands exactly on the
			// curve's end value before the tint turns inactive.
			float elapsed = Mathf.Min(Time.time - this.tintStartTime, this.GetTintDuration());
			this.tintAmount = Mathf.Lerp(this.startTintAmount, this.targetTintAmount, this.tintFadeInCurve.Evaluate(elapsed));
			if (Time.time - this.tintStartTime - this.GetTintDuration() > 0f) {
				this.isActive = false;
			}
		}
	}

	[NonSerialized]
	public AnimationCurve tintFadeInCurve;

	float _tintDuration = -1f;

	[NonSerialized]
	public float tintAmount = 1f;

	[NonSerialized]
	public float startTintAmount;

	[NonSerialized]
	public float targetTintAmount;

	[NonSerialized]
	public float tintStartTime;

	[NonSerialized]
	public bool isActive;
}

public class ChartPlant : UpdateManagedBehaviour {
	public void Setup() {
		// A plant with id CrossBreed is treated as crossbred; it keeps its materials and takes the
		// latest crossbreed's colours.
		this.isCrossBred = (this.id == PlantTypeID.CrossBreed);
		this._transform = base.transform;
		this._originalPosition = this._transform.position;
		this._originalRotation = this._transform.rotation;
		if (!this.renderer) {
			this.renderer = base.GetComponent<Renderer>();
		}
		// Without a renderer, Setup stops here and the material array stays null.
		if (!this.renderer) {
			return;
		}
		this._materialCache = new MaterialCache();
		Material[] sharedMaterials = this.renderer.sharedMaterials;
		for (int i = 0; i < sharedMaterials.Length; i++) {
			// Each slot takes the cache's material for it, and later tint and colour changes act
			// on this array.
			sharedMaterials[i] = this._materialCache.Get(sharedMaterials[i]);
		}
		this.renderer.sharedMaterials = sharedMaterials;
		this._originalMaterials = sharedMaterials;
		// The plant's own colour set is the source. A crossbred plant uses the latest crossbreed's
		// set as the new colours instead.
		Color32[] colorSet = PlantManager.GetColorSets()[this.colorSetIndex];
		Color32[] newColors = colorSet;
		if (this.isCrossBred) {
			int latestCrossbreedColorSetIndex = GameManager.Instance.plantManager.GetBlueprintFromID(GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed()).colorSetIndex;
			newColors = PlantManager.GetColorSets()[latestCrossbreedColorSetIndex];
		}
		this._materialCache.SetColorSet(colorSet, newColors);
	}

	public void SetupTinting(Color tintColor, int tintColorID) {
		// Guards against a Setup that found no renderer.
		if (this._originalMaterials == null) {
			return;
		}
		for (int i = 0; i < this._originalMaterials.Length; i++) {
			this._originalMaterials[i].SetColor(tintColorID, tintColor);
		}
	}

	public void SetTintAmount(float tintAmount, int tintAmountID) {
		for (int i = 0; i < this._originalMaterials.Length; i++) {
			this._originalMaterials[i].SetFloat(tintAmountID, tintAmount);
		}
	}

	public void SetUniformMaterial(Material mat) {
		// Crossbred plants keep their own materials.
		if (this.isCrossBred) {
			return;
		}
		Material[] materials = new Material[this._originalMaterials.Length];
		for (int i = 0; i < this._originalMaterials.Length; i++) {
			materials[i] = mat;
		}
		this.renderer.sharedMaterials = materials;
	}

	public void UpdateSelectionWobble(float heightOffset, float targetScale, Quaternion rotation) {
		this._transform.position = this._originalPosition + Vector3.up * heightOffset;
		this._transform.rotation = rotation * this._originalRotation;
		// Position and rotation are set directly, while scale eases toward the target at a rate of
		// 2 per second.
		this._transform.localScale = Vector3.Lerp(this._transform.localScale, Vector3.one * targetScale, Time.deltaTime * 2f);
	}

	public void Release() {
		this._returnLerp = 0f;
	}

	public void ReturnOriginalValues() {
		// The blend factor grows by 8 per second, so at 60 fps it reaches 1, and the rest pose,
		// after about 8 frames.
		this._returnLerp += Time.deltaTime * 8f;
		this._transform.position = Vector3.Lerp(this._transform.position, this._originalPosition, this._returnLerp);
		this._transform.rotation = Quaternion.Slerp(this._transform.rotation, this._originalRotation, this._returnLerp);
		this._transform.localScale = Vector3.Lerp(this._transform.localScale, Vector3.one, this._returnLerp);
	}

	public bool IsAtOriginalPosition() {
		return this._returnLerp >= 1f;
	}

	public void SetNormalMaterial() {
		if (this.isCrossBred) {
			return;
		}
		this.renderer.sharedMaterials = this._originalMaterials;
	}

	public void SetSelectedMaterial() {
		if (this.isCrossBred) {
			return;
		}
	}

	protected override void Destroy() {
	}

	[HideInInspector]
	public string importFileChecksum;

	public TintAnimationInfo tintAnimationInfo;

	public Material evolvableMaterial;

	public Collider2D plantCollider;

	public PlantTypeID id;

	public new Renderer renderer;

	public int colorSetIndex;

	[NonSerialized]
	public bool isCrossBred;

	public PlaygroundSpline[] connectionSplines;

	Material[] _originalMaterials;

	MaterialCache _materialCache;

	Transform _transform;

	Vector3 _originalPosition;

	Quaternion _originalRotation;

	float _returnLerp;
}
