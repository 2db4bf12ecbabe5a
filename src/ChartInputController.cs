/*
 * Turns screen touches into pan and pinch-zoom input for a lab camera. The constructor registers
 * with TouchSystem, and each claimed touch becomes a retained PanState appended to a list, so the
 * newest touches sit at the end and the last one or two form the priority pair. Callers check
 * HasInput, IsPanning or IsPinching, then read GetPanTranslation, GetZoom or the tap queries.
 * After that they call UnretainReleases to drop finished touches and rebase the gesture. Destroy
 * unregisters the receiver and unretains every held state.
 */
using UnityEngine;

public class ChartInputController : ITouchReceiver {
	LabCamera _labCamera;

	public ChartInputController(LabCamera labCamera) {
		this._labCamera = labCamera;
		TouchSystem.AddTouchReceiver(this);
	}

	/// <summary>
	/// Removes released touches. If one of the priority pair went away, the gesture baseline is
	/// rebased so the touches left over do not cause a jump.
	/// </summary>
	public void UnretainReleases() {
		bool priorityStateReleased = false;
		for (int i = 0; i < this._panStates.Count; i++) {
			if (this._panStates[i].IsReleased()) {
				// Count - i <= 2 holds while index i is among the last two entries before removal.
				// For example, with Count 3 and i = 1, 3 - 1 = 2, so it counts as priority.
				priorityStateReleased = (priorityStateReleased || this._panStates.Count - i <= 2);
				this._panStates[i].Unretain();
				// i-- keeps the loop from skipping the element that shifts into slot i.
				this._panStates.RemoveAt(i--);
			}
		}
		if (priorityStateReleased) {
			if (this.IsPinching()) {
				this.StartNewPinch();
				return;
			}
			if (this.IsPanning()) {
				// With one touch left, its start is moved to its current position, so the
				// translation restarts from zero.
				this._panStates[this.FirstPriorityIndex()].StartTransformedPosition = this._panStates[this.FirstPriorityIndex()].CurrentTransformedPosition;
			}
		}
	}

	int FirstPriorityIndex() {
		return this._panStates.Count - 1;
	}

	int SecondPriorityIndex() {
		return this._panStates.Count - 2;
	}

	public void Destroy() {
		TouchSystem.RemoveTouchReceiver(this);
		// Touches still held are handed back too.
		for (int i = 0; i < this._panStates.Count; i++) {
			this._panStates[i].Unretain();
		}
		this._panStates.Clear();
	}

	public bool HasInput() {
		return this._panStates.Count > 0;
	}

	/// <summary>
	/// This and the other single-touch queries index Count - 1, so on an empty list the List
	/// indexer throws; callers must check HasInput first.
	/// </summary>
	public bool IsTapping() {
		return !this._panStates[this.FirstPriorityIndex()].hasMovedOutsideTapThreshold;
	}

	public bool IsWithinTapTime() {
		return this._panStates[this.FirstPriorityIndex()].Touch.IsInTapTime;
	}

	public bool IsTapReleased() {
		return this.IsTapping() && this._panStates[this.FirstPriorityIndex()].IsReleased();
	}

	public bool IsPanning() {
		return this._panStates.Count >= 1;
	}

	public bool IsPinching() {
		return this._panStates.Count >= 2;
	}

	public Vector3 GetTapPosition() {
		return this._panStates[this.FirstPriorityIndex()].CurrentTransformedPosition;
	}

	/// <summary>
	/// Returns start minus current, which points opposite to the finger's motion. While pinching it
	/// uses the pinch centre at the pinch start against the centre now.
	/// </summary>
	public Vector3 GetPanTranslation() {
		if (this.IsPinching()) {
			return this._pinchStartPosition - this.PinchCenterPosition();
		}
		return this._panStates[this.FirstPriorityIndex()].StartTransformedPosition - this._panStates[this.FirstPriorityIndex()].CurrentTransformedPosition;
	}

	public float GetZoom() {
		// Scales the camera zoom captured at the pinch start by the change in finger spread. For
		// example, zoom 5 with a spread going from 100 to 200 gives 10.
		return this._startCameraZoom * this.CurrentDistance() / this._startPinchDistance;
	}

	Vector3 PinchCenterPosition() {
		return (this._panStates[this.FirstPriorityIndex()].CurrentTransformedPosition + this._panStates[this.SecondPriorityIndex()].CurrentTransformedPosition) * 0.5f;
	}

	void StartNewPinch() {
		this._startCameraZoom = this._labCamera.GetCurrentZoom();
		this._startPinchDistance = this.CurrentDistance();
		this._pinchStartPosition = this.PinchCenterPosition();
	}

	float CurrentDistance() {
		// The spread is measured on raw screen positions, not transformed ones. The 0.01 floor
		// keeps GetZoom from dividing by zero when the fingers meet.
		return Mathf.Max(0.01f, (this._panStates[this.FirstPriorityIndex()].Touch.Position - this._panStates[this.SecondPriorityIndex()].Touch.Position).magnitude);
	}

	public void ReceiveTouch(STTouch touch) {
		PanState panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		panState.Setup(touch, new TouchPositionDelegate(this.TouchToPosition), null);
		this._panStates.Add(panState);
		// A second touch starts a pinch, and any further touch rebases it on the newest two.
		if (this._panStates.Count >= 2) {
			this.StartNewPinch();
		}
	}

	public bool ShouldReceiveTouch(STTouch touch) {
		return this.shouldReceiveTouch;
	}

	public int GetTouchPriority() {
		return 3;
	}

	public Vector3 TouchToPosition(STTouch touch) {
		// The camera's unoffsetted z is passed as the depth for ScreenToWorldPoint.
		Vector3 screenPosition = Vec3.New(touch.Position, this._labCamera.GetUnoffsettedPosition().z);
		return this._labCamera.camera.ScreenToWorldPoint(screenPosition);
	}

	/// <summary>
	/// Ordered from oldest to newest touch.
	/// </summary>
	System.Collections.Generic.List<PanState> _panStates = new System.Collections.Generic.List<PanState>();

	float _startPinchDistance;

	float _startCameraZoom;

	Vector3 _pinchStartPosition;

	public bool shouldReceiveTouch = true;
}
