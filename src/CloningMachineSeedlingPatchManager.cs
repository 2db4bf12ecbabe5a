/*
 * Owns the row of seedling patches found among its children. Setup spawns one seedling of the
 * current plant's seedling type into each patch and gives each patch its look side and timing
 * offset. The patches read the shared growth and wobble curves from here. Callers reach patches by
 * index or broadcast to all of them for watering, looking, reacting, touch hit tests and the
 * staggered exit. A patch calls OnSeedlingPop when its fifth Grow happens.
 */
using System;
using UnityEngine;

[Serializable]
public class CloningMachineSeedlingPatchManager : UpdateManagedBehaviour, ISetuppable {
    private CloningMachineSeedlingPatch[] _patches;

    public Animation legsPrefab;

    public PlantTypeID plant;

    [Header("Animation")]
    public TranslationXYZAnimationCurves scaleStepByStepAppearCurve;
    public AnimationCurve scaleOverallAppearCurve;

    public AnimationCurve translationStepByStepAppearCurve;
    public AnimationCurve translationOverallAppearCurve;

    public TranslationXYZAnimationCurves wateredScaleLoopCurve;

    public void Setup() {
        _patches = GetComponentsInChildren<CloningMachineSeedlingPatch>();

        CharacterPlant currentPlant = GameManager.Instance.currentSceneController.currentPlant;
        var plantIdForType = GameManager.Instance.plantManager.GetPlantIdForType(currentPlant.blueprint.seedlingType);

        // Offsets spread the patches apart in time. With 3 patches the factor is 0.25, and indices
        // 0, 1 and 2 get 0.5, 0.125 and 0.75; even indices get an extra 2 × factor.
        var offsetFactor = 1f / (_patches.Length + 1);
        for (var index = 0; index < _patches.Length; index++) {
            var patch = _patches[index];
            patch.SetPlant(InstantiateSeedling(plantIdForType, patch.transform, currentPlant));

            var lookAtSign = 0;
            // Only the outer patches get a fixed side: left for the first, right for the last. A
            // single patch counts as the first.
            if (index == 0) {
                lookAtSign = -1;
            } else if (index == _patches.Length - 1) {
                lookAtSign = 1;
            }

            patch.SetLookAtSignAndStartOffset(lookAtSign, index * offsetFactor * 0.5f + offsetFactor * (index % 2 == 0 ? 2 : 0));
        }
    }

    public void WaterSeedling(int i, float strenght) {
        // Indices with no patch, such as extra watering points, are ignored.
        if (i < _patches.Length) {
            _patches[i].Water(strenght);
        }
    }

    public void OnSeedlingPop(CharacterPlant plant) {
        SeedlingManager.IncrementSeedlings();
    }

    public float GetSeedlingLastInteractionTime() {
        var seedling = GetLastInteractedSeedling();
        if (seedling != null) {
            return seedling.LastInteractionTime();
        }

        return -42;
    }

    public CloningMachineSeedlingPatch GetLastInteractedSeedling() {
        // Untouched patches report 0, which beats the -1 start, so the result is null only when
        // there are no patches. On ties the earliest patch wins.
        float lastInteractionTime = -1;
        CloningMachineSeedlingPatch ret = null;
        for (int i = 0; i < _patches.Length; i++) {
            var interactionTime = _patches[i].LastInteractionTime();
            if (interactionTime > lastInteractionTime) {
                lastInteractionTime = interactionTime;
                ret = _patches[i];
            }
        }

        return ret;
    }

    public CharacterPlant TouchRayToPlant(Ray ray) {
        for (var i = 0; i < _patches.Length; i++) {
            var patch = _patches[i];
            if (patch.IsInterestedInTouchRay(ray)) {
                return patch.GetPlant();
            }
        }

        return null;
    }

    public float MakePoppedOutSeedlingsExit() {
        var controller =
            GameManager.Instance.GetCurrentSceneController<CloningMachineController>();

        var delay = 1f;
        var lookToTheSideDelay = 0.1f;
        var delayIncrement = 0.5f;
        var exitPathTime = 2f;
        var poppedCount = 0;
        // The int overload of Random.Range excludes its max, so this picks an index from 1 to
        // Length - 2. When the loop reaches that index, the current delay shrinks to 30%.
        var angrySeedling = UnityEngine.Random.Range(1, _patches.Length - 1);
        // Walks from the last patch to the first. Each popped seedling leaves along its patch's
        // exit path; each later one starts 0.3 to 0.5 s after the previous one and gets a shorter
        // path time. Unpopped seedlings look ahead and show dislike after a fifth of the current
        // delay.
        for (var i = _patches.Length - 1; i >= 0; i--) {
            var patch = _patches[i];
            if (patch.HasPopped()) {
                var plant = patch.GetPlant();
                var exitLocomotion = controller.CreateExitCutscene(patch.exitPath, delay, exitPathTime);
                patch.ExitScene(lookToTheSideDelay, exitLocomotion);

                // The next seedling's look-aside moment comes 0.55 s before the delay it starts
                // with.
                lookToTheSideDelay = delay - (delayIncrement * 1.1f);
                var offset = UnityEngine.Random.Range(0.3f, 0.5f);
                delay += offset;
                exitPathTime -= UnityEngine.Random.Range(0.1f, 0.5f);
                poppedCount++;
            } else {
                var lookPos = patch.transform.position;
                lookPos.z += 5;
                lookPos.x += Utils.RandomSign();
                if (i == 0) {
                    lookPos.x = -1;
                }

                patch.GetPlant().characterReactor.LookAtThenReact(lookPos, ReactionEnum.StationDislike, delay * 0.2f,
                    20, 1);
            }

            if (i == angrySeedling) {
                delay *= 0.3f;
            }
        }

        // Returns 1 s plus 0.4 s for each popped seedling beyond the first: 4 popped give 2.2, and
        // none gives 1.
        return 1 + Mathf.Max(0, (0.4f * (poppedCount - 1)));
    }

    public bool AllSeedlingsPopped() {
        var allPopped = true;
        // Stops at the first unpopped patch; an empty row counts as all popped.
        for (var i = 0; i < _patches.Length && allPopped != false; allPopped &= _patches[i].HasPopped(), i++) { }

        return allPopped;
    }

    public void LookAt(Vector3 position, float lastInteractedTime = -1, float interactionStartTime = -1) {
        for (var i = 0; i < _patches.Length; i++) {
            var patch = _patches[i];
            patch.LookAt(position, lastInteractedTime, interactionStartTime);
        }
    }

    public void React(ReactionEnum reaction) {
        for (var i = 0; i < _patches.Length; i++) {
            var patch = _patches[i];
            patch.React(reaction);
        }
    }

    private CharacterPlant InstantiateSeedling(int plantID, Transform pivot, CharacterPlant parentPlant) {
        // Seedlings are steered by touch, belong to no scene controller and skip movement and
        // collision until ExitScene clears the flag.
        var plant = GameManager.Instance.plantManager.InstantiatePlant(plantID, pivot);
        plant.parentPlant = parentPlant;
        plant.SetLocomotion(new TouchLocomotion());
        plant.SetCharacterSceneController(null);

        plant.ignoreMovementAndCollision = true;

        return plant;
    }

    protected override void Destroy() {
    }
}
