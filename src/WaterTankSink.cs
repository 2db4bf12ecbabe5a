using System;
using UnityEngine;

/// <summary>
/// The tank's drain. A tap on its plug opens or closes it; while it is open and water is left, the
/// water runs out through it with its sound and spray.
/// </summary>
[Serializable]
public class WaterTankSink
{
    public Collider sinkCollider;

    WaterTank _waterTank;
    StrengthBasedParticleSystem _evacuateWaterFx;
    SASource _drainLoopSource;
    bool _isOpen;
    bool _draining;

    public void Setup() {
        var waterTankController = GameManager.Instance.currentSceneController as WaterTankController;
        _waterTank = waterTankController.waterTank;
        _evacuateWaterFx = waterTankController.waterTankParticlesHub.sinkEvacuateWaterParticles;
    }

    /// <summary>
    /// Nothing to release: the drain loop stops by itself once it is no longer kept playing.
    /// </summary>
    public void Destroy() {
    }

    public bool IsOpen() {
        return _isOpen;
    }

    /// <summary>
    /// Runs after the tank has drained this frame, so the drain ends on the frame the tank is empty.
    /// </summary>
    public void Tick() {
        bool draining = _isOpen && _waterTank.waterLevel > 0f;
        Vector3 position = sinkCollider.transform.position;
        if(draining) {
            if(!_draining) {
                AudioManager.PlayEffect(AudioHub.waterTank.waterDrainOn, position);
            }
            _evacuateWaterFx.Emit(position, Quaternion.identity, _waterTank.waterLevel);
            _drainLoopSource = AudioManager.PlayLoop(AudioHub.waterTank.waterDrainLoop, _drainLoopSource, position, _waterTank.waterLevel, 1f);
        } else if(_draining) {
            AudioManager.PlayEffect(AudioHub.waterTank.waterDrainEnd, position);
        }
        _draining = draining;
    }

    public bool InterestedInTouch(STTouch touch) {
        RaycastHit hit;
        return sinkCollider.Raycast(touch.ToRay(), out hit, 100f);
    }

    public void ReceiveTouch(STTouch touch) {
        _isOpen = !_isOpen;
        if(_isOpen) {
            AudioManager.PlayEffect(AudioHub.waterTank.waterDrainStart, touch);
        }
    }
}
