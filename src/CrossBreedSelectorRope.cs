/*
 * Runs a verlet rope through every selector bag and slides the whole row of bags sideways. Init
 * builds one point per bag and an edge between each pair of neighbors, and parks the row 30 units
 * left for an intro slide. LateSetup pins the inner points in a spread pose until the intro delay
 * has passed. Each LateTick plays the intro, tilts the bags, steps the points and edges, moves the
 * row toward a drag target or lets it coast, and sets the pull sound from the row's speed. Touches
 * grab the nearest inner bag, pull a seed out of it, or switch to dragging the rope when the
 * finger slides sideways. LoopLeft and LoopRight move an inner bag from one end of the row to the
 * other.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossBreedSelectorRope : UpdateManagedBehaviour, ILateSetuppable, ILateTickable
{
    private CrossBreedSelector _selector;

    /// <summary>
    /// Kept in the same order as _verletPoints, since index i in one is paired with index i in the
    /// other. The first and last entries are end points that are never grabbed or looped.
    /// </summary>
    private List<CrossBreedSelectorBox> _points;
    public AnimationCurve onTouchCurve;

    public AnimationCurve horizontalDragMoveDampenCurve;
    public AnimationCurve verticalDragMoveDampenCurve;
    public AnimationCurve dragRopeStartAccelerationCurve;

    public AnimationCurve introductionCurve;

    public List<SeedVerletPoint> _verletPoints;
    private SeedVerletEdge[] _verletEdges;

    public float mass = 1;
    public float friction = 0.8f;
    public float stiffness = 1;
    public float elasticity = 1;

    public float releaseToTarget = 2;
    public float releaseDamp = 0.2f;

    /// <summary>
    /// Index of the point released last, which may still be returning to its rest position; -1
    /// until any release.
    /// </summary>
    private int goingToIdlePoint = -1;

    private Vector3 _touchOffset;
    private Vector3 _initialTouchPos;
    private float _touchStartTime;
    private CrossBreedSelectorBox _pressedSeedBag;
    private SeedVerletPoint _pressedPoint;
    private int _pressedIndex;

    public float offset;

    /// <summary>
    /// World position the row moves toward. The row counts as stationary when its x is within 0.01
    /// of this.
    /// </summary>
    private Vector3 _dragRopeTarget;
    /// <summary>
    /// While dragging, this is the row's measured speed. After release it is the coasting speed,
    /// which decays over time.
    /// </summary>
    private Vector3 _dragRopeSpeed;
    /// <summary>
    /// Last coasting speed, kept so that a quick fling in the same direction can pick it up again.
    /// </summary>
    private Vector3 _dragRopeReleaseSpeed;
    public float dragRopeSpeed = 20;
    public float releaseRopDeceleration = 0.5f;

    private Vector3 _dragRopeIntroPos;
    private Vector3 _dragRopeStartPos;
    private Vector3 _dragRopeTouchStartPos;
    private float _dragRopeStartTime;

    /// <summary>
    /// True until the intro delay first passes, at which point the inner points are unpinned once.
    /// </summary>
    private bool _doingIntroDelay = true;

    /// <summary>
    /// Start time of the intro. It is set to -20 when the intro ends, which stops the intro branch
    /// from ever running again.
    /// </summary>
    private float _introTime;
    private float _introX;

    private bool _draggingRope;

    /// <summary>
    /// Handle passed back into PlayLoop on each call, so the pull sound continues on the same
    /// source.
    /// </summary>
    private SASource _loopSource;
    private float _audioSpeedRef;

    public void Init(CrossBreedSelector selector)
    {
        _selector = selector;
        _points = new List<CrossBreedSelectorBox>(_selector.GetComponentsInChildren<CrossBreedSelectorBox>());

        _verletPoints = new List<SeedVerletPoint>(_points.Count);
        for (int i = 0; i < _points.Count; i++)
        {
            SeedVerletPoint seedPoint = new SeedVerletPoint();
            seedPoint.trans = _points[i].transform;
            seedPoint.pos = seedPoint.trans.localPosition;

            seedPoint.oldPos = seedPoint.pos;
            seedPoint.origPos = seedPoint.pos;

            // Masses fall between 4 and 5.
            seedPoint.mass = Random.Range(8f, 10f) / 2;

            seedPoint.pinned = _points[i].pinned;
            _verletPoints.Add(seedPoint);
        }

        // One edge per pair of neighbors, so there is one fewer edge than points; edge i joins
        // points i and i + 1.
        _verletEdges = new SeedVerletEdge[_verletPoints.Count - 1];

        for (int i = 0; i < _verletEdges.Length; i++)
        {
            _verletEdges[i] = new SeedVerletEdge();
            _verletEdges[i].v1Index = i;
            _verletEdges[i].v2Index = i + 1;
            _verletEdges[i].verletPoints = _verletPoints;

            // Rest length of the edge, taken from the starting layout.
            _verletEdges[i].origDistance = Vector3.Distance(_verletEdges[i].v1.pos, _verletEdges[i].v2.pos);
        }

        _introX = _selector.selectorBoxParent.position.x;
        _dragRopeTarget = _selector.selectorBoxParent.position;
        // The intro slides the row from 30 units left of its placed position back to that
        // position.
        _dragRopeIntroPos = _dragRopeTarget + Vector3.left * 30f;
        _selector.selectorBoxParent.position = _dragRopeIntroPos;
        _introTime = Time.time;
    }

    /// <summary>
    /// Holds the inner points in a spread pose until the intro delay ends. Each point is 0.25
    /// further left than the last, and z alternates between 0.5 and -0.5. Point 1 sits 1 below the
    /// first point, and the others sit higher the farther they are from the middle. With 6 points
    /// the middle is 3, so point 2 gets |2 - 3| / 3 × 5.2 ≈ 1.73 and point 3 gets 0.
    /// </summary>
    public void LateSetup()
    {
        float middlePointsCount = _verletPoints.Count / 2f;

        for (int i = 1; i < _verletPoints.Count - 1; i++)
        {
            _verletPoints[i].pinned = true;

            float distanceToMiddle = Mathf.Abs(i - middlePointsCount) / middlePointsCount;
            _verletPoints[i].trans.position = _verletPoints[0].trans.position + new Vector3(-i * 0.25f, (i <= 1) ? -1f : distanceToMiddle * 5.2f, i % 2 != 0 ? 0.5f : -0.5f);
        }
    }

    /// <summary>
    /// Converts a bag's velocity into a tilt. The y component is flipped. Forward z gains 0.5 to 1
    /// as speed nears the scale, while x and y shrink more the slower the bag is, so a bag at rest
    /// faces straight forward. Example, not dragging: velocity (25, 0, 0) gives z 0.75 and x 0.15,
    /// so the bag looks along (0.15, 0, 0.75). While the rope is dragged the scale is 100, so the
    /// same speed tilts it less.
    /// </summary>
    public Quaternion VelocityToRotation(Vector3 velocity)
    {
        Vector3 vNoY = velocity;
        vNoY.y *= -1;
        Vector3 v = vNoY.normalized;

        float scale = _draggingRope ? 100f : 50f;

        v.z += Mathf.Lerp(0.5f, 1f, vNoY.magnitude / scale);
        v.x *= Mathf.Lerp(0f, 0.3f, Mathf.Abs(vNoY.x) / scale);
        v.y *= Mathf.Lerp(0f, 0.7f, Mathf.Abs(vNoY.y) / scale);

        return Quaternion.LookRotation(v);
    }

    public void LateTick()
    {
        bool doingIntro = false;
        bool doingIntroDelay = false;

        float introTimeDif = Time.time - _introTime;

        // The intro has two stages: points stay pinned until introDelay passes, then the row
        // slides in. The intro ends once the row's x is within 0.01 of its rest x.
        if (_introTime >= 0)
        {
            doingIntro = true;

            if (introTimeDif > _selector.introDelay)
            {
                if (_doingIntroDelay)
                {
                    _doingIntroDelay = false;
                    for (int i = 1; i < _verletPoints.Count - 1; i++)
                    {
                        _verletPoints[i].pinned = false;
                    }
                }

                float dif = Mathf.Abs(_selector.selectorBoxParent.position.x - _introX);

                if (dif < 0.01f)
                {
                    _introTime = -20f;  // no going back
                    _selector.OnIntroEnd();
                    // Setting the target to the current position leaves the row stationary when
                    // the intro ends.
                    _dragRopeTarget = _selector.selectorBoxParent.position;
                }
            }
            else
            {
                doingIntroDelay = true;
            }
        }

        if (!doingIntroDelay)
            RotationUpdate();

        // All points are stepped first, then the edges pull them back toward their rest lengths,
        // going from the last edge to the first.
        for (int i = 0; i < _verletPoints.Count; i++)
        {
            SeedVerletPoint point = _verletPoints[i];
            point.Update(releaseToTarget, releaseDamp);
        }

        for (int i = _verletEdges.Length - 1; i >= 0; i--)
        {
            _verletEdges[i].Update(stiffness, friction, elasticity);
        }

        Vector3 prevPos = _selector.selectorBoxParent.position;

        float dX = (_dragRopeTarget - prevPos).x;

        // The row moves during the intro, while it is still moving, or while it is more than 0.01
        // from the target on x.
        if (!IsStationary() || doingIntro || Mathf.Abs(dX) > 0.01f)
        {
            if (doingIntro)
            {
                float animTime = introTimeDif - _selector.introDelay;
                // LerpUnclamped lets the intro curve overshoot the target and settle back.
                _selector.selectorBoxParent.position = Vector3.LerpUnclamped(_dragRopeIntroPos, _dragRopeTarget, introductionCurve.Evaluate(animTime));
            }
            else
            {
                Vector3 selectorPos;
                if (_draggingRope)
                {
                    // While dragging, the row covers dragRopeSpeed × deltaTime of the remaining
                    // gap each frame (about 0.32 at 60 fps). The speed measured here becomes the
                    // coasting speed on release.
                    selectorPos = Vector3.Lerp(prevPos, _dragRopeTarget, dragRopeSpeed * Time.deltaTime);
                    _dragRopeSpeed = (selectorPos - prevPos) / Time.deltaTime;
                }
                else
                {
                    // When not dragging, the row coasts at its last speed, which drops by
                    // releaseRopDeceleration per second. Below 0.1 units per second (a squared
                    // speed of 0.01) the target snaps to the row's position, which makes
                    // IsStationary true.
                    selectorPos = prevPos + _dragRopeSpeed * Time.deltaTime;
                    _dragRopeSpeed = Vector3.MoveTowards(_dragRopeSpeed, Vector3.zero, releaseRopDeceleration * Time.deltaTime);
                    _dragRopeReleaseSpeed = _dragRopeSpeed;

                    if (_dragRopeSpeed.sqrMagnitude < 0.01f)
                    {
                        _dragRopeTarget = selectorPos;
                    }
                }

                _selector.selectorBoxParent.position = selectorPos;
            }
        }

        // Smoothed horizontal speed of the row. p runs from 0 at rest to 1 at 50 units per second,
        // and 0.7 + 0.6p runs from 0.7 to 1.3.
        _audioSpeedRef = Mathf.Lerp(_audioSpeedRef, Mathf.Abs(prevPos.x - _selector.selectorBoxParent.position.x) / Time.smoothDeltaTime, Time.deltaTime * 10);
        if (_audioSpeedRef > 0.01)
        {
            float p = Mathf.InverseLerp(0, 50f, _audioSpeedRef);
            _loopSource = AudioManager.PlayLoop(AudioHub.crossBreed.breedPullBag, _loopSource, 0, p, 0.7f + p * 0.6f);
        }
    }

    /// <summary>
    /// Moves the last inner point and its bag to index 1 and places it at localPos; the return
    /// value is its old rest position. With 6 points, the bag at index 4 moves to index 1. The end
    /// points stay at the ends, and UpdateEdgeDistance reattaches them.
    /// </summary>
    public Vector3 LoopLeft(Vector3 localPos)
    {
        SeedVerletPoint point = _verletPoints[_verletPoints.Count - 2];
        _verletPoints.RemoveAt(_verletPoints.Count - 2);
        _verletPoints.Insert(1, point);

        CrossBreedSelectorBox box = _points[_points.Count - 2];
        _points.RemoveAt(_points.Count - 2);
        _points.Insert(1, box);

        Vector3 oldPos = point.origPos;

        point.MoveTo(localPos);

        UpdateEdgeDistance();

        box.Loop();

        return oldPos;
    }

    /// <summary>
    /// The mirror of LoopLeft: the first inner point and its bag move to the last inner slot.
    /// </summary>
    public Vector3 LoopRight(Vector3 localPos)
    {
        SeedVerletPoint point = _verletPoints[1];
        _verletPoints.RemoveAt(1);
        _verletPoints.Insert(_verletPoints.Count - 1, point);

        CrossBreedSelectorBox box = _points[1];
        _points.RemoveAt(1);
        _points.Insert(_points.Count - 1, box);

        Vector3 oldPos = point.origPos;

        point.MoveTo(localPos);

        box.Loop();

        UpdateEdgeDistance();

        return oldPos;
    }

    /// <summary>
    /// Puts the first end point one rest edge length to the right of point 1, and the last end
    /// point one length to the left of the second-to-last point. pos, oldPos and origPos are all
    /// reset together so the verlet step sees no jump and no velocity.
    /// </summary>
    private void UpdateEdgeDistance()
    {
        Vector3 p2 = _verletPoints[1].origPos;
        p2.x += _verletEdges[0].origDistance;
        _verletPoints[0].trans.localPosition = p2;
        _verletPoints[0].origPos = p2;
        _verletPoints[0].oldPos = p2;
        _verletPoints[0].pos = p2;

        p2 = _verletPoints[_verletPoints.Count - 2].origPos;
        p2.x -= _verletEdges[_verletPoints.Count - 2].origDistance;
        _verletPoints[_verletPoints.Count - 1].trans.localPosition = p2;
        _verletPoints[_verletPoints.Count - 1].origPos = p2;
        _verletPoints[_verletPoints.Count - 1].oldPos = p2;
        _verletPoints[_verletPoints.Count - 1].pos = p2;
    }

    /// <summary>
    /// Only unpinned points are turned. Inner points get a turn of half the angle between their two
    /// edges, blended halfway toward no turn. The result is made local to the parent, the velocity
    /// tilt is added, and the rotation eases in at 10 per second.
    /// </summary>
    private void RotationUpdate()
    {
        for (int i = 0; i < _points.Count; i++)
        {
            SeedVerletPoint point = _verletPoints[i];

            if (!point.pinned)
            {
                Quaternion rotation = Quaternion.identity;

                if (i > 0 && i < _points.Count - 1)
                {
                    SeedVerletEdge prevEdge = _verletEdges[i - 1];
                    Vector3 prevDir = prevEdge.v1.pos - prevEdge.v2.pos;

                    SeedVerletEdge edge = _verletEdges[i];
                    Vector3 dir = edge.v2.pos - edge.v1.pos;

                    float angle = Vector3.Angle(prevDir, dir);


                    Vector3 middle = Quaternion.AngleAxis(angle * 0.5f, Vector3.forward) * prevDir;

                    rotation = Quaternion.Lerp(Quaternion.identity, Quaternion.LookRotation(Vector3.forward, middle), 0.5f);
                }

                rotation = Quaternion.Inverse(point.trans.parent.rotation) * rotation;
                rotation *= VelocityToRotation(_points[i].velocity);
                point.trans.localRotation = Quaternion.Slerp(point.trans.localRotation, rotation, Time.deltaTime * 10f);
            }
        }
    }

    public bool IsStationary()
    {
        return Mathf.Abs((_dragRopeTarget - _selector.selectorBoxParent.position).x) < 0.01f;
    }

    /// <summary>
    /// Picks the inner bag nearest the touch, with no distance limit, so any touch grabs a bag when
    /// there is one. Resetting the target to the row's current position stops any coasting on this
    /// frame.
    /// </summary>
    public void OnTouchStart(PanState panState)
    {
        STTouch touch = panState.Touch;
        _touchStartTime = Time.time;
        Vector3 point = TouchToPosition(touch);
        _initialTouchPos = point;
        float closestDis = float.PositiveInfinity;
        _pressedSeedBag = null;
        _pressedIndex = -1;
        _pressedPoint = null;

        for (int i = 1; i < _points.Count - 1; i++)
        {
            CrossBreedSelectorBox crossbreedPoint = _points[i];
            float dis = Vector3.Distance(point, crossbreedPoint.transform.position);
            if (dis < closestDis)
            {
                closestDis = dis;
                _pressedSeedBag = crossbreedPoint;
                _pressedIndex = i;
                _pressedPoint = _verletPoints[_pressedIndex];
            }
        }

        // A point still returning to rest is cut short, unless it is the one grabbed again.
        if (goingToIdlePoint != -1 && _pressedIndex != goingToIdlePoint)
        {
            _verletPoints[goingToIdlePoint].StopGoingToIdle();
        }

        if (_pressedSeedBag != null)
        {
            _touchOffset = _pressedSeedBag.transform.position - point;
            _verletPoints[_pressedIndex].pinned = true;
            _pressedSeedBag.OnTouchStart(panState);
        }

        _dragRopeStartPos = _selector.selectorBoxParent.position;
        _dragRopeTarget = _dragRopeStartPos;
    }

    /// <summary>
    /// The finger's offset from the touch start goes through the dampen curves, and onTouchCurve
    /// adds lift over time. The bag then moves 40 × deltaTime of the way toward the finger and
    /// leans toward it, with the lean's up component at least 0.7 and its sideways component
    /// limited to ±0.15.
    /// </summary>
    public void OnTouchUpdate(PanState panState)
    {
        STTouch touch = panState.Touch;
        if (_pressedSeedBag != null)
        {
            _pressedSeedBag.OnTouchUpdate(panState);

            Vector3 point = TouchToPosition(touch);
            Vector3 origPoint = point;

            Vector3 delta = point - _initialTouchPos;
            float sgn = Mathf.Sign(delta.x);
            delta.x = sgn * horizontalDragMoveDampenCurve.Evaluate(sgn * delta.x);
            sgn = Mathf.Sign(delta.y);
            delta.y = verticalDragMoveDampenCurve.Evaluate(delta.y);

            point = _initialTouchPos + delta;
            point.y += onTouchCurve.Evaluate(Time.time - _touchStartTime);

            Vector3 pos = _pressedPoint.trans.position;
            Vector3 targPosition = Vector3.Lerp(pos, point + _touchOffset, Time.deltaTime * 40f);

            Vector3 dir = (pos - origPoint).normalized;
            if (dir.y < 0.7f)
                dir.y = 0.7f;
            dir.x = Mathf.Clamp(dir.x, -0.15f, 0.15f);

            Quaternion targRotation = Quaternion.LookRotation(Vector3.forward, dir);
            _pressedSeedBag.transform.rotation = Quaternion.Slerp(_pressedSeedBag.transform.rotation, targRotation, Time.deltaTime * 15f);
            _pressedPoint.trans.localPosition = _pressedPoint.trans.parent.InverseTransformPoint(targPosition);

            // A sideways pull of more than 0.7 (after dampening), or a horizontal slide, turns the
            // touch into a rope drag, but only with more than 5 points. OnTouchEnd(null) lets go
            // of the bag while leaving _draggingRope set.
            bool pulledBag = Mathf.Abs(point.x - _initialTouchPos.x) > 0.7f;
            if (pulledBag || touch.HorizontallySlided)
            {
                if (_points.Count > 5)
                {
                    _draggingRope = true;
                    _dragRopeTouchStartPos = origPoint;
                    _dragRopeStartTime = Time.time;
                    OnTouchEnd(null);
                    return;
                }
            }

            if (Time.time - _touchStartTime > 0.1f)
            {
                // Dragging down 0.75 gives a weight of 1, and sideways distance adds to it. Down
                // 0.6 with 0.2 sideways gives 0.8 + 0.2 = 1.0, which does not yet release. Above 1
                // the touch ends as a pull-down.
                float weight = (point.y - _initialTouchPos.y) / -0.75f + Mathf.Abs(point.x - _initialTouchPos.x);
                _pressedSeedBag.SeedAppear(weight);

                if (weight > 1) // Release tapping
                    OnTouchEnd(panState, true);
            }
        }
        else if (_draggingRope)
        {
            Vector3 point = TouchToPosition(panState.Touch);
            // Over 0.3 seconds the reference x moves from where the rope drag began to where the
            // touch began, so the row does not jump when the drag starts. The target then eases
            // toward the finger at a rate of 30 per second.
            float progress = Mathf.SmoothStep(0, 1, (Time.time - _dragRopeStartTime) / 0.3f);
            float initPos = Mathf.Lerp(_dragRopeTouchStartPos.x, _initialTouchPos.x, progress);
            Vector3 travelDist = Vector3.right * (point.x - initPos);
            _dragRopeTarget = Vector3.Lerp(_dragRopeTarget, _dragRopeStartPos + travelDist, Time.deltaTime * 30f);
        }
    }

    public void OnTouchEnd(PanState panState, bool pulledBag = false)
    {
        if (_pressedSeedBag)
        {
            _pressedPoint.pinned = false;

            goingToIdlePoint = _pressedIndex;

            // A touch that slid only vertically counts as a pull-down.
            if (!pulledBag && panState != null && panState.Touch.VerticallySlided && !panState.Touch.HorizontallySlided)
                pulledBag = true;

            _pressedSeedBag.OnTouchEnd(panState, pullDownBag: pulledBag);
            _pressedIndex = -1;
            _pressedSeedBag = null;
            _pressedPoint = null;
        }

        // A null panState, as passed when switching to a rope drag, only lets go of the bag and
        // leaves the drag running.
        if (panState != null)
        {
            if (_draggingRope && panState.Touch.HorizontallyPanned)
            {
                Vector3 delta = panState.GetSpeed();

                if (Mathf.Abs(delta.x) > 25)
                {
                    AudioManager.PlayEffect(AudioHub.crossBreed.breedPullBagHard, panState.CurrentTransformedPosition);
                }

                // A quick flick in the same direction as the earlier coast, while the row is now
                // slower, brings back the earlier speed so repeated flicks add up. Then a tenth of
                // the finger's speed is added.
                if (panState.Touch.IsInTapTime && Mathf.Sign(delta.x) == Mathf.Sign(_dragRopeReleaseSpeed.x) && Mathf.Abs(_dragRopeSpeed.x) < Mathf.Abs(_dragRopeReleaseSpeed.x))
                {
                    _dragRopeSpeed = _dragRopeReleaseSpeed;
                }

                _dragRopeSpeed.x += delta.x * 0.1f;
            }

            _draggingRope = false;
        }
    }

    private Vector3 TouchToPosition(STTouch touch)
    {
        return SimplyTouch.PositionAtZPerspective(touch.Position, cam: null);
    }

    protected override void Destroy() {}
}
