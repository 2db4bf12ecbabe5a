/*
 * Runs one plant's look-then-react sequence: ease the gaze onto a target, hold it, fade it out,
 * play a reaction animation and wait for it to finish. Requests enter through LookAtThenReact,
 * which writes the current reaction or, while a reaction is running or stopping, a single pending
 * slot that FinishedStopping promotes into the current one. Tick advances the state each frame and
 * applies the auto-stop timer, and StopReaction cuts a sequence short from its look-at or reaction
 * phase. Reactions that lock movement clear the animator mask when Reacting begins and restore it
 * when stopping.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class CharacterReactor : IUpdateManaged, ITickable
{
    private enum State
    {
		None,
        GoingToLookAt,
        LookAtToIdle,
        Reacting,
        StoppingReaction,
        StoppingLookAt,
		FinishedStopping
    }
    
    public CharacterPlant plant;

	private ReactionParams currentReaction = new ReactionParams();
	/// <summary>
	/// Only one request waits at a time; a newer queued request overwrites it.
	/// </summary>
	private ReactionParams pendingReaction = new ReactionParams();

    private Vector3 _lookAtPos;
    private float _lookAtTargetTime;
    private float _lookAtWeight;

	private CharacterMaskType _savedMaskType;
    private State _state;
	
	public CharacterReactor(CharacterPlant plant)
	{
		this.plant = plant;
	}

	/// <summary>
	/// Entry side effects: GoingToLookAt restarts the hold timer, and a movement-locking reaction
	/// saves and clears the mask on Reacting and restores it on StoppingReaction.
	/// </summary>
	private void TransitionToState(State newState)
	{
		switch (newState)
		{
			case State.GoingToLookAt:
				_lookAtTargetTime = 0f;
				break;
			case State.Reacting:
				if (currentReaction.lockMovement)
				{
					_savedMaskType = plant.characterAnimator.GetMaskType();
					plant.characterAnimator.SetMaskType(CharacterMaskType.None);
				}
				break;

			case State.StoppingReaction:
				if (currentReaction.lockMovement)
				{
					plant.characterAnimator.SetMaskType(_savedMaskType);
				}
				break;
		}
		
		_state = newState;
	}
	
	public void Tick()
	{
        var state = _state;

		switch (state)
		{
		case State.GoingToLookAt:
			{
				// The delay runs from startCallTime, which only the first request made while
				// inactive sets, so repeated requests do not push it back.
				if (Time.time - currentReaction.startCallTime < currentReaction.initialDelay)
				{
					return;
				}

				var lookAt = currentReaction.GetLookAt();

				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, currentReaction.totalLookAtWeight, Time.deltaTime * 7f);
				// Weight moves 7 per second, so going from 0 to 1 takes about 0.14 s; the Slerp
				// factor is about 0.33 per frame at 60 fps.
				_lookAtPos = Vector3.Slerp(_lookAtPos, lookAt, Time.deltaTime * 20f);
				
				if (Vector3.Distance(_lookAtPos, lookAt) > 1f)
				{
					_lookAtTargetTime = 0f;
				}

				bool noReaction = currentReaction.reaction == ReactionEnum.None;

				// The hold timer counts only at full weight within 1 unit of the target; a pure
				// look-at with no reaction never leaves this state on its own and ends through
				// StopReaction or auto-stop.
				if (_lookAtTargetTime < currentReaction.totalTimeToLookAtTarget || noReaction)
				{
					if (_lookAtWeight >= currentReaction.totalLookAtWeight)
						_lookAtTargetTime += Time.deltaTime;

					plant.lookAt.LookAtPosition(_lookAtPos, _lookAtWeight);
				}
				else
				{
					TransitionToState(State.LookAtToIdle);
				}
				break;
			}
		case State.LookAtToIdle:
			{
				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0f, Time.deltaTime * 10f);

				// Also waits for the look-at system to finish before the reaction plays; Hello
				// reactions add a voice call.
				if (_lookAtWeight == 0f && plant.lookAt.doingLookAt == false)
				{
					TransitionToState(State.Reacting);
					plant.lookAt.Stop(0f);
					plant.characterAnimator.Play(currentReaction.reaction);

					if (currentReaction.reaction == ReactionEnum.Hello ||
						currentReaction.reaction == ReactionEnum.HelloJump)
					{
						plant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.uniqueCall);
					}
				}
				else
				{
					plant.lookAt.LookAtPosition(_lookAtPos, _lookAtWeight);
				}
				break;
			}

		case State.Reacting:
			{
				var finished = plant.characterAnimator.IsPlaying() == false;

				if (finished)
				{
					// Ends through StoppingReaction, which restores a saved mask, and FinishedStopping,
					// which clears the reaction.
					TransitionToState(State.StoppingReaction);
					
					currentReaction.active = false;
					pendingReaction.active = false;
					
					pendingReaction.reaction = ReactionEnum.None;
				}

				break;
			}
		case State.StoppingReaction:
			{
				// Stopping ends once the animation stops or the animator is back on its looping
				// idle.
				if (plant.characterAnimator.IsPlaying() == false || plant.characterAnimator.IsLoopingIdle() )
				{
					TransitionToState( State.FinishedStopping );
				}

				break;
			}

		case State.StoppingLookAt:
			{
				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0f, Time.deltaTime * 20f);
				
				plant.lookAt.LookAtPosition(_lookAtPos, _lookAtWeight);
				
				if (_lookAtWeight == 0f)
				{
					plant.lookAt.Stop(0f);
					TransitionToState(State.FinishedStopping);
				}
				
				break;
			}
		
		case State.FinishedStopping:
			{
				currentReaction.active = false;

				if (pendingReaction.active)
				{
					// The current reaction was just marked inactive, so Set resets startCallTime
					// and the initial delay runs afresh.
					pendingReaction.CopyParamsTo( currentReaction );
					pendingReaction.reaction = ReactionEnum.None;
					
					TransitionToState (State.GoingToLookAt);
				}
				else
				{
					TransitionToState(State.None);
					currentReaction.reaction = ReactionEnum.None;
				}
				
				
				break;
			}
		}
		
		if (_state != State.None)
		{
			// Auto-stop counts from callTime, the latest request; a negative value disables it,
			// and StopReaction sets -1 so it fires once.
			if (currentReaction.autoStopAfterXSeconds >= 0f &&  Time.time - currentReaction.callTime > currentReaction.autoStopAfterXSeconds)
			{
				StopReaction();
			}
		}
	}
	
	public bool IsLockingMovement()
	{
        return currentReaction.active && currentReaction.lockMovement;
	}
	
    public bool IsReacting()
	{
        return currentReaction.active;
	}

    public void LookAt(Vector3 lookAt, float initialDelay = 0, float totalLookAtWeight = 1f, float autoStopAfterXSeconds = -1, bool lockMovement = false)
    {
        // Accepted only when idle or already in a plain look-at with no reaction, so it never
        // interrupts a reaction.
        if ( (_state == State.None || _state == State.GoingToLookAt) && currentReaction.reaction == ReactionEnum.None )
        {
            LookAtThenReact(lookAt, ReactionEnum.None, initialDelay, 0.5f, totalLookAtWeight,
                autoStopAfterXSeconds, lockMovement);
        }
    }

    public void React(ReactionEnum reaction, float initialDelay  = 0, float autoStopAfterXSeconds = -1, bool lockMovement = false)
	{
        // Reuses the current gaze point with zero weight and zero hold: after the delay
        // GoingToLookAt finds 0 < 0 false and moves on, so the reaction starts once the old
        // look-at fades.
        LookAtThenReact(_lookAtPos, reaction, initialDelay, 0f, 0f, autoStopAfterXSeconds, lockMovement);
    }

    public void LookAtThenReact(Transform lookAtTransform, ReactionEnum reaction, float initialDelay = 0,
        float totalTimeToLookAtTarget = 1f, float totalLookAtWeight = 1f, float autoStopAfterXSeconds = -1, bool lockMovement = false)
    {
        LookAtThenReact(Vector3.zero, lookAtTransform, reaction, initialDelay, totalTimeToLookAtTarget, totalLookAtWeight, autoStopAfterXSeconds, lockMovement);
    }

	public void LookAtThenReact(Vector3 lookAt, ReactionEnum reaction, float initialDelay = 0, float totalTimeToLookAtTarget = 1f, float totalLookAtWeight = 1f, float autoStopAfterXSeconds = -1, bool lockMovement = false)
	{
        LookAtThenReact(lookAt, null, reaction, initialDelay, totalTimeToLookAtTarget, totalLookAtWeight,
            autoStopAfterXSeconds, lockMovement);
    }

    private void LookAtThenReact(Vector3 lookAt, Transform lookAtTransform, ReactionEnum reaction, float initialDelay = 0, float totalTimeToLookAtTarget = 1f, float totalLookAtWeight = 1f, float autoStopAfterXSeconds = -1, bool lockMovement = false)
	{
		// Requests are dropped while an evolution is in progress.
		if (SingleBehaviour<EvolutionManager>.Instance != null && SingleBehaviour<EvolutionManager>.Instance.IsEvolving())
			return;

	    // An Idle request while the idle loop plays only triggers an idle breaker.
	    var isIdleReaction = plant.characterAnimator.IsPlaying() &&
	                         reaction == ReactionEnum.Idle &&
	                         plant.characterAnimator.IsLoopingIdle();

	    if (isIdleReaction)
	    {
		    plant.characterAnimator.AnimateIdleBreaker();
		    return;
	    }

		if (_state == State.None)
		{
			TransitionToState(State.GoingToLookAt);
		}

		var reactionParams = currentReaction;

		// The request goes to the pending slot if the reactor is stopping or a different reaction
		// is playing, which is stopped first; otherwise it overwrites the current one, so a new
		// target during the look-at phase replaces the old and the same reaction again refreshes
		// its timers.
		if (_state == State.StoppingReaction 
		    || (_state == State.Reacting && currentReaction.reaction != reaction) 
		    || _state == State.StoppingLookAt 
		    || _state == State.FinishedStopping)
		{
			if (_state == State.Reacting)
			{
				StopReaction();
			}

			reactionParams = pendingReaction;
	    }

	    reactionParams.Set(lookAt, lookAtTransform, reaction, initialDelay, totalTimeToLookAtTarget, totalLookAtWeight, autoStopAfterXSeconds, lockMovement);
	}

	public void StopReaction()
	{
	    currentReaction.autoStopAfterXSeconds = -1;

		// In any other state only the auto-stop is cancelled.
		if (_state == State.Reacting)
		{
			plant.characterAnimator.FadeOut();
			TransitionToState(State.StoppingReaction);
		}
		else if (_state == State.GoingToLookAt || _state == State.LookAtToIdle)
		{
			TransitionToState(State.StoppingLookAt);
		}
	}
	
	public bool CanIdle()
	{
		// True when the animator is idling or stopped, no reaction is current outside a look-at or
		// the current one is Idle, and no Idle request is queued.
		return (plant.characterAnimator.IsIdling() || !plant.characterAnimator.IsPlaying()) &&
		       ((currentReaction.reaction == ReactionEnum.None && _state != State.GoingToLookAt) || currentReaction.reaction == ReactionEnum.Idle) &&
				 !(pendingReaction.active && pendingReaction.reaction == ReactionEnum.Idle);
	}

	public void StopReaction(float delay)
	{
		// The delay counts from the last request, not from now: a request at 10 s followed by this
		// call at 12 s with delay 1 stops on the next Tick.
		currentReaction.autoStopAfterXSeconds = delay;
	}
    
    private class ReactionParams
    {
        public ReactionEnum reaction;

        private Vector3 lookAt;
        private Transform lookAtTransform;

        public float initialDelay;
        public float totalTimeToLookAtTarget;
        public float totalLookAtWeight;
        public float autoStopAfterXSeconds;
        public float callTime;
        public float startCallTime;

        public bool lockMovement;

        public bool active;

        public void Set(Vector3 lookAt, Transform lookAtTransform, ReactionEnum reaction, float initialDelay = 0, float totalTimeToLookAtTarget = 1f, float totalLookAtWeight = 1f, float autoStopAfterXSeconds = -1, bool lockMovement = false)
        {
            callTime = Time.time;
            
            // startCallTime is kept across repeat requests while active, unlike callTime.
            if (!active)
            {
                startCallTime = callTime;
            }
            
            this.active = true;
            this.lookAt = lookAt;
            this.lookAtTransform = lookAtTransform;
            this.reaction = reaction;
            this.initialDelay = initialDelay;
            this.totalTimeToLookAtTarget = totalTimeToLookAtTarget;
            this.totalLookAtWeight = totalLookAtWeight;
            this.autoStopAfterXSeconds = autoStopAfterXSeconds;
            this.lockMovement = lockMovement;
        }

        public Vector3 GetLookAt()
        {
            // A transform wins over the stored vector and is read afresh every Tick, so a moving
            // target is followed.
            return lookAtTransform == null ? lookAt : lookAtTransform.position;
        }

        public void CopyParamsTo(ReactionParams targetParams)
        {
            // The source is marked inactive so it no longer counts as a queued request.
            active = false;
            targetParams.Set( lookAt,lookAtTransform, reaction, initialDelay, totalTimeToLookAtTarget, totalLookAtWeight, autoStopAfterXSeconds, lockMovement );
        }
    }
}
