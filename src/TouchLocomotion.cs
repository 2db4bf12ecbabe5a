/*
 * Moves the plant by touch or by a scripted target. SetTarget must be called each frame before
 * Tick, which clears its flags. A touch the plant accepts is kept as a retained PanState. A touch
 * that lands on the plant takes control at once. A touch that lands on the main floor waits: if it
 * slides, it goes to the lab camera; if it is held past tap time, it starts plant control.
 * PanState turns touches into world positions through TouchToPosition and TouchOffset. The state
 * is released on touch end or Destroy.
 */
using UnityEngine;

public class TouchLocomotion : CharacterLocomotionController, ITouchReceiver
{
	public PanState panState;
	public new Plane interactionPlane;
	
	public Plane horizontalInteractionPlane;
	
	/// <summary>
	/// Compared against a squared distance that is zero anywhere inside the plant's bounds.
	/// </summary>
	public const float MIN_SQR_DIST_TO_TAKE_TOUCH = 0.0001f;
	
	protected bool _touchStartedOnCharacter;
	
	bool _setTarget = false;
	bool _setTargetHasPriorityOverTouch = false;
	bool _setTargetControllsPlant = false;
	Vector3 _targetPosition;
	Vector3 _targetMovementDirection;

	public bool isProxied;

	// Floor control
	protected bool _waitingToDecideIfPanOrFloorControl;
	LabCameraController _labCamController;

	protected override void Setup()
	{
		interactionPlane = new Plane(Vector3.forward, Vector3.zero);
		LabController controller = GameManager.Instance.GetCurrentSceneController<LabController>();
		if (controller != null) {
			_labCamController = controller.labCameraController;
		}

		if (!isProxied)
		{
			TouchSystem.AddTouchReceiver(this);
		}
	}
	
	protected override void Tick()
	{
		_setTargetControllsPlant = false;
		// A scripted target wins when it was set with overrideTouch or when no touch is held.
		// Otherwise the touch drives the order below.
		if (_setTarget && (_setTargetHasPriorityOverTouch || panState == null))
		{
			_locomotionOrder.position = _targetPosition;
			_locomotionOrder.localMovementDirection = _targetMovementDirection;
			
			_setTargetControllsPlant = true;
		}
		else if (panState != null)
		{
			if (_waitingToDecideIfPanOrFloorControl)
			{
				// A pending floor touch that ends early calls _OnTouchEnd. _OnTouchEnd skips
				// plant.OnTouchEnd because the plant never started.
				if (panState.IsReleased()) {
					_OnTouchEnd(panState);
				} else if (panState.Touch.Slided) {
					_waitingToDecideIfPanOrFloorControl = false;
					if (_labCamController.ShouldReceiveTouch(panState.Touch))	{
						_labCamController.ReceiveTouch(panState.Touch);
					}
					// The camera keeps the touch, so this receiver drops its state and becomes
					// able to accept a new touch.
					panState.Unretain();
					panState = null;
				} else if (!panState.Touch.IsInTapTime) {
					_waitingToDecideIfPanOrFloorControl = false;
					_OnTouchStart(panState);
				}
			} else {
				_locomotionOrder.position = panState.CurrentTransformedPosition;
				_locomotionOrder.localMovementDirection = Vector3.forward;
				
				if (panState.IsPressed())           { _OnTouchStart(panState);  }
				else if (panState.IsReleased())     { _OnTouchEnd(panState);    }
				else                                { _OnTouchUpdate(panState); }
			}
		}
		
		// Reset for next cycle
		_setTarget = false;
		_setTargetHasPriorityOverTouch = false;
	}
	
	protected override void Destroy()
	{
		if (panState != null)
		{
			panState.Unretain();
		}
		
		if (!isProxied)
		{
			TouchSystem.RemoveTouchReceiver(this);
		}
	}

	public bool CanReceiveTouch()
	{
		// Refuses while a touch is held, while the plant is not updating, or while a touch is
		// pending.
		return panState == null && plant.shouldUpdate && !_waitingToDecideIfPanOrFloorControl;
	}
	
	public float TouchDistanceToCharacter(STTouch touch)
	{
		Bounds plantBounds = plant.collider.bounds;
		// Projects the screen touch to the depth of the plant's bounds centre, so the distance
		// check is done in world space.
		Vector3 touchAtPlantDepth = SimplyTouch.PositionAtZPerspective(touch.Position, plantBounds.center.z);
		return plantBounds.SqrDistance(touchAtPlantDepth);
	}

	public bool IsTouchHittingCharacter(STTouch touch)
	{
		return TouchDistanceToCharacter(touch) < MIN_SQR_DIST_TO_TAKE_TOUCH;
	}

	public bool IsTouchFloorControl(STTouch touch)
	{
		LabController controller = GameManager.Instance.GetCurrentSceneController<LabController>();
		RaycastHit hit;
		return controller != null && plant.OverMainFloor() && plant.floorInfo.collider.Raycast(touch.ToRay(Camera.main), out hit, 100f);
	}

	public void SetTouchStates(bool touchStartedOnCharacter, bool waitingToDecideIfPanOrFloorControl)
	{
		_touchStartedOnCharacter = touchStartedOnCharacter;
		_waitingToDecideIfPanOrFloorControl = waitingToDecideIfPanOrFloorControl;
	}

	public int GetTouchPriority()
	{
		return 3;
	}
	
	// ITouchReceiver
	public bool ShouldReceiveTouch(STTouch touch)
	{
		if (!CanReceiveTouch())
		{
			return false;
		}
		
		_touchStartedOnCharacter = IsTouchHittingCharacter(touch);

		if (!_touchStartedOnCharacter) {
			// A touch off the plant is accepted only as pending, and only when it hits the main
			// floor.
			_waitingToDecideIfPanOrFloorControl = IsTouchFloorControl(touch);
		}
		else {
			_waitingToDecideIfPanOrFloorControl = false;
		}

		return _touchStartedOnCharacter || _waitingToDecideIfPanOrFloorControl;
	}
	
	public override void ReceiveTouch(STTouch touch)
	{
		panState = TouchSystem.Instance.AcquireRetainedTouchState<PanState>();
		// PanState calls back into TouchToPosition to map touches and into TouchOffset to keep the
		// grab offset.
		panState.Setup(touch, TouchToPosition, TouchOffset);
	}
	
	public void SetTarget(Vector3 target, Vector3 targetMovementDirection, bool overrideTouch = true)
	{
		_setTargetHasPriorityOverTouch = overrideTouch;
		_setTarget = true;
		_targetPosition = target;
		_targetMovementDirection = targetMovementDirection;
	}
	
	public Vector3 TouchToPosition(STTouch touch)
	{
		Ray touchRay;

		if (plant.OverMainFloor()) {
			Vector2 scaledPos = touch.Position;
			Vector2 floorBoundsOnScreen = CollisionManager.Instance.ComputeFloorDepthBoundsToScreenPos();
			
			if (GameManager.Instance.currentSceneController is LabController) {
				// Maps screen y from 10%–30% of the screen height onto the floor's on-screen depth
				// range. At a height of 1000, y 100 maps to floorBounds.x and y 300 maps to
				// floorBounds.y.
				scaledPos.y = Utils.Remap(scaledPos.y, Screen.height * 0.1f, Screen.height * 0.3f, floorBoundsOnScreen.x, floorBoundsOnScreen.y);
			}
			touchRay = STTouch.ScreenPosToRay(scaledPos);
		}
		else {
			touchRay = touch.ToRay();
		}
		
		bool forceAirMove      = plant.IsInAirState();
		float horizontalRayEnter = 0;
		
		horizontalInteractionPlane.SetNormalAndPosition(plant.floorInfo.normal, plant.floorInfo.point);

		// In the air the raycast is skipped, so horizontalRayEnter stays 0 and result is the ray
		// origin; the shelf branch below then replaces it.
		if (forceAirMove || horizontalInteractionPlane.Raycast(touchRay, out horizontalRayEnter))
		{
			Vector3 result = touchRay.GetPoint(horizontalRayEnter);

			if ( ! forceAirMove) {
				if (plant.OverMainFloor()) {
					RaycastHit hit;
					float raycastDir = plant.bodyBounds.extents.z * 2;
					if (Physics.Raycast(result + Vector3.back * raycastDir, Vector3.up, out hit, 2, CollisionManager.Instance.floorLayerMask)) {
						float cameraToFloorOffset = result.x - hit.collider.bounds.min.x;
						// Pushes z toward the back edge of the floor hit. Mathf.Lerp clamps its t,
						// (offset + 3 * extents.x) / 3, to [0,1].
						result.z = Mathf.Lerp(result.z, hit.collider.bounds.max.z + raycastDir, (cameraToFloorOffset + plant.bodyBounds.extents.x * 3) / 3);
					}
				}
				else {
					Vector3 floorDepth = plant.floorInfo.collider.bounds.center;
					result.z = floorDepth.z;
				}
				
			}
			
			// Check if hit the shelf
			if (forceAirMove || (plant.floorInfo.collider != null && result.z < plant.floorInfo.collider.bounds.min.z))
			{
				float rayEnter;
				if (interactionPlane.Raycast(touchRay, out rayEnter))
				{
					Vector3 interactionPoint = touchRay.GetPoint(rayEnter);
					if (forceAirMove) {
						// In the air, the move from the previous mapped position is passed through
						// the shelf collision solver.
						interactionPoint = CollisionManager.Instance.SolveShelfCollision(panState.PreviousTransformedPosition, interactionPoint, true);
					}
					return interactionPoint;
				}
			}
			
			return result;
		}
		else
		{
			// Used when the ray misses the floor plane, for example when it is parallel to the
			// plane or points away from it.
			return touch.PositionOnPlane(interactionPlane);
		}
	}
	
	public Vector3 TouchOffset(Vector3 touchPosition)
	{
		Vector3 transformPosition = plant.transform.position;
		// PanState keeps this offset so the plant doesn't jump to the finger.
		return transformPosition - touchPosition;
	}
	
	void _OnTouchStart(PanState panState)
	{
		LabController controller = GameManager.Instance.GetCurrentSceneController<LabController>();
		if (controller != null) {
			controller.labCameraController.ForceFollow(0);
		}
			
		plant.OnTouchStart(panState, playUniqueCall: false);
		OnTouchStart(panState);
	}

	void _OnTouchUpdate(PanState panState)
	{
		plant.OnTouchUpdate(panState);
		OnTouchUpdate(panState);
	}
	
	void _OnTouchEnd(PanState panState)
	{
		// A pending touch never started plant control, so the plant gets no end call.
		if ( ! _waitingToDecideIfPanOrFloorControl) {
			plant.OnTouchEnd(panState);
		}
		
		OnTouchEnd(panState);
		_waitingToDecideIfPanOrFloorControl = false;

		// Uses the field, not the parameter; both refer to the same state in every caller here.
		this.panState.Unretain();
		this.panState = null;
	}
	
	protected virtual void OnTouchStart(PanState panState)    {}
	protected virtual void OnTouchUpdate(PanState panState)   {}
	protected virtual void OnTouchEnd(PanState panState)      {}

	public override bool IsControllingPlant()
	{
		// && binds tighter than ||, so a held touch counts only once it is no longer pending.
		return _setTargetControllsPlant || panState != null && !_waitingToDecideIfPanOrFloorControl;
	}

	public bool HasTouch()
	{
		// A released state is still held until Tick processes the end, so it is excluded here.
		return panState != null && ! panState.IsReleased();
	}
}
