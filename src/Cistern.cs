/*
 * Drips water from a particle system into a watering can, filling it a small amount per drop.
 * Setup builds a fill table for a burst of ten fast drops. Tick moves the collision plane and
 * times each drop. OnParticleCollision adds water and plays a sound. CeilingSmashed starts the
 * fast burst and a short camera follow. Setup must run before Tick or any collision, since it
 * caches the particle system, camera and transform.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class Cistern : UpdateManagedBehaviour, ITickable, ISetuppable
{
	private const float SECONDS_BETWEEN_DROPS = 4f;

	private const float CAN_AWAY_HIT_POSITION = 12.15f;

	private const int FRANTIC_DROPS_ON_CEIL_SMASH = 10;

	private const float WATER_LEVEL_RAISE_ON_CEIL_SMASH = 0.3f;

	public AnimationCurve franticDripFillDistributionCurve;

	/// <summary>
	/// Per-drop fill amounts for the burst. Setup scales them so that all ten together add 0.3 to
	/// the water level.
	/// </summary>
	private float[] _franticDropsFillDistribution;

	public WateringCan can;

	public Transform particleHitPlane;

	private float _timeToNextDrop;

	private Transform _transform;

	private ParticleSystem _particles;

	private Camera _cam;

	private float _pitch = 1f;

	private int _franticDripAmount;

	/// <summary>
	/// Counts down on each collision during a burst. It indexes the fill table from the last entry
	/// back to the first.
	/// </summary>
	private int _franticDripCollisionCount;

	private bool _raisingPitch;

	public void Setup()
	{
		this._timeToNextDrop = 8f;
		this._particles = base.GetComponent<ParticleSystem>();
		this._cam = GameManager.Instance.GetCurrentSceneController<LabController>().labCameraController.labCamera.camera;
		this._transform = base.transform;
		float distributionSum = 0f;
		this._franticDropsFillDistribution = new float[FRANTIC_DROPS_ON_CEIL_SMASH];
		for (int i = 0; i < this._franticDropsFillDistribution.Length; i++)
		{
			// Samples the curve at i/9, so that index 0 and index 9 reach the curve's two ends.
			this._franticDropsFillDistribution[i] = this.franticDripFillDistributionCurve.Evaluate(i / 9f);
			distributionSum += this._franticDropsFillDistribution[i];
		}
		for (int j = 0; j < this._franticDropsFillDistribution.Length; j++)
		{
			// Worked example: with a flat curve, every sample is 1 and the sum is 10, so each
			// entry becomes 0.03.
			this._franticDropsFillDistribution[j] = this._franticDropsFillDistribution[j] * WATER_LEVEL_RAISE_ON_CEIL_SMASH / distributionSum;
		}
	}

	public void Tick()
	{
		Vector3 position = this._transform.position;
		// Drops stop at the can's water surface while the can is idle. Otherwise they stop at a
		// fixed height.
		position.y = ((!this.can.idle) ? CAN_AWAY_HIT_POSITION : this.can.waterLevelParent.position.y);
		this.particleHitPlane.position = position;
		this._timeToNextDrop -= Time.deltaTime;
		if (this._timeToNextDrop < 0f)
		{
			// During a burst, drops come every 0.1 s instead of every 4 s.
			this._timeToNextDrop = ((this._franticDripAmount <= 0) ? SECONDS_BETWEEN_DROPS : 0.1f);
			this._particles.Play();
			if (this._franticDripAmount > 0)
			{
				this._raisingPitch = true;
				this._franticDripAmount--;
				if (this._franticDripAmount == 0)
				{
					// The last burst drop returns to the normal interval. Without this, one extra
					// drop would follow after 0.1 s.
					this._timeToNextDrop = SECONDS_BETWEEN_DROPS;
				}
			}
			else
			{
				this._raisingPitch = false;
				// Pitch only resets on a normal drop, so it keeps rising across the whole burst.
				this._pitch = 1f;
			}
		}
	}

	private void OnParticleCollision(GameObject obj)
	{
		if (!this.can.idle)
		{
			return;
		}
		// Outside a burst, this value is already at or below zero and goes lower, which selects
		// the small fixed fill below.
		this._franticDripCollisionCount--;
		float fillAmount;
		if (this._franticDripCollisionCount >= 0)
		{
			fillAmount = this._franticDropsFillDistribution[this._franticDripCollisionCount];
		}
		else
		{
			fillAmount = 0.0011111111f;
		}
		this.can.AddDrop(true);
		this.can.AddWaterLevel(fillAmount);
		this.can.SaveWaterLevel();
		if (this._cam.IsPositionWithinFrustum(this.particleHitPlane.position))
		{
			if (this._raisingPitch)
			{
				// Each audible burst drop plays 0.02 higher: 1.02, 1.04 and so on.
				this._pitch += 0.02f;
			}
			AudioManager.PlayEffect(AudioHub.lab.labWaterDrop, this.particleHitPlane.position, 1f, this._pitch);
		}
	}

	public void CeilingSmashed()
	{
		if (!this.can.idle)
		{
			return;
		}
		// Touch input stays off until the temporary camera follow finishes and its callback
		// reactivates it.
		SingleBehaviour<SimplyTouch>.Instance.Deactivate();
		this._franticDripAmount = FRANTIC_DROPS_ON_CEIL_SMASH;
		this._franticDripCollisionCount = this._franticDripAmount;
		// The first burst drop comes after 0.8 s, then the 0.1 s interval takes over.
		this._timeToNextDrop = 0.8f;
		LabCameraController labCameraController = GameManager.Instance.GetCurrentSceneController<LabController>().labCameraController;
		labCameraController.StallCamera(0.6f, 0.6f);
		labCameraController.QueueTemporaryCameraFollow(base.transform, 1.5f, null, 0f, delegate(TemporaryFollow temporaryFollow)
		{
			SingleBehaviour<SimplyTouch>.Instance.Reactivate();
		}, null);
	}

	protected override void Destroy()
	{
	}
}
