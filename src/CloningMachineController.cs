/*
 * Runs the cloning station, where a main plant and the seedlings from the patch manager can be
 * dragged by touch. Setup stops seed spawning. For moss plants it raises the plant and the start
 * of its exit path; for other plants it turns off the extra exit collider. Each touch is matched
 * to the main plant or to a seedling and is kept with a retained PanState until Tick sees it
 * released. Once every seedling has popped, Tick opens the gate and later hints at the back
 * button. When the fade-out starts, the main plant and the popped seedlings walk out, and the
 * scene load waits for the longest exit.
 */
using PlaygroundSplines;
using UnityEngine;

public class CloningMachineController : WorkStationController, ITouchReceiver, ITickable
{
    //Structure
    public CloningMachineWheel      wheel;
    public CloningMachineSeedlingPatchManager patchManager;

    //Gate/Plants Anims
    public Animation                bridgeAnimation;

    //Main plant
    public PlaygroundSpline         mainPlantExitPath;
    public Transform                exitPathLookAtTransform;
    public Collider                 mainPlantExitPathExtraCollider;

    //Seedling Interacted plants
    private bool                    _gateIsOpen;

    /// <summary>
    /// Holds a retained pan state together with the plant it drives. Destroy unretains the state
    /// once and nulls both fields, so a second call does nothing.
    /// </summary>
    private class InteractedPlant
    {
        public PanState             panState;
        public CharacterPlant       targetPlant;

        public InteractedPlant(PanState panState, CharacterPlant plant)
        {
            this.panState = panState;
            this.targetPlant = plant;
        }

        public void Destroy()
        {
            if (panState != null)
            {
                panState.Unretain();
                panState = null;
            }

            targetPlant = null;
        }
    }

    /// <summary>
    /// ShouldReceiveTouch compares Count against this capacity of 5, so once five touches are held,
    /// further touches are declined.
    /// </summary>
    private System.Collections.Generic.List<InteractedPlant> _interactedPlants = new System.Collections.Generic.List<InteractedPlant>(5);


    /// <summary>
    /// A value of -1 means no hint is scheduled. Tick sets it to one second after the seedlings
    /// finish, then to 4 to 4.5 s after the gate opens, then to infinity after the back-button
    /// hint, so that hint fires only once.
    /// </summary>
    private float                   _nextHintTime = -1f;

    public override void Setup()
    {
        base.Setup();
        SingleBehaviour<EvolutionManager>.Instance.DisableSeedSpawning();
        WaterTank.ResetWaterPushZ();

        // Moss plants are lifted 0.5 units, and the first spline control point moves by the same
        // offset so the exit path still starts at the plant.
        if (GameManager.Instance.currentSceneController.currentPlant.blueprint.group == PlantGroupID.Moss)
        {
            Vector3 upOffset = Vector3.up * 0.5f;
            this.currentPlant.transform.position += upOffset;
            mainPlantExitPath.SetControlPoint(0, mainPlantExitPath.GetControlPoint(0) + upOffset);
            mainPlantExitPath.UpdateSpline();
        }
        else mainPlantExitPathExtraCollider.enabled = false;
    }

    public void Tick()
    {
        // Iterating backwards lets RemoveAt drop entries without skipping the one that follows.
        for (int i = _interactedPlants.Count - 1; i >= 0; i--)
        {
            var plant = this._interactedPlants[i];
            if (plant.panState.IsReleased())
            {
                // OnTouchEnd runs before Destroy because Destroy unretains and nulls the pan
                // state.
                if (plant.targetPlant != null)
                    plant.targetPlant.OnTouchEnd(plant.panState);
                plant.Destroy();
                _interactedPlants.RemoveAt(i);
            }
        }

        if (IsDoingTransition() == false && patchManager.AllSeedlingsPopped())
        {
            if (_nextHintTime < 0) // seed the random proper
                _nextHintTime = Time.time + 1f;

            if (_nextHintTime < Time.time)
            {
                // The first time the timer fires, the back button flips and the gate opens. The
                // next firing, 4 to 4.5 s later, finds the gate open, plays the hint and stops the
                // timer.
                if (_gateIsOpen == false)
                {
                    guiController.backButton.gameObject.GetComponent<BackButton>().Flip();
                    _nextHintTime = Time.time + Random.Range(4, 4.5f);
                    OpenGate();
                }
                else
                {
                    guiController.backButton.DoHint();
                    _nextHintTime = float.PositiveInfinity;
                }
            }
        }
    }

    private void OpenGate()
    {
        // This guard keeps the gate animation and sound to one play, since both Tick and
        // OnFadeOutStart call OpenGate.
        if (_gateIsOpen)
        {
            return;
        }

        _gateIsOpen = true;
        bridgeAnimation.Play("station_cloningmachine_gate_open");
        AudioManager.PlayEffect(AudioHub.cloningMachine.cloningGateOpen, 0.1f);
    }

    protected override void Destroy()
    {
        base.Destroy();

        // Releases the pan states of touches still held when the station is torn down.
        for (int i = 0; i < _interactedPlants.Count; i++)
            _interactedPlants[i].Destroy();
    }

    protected override void OnFadeOutStart()
    {
        base.OnFadeOutStart();
        Tracking.SendEvent("[In-App]-Plant Seeding Success", new string[]
        {
            "Plant Name",   this.currentPlant.GetPlantType().ToString(),
            "Count",        SeedlingManager.GetNumberOfSeedlings().ToString()
        });

        // The load delay is at least 1 s and grows to the seedlings' exit time. If the seedlings
        // need 2.5 s, the delay becomes 2.5 s and the camera zoom becomes 5 s.
        loadSceneDelay = 1.0f;
        currentPlant.SetLocomotion(CreateExitCutscene(mainPlantExitPath, 0f, 3f));
        // Clears the flag that SetCurrentPlant set, before the exit walk begins.
        currentPlant.ignoreMovementAndCollision = false;

        loadSceneDelay = Mathf.Max(loadSceneDelay, patchManager.MakePoppedOutSeedlingsExit());
        cameraController.zoomDuration = loadSceneDelay * 2;

        OpenGate();
    }

    /// <summary>
    /// Builds a single-segment cutscene with LocomotionIdle as its base locomotion. After the
    /// delay, the plant walks the spline for the given duration while looking fully at
    /// exitPathLookAtTransform.
    /// </summary>
    public CutSceneLocomotion CreateExitCutscene(PlaygroundSpline spline, float delay = 0f, float duration = 5f)
    {
        var newCutSceneLocomotion = new CutSceneLocomotion();
        newCutSceneLocomotion.SetCutscene(new LocomotionIdle(), new CutSceneLocomotion.CutsceneSubSet[]
        {
            new CutSceneLocomotion.CutsceneSubSet()
            {
                delay = delay,
                walkingTime = duration,
                reachEndBeforeNext = true,
                lookAt = exitPathLookAtTransform,
                lookAtWeight = 1,
                spline = spline,
            }
        });

        return newCutSceneLocomotion;
    }

    protected override void SetCurrentPlant(int plantId)
    {
        base.SetCurrentPlant(plantId);

        if (currentPlant != null)
        {
            // The previous plant object is destroyed before the new one is spawned at the attach
            // point, and the seedling list is cleared for the new plant.
            Destroy(currentPlant.gameObject);
        }

        currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);

        currentPlant.SetLocomotion(new LocomotionIdle());
        currentPlant.SetCharacterSceneController(new CharacterCloningMachineController());
        currentPlant.ignoreMovementAndCollision = true;

        SeedlingManager.ClearSeedlings();
    }

    public int GetTouchPriority()
    {
        return 1;
    }

    public bool ShouldReceiveTouch(STTouch touch)
    {
        return _interactedPlants.Count < _interactedPlants.Capacity;
    }

    public void ReceiveTouch(STTouch touch)
    {
        var ray = touch.ToRay(Camera.main);
        CharacterPlant plant = null;

        // The main plant takes priority. The test uses its collider's axis-aligned bounds, so a
        // ray through an empty corner of that box still selects it.
        if (((Collider)currentPlant.collider).bounds.IntersectRay(ray))
        {
            plant = currentPlant;
        }
        else
        {
            plant = patchManager.TouchRayToPlant(ray);
        }

        if (plant != null)
        {
            // This state is retained from the touch system and is given back through Unretain in
            // InteractedPlant.Destroy.
            var panState    = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
            panState.Setup(touch, TouchToPosition, TouchOffset);
            plant.OnTouchStart(panState);

            _interactedPlants.Add(new InteractedPlant(panState, plant));
        }
    }

    /// <summary>
    /// Projects the touch onto the z = 0 plane. TouchOffset returns zero, so the dragged plant
    /// follows that point directly.
    /// </summary>
    private Vector3 TouchToPosition(STTouch touch)
    {
        return SimplyTouch.PositionAtZPerspective(touch.Position, 0.0f);
    }

    private Vector3 TouchOffset(Vector3 pos)
    {
        return Vector3.zero;
    }
}
