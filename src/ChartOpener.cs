/*
 * Runs a pull-down chart that hangs from a draggable handle, held together by rigidbodies and
 * forces. Setup caches transforms and works out the screen's bottom and top in GUI-camera world y.
 * If asked, it drops the chart to the bottom and lets it spring back up. Touching the handle gives
 * a retained PanState. FixedTick then pulls the handle toward the finger, springs the chart toward
 * its original position and tilts it toward the connector. On release it decides whether to call
 * AnimateDownChart, which switches to Transitioning. That state forces the chart to the bottom and
 * loads ChartScene. The file also drives the pull sound loop and ambient volume, and LateTick
 * keeps the chart from going below the bottom.
 */
using System;
using UnityEngine;

public class ChartOpener : UpdateManagedBehaviour, ITouchReceiver, IFixedTickable, ISetuppable, ILateTickable, IUpdateManaged {
	public void Setup() {
		this._chartTransform = this.chartRigidBody.transform;
		this._handleTransform = this.handleRigidBody.transform;
		this._connectorTransform = this.connectorRigidBody.transform;
		this._interactionPlane = new Plane(Vector3.back, this._chartTransform.position);
		this._sceneController = GameManager.Instance.GetCurrentSceneController<SceneController>();
		this._originalChartPosition = this._chartTransform.position;
		// The bottom is the viewport's lower edge at the far clip plane, minus marginToBottom.
		this._bottomOfScreen = this._sceneController.guiCamera.ViewportToWorldPoint(new Vector3(0f, 0f, this._sceneController.guiCamera.farClipPlane)).y - this.marginToBottom;
		this._topOfScreen = this._sceneController.guiCamera.ScreenToWorldPoint(new Vector3(0f, Screen.height, 0f)).y;
		if (this._sceneController is LabController) {
			Bounds sceneBounds = SingleBehaviour<CollisionManager>.Instance.sceneBounds;
			// A plant whose top rises above 90% of the scene bounds' height pushes the handle up
			// out of its way.
			this._yToStartHandleAutoHide = sceneBounds.min.y + sceneBounds.size.y * 0.9f;
		}
		if (ChartBetweenScenesData.shouldMoveUpCurtain) {
			ChartBetweenScenesData.shouldMoveUpCurtain = false;
			this.MoveToBottom();
		}
		// The chart scene leaves its screenshot in this file when it is left; the chart shows it.
		if (System.IO.File.Exists(FilePaths.ChartScreenshot())) {
			// A 2x2 texture is created first; LoadImage resizes it to the image.
			Texture2D screenshot = new Texture2D(2, 2);
			screenshot.LoadImage(System.IO.File.ReadAllBytes(FilePaths.ChartScreenshot()));
			this.screenshotRenderer.material.mainTexture = screenshot;
		}
	}

	/// <summary>
	/// The chart is snapped to the bottom and made kinematic. FixedTick frees it after releaseDelay
	/// so the spring force pulls it back up.
	/// </summary>
	public void MoveToBottom() {
		this._isMovedToBottom = true;
		this._moveToBottomStartTime = Time.time;
		this.chartRigidBody.isKinematic = true;
		Vector3 position = this._chartTransform.position;
		position.y = this._bottomOfScreen;
		this._chartTransform.position = position;
		this.handleRootTransform.position = position;
	}

	public void HideHandle() {
		this._isHidingHandle = true;
	}

	public void ShowHandle() {
		this._isHidingHandle = false;
	}

	public void FixedTick() {
		bool isPulling = false;
		if (this._isMovedToBottom) {
			if (Time.time - this._moveToBottomStartTime > this.releaseDelay) {
				this.chartRigidBody.isKinematic = false;
				this._isMovedToBottom = false;
				AudioManager.PlayEffect(AudioHub.general.chartUp, 0f, -1f, -1f);
			}
			return;
		}
		ChartOpener.State state = this._state;
		if (state != ChartOpener.State.Normal) {
			if (state == ChartOpener.State.Transitioning) {
				this.RotateChart();
				Vector3 position = this._chartTransform.position;
				float distanceToBottom = position.y - this._bottomOfScreen;
				// The push grows with the distance left but never below that of 2 units, so it
				// keeps pressing near the bottom.
				this.handleRigidBody.AddForce(this.downToBottomForce * Time.deltaTime * Vector3.down * Mathf.Max(distanceToBottom, 2f));
				// ChartScene loads only once the chart rests at the bottom and more than 0.8 s has
				// passed since AnimateDownChart.
				if (Mathf.Approximately(distanceToBottom, 0f) && this._chartAnimateDownPlayTime < Time.time - 0.8f) {
					GameManager.Instance.GetCurrentSceneController<SceneController>().LoadScene("ChartScene");
				} else if (distanceToBottom < 0.1f) {
					if (!this.chartRigidBody.isKinematic) {
						AudioManager.PlayEffect(AudioHub.general.chartDownEnd, 0f, -1f, -1f);
						if (this._pullSource != null) {
							this._pullSource.Stop();
						}
					}
					this.chartRigidBody.isKinematic = true;
					position.y = this._bottomOfScreen;
					this._chartTransform.position = position;
				}
			}
		} else {
			if (this._panState != null) {
				// Halves the gap to the pan speed each fixed tick, smoothing the speed used at
				// release.
				this._smoothedPanSpeed = Vector3.Lerp(this._smoothedPanSpeed, this._panState.GetSpeed(), 0.5f);
				this.MoveToTargetPosition(this._panState.CurrentTransformedPosition, true, true);
				isPulling = true;
				this.RotateChart();
				if (this._panState.IsReleased()) {
					if (this._panState.Touch.Tapped) {
						this.AnimateDownChart(false);
					} else {
						bool isMovingUp = this._smoothedPanSpeed.y > 0f;
						bool isFlickedDown = this._smoothedPanSpeed.y < -1f;
						// Fraction of the way from the top to the bottom. For example, original y
						// 10, bottom -10 and chart y 3 give 7 / 20 = 0.35, which is over 0.3.
						bool isPulledFarEnough = (this._originalChartPosition.y - this._chartTransform.position.y) / (this._originalChartPosition.y - this._bottomOfScreen) > 0.3f;
						// A downward flick faster than 1 unit/s always opens the chart. Otherwise
						// it must be pulled far enough and not moving up.
						if (isFlickedDown || (!isMovingUp && isPulledFarEnough)) {
							this.AnimateDownChart(false);
						}
					}
					this._panState.Unretain();
					this._panState = null;
				}
				// While the handle is held the hint timer keeps resetting, and afterward the
				// shorter interval of 5 s applies instead of the first 10 s.
				this._lastHandleHintTime = Time.time;
				this._isHandleHinting = true;
			} else {
				LabController labController = this._sceneController as LabController;
				if (labController != null) {
					float hideOffset = 0f;
					// Hiding lifts the handle 4 units above the screen top. Otherwise it is lifted
					// by as much as the plant's top passes the auto-hide height.
					if (this._isHidingHandle) {
						hideOffset = 4f;
					} else {
						CharacterPlant currentPlant = this._sceneController.currentPlant;
						if (currentPlant != null) {
							hideOffset = currentPlant.collider.bounds.max.y - this._yToStartHandleAutoHide;
						}
					}
					if (hideOffset > 0f) {
						Vector3 hiddenPosition = this._handleTransform.position;
						hiddenPosition.y = this._topOfScreen + hideOffset;
						this.MoveToTargetPosition(hiddenPosition, false, false);
					}
				}
				float hintInterval = (!this._isHandleHinting) ? ChartOpener._firstHandleHintInterval : ChartOpener._followingHandleHintsInterval;
				if (Time.time - this._lastHandleHintTime > hintInterval) {
					this._isHandleHinting = true;
					this._lastHandleHintTime = Time.time;
					this.handleRigidBody.AddTorque(Vector3.forward * ChartOpener._handleHintForce);
				}
			}
			Vector3 toOriginal = this._originalChartPosition - this._chartTransform.position;
			// While the handle is held, the return force is capped at the strength for 1 unit so
			// the finger wins. When free, it grows at four times the distance.
			float forceScale = (this._panState != null) ? Mathf.Min(toOriginal.magnitude, 1f) : (toOriginal.magnitude * 4f);
			this.chartRigidBody.AddForce(this.backToTopForce * toOriginal.normalized * forceScale * Time.deltaTime);
		}
		if (!isPulling) {
			// The pull sound level fades toward zero at a rate of 10 per second when nothing
			// pulls.
			this._audioSpeedRef = Mathf.Lerp(this._audioSpeedRef, 0f, Time.deltaTime * ChartOpener._firstHandleHintInterval);
		}
		if (this._audioSpeedRef > 0.01) {
			// Speeds from 0 to 10 map to volume 0 to 1 and pitch 0.7 to 1.3.
			float loopVolume = Mathf.InverseLerp(0f, ChartOpener._firstHandleHintInterval, this._audioSpeedRef);
			this._loopingSource = AudioManager.PlayLoop(AudioHub.general.chartPullLoop, this._loopingSource, 0f, loopVolume, 0.7f + loopVolume * 0.6f);
		}
		// Ambient volume is 1 with the chart at its original height and 0 at the bottom.
		GameManager.Instance.currentSceneController.SetAmbientVolume(Mathf.InverseLerp(this._bottomOfScreen, this._originalChartPosition.y, this._chartTransform.position.y));
	}

	public void LateTick() {
		// Runs after physics so the chart never shows below the bottom edge.
		Vector3 position = this._chartTransform.position;
		if (position.y < this._bottomOfScreen) {
			position.y = this._bottomOfScreen;
			this._chartTransform.position = position;
		}
	}

	/// <summary>
	/// The target tilt is one third of the angle between up and the direction to the connector. It
	/// is capped by angleClampingCurve at the chart's height above the bottom, clamped to 0–10. For
	/// example, a connector 30° off vertical asks for 10°. The rotation eases toward identity, then
	/// toward that target, is clamped, and each division gets a share set by chartAngleDivision at
	/// its index.
	/// </summary>
	public void RotateChart() {
		Vector3 position = this._chartTransform.position;
		Vector3 toConnector = this._connectorTransform.position - position;
		toConnector.z = 0f;
		float heightAboveBottom = Mathf.Clamp(position.y - this._bottomOfScreen, 0f, ChartOpener._firstHandleHintInterval);
		float maxAngle = this.angleClampingCurve.Evaluate(heightAboveBottom);
		float targetAngle = Mathf.Sign(toConnector.x) * Math.Min(maxAngle, Mathf.Abs(Vector3.Angle(Vector3.up, toConnector.normalized)) / 3f);
		Quaternion towardIdentity = Quaternion.Lerp(this._chartTransform.rotation, Quaternion.identity, Time.deltaTime * this.chartRotationSpeed);
		Quaternion towardTarget = Quaternion.Lerp(towardIdentity, Quaternion.Euler(0f, 0f, targetAngle), Time.deltaTime * this.chartRotationSpeed);
		// eulerAngles gives z in 0 to 360, so values above 180 are wrapped, such as 350 to -10,
		// before clamping.
		float currentAngle = ((towardTarget.eulerAngles.z + 360f) % 360f > 180f) ? ((towardTarget.eulerAngles.z + 360f) % 360f - 360f) : ((towardTarget.eulerAngles.z + 360f) % 360f);
		float clampedAngle = Mathf.Clamp(currentAngle, -maxAngle, maxAngle);
		this._chartTransform.rotation = Quaternion.Euler(0f, 0f, clampedAngle);
		for (int i = 0; i < this.chartDivisions.Length; i++) {
			this.chartDivisions[i].transform.rotation = Quaternion.Euler(0f, 0f, clampedAngle * this.chartAngleDivision.Evaluate(i));
		}
	}

	/// <summary>
	/// Pushes the handle with a force in proportion to its offset from the target. The clamp keeps
	/// it from being dragged above the chart's original height.
	/// </summary>
	public void MoveToTargetPosition(Vector3 newPosition, bool clampPosition = true, bool makeSound = true) {
		Vector3 position = this._handleTransform.position;
		newPosition.z = position.z;
		if (clampPosition) {
			newPosition.y = Mathf.Min(newPosition.y, this._originalChartPosition.y);
		}
		Vector3 offset = newPosition - position;
		this.handleRigidBody.AddForce(offset * this.handleForce * Time.deltaTime);
		if (makeSound) {
			// Eases the pull sound level toward the chart's vertical speed.
			this._audioSpeedRef = Mathf.Lerp(this._audioSpeedRef, Mathf.Abs(this.chartRigidBody.velocity.y), Time.deltaTime * ChartOpener._firstHandleHintInterval);
		}
	}

	protected override void Destroy() {
		if (this._panState != null) {
			this._panState.Unretain();
		}
	}

	public void AnimateDownChart(bool isEvolution = false) {
		SceneController currentSceneController = GameManager.Instance.currentSceneController;
		// Repeated calls do nothing once a scene load is being prepared.
		if (currentSceneController.IsPreparingSceneLoad()) {
			return;
		}
		currentSceneController.PrepareSceneLoad();
		currentSceneController.guiController.DisappearGUI();
		base.gameObject.SetActive(true);
		// Read by the next scene.
		ChartBetweenScenesData.openWithEvolvedPlant = isEvolution;
		this._state = ChartOpener.State.Transitioning;
		this._pullSource = AudioManager.PlayEffect(AudioHub.general.chartDown, 0f, -1f, -1f);
		this._chartAnimateDownPlayTime = Time.time;
	}

	public void ReceiveTouch(STTouch touch) {
		this._panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		this._panState.Setup(touch, new TouchPositionDelegate(this.TouchToPosition), null);
	}

	public bool ShouldReceiveTouch(STTouch touch) {
		RaycastHit raycastHit;
		// Claims only one touch at a time, never during the transition, and only when the ray hits
		// the handle collider within 100 units.
		return this._state != ChartOpener.State.Transitioning && this.handleCollider != null && this._panState == null && this.handleCollider.Raycast(touch.ToRay(this._sceneController.guiCamera), out raycastHit, 100f);
	}

	public int GetTouchPriority() {
		return 6;
	}

	public Vector3 TouchToPosition(STTouch touch) {
		return touch.PositionOnPlane(this._interactionPlane, this._sceneController.guiCamera);
	}

	ChartOpener.State _state;

	PanState _panState;

	Vector3 _smoothedPanSpeed;

	public float backToTopForce = 16000f;

	public float downToBottomForce = 20000f;

	public float handleForce = 32000f;

	public float chartRotationSpeed = 0.5f;

	public float releaseDelay = 0.3f;

	public float marginToBottom = 0.5f;

	public Collider handleCollider;

	public Rigidbody handleRigidBody;

	public Rigidbody connectorRigidBody;

	public Rigidbody chartRigidBody;

	public Transform handleRootTransform;

	public Transform[] chartDivisions;

	public AnimationCurve chartAngleDivision;

	public Renderer screenshotRenderer;

	public Transform screenshotTransform;

	public AnimationCurve angleClampingCurve;

	Plane _interactionPlane;

	SceneController _sceneController;

	Vector3 _originalChartPosition;

	float _bottomOfScreen;

	float _topOfScreen;

	float _yToStartHandleAutoHide;

	Transform _chartTransform;

	Transform _handleTransform;

	Transform _connectorTransform;

	float _moveToBottomStartTime;

	bool _isMovedToBottom;

	bool _isHidingHandle;

	float _lastHandleHintTime;

	bool _isHandleHinting;

	const float _firstHandleHintInterval = 10f;

	const float _followingHandleHintsInterval = 5f;

	const float _handleHintForce = 400f;

	float _audioSpeedRef;

	SASource _loopingSource;

	SASource _pullSource;

	float _chartAnimateDownPlayTime;

	public enum State {
		Normal,
		Transitioning
	}
}
