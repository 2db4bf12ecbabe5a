/*
 * Tilts a shelf pivot about local Z by adding two effects to its starting angles: a decaying shake
 * and a weight tilt. The shake starts on heavy, fast plant footsteps or through Shake(). The
 * weight tilt applies while the plant stands on this collider or the shelf is pressed. Each Update
 * finds the plant and decides whether it stands on this collider and is grounded. It subscribes to
 * or unsubscribes from the plant's step event on each change, and starts weight enter or exit
 * transitions. Then it rebuilds the rotation from the original angles. The first shelf's Start
 * caches the curve durations in statics shared by all shelves.
 */
using UnityEngine;

public class LabShelf : MonoBehaviour
{
    public float landRotation = 5;
    public float shakeRotation = 1;
    public float pressRotation = 2;
    public Transform rotationPivot;

    public Collider collider;
    Vector3 _originalLocalRotation;
    Quaternion _rotation;
    float _shakeAnimationTime;
    float _shakeStrength;
    float _lastShakeTime;
    float _weightAnimationDuration, _weightAnimationTime;
    float _weightRotationLerp, _weightStartLerp;
    float _weightRotation;
    /// <summary>
    /// Static durations are read once from AnimationCurveManager. A value of -1 marks them as not
    /// yet read.
    /// </summary>
    static float _weightEnterDuration, _weightExitDuration;
    static float _shakeAnimationDuration = -1;

    bool _hasWeight;
    bool _hasPlant;
    bool _isPressed;
    Bounds _surfaceBounds;
    CharacterPlant _plant;

    public void Start()
    {
        _originalLocalRotation = rotationPivot.localEulerAngles;
        // Bounds are captured once, so the tilt ignores any later move of the collider.
        _surfaceBounds = collider.bounds;
        if (_shakeAnimationDuration < 0)
        {
            var animationCurveManager = SingleBehaviour<AnimationCurveManager>.Instance;
            _shakeAnimationDuration = animationCurveManager.onShelfShake.Duration();
            _weightEnterDuration = animationCurveManager.onShelfWeightEnter.Duration();
            _weightExitDuration = animationCurveManager.onShelfWeightExit.Duration();
        }
    }

    public void Update()
    {
        // No rotation is applied until the plant reference has been found.
        if (_plant == null)
        {
            _plant = GameManager.Instance.currentSceneController.currentPlant;
        }
        else
        {
            bool hasPlantShouldBe = false;
            if (_plant.floorInfo.isValid)
            {
                hasPlantShouldBe = _plant.floorInfo.collider == collider && !_plant.IsInAirState();
            }
            // Subscribing only on changes adds the footstep handler once per landing and removes
            // it once per departure.
            if (_hasPlant != hasPlantShouldBe)
            {
                _hasPlant = hasPlantShouldBe;
                if (_hasPlant)
                    _plant.OnStep += OnPlantFootstep;
                else
                    _plant.OnStep -= OnPlantFootstep;
            }

            bool hasWeight = hasPlantShouldBe || _isPressed;
            if (hasWeight != _hasWeight)
            {
                _hasWeight = hasWeight;
                if (_hasWeight) OnWeightEnter();
                else OnWeightExit();
            }

            Vector3 rotationShouldBe = _originalLocalRotation;
            var curveManager = SingleBehaviour<AnimationCurveManager>.Instance;
            float shakeEval = 0;
            // Shake time advances toward the cached duration. Shake() rewinds it to 0 to replay
            // the curve, and _shakeStrength scales the result.
            if (_shakeAnimationTime < _shakeAnimationDuration)
            {
                _shakeAnimationTime = Mathf.MoveTowards(_shakeAnimationTime, _shakeAnimationDuration, Time.deltaTime);
                shakeEval = Mathf.LerpUnclamped(0, 1, curveManager.onShelfShake.Evaluate(_shakeAnimationTime));
            }
            rotationShouldBe.z += shakeEval * _shakeStrength * shakeRotation;
            // Transitions blend from _weightStartLerp, the value at the moment weight changed. An
            // interrupted enter or exit therefore continues from where it was, without a jump.
            if (_weightAnimationTime < _weightAnimationDuration)
            {
                _weightAnimationTime = Mathf.MoveTowards(_weightAnimationTime, _weightAnimationDuration, Time.deltaTime);
                if (_hasWeight)
                {
                    _weightRotationLerp = Mathf.LerpUnclamped(_weightStartLerp, 1, curveManager.onShelfWeightEnter.Evaluate(_weightAnimationTime));
                }
                else
                {
                    _weightRotationLerp = Mathf.LerpUnclamped(_weightStartLerp, 0, curveManager.onShelfWeightExit.Evaluate(_weightAnimationTime));
                }
            }
            if (_hasWeight)
            {
                // Tilt grows with the plant's horizontal offset from the pivot relative to the
                // shelf width. For example, 1 unit on a 4-wide shelf gives 0.25, so a landRotation
                // of 5 targets 1.25 degrees. Mathf.Lerp clamps this at the full angle.
                var lerp = Mathf.Abs(_plant.transform.position.x - rotationPivot.position.x) / Mathf.Abs(_surfaceBounds.size.x);
                float targetRotation = 0;
                if (hasPlantShouldBe) targetRotation += landRotation;
                if (_isPressed) targetRotation += pressRotation;
                // When weight leaves, _weightRotation keeps its last value while
                // _weightRotationLerp eases to 0, fading the tilt out.
                _weightRotation = Mathf.Lerp(_weightRotation, Mathf.Lerp(0, targetRotation, lerp), Time.deltaTime * 10);
            }
            rotationShouldBe.z += _weightRotation * _weightRotationLerp;
            rotationPivot.localEulerAngles = rotationShouldBe;
        }
    }

    void OnWeightEnter()
    {
        _weightAnimationDuration = _weightEnterDuration;
        _weightAnimationTime = 0;
        _weightStartLerp = _weightRotationLerp;
        _hasWeight = true;
    }

    void OnWeightExit()
    {
        _weightAnimationDuration = _weightExitDuration;
        _weightAnimationTime = 0;
        _weightStartLerp = _weightRotationLerp;
        // Zeroing the last shake time lets the next landing shake on its first qualifying step.
        _lastShakeTime = 0;
        _hasWeight = false;
    }

    void OnPlantFootstep(Vector3 position, float weight)
    {
        // Shakes only after the weight transition has finished, at most every 0.5 s, and for a
        // heavy, moving plant. MoveTowards lands exactly on the duration, so the equality holds. A
        // speed of 0.6 gives strength 0.2 + 1.3*0.6 = 0.98.
        if (_weightAnimationTime == _weightAnimationDuration 
            && Time.time - _lastShakeTime > 0.5f 
            && _plant.NormalizedWeight > 0.7f
            && _plant.NormalizedSpeed > 0.2f
            )
        {
            _lastShakeTime = Time.time;
            Shake(Mathf.Lerp(0.2f, 1.5f, _plant.NormalizedSpeed));
        }
    }

    public void Shake(float strength = 1)
    {
        _shakeAnimationTime = 0;
        _shakeStrength = strength;
    }

    /// <summary>
    /// Press state is read on the next Update and counts as weight.
    /// </summary>
    public void OnPress()
    {
        _isPressed = true;
    }

    public void OnRelease()
    {
        _isPressed = false;
    }
}
