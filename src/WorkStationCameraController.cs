/*
 * Animates the lab camera's z position: ZoomIn or ZoomOut sets the start and target z and the
 * start time, then each Tick samples the camera zoom curve at the elapsed progress and writes the
 * interpolated z back.
 */
using UnityEngine;

public class WorkStationCameraController : UpdateManagedBehaviour, ITickable, ISetuppable
{
    public LabCamera labCamera;

    public float zoomInOffset = 10;
    public float zoomOutOffset = 8;
    public float zoomDuration = 2;
    
    private float _startZ;
    private float _targetZ;

    private float _zoomStartTime;
    private bool _isZooming = false;

    public void Tick()
    {
        if (_isZooming)
        {
            var progress =
                AnimationCurveManager.CurrentProgressFromStartAndDuration(_zoomStartTime, zoomDuration);
            var position = labCamera.GetPosition();
            // LerpUnclamped lets curve values past 0 or 1 overshoot, e.g. 1.1 from 0 to -10 gives
            // -11.
            position.z = Mathf.LerpUnclamped(_startZ, _targetZ,
                SingleBehaviour<AnimationCurveManager>.Instance.CameraZoomCurve.Evaluate(progress));
            labCamera.SetPosition(position);

            labCamera.UpdatePosition();

            // Zooming stops only when progress equals exactly 1.
            if (progress == 1)
            {
                _isZooming = false;
            }
        }
    }

    public void Setup()
    {
        _targetZ = labCamera.GetStartPosition().z;
    }

    protected override void Destroy()
    {
    }

    public void ZoomIn()
    {
        labCamera.UpdateCachedPosition();
        var labCameraStartPosition = labCamera.GetStartPosition();
        // Jumps z out by zoomInOffset and eases back in: start z -10 begins at 0.
        _startZ = labCameraStartPosition.z + zoomInOffset;
        _targetZ = labCameraStartPosition.z;
        
        _zoomStartTime = Time.time;
        _isZooming = true;
    }
    
    public void ZoomOut()
    {
        labCamera.UpdateCachedPosition();
        _targetZ = labCamera.GetStartPosition().z + zoomOutOffset;
        // Starts from the current z, so a zoom out continues smoothly from mid-zoom.
        _startZ = labCamera.GetPosition().z;

        _zoomStartTime = Time.time;
        _isZooming = true;
    }

}
