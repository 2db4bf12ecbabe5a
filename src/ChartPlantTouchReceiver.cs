/*
 * Passes touches on the chart controller's current plant to that plant. A touch is claimed when a
 * main-camera ray hits the plant's collider within 1000 units. Tick then reports each frame's
 * update and, on release, the end before unretaining the state. Setup registers with the touch and
 * update systems, and Destroy removes it from both.
 */
using UnityEngine;

public class ChartPlantTouchReceiver : ITouchReceiver, ITickable, IUpdateManaged {
	public void Setup(ChartController controller) {
		this._controller = controller;
		TouchSystem.AddTouchReceiver(this);
		UpdateManager.Add(this);
	}

	public void Destroy() {
		TouchSystem.RemoveTouchReceiver(this);
		UpdateManager.Remove(this);
	}

	public void Tick() {
		if (this._panState != null) {
			if (this._panState.IsReleased()) {
				this._controller.currentPlant.OnTouchEnd(this._panState);
				this._panState.Unretain();
				this._panState = null;
			} else {
				this._controller.currentPlant.OnTouchUpdate(this._panState);
			}
		}
	}

	public bool ShouldReceiveTouch(STTouch touch) {
		RaycastHit raycastHit;
		return this._controller.currentPlant.collider.Raycast(touch.ToRay(Camera.main), out raycastHit, 1000f);
	}

	public void ReceiveTouch(STTouch touch) {
		this._panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		// No position delegate is given, so no transformed positions are supplied for this touch.
		this._panState.Setup(touch, null, null);
		this._controller.currentPlant.OnTouchStart(this._panState, true);
	}

	public int GetTouchPriority() {
		return 4;
	}

	PanState _panState;

	ChartController _controller;
}
