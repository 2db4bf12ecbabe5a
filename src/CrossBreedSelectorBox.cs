/*
 * A bag hanging on the selector rope that shows a plant sticker and hands out that plant's seed
 * when it is pulled down or tapped. Setup must run first: it caches the selector, the jiggle bone,
 * a per-bag sticker material, shader ids and the shrunken sticker bounds that SetPlant uses to fit
 * each pose. SetPlant swaps the shown pose and border color. Tick plays the squash animation and
 * measures velocity, which the rope reads to tilt the bag. The rope forwards touches, SeedAppear
 * grows a seed as the drag deepens, and OnTouchEnd either releases that seed or hides it.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CrossBreedSelectorBox : UpdateManagedBehaviour, ITickable
{
    public Renderer stickerRenderer;
    public Transform poseHolder;
    public Transform seedSpawnPosition;

    private JiggleBone _jiggleBone;

    /// <summary>
    /// Comes from renderer.material, which gives this bag its own material instance, so setting the
    /// border color does not recolor the other bags.
    /// </summary>
    private Material _stickerMaterial;

    [System.NonSerialized] public float mass;
    /// <summary>
    /// Read once by the rope's Init to set the starting pinned state of this bag's verlet point.
    /// </summary>
    [System.NonSerialized] public bool pinned;
    public TranslationXYZAnimationCurves onTouchScaleCurve;
    private float _onTouchScaleCurveDuration;
    private float _onTouchScaleStartTime;

    /// <summary>
    /// World units per second, recomputed every Tick and read by the rope to tilt the bag as it
    /// moves.
    /// </summary>
    [System.NonSerialized] public Vector3 velocity;
    private Vector3 _prevPos;

    private CrossBreedSelector _selector;
    private float _lastTouchTime;
    /// <summary>
    /// Time of the last release; OnTouchEnd allows another release only after 0.5 seconds.
    /// </summary>
    private float _lastSpawnTime;

    private bool _shouldEnableJiggleBone = false;

    private PlantTypeID _curPlantId;
    private Seed.SeedType _seedTypeId;
    private float _stickerRatio = 0.5f;

    private int _UVOffsetID;
    private int _UVMinMaxClampID;
    private int _BorderColorID;

    /// <summary>
    /// Sticker bounds shrunk by 0.2 on x and y, so each extent loses 0.1; SetPlant fits the pose
    /// inside these.
    /// </summary>
    private Bounds _stickerBorderBounds;

    private bool _hasTouch;

    /// <summary>
    /// Seed shown for the current touch, or null when none has appeared yet.
    /// </summary>
    private CrossBreedSeed _currentSeed;
    private GameObject _currentPose;

    /// <summary>
    /// Limits the bag-open sound to once per touch; OnTouchEnd clears it.
    /// </summary>
    private bool _playedAppearSound;

    public void Setup(CrossBreedSelector selector)
    {
        _selector = selector;
        _jiggleBone = GetComponentInChildren<JiggleBone>();

        // Random per-bag mass and stiffness keep neighboring bags from jiggling in step.
        _jiggleBone.bMass *= Random.Range(0.8f, 1.5f);
        _jiggleBone.axisStiffness *= Random.Range(0.8f, 1.2f);

        _stickerMaterial = stickerRenderer.material;

        _UVOffsetID = Shader.PropertyToID("_UVOffsetScale");
        _UVMinMaxClampID = Shader.PropertyToID("_UVMinMaxClamp");
        _BorderColorID = Shader.PropertyToID("_BorderColor");

        Vector3 size = stickerRenderer.bounds.size;
        _stickerRatio = size.y / size.x;

        _prevPos = transform.position;
        _onTouchScaleCurveDuration = onTouchScaleCurve.Duration();

        _stickerBorderBounds = stickerRenderer.bounds;
        _stickerBorderBounds.Expand(new Vector3(-0.2f, -0.2f, 0));

        // The pose holder's rest position; SetPlant offsets from it each time a pose is fitted.
        localPivot = poseHolder.localPosition;
    }

    /// <summary>
    /// Called by the rope after it moves this bag from one end of the row to the other. Restarting
    /// the jiggle bone and clearing the rotation stops the jump from showing up as a swing.
    /// </summary>
    public void Loop()
    {
        _jiggleBone.Restart();
        transform.rotation = Quaternion.identity;
    }

    public void SetPlant(PlantBlueprint blueprint)
    {
        _curPlantId = blueprint.type;
        _seedTypeId = blueprint.seedType;

        poseHolder.localScale = Vector3.one;

        // The previous pose is hidden, detached and set back to unit scale before the new one is
        // fitted.
        if (_currentPose)
        {
            _currentPose.SetActive(false);
            _currentPose.transform.parent = null;
            _currentPose.transform.localScale = Vector3.one;
        }
        var pose = _selector.plantPoses.GetPoseFromId(_curPlantId);
        var poseTrans = pose.transform;
        // The pose is measured while detached from the holder, so its bounds do not include the
        // holder's old fit scale.
        poseTrans.parent = null;
        poseTrans.ResetToPivot();
        var renderer = pose.GetComponent<Renderer>();
        Bounds poseBounds = renderer.bounds;

        poseTrans.parent = poseHolder;
        poseTrans.ResetToPivot();

        // Largest scale, capped at 1, that keeps the pose within 90% of the border bounds.
        // Example: border extents (1, 1.5) and pose extents (2, 1) give min(0.45, 1.35, 1) = 0.45.
        float fitScale = Mathf.Min(
            _stickerBorderBounds.extents.x * 0.9f / poseBounds.extents.x,
            _stickerBorderBounds.extents.y * 0.9f / poseBounds.extents.y,
            1);

        // A z scale of 0.05 flattens the pose against the sticker.
        poseHolder.localScale = new Vector3(fitScale, fitScale, 0.05f);
        // Moves the holder left by the scaled horizontal center of the pose bounds, so an
        // off-center pose ends up centered; a center x of 0.4 at scale 0.5 moves it 0.2 left.
        poseHolder.localPosition = localPivot - fitScale * poseBounds.center.x * Vector3.right;

        pose.SetActive(true);
        _currentPose = pose;

        // These are shared materials, so changes to them reach every renderer that uses the same
        // materials.
        var poseMats = renderer.sharedMaterials;
        var algaMaterial = SingleBehaviour<MaterialHub>.Instance.algaBubbleColorSwap;

        for (int i = 0; i < poseMats.Length; i++)
        {
            var mat = poseMats[i];
            // Only the shader is compared, so any material that uses the alga bubble shader gets
            // these settings.
            if (mat.shader == algaMaterial.shader)
            {
                mat.SetInt("_UseLocalNormal", 1);
                mat.SetInt("_StencilValue", 4);
                mat.renderQueue = (int)RenderQueue.Transparent;
            }
        }

        if (blueprint.type == PlantTypeID.TreeWillow)
        {
            var eyeShader = SingleBehaviour<MaterialHub>.Instance.eyeMaterial.shader;
            var eyelidShader = SingleBehaviour<MaterialHub>.Instance.eyeLidMaterial.shader;
            for (int i = 0; i < poseMats.Length; i++)
            {
                var mat = poseMats[i];
                if (mat.shader == eyeShader || mat.shader == eyelidShader)
                {
                    mat.SetFloat("_PushZ", -0.00025f);
                }
            }
        }

        renderer.sharedMaterials = poseMats;

        // The border uses entry 1 of the plant's color set, then entry 0, then entry 2, skipping
        // any entry that is near white.
        var colorSet = PlantManager.GetColorSets()[blueprint.colorSetIndex];

        Color32 borderColor = colorSet[1];

        if (IsWhite(borderColor))
        {
            borderColor = colorSet[0];

            if (IsWhite(borderColor))
            {
                borderColor = colorSet[2];
            }
        }

        _stickerMaterial.SetColor(_BorderColorID, borderColor);
    }

    /// <summary>
    /// Each channel is at most 255, so the sum tops out at 765. Above 750 the average is over 250:
    /// (250, 250, 251) sums to 751 and counts as white, while (255, 255, 200) sums to 710 and does
    /// not.
    /// </summary>
    private bool IsWhite(Color32 color)
    {
        return color.r + color.g + color.b > 750;
    }

    public void Tick()
    {
        float time = Time.time - _onTouchScaleStartTime;
        // While held, the curve keeps being evaluated past its end. Once released and past the
        // duration, the scale eases back to one at a rate of 8 per second.
        if (time < _onTouchScaleCurveDuration || _hasTouch)
        {
            transform.localScale = onTouchScaleCurve.Evaluate(time);
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 8f);
        }

        var pos = transform.position;

        // Velocity from the frame's displacement: a move of 0.1 in a 0.02 second frame gives 5
        // units per second.
        velocity = (pos - _prevPos) / Time.deltaTime;

        _prevPos = pos;
    }

    /// <summary>
    /// A quick tap can end before any seed has appeared. In that case one is made at weight 0 and
    /// pressed so the tap still releases a seed. Clearing the reference means the next touch starts
    /// a new seed.
    /// </summary>
    private void ReleaseSeed()
    {
        if (_currentSeed == null)
        {
            SeedAppear(0);
            _currentSeed.Pressed();
        }
        _currentSeed.Release();
        _lastSpawnTime = Time.time;
        _currentSeed = null;
    }

    /// <summary>
    /// Uses Release(false) rather than the release path, and leaves the spawn cooldown unchanged.
    /// </summary>
    private void HideSeed()
    {
        if (_currentSeed != null)
        {
            _currentSeed.Release(false);
            _currentSeed = null;
        }
    }

    /// <summary>
    /// Only the first call of a touch fetches a seed from the selector, tags it with the plant
    /// type, sets its graphics and places it at the spawn point. Later calls only pass the new
    /// weight on.
    /// </summary>
    public void SeedAppear(float weight)
    {
        if (_currentSeed == null)
        {
            _currentSeed = _selector.GetSeed();
            _currentSeed.plantType = _curPlantId;
            _currentSeed.GetComponent<Seed>().SetGraphics(_seedTypeId, false);
            _currentSeed.transform.position = seedSpawnPosition.position;
            _currentSeed.Appear(seedSpawnPosition, _selector.seedTarget);
        }
        if (!_playedAppearSound && weight > -0.1)
        {
            _playedAppearSound = true;
            AudioManager.PlayEffect(AudioHub.crossBreed.breedOpenBag, transform.position);
        }
        _currentSeed.Appear(weight);
    }

    private Vector3 localPivot;

    public void OnTouchStart(PanState panState)
    {
        _lastTouchTime = Time.time;
        _hasTouch = true;
        AudioManager.PlayEffect(AudioHub.crossBreed.breedGrabBag, transform.position);
        _onTouchScaleStartTime = _lastTouchTime;
    }

    public void OnTouchUpdate(PanState panState)
    {}

    /// <summary>
    /// panState may be null when the rope ends the bag touch in order to start dragging itself. A
    /// release needs a pull-down or a tap, more than 0.5 seconds since the last release, and a row
    /// that is not moving; any other ending hides the seed.
    /// </summary>
    public void OnTouchEnd(PanState panState, bool pullDownBag = false)
    {
        _hasTouch = false;
        _playedAppearSound = false;

        if ((pullDownBag || (panState != null && panState.Touch.Tapped)) && Time.time - _lastSpawnTime > 0.5f && _selector.IsStationary())
        {
            ReleaseSeed();
        }
        else
        {
            HideSeed();
        }
    }

    protected override void Destroy() {}
}
