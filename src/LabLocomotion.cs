/*
 * Touch locomotion for the lab scene. Each Tick chooses where the order points: a tapped or
 * assigned target first, otherwise following the camera when it drifts away, otherwise pulling the
 * plant back to a shelf's centre depth. The touch base tick then runs, and the ground deformer
 * follows a drag that began off the plant. The class also decides when to jump or fly from the pan
 * gesture or the order. It turns ledge blocks, taps above the plant and flying states into jump
 * forces scaled by the plant's weight.
 */
using UnityEngine;

public class LabLocomotion : TouchLocomotion
{
    public bool shouldFollowCamera = true;

    LabController _labController;

    bool _followingCam;
    /// <summary>
    /// A shared timer, used both for target arrival and for the camera-follow start and stop
    /// checks.
    /// </summary>
    float _reachedTargetTime;
    float _reachedShelfTargetTime;
    /// <summary>
    /// A random shelf-depth offset between -0.2 and 0.2 of the shelf's half depth, picked when a
    /// camera follow ends.
    /// </summary>
    float _followCamRandomWidth;

    Vector3 _targetPos;
    bool _followingTarget;

    GroundDeformer _groundDeformer;

    protected override void Setup()
    {
        base.Setup();
        _labController = GameManager.Instance.GetCurrentSceneController<LabController>();
        if (_labController != null)
        {
            _groundDeformer = _labController.groundDeformer;
        }
    }

    public void SetTarget(Vector3 targetPosition)
    {
        _followingTarget = true;
        _targetPos = targetPosition;
        // Clamping keeps the target inside the walls, given the plant's bounds.
        CollisionManager.Instance.ClampPositionToWalls(ref _targetPos, plant.localBounds);
    }

    protected override void Tick()
    {
        if (_followingTarget)
        {
            FollowTargetTick();
        }
        else
        {
            //CheckFollowCamera
            if (shouldFollowCamera)
                FollowCameraTick();

            //CheckLockToShelf
            if (!_followingCam && _labController != null && !plant.IsInAirState() && CollisionManager.Instance.IsShelfCollider(plant.floorInfo.collider))
            {
                // The plant locks to a shelf only while it is not following the camera, is on the
                // ground and stands on a shelf collider; elsewhere the shelf timer resets.
                Vector3 pos = plant.transform.position;
                float shelfZ = plant.floorInfo.collider.bounds.center.z;

                // Standing still builds up this timer; after 1 s, the plant is left where it is,
                // even if it is off centre.
                if (plant.NormalizedSpeed < 0.01f)
                    _reachedShelfTargetTime += Time.deltaTime;

                if (_reachedShelfTargetTime < 1)
                {
                    // More than 1 unit away from the shelf's centre depth sends the plant back,
                    // facing back.
                    if (Mathf.Abs(pos.z - shelfZ) > 1)
                    {
                        pos.z = shelfZ;
                        SetTarget(pos, Vector3.back, false);
                    }
                }
            }
            else
                _reachedShelfTargetTime = 0;
        }

        base.Tick();

        // A drag that did not start on the character reshapes the ground under the finger.
        if (panState != null && _groundDeformer != null && !_touchStartedOnCharacter)
        {
            _groundDeformer.SetTarget(panState.CurrentTransformedPosition);
        }
    }

    void FollowTargetTick()
    {
        if (_followingTarget)
        {
            float distance = Vector3.Distance(plant.transform.position, _targetPos);
            if (distance < 1.0f)
            {
                _reachedTargetTime += Time.deltaTime;
                // Following stops once the plant has stayed within 1 unit for more than 0.5 s;
                // leaving that range resets the timer.
                _followingTarget = _reachedTargetTime <= 0.5f && _followingTarget;
            }
            else
            {
                _reachedTargetTime = 0f;
            }
        }
        
        // The order is refreshed on every call, including the one on which following ends.
        SetTarget(_targetPos, Vector3.forward, false);
    }

    protected override void OnTouchStart(PanState panState)
    {
        // Any new touch cancels both the target and the camera follow.
        _followingTarget = false;
        _followingCam = false;
    }

    protected override void OnTouchEnd(PanState panState)
    {
        // A tap sets a target at the touch point, moves it onto a toy if one is within 2 units,
        // then clamps it to the walls.
        if (panState.Touch.Tapped && _labController != null)
        {
            //go to target
            _followingTarget = true;
            _targetPos = panState.CurrentTransformedPosition;
            GameObject toy = ToyManager.Instance.GetClosestToy(_targetPos, 2);
            if (toy != null)
                _targetPos = toy.transform.position;
            CollisionManager.Instance.ClampPositionToWalls(ref _targetPos, plant.localBounds);
        }
    }

    void FollowCameraTick()
    {
        if (_labController != null && !plant.IsInAirState())
        {
            var pos = plant.transform.position;
            var camPos = _labController.camera.transform.position;

            if (_followingCam)
            {
                float distance = Mathf.Abs(pos.x - camPos.x);
                // The sway grows with distance, from 0 at 1 unit from the camera to 0.75 at 6
                // units or more.
                float incrementFromDistance = Mathf.Lerp(0f, 0.75f, (distance - 1) / 5f);
                Bounds shelfBounds = plant.floorInfo.collider.bounds;
                pos.x = camPos.x;
                // PingPong over 0 to 2, minus 1, swings between -1 and 1, weaving the target
                // across the shelf depth around the random offset.
                pos.z = shelfBounds.center.z + shelfBounds.extents.z * (_followCamRandomWidth + incrementFromDistance * (Mathf.PingPong(Time.time * 4f, 2) - 1)); //Moving in 3D using animation.

                var deltaPos = camPos - pos;
                Vector3 localMovementDirection = plant.transform.InverseTransformDirection(deltaPos);
                SetTarget(pos, localMovementDirection, false);

                // An x gap between 0.5 and 1 ends the follow and picks a new depth offset; a gap
                // of 0.5 or less keeps following.
                if (distance < 1)
                {
                    _reachedTargetTime += Time.deltaTime;

                    if (distance > 0.5f)
                    {
                        _followingCam = false;
                        _reachedTargetTime = 0;
                        _followCamRandomWidth = UnityEngine.Random.Range(-0.2f, 0.2f);
                    }
                }
                else
                    _reachedTargetTime = 0;
            }
            else
            {
                // Following starts after the camera has stayed more than 4 units away in x for
                // over 0.5 s, while it is not temporarily following something.
                if (Mathf.Abs(camPos.x - pos.x) > 4 && !_labController.labCameraController.IsTemporaryFollowing())
                {
                    _reachedTargetTime += Time.deltaTime;
                    if (_reachedTargetTime > 0.5f)
                    {
                        _followingCam = true;
                    }
                }
                else
                    _reachedTargetTime = 0f;
            }
        }
    }

    public override void UpdateShouldStartJump(CharacterPlant.JumpState jumpState)
    {
        Vector3 plantPos = plant.transform.position;
        bool isInFlyingState = plant.state == CharacterPlant.State.Flying;

        // && binds tighter than ||, so a flying plant always enters; otherwise the plant must be
        // under control and either have a touch or no tap target.
        if (IsControllingPlant() && (panState != null || !_followingTarget) || isInFlyingState)
        {
            Vector3 toTarget = Vector3.zero;
            Vector3 deltaPosition = Vector3.zero;
            Vector3 panCurrentPlansPosition = Vector3.zero;
            float deltaTime = 0;
            if (panState != null)
            {
                // With a touch, the target is the touch point plus its start offset, and the swipe
                // velocity is in inches per second with x mirrored. Without a touch, the order
                // position is used and the velocity stays zero.
                toTarget = panState.CurrentTransformedPosition + panState.StartOffset - plantPos;
                deltaTime = panState.Touch.DeltaTime;
                deltaPosition = panState.Touch.DeltaPosition / (deltaTime != 0 ? deltaTime : 1) / Screen.dpi;
                deltaPosition.x = deltaPosition.x * -1;
                panCurrentPlansPosition = panState.CurrentTransformedPosition - panState.StartOffset;
            }
            else
            {
                toTarget = _locomotionOrder.position - plantPos;
                panCurrentPlansPosition = _locomotionOrder.position;
            }

            float verticalDistance = toTarget.y;
            Vector3 normalizedDir = toTarget.normalized;

            // A tap jump needs the target more than 1.5 units up and pointing more up than
            // sideways; for example, offset (1, 2, 0) has a normalized y of 0.89 against an x of
            // 0.45.
            bool shouldByTap = verticalDistance > 1.5f && normalizedDir.y > Mathf.Abs(normalizedDir.x);

            // Being blocked by a ledge for more than 0.3 s on either axis forces a jump.
            bool lockedByLedgeX = plant.lockedByLedgeTime > 0.3f;
            bool lockedByLedgeZ = plant.lockedByLedgeTimeZ > 0.3f;
            bool lockedByLedge = lockedByLedgeX ? true : lockedByLedgeZ;
            bool jumpToGround = false;

            bool shouldByLedge = lockedByLedge;
            bool fromFlyingState = isInFlyingState && !plant.flyingState.startedInMidAir && Time.time - plant.flyingState.startedTime <= 0.2f;
            var shouldJump = shouldByTap || shouldByLedge || isInFlyingState;
            if (shouldJump)
            {
                plant.lockedByLedgeTime = 0f;
                plant.lockedByLedgeTimeZ = 0f;
                if (plant.state != CharacterPlant.State.Jumping)
                {
                    // A tap jump starts once shouldStartTime exceeds 0.1, while flying and ledge
                    // jumps start at once; none starts while jumpUsed is set.
                    if (jumpState.shouldStartTime > 0.1f || isInFlyingState || shouldByLedge)
                        jumpState.shouldStart = !jumpState.jumpUsed;

                    // Slow swipes under 4 inches per second, missing timing data, ledge jumps and
                    // jumps right after a ground take-off into flying are aimed at the target
                    // rather than thrown by the swipe.
                    float jumpMagnitute = 60;

                    //not a vertical jump obligated by ledge
                    if (deltaPosition.magnitude < 4 || deltaTime == 0 || shouldByLedge || fromFlyingState)
                    {
                        if (shouldByLedge)
                        {
                            Vector3 ledgeDistance = panCurrentPlansPosition - plantPos;

                            // vertical offset to jump over high obstacles in Lab
                            ledgeDistance.y = Mathf.Max(ledgeDistance.y, 4);

                            // The blocked axis is capped, at 1 in z or 2 in x, and the other axis
                            // gets at least a quarter of that cap, with signs kept. For example,
                            // an x block with offset x 5 and z 0.2 gives x 2 and z 0.5.
                            var distanceDir = Vector3Extensions.Sign(ledgeDistance);

                            if (lockedByLedgeZ)
                            {
                                ledgeDistance.z = distanceDir.z * Mathf.Min(1, distanceDir.z * ledgeDistance.z);
                                ledgeDistance.x = distanceDir.x * Mathf.Max(distanceDir.z * ledgeDistance.z  / 4, distanceDir.x * ledgeDistance.x);
                            }
                            else
                            {
                                ledgeDistance.x = distanceDir.x * Mathf.Min(2, distanceDir.x * ledgeDistance.x);
                                ledgeDistance.z = distanceDir.z * Mathf.Max(distanceDir.x * ledgeDistance.x / 4, distanceDir.z * ledgeDistance.z);
                            }

                            // Scaling the normalized ledge vector to 60 makes the force multiplier
                            // below exactly 1.
                            deltaPosition = ledgeDistance.normalized * jumpMagnitute;
                        }
                        else if (!plant.IsInAirState() || fromFlyingState)
                        {
                            // On the ground, or just after a take-off, the jump aims at the target
                            // with half the x reach and is marked as a ground hop.
                            deltaPosition = panCurrentPlansPosition - plantPos;
                            deltaPosition.x = deltaPosition.x * 0.5f;
                            jumpToGround = true;
                        }
                        else
                        {
                            // In the air without a ledge, the jump has no direction.
                            deltaPosition *= 0;
                        }
                    }

                    // Outside flying, jumps never aim downward.
                    if (!isInFlyingState)
                        deltaPosition.y = Mathf.Abs(deltaPosition.y);

                    bool dirIsZero = deltaPosition.sqrMagnitude == 0;
                    Vector3 dir = !dirIsZero ? deltaPosition.normalized : deltaPosition;
                    // The multiplier is the jump vector's length over 60; for example, a 30-unit
                    // offset gives 0.5, which picks a point in the plant's force ranges.
                    float multiplier = deltaPosition.magnitude / jumpMagnitute;
                    var multiplierWithCurve = Utils.Lerp(plant.jumpMinMaxHorizontalForce, multiplier);
                    dir.x = dir.x * multiplierWithCurve;
                    dir.y = dir.y * Utils.Lerp(plant.jumpMinMaxVerticalForce, multiplier);
                    dir.z = dir.z * multiplierWithCurve;

                    float normalizedWeight = plant.NormalizedWeight;
                    // Heavier plants jump weaker, down to 0.7 of the force at full weight, except
                    // on ledge jumps.
                    float powerMultiplier = Mathf.Lerp(1, 0.7f, normalizedWeight);

                    //remove z force
                    if (!shouldByLedge)
                    {
                        dir.z = 0;
                    }
                    else
                    {
                        powerMultiplier = 1;
                    }

                    jumpState.jumpForce = dir * powerMultiplier;
                    // The start velocity adds the jump vector to the plant's current velocity.
                    jumpState.jumpStartVelocity = (plant.velocity + dir) * powerMultiplier;

                    if (jumpToGround)
                    {
                        // do a big hop to ground
                        jumpState.jumpForce *= 0;

                        // Ground hops drop the force and boost the start velocity by weight.
                        // Weight 1 triples y and gives 1.5 times x, while weights of 0.5 or less
                        // give no boost because Lerp clamps.
                        powerMultiplier = (normalizedWeight - 0.5f) / (1 - 0.5f);
                        jumpState.jumpStartVelocity.y *= Mathf.Lerp(1, 3, powerMultiplier);
                        jumpState.jumpStartVelocity.x *= Mathf.Lerp(1, 1.5f, powerMultiplier);
                    }
                }
                // While a jump is wanted the flags stay as they are; they reset only when no jump
                // is wanted.
                return;
            }
        }
        jumpState.jumpUsed = false;
        jumpState.shouldStart = false;
        jumpState.shouldStartTime = 0;
    }

    public override void UpdateShouldStartFlying(CharacterPlant.FlyingState flyingState)
    {
        bool shouldFly = false;
        Vector3 plantPos = plant.transform.position;

        if (panState != null)
        {
            // A jump begun in mid-air, or an ongoing flight, keeps flying. Otherwise, over the
            // main floor, flying needs the finger above 40% of the screen height and the target
            // more than 0.2 above the plant; elsewhere it needs an upward swipe delta over 5.
            if (plant.state == CharacterPlant.State.Jumping && plant.jumpState.startedInMidAir)
            {
                shouldFly = true;
            }
            else if (plant.state != CharacterPlant.State.Flying)
            {
                Vector3 toTarget = panState.CurrentTransformedPosition + panState.StartOffset - plantPos;

                if (plant.OverMainFloor())
                {
                    shouldFly = panState.Touch.Position.y > Screen.height * 0.4f && toTarget.y > 0.2f;
                }
                else
                {
                    shouldFly = panState.Touch.DeltaPosition.y > 5f;
                }
            }
            else
            {
                shouldFly = true;
            }
        }
        else if (!_followingTarget && IsControllingPlant())
        {
            // Without a touch or a tap target, flying follows the order through the base-class
            // height check.
            shouldFly = ShouldFlyBasedOnOrder(plantPos);
        }

        UpdateFlyingState(flyingState, shouldFly, plantPos);
    }
}
