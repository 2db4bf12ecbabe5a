/*
 * Plays a scripted series of cutscene steps on a plant, then hands control to another locomotion.
 * SetCutscene stores the steps and advances to the first one. Each Tick works on the current step:
 * it waits out the step's delay, optionally looks at a target, and moves the order along the
 * step's spline over walkingTime. It can then wait to reach the spline end and trigger a reaction
 * before moving on. After the last step it swaps the plant's locomotion and raises OnComplete.
 */
using UnityEngine;
using PlaygroundSplines;

public class CutSceneLocomotion : CharacterLocomotionController
{
    public bool shouldCollide = true;
    CutsceneSubSet[] _actions;
    int _curActionIndex = 0;
    CharacterLocomotionController _nextLocomotion;
    float _curTimer = 0f;
    public bool canFly;

    public OnCompleteEvent OnComplete;

    public CutSceneLocomotion()
    {
    }
        
    public void SetCutscene(CharacterLocomotionController nextLocomotion, params CutsceneSubSet[] actions)
    {
        _actions = actions;
        _nextLocomotion = nextLocomotion;
        // Starts at -1 so that NextAction lands on step 0.
        _curActionIndex = -1;
        NextAction();
    }

    private void NextAction()
    {
        _curActionIndex++;
        _curTimer = 0;
        // Past the last step, the plant is switched to the next locomotion and OnComplete fires;
        // with an empty step array, this happens at once inside SetCutscene.
        if (_curActionIndex >= _actions.Length)
        {
            plant.SetLocomotion(_nextLocomotion);

            if (OnComplete != null)
                OnComplete();
            return;
        }
    }

    protected override void Tick()
    {
        CutsceneSubSet curAction = _actions[_curActionIndex];

        if (curAction.delay > 0f)
        {
            _locomotionOrder.position = plant.transform.position;
            _locomotionOrder.localMovementDirection = Vector3.forward;
            // The delay is counted down on the step object itself, which is a class instance, so a
            // reused step has no delay left the next time it runs.
            curAction.delay -= Time.deltaTime;
            return;
        }

        if (curAction.lookAt)
        {
            plant.characterReactor.LookAtThenReact(
                    curAction.lookAt.position + curAction.lookAtOffset
                    , ReactionEnum.None
                    , 0f
                    , 200f
                    , curAction.lookAtWeight
                    , autoStopAfterXSeconds: -1f);
        }

        if (_curTimer < curAction.walkingTime && curAction.spline)
        {
            _curTimer += Time.deltaTime;
            // For example, 1.5 s into a 3 s walk gives progress 0.5, which the curve or SmoothStep
            // maps to a spline position.
            float plantProgress = Mathf.Clamp01(_curTimer / curAction.walkingTime);
            float splineProgress = 0;

            if (curAction.timeToSplineCurve != null)
                splineProgress = curAction.timeToSplineCurve.Evaluate(plantProgress);
            else
                splineProgress = Mathf.SmoothStep(0, 1, plantProgress);

            if (curAction.splineToScaleCurve != null)
                plant.transform.localScale = curAction.splineToScaleCurve.Evaluate(splineProgress) * Vector3.one;

            // Sampling stops just short of the spline end, here and in the end check.
            Vector3 pointOnSpline = curAction.spline.GetPoint(splineProgress * 0.999f);
            _locomotionOrder.position = pointOnSpline;
            _locomotionOrder.localMovementDirection = Vector3.forward;
        }
        else
        {
            // With reachEndBeforeNext set, the step waits until the plant is within about 0.32
            // units of the spline end on the x-z plane, that is, a squared distance under 0.1.
            // This check needs a spline.
            if (curAction.reachEndBeforeNext && !HasReachedEnd(curAction.spline.GetPoint(0.999f), plant.transform.position))
                return;
            if (curAction.reaction != ReactionEnum.None)
                plant.characterReactor.React(curAction.reaction, initialDelay: 0f, autoStopAfterXSeconds: curAction.reactionTime);
            NextAction();
        }
    }

    bool IsHeightAboveGround(Vector3 position, float height)
    {
        FloorInfo floorInfo = CollisionManager.Instance.GetFloorInfoBelowPosition(position, null, default(Vector3));

        float distAboveGround = position.y - floorInfo.point.y;
        return distAboveGround > height;
    }

    public override void UpdateShouldStartFlying(CharacterPlant.FlyingState flyingState)
    {
        if (canFly)
        {
            Vector3 plantPos = plant.transform.position;
            // Flying is also wanted when the plant is more than 0.5 above the floor found below
            // it.
            bool shouldFly = ShouldFlyBasedOnOrder(plantPos) || IsHeightAboveGround(plantPos, 0.5f);
            UpdateFlyingState(flyingState, shouldFly, plantPos);
        }
    }

    bool HasReachedEnd(Vector3 splineEndPosition, Vector3 plantPosition)
    {
        Vector2 splineEnd = new Vector2(splineEndPosition.x, splineEndPosition.z);
        Vector2 plantPos = new Vector2(plantPosition.x, plantPosition.z);
        return (splineEnd - plantPos).sqrMagnitude < 0.1;
    }

    protected override void Setup()
    {
    }

    protected override void Destroy()
    {}

    public override bool IsControllingPlant()
    {
        return true;
    }

    public override bool IgnoreCollisions()
    {
        return !shouldCollide;
    }

    public class CutsceneSubSet
    {
        public float delay;
        public float walkingTime;
        public PlaygroundSpline spline;
        public AnimationCurve timeToSplineCurve;
        public AnimationCurve splineToScaleCurve;
        public bool reachEndBeforeNext = false;
        public Transform lookAt = null;
        public float lookAtWeight = 0f;
        public Vector3 lookAtOffset = Vector3.zero;
        public ReactionEnum reaction = ReactionEnum.None;
        public float reactionTime = 0f;
    }

    public delegate void OnCompleteEvent();
}
