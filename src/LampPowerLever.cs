/*
 * Runs a touch-driven lever that selects the grow lamp's intensity level. Dragging snaps the
 * target to the nearest precomputed handle position, and a tap without dragging cycles to the next
 * level. Starting a transition resets a timer. CheckStateTransitions sees the timer's progress
 * fall below 1 and enters Transitioning, during which Tick rotates the lever. When progress
 * reaches 1, the level is committed to the lamp through ChangeLevel. An Animator loop matching the
 * level plays only while the lamp reports that it affects the character.
 */
using UnityEngine;

public class LampPowerLever : UpdateManagedBehaviour, ITouchReceiver, ISetuppable, ITickable
{
	public Transform leverRootTransform;
	public Transform leverTransform;
	public Collider collider;
	
	public float minRotation;
	public float maxRotation = -60;
	
	[System.Serializable]
	public struct LevelSettings
	{
		public LightWiggleSettings lightWiggleSettings;
	}
	public LevelSettings[] levelSettings;
	
	[Header("Animations")]
	public Animator animator;
	private int _slowAnimID = Animator.StringToHash("slow");
	private int _intermediateAnimID = Animator.StringToHash("intermediate");
	private int _fastAnimID = Animator.StringToHash("fast");
	private int _idleAnimID = Animator.StringToHash("idle");
	
	public AnimationCurve levelChangeCurve;
	
	/// <summary>
	/// Animator states indexed by level: 0 slow, 1 intermediate, 2 fast.
	/// </summary>
	private int[] _animations;
	
	private PanState _panState;
	private Plane _interactionPlane;
	private bool _touchHasChangedLevel;
	private int _targetLevel;
	private int _currentLevel;
	
	private int _levelCount;
	private float _angleBetweenLevels;
	
	/// <summary>
	/// With a start time of -100, TransitionProgress reads 1, so the lever starts Idle without a
	/// transition.
	/// </summary>
	private float _levelChangeStartTime = -100;
	private float _levelChangeDuration = 0.3f;
	private float _levelChangeStartAngle;
	
	private bool _animating;
	
	private float _originalXRotation;
	
	private Vector3[] _levelPositions;
	
	public enum State	{
		Idle, Transitioning
	}
	
	private State _state;
	
	private GrowLightController _controller;
	
	public void Setup() {
		_controller = GameManager.Instance.GetCurrentSceneController<GrowLightController>();
		
		_levelCount = levelSettings.Length;
		
		// The lever's rotation range is split evenly between levels. With min 0, max -60 and three
		// levels, each step is -30 degrees.
		_angleBetweenLevels = (maxRotation - minRotation)/(_levelCount - 1);
		
		_animations = new int[] {
			_slowAnimID,
			_intermediateAnimID,
			_fastAnimID
		};
		
		// Pushes the initial level to the lamp, so the controller's lamp must already exist.
		ChangeLevel(_currentLevel);
		
		_originalXRotation = leverTransform.rotation.eulerAngles.x;
		
		SetupLevelPositions();
		
		// Touches are projected onto a plane facing the camera axis through the first handle
		// position, and level hit-testing happens in that plane.
		_interactionPlane = new Plane(Vector3.forward, _levelPositions[0]);
	}
	
	private void SetupLevelPositions()
	{
		float dist = 1.9f;
		
		_levelPositions = new Vector3[_levelCount];
		for(int i = 0; i < _levelCount; i++)
		{
			// Each level's handle point lies 1.9 units from the lever root, swept about X from the
			// lever's starting pitch by one step per level.
			_levelPositions[i] = leverRootTransform.position + Quaternion.Euler(_originalXRotation + i * _angleBetweenLevels, 0, 0) * Vector3.forward*dist;
		}
	}
	
	private float TransitionProgress()
	{
		return Mathf.Clamp01((Time.time - _levelChangeStartTime)/_levelChangeDuration);
	}
	
	private void AnimateLevel(int level)
	{
		animator.CrossFadeInFixedTime(_animations[level], 0.5f);
		_animating = true;
	}
	
	private void StopAnimating()
	{
		animator.CrossFadeInFixedTime(_idleAnimID, 1f);
		_animating = false;
	}
	
	private void ChangeLevel(int newLevel)
	{
		_controller.lamp.SetIntensityLevel(newLevel);
		_currentLevel = newLevel;

		// The animation is switched only if one is already playing; Tick starts it when the lamp
		// turns on.
		if(_animating) AnimateLevel(newLevel);
		_controller.lamp.FadeInLightWiggleSettings(levelSettings[newLevel].lightWiggleSettings, 0.3f);
	}
	
	private void TransitionToState(State newState)
	{
		var oldState = _state;
		// Leaving Transitioning commits the target level. Lamp intensity and the wiggle fade
		// therefore change only after the lever finishes rotating.
		if(oldState == State.Transitioning)
		{
			ChangeLevel(_targetLevel);
		}
		_state = newState;
	}
	
	private void CheckStateTransitions()
	{
		switch(_state)
		{
		case State.Idle:
			// StartTransitionToLevel resets the start time, which drops progress below 1. That is
			// the signal that moves Idle into Transitioning and plays the grab sound.
			if(TransitionProgress() < 1f)
			{
				AudioManager.PlayEffect(AudioHub.growLight.lightLeverGrab);
				TransitionToState(State.Transitioning);
			}
			break;
		case State.Transitioning:
			// Exact equality holds because TransitionProgress is clamped to 1.
			if(TransitionProgress() == 1f)
			{
				TransitionToState(State.Idle);
				_state = State.Idle;
				_currentLevel = _targetLevel;
			}
			break;
		}
	}
	
	private int LevelClosestToPosition(Vector3 position)
	{
		// The search starts from a squared distance of 10000, so a point more than 100 units from
		// every handle returns level 0.
		var minDist = 10000f;
		int minLevel = 0;
		for(int i = 0; i < _levelCount; i++)
		{
			var diff = position - _levelPositions[i];
			float sqrDist = diff.sqrMagnitude;
			if(sqrDist < minDist)
			{
				minDist = sqrDist;
				minLevel = i;
			}
		}
		return minLevel;
	}
	
	private float ClosestToZeroAngle(float angle)
	{
		// Wraps an angle into -180..180. Adding 720 keeps inputs down to -720 non-negative before
		// the modulo. For example, 350 gives 1070 % 360 = 350, which becomes -10.
		float a = (angle + 720)%360f;
		return a > 180 ? a - 360f : a;
	}
	
	private void StartTransitionToLevel(int level)
	{
		_levelChangeStartTime = Time.time;
		// The rotation starts from the lever's current pitch, so retargeting mid-move carries on
		// from where it is.
		_levelChangeStartAngle = ClosestToZeroAngle(leverRootTransform.localRotation.eulerAngles.x);
		_targetLevel = level;
	}
	
	public void Tick()
	{
		// position
		if(_panState != null)
		{
			var level = LevelClosestToPosition(_panState.CurrentTransformedPosition);
			// Dragging over a different handle restarts the transition toward it and marks the
			// touch as a drag.
			if(level != _targetLevel)
			{
				_touchHasChangedLevel = true;
				StartTransitionToLevel(level);
			}
			
			if(_panState.IsReleased())
			{
				if(!_touchHasChangedLevel)
				{
					// A release without any drag advances one level and wraps around. With three
					// levels, level 2 goes to 0.
					StartTransitionToLevel((_currentLevel + 1)%_levelCount);
				}
				_touchHasChangedLevel = false;
				
				_panState.Unretain();
				_panState = null;
			}
			
			// The lever swells toward 1.1 while held and eases back to 1 when released.
			leverTransform.localScale = Vector3.one * Mathf.Lerp(leverTransform.localScale.x, 1.1f, Time.deltaTime*7f);
		}
		else
		{
			leverTransform.localScale = Vector3.one * Mathf.Lerp(leverTransform.localScale.x, 1f, Time.deltaTime*7f);
		}
		
		var lampInfo = _controller.GetLampInfo();
		if(!_animating && lampInfo.affectsCharacter)
		{
			AnimateLevel(_currentLevel);
		}
		else if(_animating && !lampInfo.affectsCharacter)
		{
			// animation
			StopAnimating();
		}
		
		if(_state == State.Transitioning)
		{
			var progress = TransitionProgress();
			
			float endAngle = _targetLevel * _angleBetweenLevels;
			// LerpUnclamped lets the curve overshoot past the end angle. The end angle is the
			// level index times the step, measured from zero.
			float angle = Mathf.LerpUnclamped(_levelChangeStartAngle, endAngle, levelChangeCurve.Evaluate(progress));

			var rot = Quaternion.Euler(angle, 0, 0);
			
			leverRootTransform.localRotation = rot;
		}
		
		CheckStateTransitions();
	}

	protected override void Destroy() {
		if(_panState != null)
		{
			_panState.Unretain();
		}
	}
	
	public bool ShouldReceiveTouch(STTouch touch)
	{
		// A held lever that is mid-transition refuses new touches.
		if(_panState != null && _state == State.Transitioning)
		{
			return false;
		}
	
		RaycastHit hit;
		bool success = collider.Raycast(touch.ToRay(Camera.main), out hit, 100f);
		
		return success;
	}

	public void ReceiveTouch(STTouch touch)
	{
		if(_panState != null)
		{
			_panState.Unretain();
		}
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		_panState.Setup(touch, TouchToPosition);
	}

	public int GetTouchPriority()
	{
		return 3;
	}
	
	public Vector3 TouchToPosition(STTouch touch)
	{
		return touch.PositionOnPlane(_interactionPlane);
	}
}
