/*
 * Shows a plant's Latin and localized names and its care icons on a box that slides up and down.
 * Setup records the resting height. AnimateIn and AnimateOut fill a state object with a start time
 * and two heights, and each Tick moves the running slide along its curve; IsShowing changes only
 * when a slide finishes. Populating sets each name at a font size shrunk to fit its box, then
 * shows the icons the blueprint calls for and lines them up from a fixed left edge.
 */
using UnityEngine;

public class ChartCareIcon : UpdateManagedBehaviour, ISetuppable, IUpdateManaged {
	public PlantCareIconType iconType;
	public Renderer renderer;
	
	/// <summary>
	/// Filled only by Setup from the renderer; the chart spaces icons by this width, so Setup has
	/// to run before PopulateWithPlantBlueprint.
	/// </summary>
	[System.NonSerialized]
	public Bounds bounds;
	
	public void Setup() {
		bounds = renderer.bounds;
	}
	
	protected override void Destroy() {
	}
}

public class ChartInfoBox : UpdateManagedBehaviour, ISetuppable, ITickable, IUpdateManaged {
	
	[Header("Text")]
	public TextBox latinTextBox;
	public TextBox localizedTextBox;
	
	[Header("Icons")]
	public ChartCareIcon[] careIcons;
	
	public AnimateInOutStateInfo animationInStateInfo;
	public AnimateInOutStateInfo animationOutStateInfo;
	
	public float offsetY;
	
	float _originalY;
	
	bool _isShowing;
	
	public void Setup() {
		_originalY = transform.localPosition.y; // setting to value before translation applied by animation
	}
	
	/// <summary>
	/// Sets the height from the curve's value at the current progress. LerpUnclamped lets curve
	/// values outside 0 to 1 overshoot the heights. Example: start 0, target 2 and a curve value of
	/// 0.5 give y 1.
	/// </summary>
	void AnimateStateInfo(AnimateInOutStateInfo animationStateInfo) {
		var progress = AnimationCurveManager.CurrentProgressFromStartAndDuration(
			animationStateInfo.animationStartTime,
			animationStateInfo.duration
		);
		
		var newY = Mathf.LerpUnclamped(
			animationStateInfo.start, 
			animationStateInfo.target,
			animationStateInfo.curve.Evaluate(progress)
		);
		var localPosition = transform.localPosition;
		localPosition.y = newY;
		transform.localPosition = localPosition;

		if (progress >= 1f) {
			animationStateInfo.isAnimating = false;
		}
	}
	
	/// <summary>
	/// The in slide is checked first, so while both flags are set only the in slide advances.
	/// </summary>
	public void Tick() {
		if (animationInStateInfo.isAnimating) {
			AnimateStateInfo(animationInStateInfo);
			if (!animationInStateInfo.isAnimating) {
				_isShowing = true;
			}
		} else if (animationOutStateInfo.isAnimating) {
			AnimateStateInfo(animationOutStateInfo);
			if (!animationOutStateInfo.isAnimating) {
				_isShowing = false;
			}
		}
	}
	
	protected override void Destroy() {
	}
	
	public bool IsShowing() {
		return _isShowing;
	}
	
	public void AnimateIn() {
		if (animationInStateInfo.isAnimating) {
			return;
		}
		
		// Showing becomes true only when the in slide finishes; it snaps to the start height
		// first, and a running out slide is dropped.
		_isShowing = false;
		animationOutStateInfo.isAnimating = false;
		animationInStateInfo.isAnimating = true;
		animationInStateInfo.animationStartTime = Time.time;
		animationInStateInfo.start = _originalY;
		animationInStateInfo.target = _originalY + offsetY;
		var localPosition = transform.localPosition;
		localPosition.y = _originalY;
		transform.localPosition = localPosition;
	}
	
	public void AnimateOut() {
		if (animationOutStateInfo.isAnimating) {
			return;
		}
		
		// Stays true through the out slide and turns false in Tick when it ends; the box first
		// snaps to the raised height.
		_isShowing = true;
		animationOutStateInfo.isAnimating = true;
		animationOutStateInfo.animationStartTime = Time.time;
		animationOutStateInfo.start = _originalY + offsetY;
		animationOutStateInfo.target = _originalY;
		var localPosition = transform.localPosition;
		localPosition.y = _originalY + offsetY;
		transform.localPosition = localPosition;
	}
	
	public void SetTextInTextBox(string text, TextBox textBox) {
		// Sets the largest size first, so the renderer's width is measured at maxFontSize before
		// scaling down.
		textBox.textMesh.characterSize = textBox.maxFontSize;
		
		textBox.textMesh.text = text;
		
		// Example: size 2 and a measured width of 4 give min(1, 0.5) * 0.3 = 0.15; a width under 2
		// keeps 0.3, and the result never drops below minFontSize.
		textBox.textMesh.characterSize = Mathf.Max(
			Mathf.Min(1f, textBox.size / textBox.renderer.bounds.size.x) * textBox.maxFontSize,
			textBox.minFontSize
		);
	}
	
	public void Empty() {
		SetTextInTextBox(string.Empty, latinTextBox);
		SetTextInTextBox(string.Empty, localizedTextBox);
		for (int i = 0; i < careIcons.Length; i++) {
			var icon = careIcons[i];
			icon.gameObject.SetActive(false);
		}
	}
	
	public void PopulateWithPlantBlueprint(PlantBlueprint plantBlueprint, bool crossBreed = false) {
		// A cross-breed shows ??? in both boxes but still takes its icons from the blueprint.
		if (crossBreed) {
			SetTextInTextBox("???", latinTextBox);
			SetTextInTextBox("???", localizedTextBox);
		} else {
			SetTextInTextBox(Telvelix.Locale.GetLocalizedString(plantBlueprint.plantName, "No name", "latin"), latinTextBox);
			SetTextInTextBox(Telvelix.Locale.GetLocalizedString(plantBlueprint.plantName, "No name", null), localizedTextBox);
		}
		
		// Gap after an icon, chosen by its index in careIcons: index 0 adds -0.2, index 1 adds
		// -0.1, and any later index reuses -0.2. Negative gaps pull the next icon slightly into
		// this one.
		float[] spacing = {-0.2f, -0.1f};

		float iconCursor = -3.05f;
		for (int i = 0; i < careIcons.Length; i++) {
			ChartCareIcon careIcon = careIcons[i];
			
			// check if the icon should be visible for the plantBlueprint
			bool isVisible = false;
			switch (careIcon.iconType) {
				case PlantCareIconType.Light:
					isVisible = plantBlueprint.likesLight;
					break;
				case PlantCareIconType.Water:
					isVisible = plantBlueprint.likesWater;
					break;
				case PlantCareIconType.Nutrition:
					// Icon types not handled in this switch stay hidden.
					isVisible = plantBlueprint.NumberOfLikedNutrients() > 1 || plantBlueprint.WillEvolveFromEffectType(NurtureEffectType.Fast);
					break;
			}
			
			careIcon.gameObject.SetActive(isVisible);
			
			if (isVisible) {
				var iconPosition = careIcon.transform.localPosition;

				// Example with widths of 1: the first visible icon, at index 0, sits at -2.55 and
				// moves the cursor to -2.25; the next, at index 1, sits at -1.75. Hidden icons
				// leave the cursor where it is.
				iconPosition.x = iconCursor + careIcon.bounds.size.x / 2f;
				
				float iconSpace = i > spacing.Length - 1 ? spacing[0] : spacing[i];
				
				iconCursor += careIcon.bounds.size.x + iconSpace;
				
				careIcon.transform.localPosition = iconPosition;
			}
		}
	}
	
	[System.Serializable]
	public class TextBox {
		public TextMesh textMesh;
		public MeshRenderer renderer;
		public float maxFontSize = 0.3f;
		public float minFontSize = 0.1f;
		public float size = 2;
	}
	
	[System.Serializable]
	public class AnimateInOutStateInfo {
		public float duration;
		public AnimationCurve curve;
		[System.NonSerialized]
		public float animationStartTime;
		[System.NonSerialized]
		public float start;
		[System.NonSerialized]
		public float target;
		[System.NonSerialized]
		public bool isAnimating;
	}
}
