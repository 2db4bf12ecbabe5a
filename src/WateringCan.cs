using UnityEngine;

/// <summary>
/// The can that waters the potted plants. Held, it follows the finger and pours while it has water;
/// each drop that lands waters the potted plant below it. The cistern's drops fill it, and the
/// level is kept in the saved progress as the time at which the can was empty.
/// </summary>
public class WateringCan : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver
{
	/// <summary>
	/// Seconds in which the can fills up by itself.
	/// </summary>
	public static int secondsToFill = 3600;

	public Collider collider;
	public Transform waterLevelParent;
	public ParticleSystem waterParticles;
	public float emptyWaterLevelY;
	public float fullWaterLevelY;
	public float pourPerSecond = 0.1f;
	public float waterPerHit = 0.1f;

	[System.NonSerialized]
	public bool idle = true;

	private float _waterLevel;
	private PanState _panState;
	private Plane _interactionPlane;
	private Vector3 _restPosition;
	private SASource _wateringLoop;
	private float _dropTime = -1f;

	public void Setup()
	{
		_restPosition = transform.position;
		_interactionPlane = new Plane(Vector3.forward, _restPosition);
		long emptyTime = GameManager.Instance.applicationDataManager.GetWateringCanTimeReference();
		_waterLevel = Mathf.Clamp01((Timestamp.Now() - emptyTime) / (float)secondsToFill);
		UpdateWaterLevelParent();
	}

	protected override void Destroy()
	{
		if (_panState != null)
		{
			_panState.Unretain();
		}
	}

	public void Tick()
	{
		if (_panState != null)
		{
			if (_panState.IsReleased())
			{
				_panState.Unretain();
				_panState = null;
				idle = true;
				transform.position = _restPosition;
				waterParticles.Stop();
				SaveWaterLevel();
			}
			else
			{
				transform.position = _panState.CurrentTransformedPosition;
				Pour();
			}
		}
		UpdateWaterLevelParent();
	}

	private void Pour()
	{
		if (_waterLevel <= 0f)
		{
			waterParticles.Stop();
			return;
		}
		if (!waterParticles.isPlaying)
		{
			waterParticles.Play();
		}
		_waterLevel = Mathf.Max(0f, _waterLevel - pourPerSecond * Time.deltaTime);
		_wateringLoop = AudioManager.PlayLoop(AudioHub.lab.labWateringCanWaters, _wateringLoop, transform.position);
	}

	/// <summary>
	/// A drop of the pour landed: the potted plant under the can gets it.
	/// </summary>
	public void OnWaterHit()
	{
		PottedPlant[] pottedPlants = GameManager.Instance.GetCurrentSceneController<LabController>().pottedPlantManager.GetPottedPlants();
		for (int i = 0; i < pottedPlants.Length; i++)
		{
			if (Mathf.Abs(pottedPlants[i].transform.position.x - transform.position.x) < 1.5f)
			{
				pottedPlants[i].Water(waterPerHit);
				return;
			}
		}
	}

	/// <summary>
	/// A drop fell into the can; with a ripple the surface bobs for a moment.
	/// </summary>
	public void AddDrop(bool ripple)
	{
		if (ripple)
		{
			_dropTime = Time.time;
		}
	}

	public void AddWaterLevel(float amount)
	{
		_waterLevel = Mathf.Clamp01(_waterLevel + amount);
	}

	public void SaveWaterLevel()
	{
		GameManager.Instance.applicationDataManager.SetWateringCanTimeReference(Timestamp.Now() - (long)(_waterLevel * secondsToFill));
	}

	private void UpdateWaterLevelParent()
	{
		Vector3 position = waterLevelParent.localPosition;
		position.y = Mathf.Lerp(emptyWaterLevelY, fullWaterLevelY, _waterLevel);
		// A drop bobs the surface for half a second.
		float sinceDrop = Time.time - _dropTime;
		if (_dropTime >= 0f && sinceDrop < 0.5f)
		{
			position.y += Mathf.Sin(sinceDrop * 40f) * 0.02f * (1f - sinceDrop * 2f);
		}
		waterLevelParent.localPosition = position;
	}

	public int GetTouchPriority()
	{
		return 2;
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		return _panState == null && collider.bounds.IntersectRay(touch.ToRay(Camera.main));
	}

	public void ReceiveTouch(STTouch touch)
	{
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		_panState.Setup(touch, TouchToPosition);
		idle = false;
		AudioManager.PlayEffect(AudioHub.lab.labGrabWateringCan, transform.position);
	}

	public Vector3 TouchToPosition(STTouch touch)
	{
		return touch.PositionOnPlane(_interactionPlane);
	}
}
