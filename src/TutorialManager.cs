/*
 * Plays the first-time lab introduction. Init registers it for updates and touches. ShowTutorial
 * hides the plant and queues camera follows over a pivot, each work station, the watering can and
 * back to the pivot. The last follow's callback restores the plant, removes the touch receiver and
 * starts a scale-up animation that Tick advances. While the tutorial plays, it takes touches at
 * top priority and does nothing with them. It also reports a camera-pan lock for a set time after
 * the start.
 */
using UnityEngine;

[System.Serializable]
public class TutorialManager : ITickable, ITouchReceiver, IUpdateManaged
{
	[System.Serializable]
	public class ScaleUpAnimation
	{
		public float duration;
		public AnimationCurve curve;

		[System.NonSerialized]
		public Transform transform;
		[System.NonSerialized]
		public float startTime;
		[System.NonSerialized]
		public bool isActive;

		public void Update ()
		{
			var currentProgress = AnimationCurveManager.CurrentProgressFromStartAndDuration (startTime, duration);
			var currentScale = curve.Evaluate (currentProgress);
			transform.localScale = Vector3.one * currentScale;
			// The animation ends only when the progress is exactly 1f.
			if (currentProgress == 1f)
			{
				isActive = false;
			}
		}

		public void Start ()
		{
			isActive = true;
			startTime = Time.time;
		}
	}

	public ScaleUpAnimation scaleUpAnimation;

	bool _playingTutorial;
	LabController _controller;
	Transform _plantStartingPivot;
	/// <summary>
	/// Init sets this to negative infinity, and Destroy relies on that value to tell that the
	/// tutorial was never shown.
	/// </summary>
	float _startTime = -1000;
	public float lockCameraPanDuration = 30;

	public void Init (LabController controller)
	{
		_startTime = float.NegativeInfinity;
		UpdateManager.Add (this);
		this._controller = controller;
		TouchSystem.AddTouchReceiver (this);
	}

	public void Destroy ()
	{
		UpdateManager.Remove (this);
		// The touch receiver is already removed once the last camera move completes, so it is
		// removed here only if the tutorial is still running or was never shown.
		if (_playingTutorial || float.IsNegativeInfinity (_startTime))
		{
			TouchSystem.RemoveTouchReceiver (this);
		}
	}

	public void Tick ()
	{
		if (scaleUpAnimation.isActive)
		{
			scaleUpAnimation.Update ();
		}
	}

	public bool ShouldShowTutorial ()
	{
		return !GameManager.Instance.applicationDataManager.HasSeenTutorial ();
	}

	public bool IsLockingCameraPan ()
	{
		// For example, a start at 100 s with a duration of 30 locks panning until 130 s. With
		// negative infinity the difference is infinite, so this returns false.
		return Time.time - _startTime < lockCameraPanDuration;
	}

	public void ShowTutorial ()
	{
		_startTime = Time.time;
		_playingTutorial = true;

		// The tutorial is marked as seen at its start, so leaving partway through does not replay
		// it.
		GameManager.Instance.applicationDataManager.SetHasSeenTutorial (true);

		var camera = _controller.labCameraController;
		var character = _controller.currentPlant;

		_plantStartingPivot = new GameObject ().transform;
		var startPosition = character.transform.position;
		// The pivot sits 4 units above the plant. The plant is moved 20 units down with updates
		// off, which keeps it hidden until CompletedLastCameraMove places it on the pivot.
		startPosition.y += 4;
		_plantStartingPivot.position = startPosition;
		character.transform.position -= (Vector3.up * 20);
		character.shouldUpdate = false;

		camera.QueueTemporaryCameraFollow (_plantStartingPivot, 1.2f);

		var stations = _controller.workStations;
		for (int i = 0; i < stations.Length; i++)
		{
			var workStation = stations[i];
			// The copy gives each callback its own index, because a for-loop variable is shared by
			// all closures.
			var soundIndex = i;
			camera.QueueTemporaryCameraFollow (
				workStation.transform,
				.5f,
				null,
				Random.Range (-7f, -15f),
				null,
				(TemporaryFollow follow) =>
				{
					BounceWorkstationAndPlayPresentationSound (workStation, soundIndex);
				}
			);
		}

		camera.QueueTemporaryCameraFollow (
			_controller.wateringCan.transform,
			.5f,
			null,
			Random.Range (-7f, -15f)
		);

		// This last follow returns to the pivot, and its completion ends the tutorial.
		camera.QueueTemporaryCameraFollow (
			_plantStartingPivot,
			.5f,
			null,
			0,
			CompletedLastCameraMove
		);
	}

	void BounceWorkstationAndPlayPresentationSound (LabWorkStation station, int soundIndex)
	{
		// labStationPresented needs at least as many entries as there are work stations.
		AudioManager.PlayEffect (AudioHub.lab.labStationPresented[soundIndex]);
		station.Bounce ();
	}

	public void CompletedLastCameraMove (TemporaryFollow temporaryFollow)
	{
		AudioManager.PlayEffect (AudioHub.general.plantFootstepWet);

		var character = _controller.currentPlant;
		_playingTutorial = false;
		TouchSystem.RemoveTouchReceiver (this);
		character.transform.position = _plantStartingPivot.position;
		character.shouldUpdate = true;
		character.ForceJumpState (false);
		character.characterReactor.React (ReactionEnum.Hello, 2);

		var particles = _controller.poofParticles.Get ();
		particles.Play (character.transform.position, Quaternion.identity, 1);

		// Tick reads the transform only on a later update, so assigning it after Start is enough.
		scaleUpAnimation.Start ();
		scaleUpAnimation.transform = character.transform;
	}

	public bool IsPlayingTutorial ()
	{
		return _playingTutorial;
	}

	public int GetTouchPriority ()
	{
		// The highest priority lets the tutorial claim touches first; because ReceiveTouch is
		// empty, touches sent here while it plays have no effect.
		return int.MaxValue;
	}

	public bool ShouldReceiveTouch (STTouch touch)
	{
		return IsPlayingTutorial ();
	}

	public void ReceiveTouch (STTouch touch)
	{
	}

}
