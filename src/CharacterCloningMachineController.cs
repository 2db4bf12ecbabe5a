/*
 * Picks one scripted behaviour at a time for the plant in the cloning-machine scene, from a
 * priority list of MachineState objects built in Setup. Each Tick updates the active state while
 * it still wants to run, or ends it, and CheckStateChange then starts the highest-priority
 * interested state. A higher-priority state that becomes interested first ends the current one as
 * preempted, and it only starts on a later tick, after the old state reports it has ended.
 */
using System;
using UnityEngine;


public class CharacterCloningMachineController : CharacterSceneController
{
	public enum CloningState
	{
		Idle = 0,
		LookingAtWheel,
		LookingAtSeedling,
		AllSeedlingsOut,
		ExitingScene,
	}

	/// <summary>
	/// Base state: the controller drives the lifecycle through the underscored wrappers, which
	/// stamp startTime and keep End from running twice, while subclasses override the virtual
	/// hooks.
	/// </summary>
	private class MachineState
	{
		public float startTime;
		public CharacterCloningMachineController controller;
		public CloningState state;
		public int priority;

		protected bool _calledEnd = false;

		public MachineState Init(CloningState state, CharacterCloningMachineController controller)
		{
			this.state = state;
			this.controller = controller;
			return this;
		}

		public void _Start()
		{
			startTime = Time.time;
			_calledEnd = false;

			Start();
		}

		public void _Update()
		{
			if (!HasEnded())
				Update();
		}

		/// <summary>
		/// HasEnded is read before the flag is set, so End runs only on the first call; later
		/// calls, such as Tick ending an already preempted state, do nothing.
		/// </summary>
		public void _End(bool endedDueToHigherPrioState = false)
		{
			var hasEnded = HasEnded();

			_calledEnd = true;

			if (!hasEnded)
				End(endedDueToHigherPrioState);
		}

		public virtual bool IsInterestedInBeingActive()
		{
			return false;
		}

		public virtual void Start()
		{
			
		}

		public virtual void Update()
		{
		}

		public virtual void End(bool endedDueToHigherPrioState)
		{
		}

		public virtual bool HasEnded()
		{
			return _calledEnd;
		}
	}

	private class LookingAtWheel : MachineState
	{
		public override bool IsInterestedInBeingActive()
		{
			// Stays active only while the wheel turns faster than 30 in either direction.
			return Mathf.Abs( controller.wheel.GetAngularSpeed() ) > 30f;
		}

		public override void Update()
		{
			var lookAt = controller.wheel.transform.position;
			lookAt.z += 4f;
			lookAt.y += 4f;
			lookAt.x += -1f;

			// Adds a point on a radius-2 circle that turns half a revolution per wheel spin, so
			// the gaze circles along with the wheel.
			lookAt += Quaternion.AngleAxis(-controller.wheel.wheelSpins * 360f * 0.5f, Vector3.forward) * Vector3.right * 2f;

			// Mathf.Lerp clamps its factor, so a speed of 0.25 or more gives weight 1 and a
			// negative speed gives 0.2.
			var lookAtWeight = Mathf.Lerp(0.2f, 1f, controller.wheel.GetAngularSpeed() / 0.250f);

			controller.plant.characterReactor.LookAt(lookAt, 0.5f, lookAtWeight, 0.5f);
		}

		public override void End(bool endedDueToHigherPrioState)
		{
			// Only a natural stop, when the wheel slows, plays the Eat reaction, after a 1 s delay
			// and auto-stopping after 4 s.
			if (!endedDueToHigherPrioState)
			{
				controller.plant.characterReactor.React(ReactionEnum.Eat, 1f, 4f);
			}
		}
	}

	private class LookingAtSeedling : MachineState
	{
		private CloningMachineSeedlingPatch _patchLookingAt;

		public override bool IsInterestedInBeingActive()
		{
			// Before Start the patch is null, so the state becomes interested within 4 s of a
			// seedling interaction; once started it stays for 5 s, and End clears the patch so the
			// first test applies again.
			if (_patchLookingAt == null)
			{
				return Time.time - controller.patchManager.GetSeedlingLastInteractionTime() < 4;
			}
            
			return Time.time - startTime < 5;
		}

		public override void Start()
		{
			_patchLookingAt = controller.patchManager.GetLastInteractedSeedling();

			controller.plant.characterReactor.LookAtThenReact(_patchLookingAt.transform.position, ReactionEnum.StationLike, 0f, 1f, 0.5f, 3f);
		}

		public override void End(bool endedDueToHigherPrioState)
		{
			_patchLookingAt = null;
		}
	}

	private class AllSeedlingsOut : MachineState
	{
		private bool _happy;
		private float _lastTouchTime;
		/// <summary>
		/// -42 marks that no touch is in progress; Update sets the real start time on the first
		/// touched frame.
		/// </summary>
		private float _touchStartTime = -42f;

		public override bool IsInterestedInBeingActive()
		{
			return controller.patchManager.AllSeedlingsPopped();
		}

		public override void Start()
		{
			_happy = false;

			var lookAt = controller.plant.transform.position;
			
			lookAt.x += 4f;
			lookAt.z += 2f;

			controller.plant.characterReactor.LookAtThenReact(lookAt, ReactionEnum.SpawnSeed, 1f, 2f, 1f );
		}

		public override void Update()
		{
			if (controller.wheel.HasTouch())
			{
				if (_touchStartTime < 0)
				{
					_touchStartTime = Time.time;
				}

				_lastTouchTime = Time.time;
			}
			else
			{
				_touchStartTime = -42f;
			}

			var deltaStart = Time.time - startTime;

			// After 5 s the plant reacts once and the patches look ahead; from 7 s on, the patches
			// follow a point that swings left and right with the wheel rotation, along with the
			// touch timings.
			if (deltaStart > 5 && !_happy)
			{
				controller.plant.characterReactor.React(ReactionEnum.StationLike);
				controller.patchManager.LookAt(controller.plant.transform.position + Vector3.forward * 5f);
				_happy = true;
			}
			else if (deltaStart > 7)
			{
				var wheelLookAt = controller.wheel.transform.position;

				wheelLookAt.x += 2f * (Quaternion.AngleAxis(controller.wheel.wheelSpins * 360f, Vector3.forward) * Vector3.right).x;
				wheelLookAt.z += 3f;

				controller.patchManager.LookAt(wheelLookAt, _lastTouchTime, _touchStartTime );
			}
		}
	}

	private class ExitingScene : MachineState
	{
		/// <summary>
		/// First in the priority list, so scene loading preempts every other state; it has no
		/// behaviour of its own.
		/// </summary>
		public override bool IsInterestedInBeingActive()
		{
			return controller.sceneController.IsLoadingScene();
		}
	}

	[NonSerialized]
	public CloningMachineSeedlingPatchManager patchManager;
	[NonSerialized]
	public CloningMachineWheel wheel;

	[NonSerialized]
	public CharacterPlant plant;

	[NonSerialized]
	public CloningMachineController sceneController;

	MachineState _state;
	MachineState[] _statePriorityOrder;

	protected override void Setup()
	{
		sceneController = GameManager.Instance.GetCurrentSceneController<CloningMachineController>();

		plant = _character;

		// Array order is priority order, index 0 highest; CheckStateChange picks the first
		// interested entry.
		_statePriorityOrder = new MachineState[]
		{
			new ExitingScene().Init(CloningState.ExitingScene, this),
			new AllSeedlingsOut().Init(CloningState.AllSeedlingsOut, this),
			new LookingAtSeedling().Init(CloningState.LookingAtSeedling, this),
			new LookingAtWheel().Init(CloningState.LookingAtWheel, this),
			new MachineState().Init(CloningState.Idle, this)
		};

		patchManager = sceneController.patchManager;
		wheel = sceneController.wheel;
	}

	public override void Tick()
	{
		if (_state != null)
		{
			if (_state.IsInterestedInBeingActive() )
				_state._Update();
			else
				_state._End();
		}

		CheckStateChange();
	}

	private void CheckStateChange()
	{
		var stateHasEnded = _state == null || _state.HasEnded();

		for (int i = 0; i < _statePriorityOrder.Length; i++)
		{
			var currentState = _statePriorityOrder[i];

			// Reaching the running state before any interested entry means nothing outranks it, so
			// it keeps running.
			if (!stateHasEnded && currentState == _state)
				return;

			if (currentState.IsInterestedInBeingActive())
			{
				if (stateHasEnded)
				{
					_state = currentState;
					_state._Start();
				}
				else
				{
					// Preemption only ends the current state here; the new one is started on a
					// later pass, once stateHasEnded is true.
					_state._End(true);
				}

				return;
			}
		}

		// No entry is interested, so the controller holds no state until one is.
		_state = null;
	}
}
