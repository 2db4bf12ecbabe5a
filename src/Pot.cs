/*
 * Lets a dragged touch drop seedlings into a potted plant, and animates the pot's scale.
 * ReceiveTouch takes a retained pan state. Tick follows that pan until it is released. A release
 * over the pot moves the seedlings in. Tick also drives a press bounce and a pulsing halo scale,
 * and moves the plant's growth pivot with the pot. The pan state is released in Tick on release,
 * or in Destroy.
 */
using UnityEngine;

public class Pot : UpdateManagedBehaviour, ITouchReceiver, ITickable, ISetuppable
{
	public Collider collider;

	public Transform scalingPivot;

	public PottedPlant pottedPlant;

	private PanState _panState;

	private Plane _interactionPlane;

	private Bounds _colliderBounds;

	private Vector3 _originalScale;

	private Vector3 _originalGrowthPivotPosition;

	private float _pressScaleLerp;

	private bool _shouldBounce;

	private float _haloAnimationWeight;

	private LabController _controller;

	public void Setup()
	{
		// A z = 0 plane, facing forward, onto which drag positions are projected.
		this._interactionPlane = new Plane(Vector3.forward, Vector3.zero);
		if (this.scalingPivot == null)
		{
			this.scalingPivot = base.transform;
		}
		this._originalScale = this.scalingPivot.transform.localScale;
		this._originalGrowthPivotPosition = this.pottedPlant.growingPivot.transform.position;
		this._controller = GameManager.Instance.GetCurrentSceneController<LabController>();
		// Bounds are cached once, so hit tests do not follow any later collider movement.
		this._colliderBounds = this.collider.bounds;
	}

	protected override void Destroy()
	{
		if (this._panState != null)
		{
			this._panState.Unretain();
		}
	}

	public void Tick()
	{
		bool isOverPot = false;
		if (this._panState != null)
		{
			isOverPot = this.ShouldReceiveTouch(this._panState.Touch);
			bool isHaloIndicatorAnimating = !isOverPot;
			if (this._panState.IsReleased())
			{
				this._panState.Unretain();
				this._panState = null;
				isHaloIndicatorAnimating = false;
				if (isOverPot)
				{
					this._controller.seedlingManager.MoveSeedlingsToPot(this.pottedPlant);
					this.pottedPlant.halo.Hide();
					this._controller.pottedPlantManager.HidePotIndicators(this.pottedPlant);
				}
			}
			else
			{
				// Keeps the camera stalled while the drag is held.
				this._controller.labCameraController.StallCamera(0f, -1f);
			}
			this._controller.pottedPlantManager.isHaloIndicatorAnimating = isHaloIndicatorAnimating;
		}
		if (this.scalingPivot != null)
		{
			float targetPressScaleLerp;
			float pressScaleSpeed;
			// A new bounce starts only when the press lerp is at rest (0 or 1). Once started, it
			// runs until the lerp reaches 1.
			if ((isOverPot && (Mathf.Approximately(this._pressScaleLerp, 0f) || Mathf.Approximately(this._pressScaleLerp, 1f))) || this._shouldBounce)
			{
				targetPressScaleLerp = 1f;
				pressScaleSpeed = 5f;
				this._shouldBounce = true;
			}
			else
			{
				targetPressScaleLerp = 0f;
				pressScaleSpeed = 7.5f;
			}
			// At 60 fps the lerp rises about 0.083 per frame (about 12 frames to 1) and falls
			// 0.125 per frame (8 frames).
			this._pressScaleLerp = Mathf.MoveTowards(this._pressScaleLerp, targetPressScaleLerp, pressScaleSpeed * Time.deltaTime);
			// Reaching full press ends the bounce, so the next frames scale back down.
			this._shouldBounce = (this._shouldBounce && !Mathf.Approximately(this._pressScaleLerp, 1f));
			Vector3 scale = AnimationCurveManager.Instance.onPressScaleCurve.Evaluate(this._pressScaleLerp, 1f);
			if (this._controller.pottedPlantManager.isHaloIndicatorOn)
			{
				float targetHaloWeight;
				float haloWeightSpeed;
				if (!this._controller.pottedPlantManager.isHaloIndicatorAnimating)
				{
					targetHaloWeight = 0f;
					haloWeightSpeed = 2f;
				}
				else
				{
					targetHaloWeight = 1f;
					haloWeightSpeed = 1f;
				}
				if (this._panState != null)
				{
					// Halo weight changes at half speed while a drag is held.
					haloWeightSpeed *= 0.5f;
				}
				this._haloAnimationWeight = Mathf.Lerp(this._haloAnimationWeight, targetHaloWeight, Time.deltaTime * haloWeightSpeed);
				scale += this._haloAnimationWeight * AnimationCurveManager.Instance.idlePulsationScaleCurve.Evaluate(Time.time % 1f, 1f);
			}
			this.scalingPivot.transform.localScale = Vector3.Scale(this._originalScale, scale);
			Vector3 originalGrowthPivotPosition = this._originalGrowthPivotPosition;
			// Worked example: with pivot y 2, scale.y 1 and full press, y becomes 2 × 1 × 0.95 =
			// 1.9.
			originalGrowthPivotPosition.y *= scale.y * Mathf.Lerp(1f, 0.95f, this._pressScaleLerp);
			this.pottedPlant.growingPivot.position = originalGrowthPivotPosition;
		}
	}

	public void Bounce()
	{
		AudioManager.PlayEffect(AudioHub.general.plantFootstepLight, base.transform.position, -1f, -1f);
		this._shouldBounce = true;
	}

	public int GetTouchPriority()
	{
		return 2;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		// A touch counts only while seedling placement is active and its ray from the main camera
		// hits the cached bounds.
		return this._controller.seedlingManager.IsActive() && this._colliderBounds.IntersectRay(touch.ToRay(Camera.main));
	}

	public void ReceiveTouch(STTouch touch)
	{
		this._panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		this._panState.Setup(touch, new TouchPositionDelegate(this.TouchToPosition), null);
		this.Bounce();
	}

	public Vector3 TouchToPosition(STTouch touch)
	{
		return touch.PositionOnPlane(this._interactionPlane, null);
	}
    
}
