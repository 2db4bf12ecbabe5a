/*
 * Dents a floor by writing a moving deform point into a private copy of the floor material, which
 * is shared by all affected renderers. Callers invoke SetTarget repeatedly while pointing at the
 * ground. A gap of more than 0.1 s between calls counts as a new press. On a new press, Tick
 * deflates the current bulge, jumps to the new target and grows a bulge again along
 * bulgeAppearCurve. While pressing, the point slides toward the target. Its strength and
 * radius-like distance come from curves keyed on the XZ distance to the current plant, and a
 * looping dirt sound tracks the strength.
 */
using UnityEngine;

public class GroundDeformer : UpdateManagedBehaviour, ISetuppable, ITickable
{
    [Header("Refs")]
    public Renderer[] affectedRenderers;
    public Material floorMaterial;
    Transform _plant;

    /// <summary>
    /// Copies the material so edits never reach the asset. Seeds the shader values before the first
    /// Tick and caches the plant transform, so the scene's current plant must exist when Setup
    /// runs.
    /// </summary>
    public void Setup()
    {
        _distanceID = Shader.PropertyToID("_Distance");
        _deformWorldPosID = Shader.PropertyToID("_DeformWorldPos");
        _material = new Material(floorMaterial);
        _material.SetVector(_deformWorldPosID, Vector4.one * 100);
        _material.SetFloat(_distanceID, 0.01f);
        for (int i = 0; i < affectedRenderers.Length; i++)
        {
            affectedRenderers[i].sharedMaterial = _material;
        }
        _plant = GameManager.Instance.currentSceneController.currentPlant.transform;
    }

    Material _material;
    int _distanceID, _deformWorldPosID;

    [Header("Config")]
    public AnimationCurve distanceToStrengthCurve;
    public AnimationCurve bulgeAppearCurve;
    public AnimationCurve distanceToDistanceCurve;
    float _strength;
    float _distance;

    /// <summary>
    /// Called every frame while a target is held. Being called again within 0.1 s continues the
    /// same press.
    /// </summary>
    public void SetTarget(Vector3 target)
    {
        _goingToTarget = true;
        if (Time.time - _setTargetTime > 0.1f)
        {
            _deflating = true;
            _volumeMultiplier = 1;
        }
        // The volume multiplier eases toward the distance to the target, clamped to 0..1. For
        // example, a target 0.5 units away gives 0.5, so the loop plays quieter when the point is
        // already close.
        _volumeMultiplier = Mathf.Lerp(_volumeMultiplier, Mathf.InverseLerp(0, 1, Vector3.Distance(transform.position, target)), Time.deltaTime * 5);
        _loopSource = AudioManager.PlayLoop(AudioHub.lab.labDirtTouch, _loopSource, 0, _strength * _volumeMultiplier, 1);
        // Resets the plant distance each call. Tick then only lets it shrink while sliding.
        _distancetoPlant = Utils.XZDistance(_plant.position, transform.position);
        _targetPos = target;
        _setTargetTime = Time.time;
    }

    protected override void Destroy()
    {
        // Frees the per-instance material copy made in Setup.
        Destroy(_material);
    }

    Vector3 _targetPos;
    float _setTargetTime;
    float _distancetoPlant;
    bool _goingToTarget;
    bool _deflating;
    bool _goingToInflatedValue;
    float _inflatedValue;
    float _goingToInflationTime;
    SASource _loopSource;
    float _volumeMultiplier;

    public void Tick()
    {
        // Nothing is written until the first SetTarget call, and no code clears the flag
        // afterward.
        if (!_goingToTarget) return;

        var pos = transform.position;
        // The shader receives position with strength packed into w. These values come from before
        // this tick's update, so the shader lags one frame.
        Vector4 materialPos = pos;
        materialPos.w = _strength;
        _material.SetVector(_deformWorldPosID, materialPos);
        _material.SetFloat(_distanceID, _distance);
        if (_deflating)
        {
            // With a factor of 25*dt, at 60 fps strength loses about 42% per frame. It passes
            // below 0.01 within roughly nine frames from 1.
            _strength = Mathf.Lerp(_strength, 0, Time.deltaTime * 25);
            _deflating = _strength > 0.01f;
            if (!_deflating)
            {
                // Once deflated, the point teleports to the target and the bulge regrows from zero
                // toward the curve value for that spot.
                transform.position = _targetPos;
                _goingToInflatedValue = true;
                _goingToInflationTime = 0;
                _distancetoPlant = Utils.XZDistance(_plant.position, _targetPos);
                _inflatedValue = distanceToStrengthCurve.Evaluate(_distancetoPlant);
            }
        }
        else
        {
            // Only XZ moves, so the point keeps its height.
            _targetPos.y = pos.y;
            transform.position = Vector3.Slerp(pos, _targetPos, Time.deltaTime * 20);
            // Keeps the smallest plant distance reached during this slide, so strength and radius
            // never ease back down while the point moves away.
            _distancetoPlant = Mathf.Min(_distancetoPlant, Utils.XZDistance(_plant.position, pos));
            _distance = Mathf.Lerp(_distance, distanceToDistanceCurve.Evaluate(_distancetoPlant), Time.deltaTime * 25);
            if (_goingToInflatedValue)
            {
                _goingToInflationTime += Time.deltaTime;
                _strength = _inflatedValue * bulgeAppearCurve.Evaluate(_goingToInflationTime);
                // The bulge animation ends once its timer passes the value Duration() reports for
                // bulgeAppearCurve.
                _goingToInflatedValue = _goingToInflationTime <= bulgeAppearCurve.Duration();
            }
            else if (Time.time - _setTargetTime > 0.4f)
            {
                // After 0.4 seconds of holding, strength eases more slowly toward the distance's
                // value. The loop volume and pitch track strength.
                _strength = Mathf.Lerp(_strength, distanceToStrengthCurve.Evaluate(_distancetoPlant), Time.deltaTime * 5);
                _loopSource = AudioManager.PlayLoop(AudioHub.lab.labDirtTouch, _loopSource, 0, _strength, Mathf.Lerp(0.5f, 1f, _strength));
            }
            else
            {
                // During the first 0.4 s of a press, strength eases four times faster than later
                // and the loop sound isn't updated here.
                _strength = Mathf.Lerp(_strength, distanceToStrengthCurve.Evaluate(_distancetoPlant), Time.deltaTime * 20);
            }
        }
    }
}
