/*
 * Animates a segmented body made of joints. The joints are sorted left to right once. On each tick
 * the body's height eases through a contract and expand cycle, while the joints are squeezed
 * sideways around an anchor joint and lifted along a curve. Tick decides whether the root
 * transform is moved (walking, idle) or only the joints are posed (flying, jumping). Curves from
 * the character's animation blueprint set the target height from speed, the vertical profile along
 * the body, the joint scale and the eye scale. OnFlyStart queues a contraction, which starts the
 * next time the height settles.
 */
using System;
using UnityEngine;

public class CharacterMoss : CharacterLegs
{
    public enum ContractionState
    {
        None,
        Contracting,
        Expanding
    }

    /// <summary>
    /// curveValue is the joint's normalised position from left (0) to right (1);
    /// originalLocalPosition is its rest pose; SetupJoints captures both.
    /// </summary>
    [Serializable]
    public class Joint
    {
        public Transform transform;

        [NonSerialized]
        public float curveValue;

        [NonSerialized]
        public Vector3 originalLocalPosition;

        public Joint()
        {
        }
    }

    public Transform[] eyes;

    public CharacterMoss.Joint[] joints;

    /// <summary>
    /// The leftmost, rightmost and centre joints after sorting, used as anchors and as the
    /// reference for curve offsets.
    /// </summary>
    private CharacterMoss.Joint LeftJoint;

    private CharacterMoss.Joint RightJoint;

    private CharacterMoss.Joint MiddleJoint;

    /// <summary>
    /// _restY is the middle joint's rest height, the baseline each joint is lifted from; _length is
    /// the rest span from the leftmost to the rightmost joint.
    /// </summary>
    private float _restY;

    private float _length;

    private float _originalWidth;

    /// <summary>
    /// _targetHeight is where the arch is heading; _currentHeight eases toward it and drives joint
    /// lift, squeeze and eye scale.
    /// </summary>
    private float _targetHeight;

    private float _currentHeight;

    private CharacterMoss.ContractionState _contractionState;

    [NonSerialized]
    public Vector3 target;

    private bool _pendingToContract;

    public CharacterMoss()
    {
    }

    public override void Setup()
    {
        // The joints must be sorted before Tick, which reads the anchor joints and the rest
        // values.
        this.target = base.transform.position;
        this.SetupJoints();
    }

    /// <summary>
    /// Treats a horizontal speed under 0.01 as stopped, which pins the body around its middle
    /// joint.
    /// </summary>
    private bool HasReachedTarget()
    {
        return Mathf.Abs(base.character.velocity.x) < 0.01f;
    }

    public override void Tick()
    {
        // States other than these four leave the pose untouched.
        switch (base.character.state)
        {
            case CharacterPlant.State.Walking:
            case CharacterPlant.State.Idle:
                {
                    this.UpdateMovement(true);
                    break;
                }
            case CharacterPlant.State.Flying:
            case CharacterPlant.State.Jumping:
                {
                    this.UpdateMovement(false);
                    break;
                }
        }
    }

    public override bool WantsToUpdatePosition()
    {
        CharacterPlant.State state = base.character.state;
        // Only the grounded states let this component move the root.
        return (state == CharacterPlant.State.Walking ? true : state == CharacterPlant.State.Idle);
    }

    public override void OnFlyStart()
    {
        // UpdateMovement consumes this flag the next time the height settles on its target.
        this._pendingToContract = true;
    }

    private void UpdateMovement(bool updatePos = true)
    {
        CharacterAnimationCurvesBlueprint characterAnimationCurvesBlueprint = base.character.animationCurveBlueprint;
        // Speed as a fraction of max speed sets how fast the height eases.
        float contractionSpeed = characterAnimationCurvesBlueprint.contractionSpeedFromSpeedCurve.Evaluate(base.character.speed / base.character.maxSpeed);
        if (base.character.state == CharacterPlant.State.Flying)
        {
            float flyingSpeedFactor = base.character.speed / base.character.flyingMaxSpeed;
            // In flight the easing speeds up by 1x to 10x with flying speed, and the target height
            // follows the curve sampled between 0.1 and 0.5 of that factor.
            contractionSpeed *= Mathf.Lerp(1f, 10f, flyingSpeedFactor);
            float speedFactor = Mathf.Lerp(0.1f, 0.5f, flyingSpeedFactor);
            float flyingHeight = characterAnimationCurvesBlueprint.heightFromSpeedCurve.Evaluate(speedFactor);
            float timeSinceFlyStart = Time.time - base.character.flyingState.startedTime;
            // Ramps from 0 to 50 over the first second of flight, because Lerp clamps its factor;
            // 0.5 s in gives 25, so the target height starts out unchanged at take-off.
            float heightLerpSpeed = Mathf.Lerp(0f, 50f, timeSinceFlyStart / 1f);
            this._targetHeight = Mathf.Lerp(this._targetHeight, flyingHeight, heightLerpSpeed * Time.deltaTime);
        }
        this._currentHeight = Mathf.Lerp(this._currentHeight, this._targetHeight, Time.deltaTime * contractionSpeed);
        // Once the height settles, a finished contraction turns into an expansion unless flying. A
        // finished expansion starts a new contraction while walking or when one is queued.
        // Otherwise the cycle idles and this tick leaves the pose as it is.
        if (Mathf.Abs(this._currentHeight - this._targetHeight) < 0.001f)
        {
            if (this._contractionState == CharacterMoss.ContractionState.Contracting)
            {
                if (base.character.state != CharacterPlant.State.Flying)
                {
                    this.Expand();
                }
            }
            else if (base.character.state == CharacterPlant.State.Walking || this._pendingToContract)
            {
                if (this._pendingToContract)
                {
                    this._pendingToContract = false;
                }
                this.Contract();
            }
            else
            {
                this._contractionState = CharacterMoss.ContractionState.None;
                return;
            }
        }
        else if (this._contractionState == CharacterMoss.ContractionState.None)
        {
            // The height is still moving while the cycle is idle, so a contraction starts and
            // picks a target.
            this.Contract();
        }
        // Contracting with x velocity at or below 0, or expanding with x velocity above 0, anchors
        // on the left joint; every other case uses the right joint. For example, contracting at x
        // velocity 2 anchors on the right.
        bool useLeftJoint = (this._contractionState == CharacterMoss.ContractionState.Contracting ? base.character.velocity.x <= 0f : base.character.velocity.x > 0f);
        CharacterMoss.Joint anchorJoint = (!useLeftJoint ? this.RightJoint : this.LeftJoint);
        // A stopped body anchors on its middle joint instead.
        if (this.HasReachedTarget())
        {
            anchorJoint = this.MiddleJoint;
        }
        Vector3 anchorPosition = anchorJoint.transform.localPosition;
        Vector3 anchorOriginalPosition = anchorJoint.originalLocalPosition;
        // The arch shortens the span: at length 2 and height 0.6 the width is 1.6 and widthRatio
        // is 0.8.
        float width = this.WidthFromLengthAndHeight(this._length, this._currentHeight);
        float widthRatio = width / this._length;
        Vector3 forwardMove = Vector3.forward * (base.character.velocity.z * Time.deltaTime);
        // This offset is subtracted from every joint's layout below and added to the root's x and
        // z, which re-centres the squeezed joints on the root.
        Vector3 offset = anchorPosition + (this.MiddleJoint.originalLocalPosition - anchorOriginalPosition) * widthRatio + forwardMove;
        Vector3 curveMove = (this.MiddleJoint.curveValue - anchorJoint.curveValue) * forwardMove;
        for (int i = 0; i < this.joints.Length; i++)
        {
            Vector3 jointPosition = this.joints[i].transform.localPosition;
            // Each joint's lift comes from the contracted curve at its 0..1 position, scaled by
            // the current height.
            float jointHeight = characterAnimationCurvesBlueprint.contractedCurve.Evaluate(this.joints[i].curveValue) * this._currentHeight;
            jointPosition.y = this._restY + jointHeight;
            Vector3 jointMove = forwardMove + (curveMove * (this.MiddleJoint.curveValue - anchorJoint.curveValue)) * Time.deltaTime;
            // Joints keep their rest spacing from the anchor scaled by widthRatio, so at ratio 0.8
            // a joint 1 unit from the anchor at rest sits 0.8 away.
            Vector3 targetPosition = anchorPosition + (this.joints[i].originalLocalPosition - anchorOriginalPosition) * widthRatio - offset + jointMove;
            jointPosition.x = targetPosition.x;
            jointPosition.z = targetPosition.z;
            this.joints[i].transform.localPosition = jointPosition;
            // Joint scale comes from heightScaleCurve at the joint's lift divided by 0.7.
            this.joints[i].transform.localScale = Vector3.one * characterAnimationCurvesBlueprint.heightScaleCurve.Evaluate(jointHeight / 0.7f);
        }
        Vector3 position = base.transform.position;
        position.x = position.x + offset.x;
        position.z = position.z + offset.z;
        // While flying or jumping the root stays put and only the joints are posed.
        if (updatePos)
        {
            base.transform.position = position;
        }
        // Each inner joint turns along the line from its right neighbour to its left one; 57.29578
        // is 180/π, which converts the angle to degrees before the 180 flip.
        for (int j = 1; j < this.joints.Length - 1; j++)
        {
            Vector2 direction = Vector3Extensions.XY(this.joints[j - 1].transform.localPosition) - Vector3Extensions.XY(this.joints[j + 1].transform.localPosition);
            this.joints[j].transform.localRotation = Quaternion.Euler(0f, 0f, 57.29578f * Vec2.Angle(direction) + 180f);
        }
        for (int k = 0; k < this.eyes.Length; k++)
        {
            // Eye scale follows the current height divided by 0.7.
            float eyeScale = characterAnimationCurvesBlueprint.contractionEyeScale.Evaluate(this._currentHeight / 0.7f);
            this.eyes[k].localScale = Vector3.one * eyeScale;
        }
    }

    private void Expand()
    {
        // Expanding flattens the body back to zero height.
        this._targetHeight = 0f;
        this._contractionState = CharacterMoss.ContractionState.Expanding;
    }

    private void Contract()
    {
        // The target height comes from speed as a fraction of max speed.
        this._targetHeight = base.character.animationCurveBlueprint.heightFromSpeedCurve.Evaluate(base.character.speed / base.character.maxSpeed);
        this._contractionState = CharacterMoss.ContractionState.Contracting;
    }

    private int JointXComparer(CharacterMoss.Joint a, CharacterMoss.Joint b)
    {
        float x = a.transform.localPosition.x;
        float otherX = b.transform.localPosition.x;
        // Orders joints by ascending local x for Array.Sort.
        return (x == otherX ? 0 : (x > otherX ? 1 : -1));
    }

    private float WidthFromLengthAndHeight(float length, float height)
    {
        // This is the base of an isosceles triangle with sides L/2 and rise h, sqrt(L² − 4h²); L 2
        // and h 0.6 give 1.6. A real result needs h to be at most L/2.
        return Mathf.Sqrt(length * length - 4f * height * height);
    }

    private void SetupJoints()
    {
        // With fewer than three joints the anchors are not assigned, and only a warning is logged.
        if (this.joints.Length < 3)
        {
            Debug.LogWarning(string.Concat("missing joints, current count ", this.joints.Length));
            return;
        }
        Array.Sort<CharacterMoss.Joint>(this.joints, new Comparison<CharacterMoss.Joint>(this.JointXComparer));
        this.RightJoint = this.joints[this.joints.Length - 1];
        // With an even count, Length/2 picks the upper of the two centre joints; 3 joints give
        // index 1 and 4 give index 2.
        this.MiddleJoint = this.joints[this.joints.Length / 2];
        this.LeftJoint = this.joints[0];
        float leftX = this.LeftJoint.transform.localPosition.x;
        float length = this.RightJoint.transform.localPosition.x - leftX;
        this._length = length;
        this._restY = this.MiddleJoint.transform.localPosition.y;
        for (int i = 0; i < this.joints.Length; i++)
        {
            // Example: joints at x −1, 0 and 1 give a length of 2 and curveValues of 0, 0.5 and 1.
            this.joints[i].curveValue = (this.joints[i].transform.localPosition.x - leftX) / length;
            this.joints[i].originalLocalPosition = this.joints[i].transform.localPosition;
        }
    }
}
