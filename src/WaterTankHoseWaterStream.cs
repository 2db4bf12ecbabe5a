/*
 * Animates a water jet as a list of moving points drawn by a LineRenderer. Stream spawns a point
 * at the nozzle, limited by the hose's waterPeriod, and marks the frame as fed. Tick moves each
 * point ballistically, removes points that fall below the impact height, tests segments against
 * the plant's collider for splashes, sound and voice reactions, and writes the line's widths and
 * positions. Points come from a pool sized to hose.streamPoints in Setup, so live plus pooled
 * points stay constant. Setup must run first; before it, the other public methods apart from
 * GetStreamPointCount do nothing or return false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class WaterTankHoseWaterStream
{
		private class StreamPoint
		{
			public Vector3 velocity;
			public Vector3 position;

			public StreamPoint (Vector3 position, Vector3 velocity)
			{
				this.velocity = velocity;
				this.position = position;
			}
		}
		public LineRenderer lineRenderer;
		[System.NonSerialized]
		public float
				streamStrength;
		[System.NonSerialized]
		public bool
				used;
		[System.NonSerialized]
		public Transform
				transform;
		private WaterTankHose _hose;
		private Vector3 _streamLocalToHoseEndPosition;
		private StrengthBasedParticleSystem _dustParticles;
		private List<StreamPoint>
				_streamPoints;
		private List<StreamPoint>
				_streamPointsPool;
		private float _lastSpawnTime;
		private bool _streamed;
		private bool _hasStreamedAtLeastOnce;
		private float _waterWidthAnimationDuration;
		private float _overallWidth;
		private AnimationCurve
				_widthCurve;
		private Keyframe[] _widthCurveFrames;
		private float _maxImpactOnCharacterY;
		[System.NonSerialized]
		public bool
				isImpactingOnPlant;
		[System.NonSerialized]
		public bool
				hasImpactedOnWater;
		private float _impactingOnPlantTime;
		private bool _ignorePlantCollision;
		private SASource _waterSprayPlantLoopSource;

		#region Public
		public int GetStreamPointCount ()
		{
				return _streamPoints.Count;
		}

		public bool ReachedStreamLimit ()
		{
				if (_hose == null) {
						return false;
				}
				// True once every pooled point is live, which is when AddStreamPoint would find
				// the pool empty.
				return _streamPoints.Count == _hose.streamPoints;
		}

		public void Setup (WaterTankHose hose)
		{
				transform = lineRenderer.transform;
				_hose = hose;
				// The line's start is stored in the hose end's local space, so Tick can reattach
				// the tail as the hose moves.
				_streamLocalToHoseEndPosition = _hose.hoseEndTransform.InverseTransformPoint (transform.position);
				_streamPoints = new List<StreamPoint> (hose.streamPoints);
				_waterWidthAnimationDuration = _hose.waterStreamEndWidthAnimation.Duration ();
				_streamPointsPool = new List<StreamPoint> (hose.streamPoints);
				for (int i = 0; i < hose.streamPoints; i++) {
						_streamPointsPool.Add (new StreamPoint (Vector3.zero, Vector3.zero));
				}
				_dustParticles = GameManager.Instance.GetCurrentSceneController<WaterTankController> ().particleSystemHub.floorParticleSystem;
				_widthCurve = lineRenderer.widthCurve;
				// Tick writes keys 0, 1 and 2, so the line's width curve needs at least three
				// keys.
				_widthCurveFrames = _widthCurve.keys;
		}

		public void OnEnable ()
		{
				if (_hose == null) {
						return;
				}
				transform.gameObject.SetActive (value: true);
				_hasStreamedAtLeastOnce = false;
				_streamed = false;
				_overallWidth = 0f;
				_lastSpawnTime = 0f;
		}

		public void OnDisable ()
		{
				if (_hose == null) {
						return;
				}
				transform.gameObject.SetActive (value: false);
		}

		public void Stream (bool forceWaterStream = false)
		{
				if (_hose == null) {
						return;
				}
				// forceWaterStream skips the waterPeriod timer. Velocity is the nozzle's forward
				// direction times streamStrength plus the hose's own velocity scaled per axis, and
				// forced spawns get half of it.
				if (forceWaterStream || Time.time - _lastSpawnTime > _hose.waterPeriod) {
						_lastSpawnTime = Time.time;
						Vector3 velocity = _hose.transform.forward * streamStrength;
						velocity += Vector3.Scale (_hose.velocity, _hose.hoseVelocityInheritanceFactor);
						if (forceWaterStream) {
								velocity *= 0.5f;
						}
						AddStreamPoint (transform.position, velocity);
						_hasStreamedAtLeastOnce = true;
				}
				// _streamed is set even when no point spawns and is cleared at the end of every
				// Tick, so Stream must be called each frame to keep the jet attached to the
				// nozzle.
				_streamed = true;
		}
		#endregion
		#region Private
		private StreamPoint AddStreamPoint (Vector3 pos, Vector3 velocity)
		{
				// Takes the first pooled point; the pool must not be empty.
				StreamPoint point = _streamPointsPool [0];
			point.velocity = velocity;
			point.position = pos;
			_streamPointsPool.RemoveAt (0);
				_streamPoints.Add (point);
				return point;
		}

		private void RemoveStreamPoint (int index)
		{
				// Returned points go to the end of the pool, so they are reused after the ones
				// already there.
				_streamPointsPool.Add (_streamPoints [index]);
				_streamPoints.RemoveAt (index);
		}

		public void CopyStreamFromPoint (WaterTankHoseWaterStream stream, int point)
		{
				if (_hose == null || stream._hose == null) {
						return;
				}
				// The source must have at least point live points, and this pool must have at
				// least that many free.
				for (int i = 0; i < point; i++) {
						StreamPoint streamPoint = stream._streamPoints [i];
						// Velocities fade along the copied run: with point 4, indices 0 to 3 get
						// factors 0.5, 0.4, 0.3 and 0.2.
						float velocityFactor = Mathf.Lerp (0.5f, 0.1f, (float)i / point);
						AddStreamPoint (streamPoint.position, streamPoint.velocity * velocityFactor);
				}
				streamStrength = stream.streamStrength;
				// This turns off plant hit tests for this stream until it drains.
				_ignorePlantCollision = true;
				_streamed = true;
				_hasStreamedAtLeastOnce = true;
				// Redraws the line without moving the points.
				Tick (skipPosUpdate: true);
		}

		public void Tick (bool skipPosUpdate = false)
		{
				if (_hose == null) {
						return;
				}
				bool wasImpactingOnPlant = this.isImpactingOnPlant;
				if (_streamed) {
						_overallWidth = _hose.waterStreamWidthBasedOnStrength.Evaluate (streamStrength / _hose.maxStreamStrength);
				}
				// The start width pulses by sampling the animation curve at Time.time wrapped to
				// the curve's duration.
				float startWidthMultiplier = _hose.waterStreamStartEndWidth.x * _hose.waterStreamEndWidthAnimation.Evaluate ((Time.time % _waterWidthAnimationDuration));
				float endWidthMultiplier;
				if (_streamed) {
						// At full strength the end width reaches waterStreamStartEndWidth.y, and
						// at zero strength it equals the start width.
						endWidthMultiplier = Mathf.Lerp (startWidthMultiplier, _hose.waterStreamStartEndWidth.y, streamStrength / _hose.maxStreamStrength);
				} else {
						endWidthMultiplier = _hose.waterStreamStartEndWidth.y;
				}
				_widthCurveFrames [0].value = _overallWidth * startWidthMultiplier;
				_widthCurveFrames [1].value = _overallWidth * endWidthMultiplier;
				// The third key is zeroed so the line tapers to nothing.
				_widthCurveFrames [2].value = 0f;
				_widthCurve.keys = _widthCurveFrames;
				lineRenderer.widthCurve = _widthCurve;
				CharacterPlant plant = _hose.plant;
				Vector3 plantPosition = plant.transform.position;
				Collider plantCollider = plant.collider;
				Bounds plantBounds = plantCollider.bounds;
				RaycastHit rchit;
				bool hitPlantThisTick = false;
				int followedDownFromRayIndex = -1;
				// Defaults to the water surface; a point held by the plant lowers it, and the
				// result becomes next tick's impact height through _maxImpactOnCharacterY.
				float nextImpactY = _hose.waterTank.waterLevelPosition.y;
				// Plant hits count only while the stream is fed this frame and was not filled by
				// CopyStreamFromPoint.
				bool shouldntJumpToOtherSides = !_ignorePlantCollision && _streamed;
				if (!skipPosUpdate) {
						Bounds bounds = _hose.waterTank.tankBounds;
						float boundsMargin = 2.5f;
					float minX = bounds.min.x - boundsMargin;
					float maxX = bounds.max.x;
						Vector2 clampRange = new Vector2 (minX, maxX + boundsMargin);
						// Runs from the newest point (last) to the oldest, so RemoveStreamPoint
						// doesn't shift indices still to be visited; pointIndex + 1 is the newer
						// neighbour, which has already moved this tick.
						for (int pointIndex = _streamPoints.Count - 1; pointIndex >= 0; pointIndex--) {
								StreamPoint streamPoint = _streamPoints [pointIndex];
								Vector3 newPosition = streamPoint.position + streamPoint.velocity * Time.deltaTime;
				// x is soft-clamped to the tank's x range widened by 2.5 on each side, and y never
				// goes below 0.
				newPosition.x = Utils.SoftClampPositional (newPosition.x, clampRange, 3f);
								newPosition.y = Mathf.Max (0f, newPosition.y);
								streamPoint.position = newPosition;
								float impactY = _maxImpactOnCharacterY;
								impactY = Mathf.Max (impactY, 0.01f);
								// A point reaches bottom once it and its newer neighbour are both
								// below the impact height, or when it is the only point.
								bool reachedBottom = newPosition.y < impactY && ((pointIndex < _streamPoints.Count - 1 && _streamPoints [pointIndex + 1].position.y < impactY) || (pointIndex == _streamPoints.Count - 1 && pointIndex == 0));
								bool heldByPlant = false;
								if (pointIndex < _streamPoints.Count - 1) {
										Vector3 nextPosition = _streamPoints [pointIndex + 1].position;
										Vector3 currentPosition = _streamPoints [pointIndex].position;
										Vector3 direction = currentPosition - nextPosition;
										// A level segment is cast straight down instead.
										if (direction.y == 0f) {
												direction.y = -1f;
										}
										direction.z = 0f;
										nextPosition.z = plantPosition.z;
										// The ray runs along the segment in the plant's z plane
										// and starts 10 units back from the newer point.
										Ray ray = new Ray (nextPosition - direction * 10f, direction);
										float magnitude = _streamPoints [pointIndex].velocity.magnitude;
										if (reachedBottom) {
												_hose.waterTank.waterSimmulator.ApplyForceToObjectsInWater (ray, magnitude * 0.3f);
										}
										bool rayHitPlant = plantCollider.Raycast (ray, out rchit, 100f);
										float distanceFromPlantCenter = Mathf.Abs (plantBounds.center.x - rchit.point.x);
										// A hit counts only near the plant's middle (within 80% of
										// its half width), with the point below the plant's top
										// and the impact height also below that top.
										bool hitsPlant = shouldntJumpToOtherSides && impactY < plantBounds.max.y && rayHitPlant && distanceFromPlantCenter < plantBounds.extents.x * 0.8f && currentPosition.y < plantBounds.max.y;
										if (hitsPlant && !hitPlantThisTick) {
												hitPlantThisTick = true;
												// The loop runs backwards, so this records the
												// newest point whose segment hits the plant.
												if (followedDownFromRayIndex == -1) {
														followedDownFromRayIndex = pointIndex;
												}
										}
										// The jet is held only if the plant was already being hit
										// last tick, and held points get no gravity.
										if (wasImpactingOnPlant && hitsPlant) {
												heldByPlant = true;
												if (wasImpactingOnPlant) {
														_waterSprayPlantLoopSource = AudioManager.PlayLoop (AudioHub.waterTank.waterSprayPlant, _waterSprayPlantLoopSource, rchit.point);
														nextImpactY = rchit.point.y - plantBounds.extents.y * 0.5f;
														if (plant.characterVoice.Available (0f)) {
																if (plant.nurtureEffects.WillEvolve (NurtureEffectType.Wet)) {
																		plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.happyEvolution);
																		plant.attachmentPoints.AnimateMouthReaction (MouthAnimations.mouthReactNiceOooID);
																} else if (plant.blueprint.likesWater) {
																		plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.feelNice);
																		plant.attachmentPoints.AnimateMouthReaction (MouthAnimations.mouthReactNiceMmmID);
																} else {
																		plant.characterVoice.PlayVoice (CharacterVoice.VoiceEffect.annoyedGrunt);
																		plant.attachmentPoints.AnimateMouthReaction (MouthAnimations.mouthReactNiceAaaID);
																}
														}
												}
										} else {
												if (reachedBottom) {
														hasImpactedOnWater = true;
												}
												// Only the oldest point reaching bottom makes a
												// splash, placed where the ray meets the impact
												// plane and shifted 1 unit along +z. Below water
												// level 0.35, dust is also emitted at floor height.
												if (reachedBottom && pointIndex == 0) {
														Plane plane = new Plane (Vector3.up, Vector3.up * impactY);
														if (_hose.waterTank.Raycast (ray) && plane.Raycast (ray, out float enter)) {
																magnitude /= _hose.maxStreamStrength;
																Vector3 point = ray.GetPoint (enter);
																Quaternion splashRotation = Quaternion.LookRotation (forward: Vector3.forward, upwards: -ray.direction);
																point.z += 1f;
																_hose.streamOnWaterFx.Emit (point, splashRotation, magnitude);
																if (_hose.waterTank.waterLevel < 0.35f) {
																		point.y = 0f;
																		_dustParticles.Emit (point, splashRotation, 1f);
																}
														}
												}
										}
								}
								if (reachedBottom) {
										RemoveStreamPoint (pointIndex);
								} else if (!heldByPlant) {
										// hose.gravity is added once per tick and is not scaled by
										// deltaTime.
										_streamPoints [pointIndex].velocity += Vector3.up * _hose.gravity;
								}
						}
				}
				if (hitPlantThisTick) {
						_impactingOnPlantTime += Time.deltaTime;
				} else {
						_impactingOnPlantTime = 0f;
				}
				// The plant counts as hit only after hits last more than 0.05 s; a single missed
				// tick resets the timer.
				this.isImpactingOnPlant = _impactingOnPlantTime > 0.05f;
				_maxImpactOnCharacterY = nextImpactY;
				if (this.isImpactingOnPlant) {
						Vector3 impactPosition = _streamPoints [0].position;
						impactPosition.z += 1f;
						Quaternion rotation = Quaternion.LookRotation (forward: Vector3.forward, upwards: _hose.transform.position - impactPosition);
						_hose.streamOnCharacterFx.Emit (impactPosition, rotation, _streamPoints [0].velocity.magnitude / _hose.maxStreamStrength);
				}
				// On the first tick of an impact the hose gets the index where the jet meets the
				// plant; index 0, or an index past the live points, is ignored.
				if (!wasImpactingOnPlant && this.isImpactingOnPlant && followedDownFromRayIndex > 0 && followedDownFromRayIndex < _streamPoints.Count) {
						_hose.OnStreamCutDueToImpactOnPlant (followedDownFromRayIndex);
				}
				// While the stream is fed or empty, the unused tail sits at the nozzle; otherwise
				// it collapses onto the newest point.
				bool attachToHose = _streamed || _streamPoints.Count == 0;
				Vector3 tailPosition = (attachToHose ? _hose.hoseEndTransform.TransformPoint (_streamLocalToHoseEndPosition) : _streamPoints [_streamPoints.Count - 1].position);
				Vector3 hoseDown = -_hose.hoseEndTransform.up;
				for (int i = 0; i < _hose.streamPoints; i++) {
						Vector3 linePosition;
						if (i < _streamPoints.Count) {
								linePosition = _streamPoints [i].position;
						} else {
								linePosition = tailPosition;
								if (attachToHose) {
										// Spare positions spread along the hose end's up axis from
										// about 0.1 below the nozzle to 0.1 above. With 10
										// positions and 6 points, index 6 gets fillFactor 0.25
										// (0.05 below) and index 9 gets 1 (0.1 above). The divisor
										// is never zero, because this branch needs fewer points
										// than positions.
										float fillFactor = (float)(i + 1 - _streamPoints.Count) / ((float)_hose.streamPoints - (float)_streamPoints.Count);
										linePosition += hoseDown * (0f - Mathf.Lerp (-0.1f, 0.1f, fillFactor));
								}
						}
						lineRenderer.SetPosition (i, linePosition);
				}
				if (!_streamed) {
						hasImpactedOnWater = false;
				}
				_streamed = false;
				// A stream that has spawned and then drained frees itself: it is marked unused and
				// its object is deactivated.
				if (_hasStreamedAtLeastOnce && _streamPoints.Count == 0) {
						used = false;
						_ignorePlantCollision = false;
						OnDisable ();
				}
		}
		#endregion
}
