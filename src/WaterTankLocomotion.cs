/*
 * Adds swimming to a plant's locomotion in the water tank by pairing the plant with a proxy body
 * taken from the water simulator. Tick fetches and configures the proxy on its first call.
 * UpdateShouldStartFlying decides each frame whether the plant swims, steering it toward the
 * proxy's position when it does, and updates the underwater flags, surface weight and splashes.
 * FixedTick copies the plant's rotation into the proxy, and while the plant is dragged it also
 * copies position and velocity.
 */
using UnityEngine;

public class WaterTankLocomotion : LabLocomotion
{
		private WaterTank _waterTank;
		private WaterAffectedObject _fakeObject;
		private float _minimumHeightToBeUnderwater;

		public float startDamp;
		public float dampLength = 1f;

		protected override void Setup ()
		{
				base.Setup ();
				_waterTank = (GameManager.Instance.currentSceneController as WaterTankController).waterTank;
		}

		public bool IsSwimming ()
		{
				// Swimming means the water surface is more than leg length plus 0.1 above the
				// floor point under the plant.
				return _waterTank.waterLevelPosition.y > plant.floorInfo.point.y + (plant.legs.legLength + 0.1f);
		}

		public override void UpdateShouldStartFlying (CharacterPlant.FlyingState flyingState)
		{
				bool isSwimming = IsSwimming ();
				// A non-null panState means the plant is being dragged, and swimming simulation is
				// then switched off.
				if (panState == null) {
						if (isSwimming && !flyingState.simmulatingSwimming) {
								OnSwimStart ();
						} else if (!isSwimming && flyingState.simmulatingSwimming) {
								OnSwimEnd ();
						}
						if (isSwimming) {
								flyingState.shouldStart = isSwimming;
								// Reads _fakeObject, which Tick creates on its first call.
								flyingState.swimmingPosition = _fakeObject.rigidbody.transform.position;
								flyingState.swimmingRotation = plant.transform.rotation;
						} else {
								base.UpdateShouldStartFlying (flyingState);
						}
						flyingState.simmulatingSwimming = isSwimming;
				} else {
						flyingState.swimmingPosition = plant.transform.position;
						flyingState.simmulatingSwimming = false;
						base.UpdateShouldStartFlying (flyingState);
				}
				_fakeObject.applySimmulation = flyingState.simmulatingSwimming;
								bool underWater = _fakeObject.hasAppliedWaterForce;
								plant.flyingState.followingUnityPhysics = _waterTank.waterLevelPosition.y > _minimumHeightToBeUnderwater;
								plant.flyingState.underWater = underWater;
								// Moves at 10 per second, so a full switch takes 0.1 s.
								plant.flyingState.underWaterLerp = Mathf.MoveTowards (plant.flyingState.underWaterLerp, (!underWater) ? 0f : 1f, Time.deltaTime * 10f);
								plant.flyingState.waterIntensityWeight = _waterTank.waterSimmulator.waveIntensity;
				float submersion = _waterTank.waterLevelPosition.y - (plant.transform.position.y + (plant.legs.legLength + 0.1f));
				if (panState != null) {
						// weightRange runs from 0.8 at density 1 to 1.7 at density 6, unclamped,
						// so density 3.5 gives 1.25. The modifier is 0 at submersion -0.5 and
						// reaches 1 at weightRange - 0.5.
						float weightRange = Mathf.LerpUnclamped (0.8f, 1.7f, (plant.blueprint.density - 1f) / 5f);
						plant.surfaceWeightModifier = Mathf.Lerp (0f, 1f, (submersion + 0.5f) / weightRange);
				} else {
						plant.surfaceWeightModifier = 0f;
				}
				if (plant.flyingState.underWater && plant.state == CharacterPlant.State.Flying) {
						Vector3 down = - plant.body.transform.up;
			// The splash point is one leg length below the body, along the body's down axis.
			Vector3 position = plant.body.transform.position + down * plant.legs.legLength;
						Quaternion rotation = Quaternion.LookRotation (down, Vector3.forward);
						float speed = plant.NormalizedSpeed;
						_waterTank.swimmingSplashFx.Emit (position, rotation, speed);
				}
		}

		public override bool IsControllingPlant ()
		{
				if (plant.flyingState.simmulatingSwimming) {
						return true;
				}
				return base.IsControllingPlant ();
		}

		private void OnSwimStart ()
		{
				plant.flyingState.swimmingPosition = plant.transform.position;
				plant.flyingState.swimmingRotation = plant.transform.rotation;
				_fakeObject.rigidbody.transform.position = plant.flyingState.swimmingPosition;
				_fakeObject.rigidbody.transform.rotation = plant.flyingState.swimmingRotation;
		}

		private void OnSwimEnd ()
		{
		}

		protected override void Tick ()
		{
				if (_fakeObject == null) {
						_fakeObject = _waterTank.waterSimmulator.GetObject ();
						ConfigureObject ();
				}
				if (plant.flyingState.simmulatingSwimming) {
						// While swimming, the plant's target is set to the proxy position every
						// frame.
						SetTarget (plant.flyingState.swimmingPosition, Vector3.zero, true);
				}
				base.Tick ();
		}

		protected override void FixedTick ()
		{
				if (!(_fakeObject == null) && !(plant == null)) {

						// When not dragged, only rotation is copied, leaving the proxy's position
						// to the water simulation.
						if (panState == null) {
								_fakeObject.rigidbody.MoveRotation (plant.transform.rotation);
						} else {
								_fakeObject.rigidbody.MovePosition (plant.transform.position);
								_fakeObject.rigidbody.MoveRotation (plant.transform.rotation);
								_fakeObject.rigidbody.velocity = plant.velocity;
						}
				}
		}

		private void ConfigureObject ()
		{
				Vector3 size = plant.bodyBounds.size;
				// The proxy box is 90% of the body's width and depth, scaled by the plant's world
				// scale.
				size.x *= 0.9f;
				size.z *= 0.9f;
				size = Vector3.Scale (size, plant.transform.lossyScale);
				Physics.IgnoreCollision (plant.collider, _fakeObject.collider);
				if (plant.blueprint.group == PlantGroupID.Algae) {
						_fakeObject.floatingPointPercentage = 0.8f;
				} else if (plant.blueprint.group == PlantGroupID.Moss) {
						_fakeObject.floatingPointPercentage = 0f;
				} else {
						// The float point is leg length over box height, clamped to 0..1: a leg of
						// 0.6 on a box 1.2 tall gives 0.5.
						_fakeObject.floatingPointPercentage = Mathf.Clamp01 (plant.legs.legLength / size.y);
				}
				_fakeObject.rigidbody.transform.localScale = size;
				_fakeObject.collider.center = Vector3.up * 0.5f;
				_fakeObject.rigidbody.mass = plant.blueprint.density;
				_fakeObject.rigidbody.angularDrag = Mathf.Lerp (0.1f, 0.5f, plant.NormalizedWeight);
				_fakeObject.rigidbody.centerOfMass = Vector3.down * 0.5f;
				// followingUnityPhysics turns on once the water surface rises above this height.
				_minimumHeightToBeUnderwater = _waterTank.transform.position.y + size.y * _fakeObject.floatingPointPercentage;
				_fakeObject.clampRotation = true;
		}
}
