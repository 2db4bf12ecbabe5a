/*
 * A pooled flower accessory that floats up when picked, flies onto an attachment point of a
 * CharacterPlant, and then plays a squash-and-stretch hit animation while parented there. Setup
 * prepares an instance for reuse and picks its mesh, TryAttachToPlant chooses the target and
 * switches to Attaching, and Tick drives the motion each frame until the flower is parented
 * (Attached) or released through Free. A flower that takes an occupied point asks the previous
 * flower to stop scaling itself, shrinks it during the last part of the flight, and frees it on
 * arrival. Mesh order and the next design index are static, so they are shared by every instance.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class AttachingFlower : Accessory, ITickable, IReusable, IUpdateManaged
{
    /// <summary>
    /// Idle means free for reuse, Attaching covers the flight, and Attached covers the time spent
    /// parented to a point until Free resets the state to Idle.
    /// </summary>
    private enum State
    {
        Idle,
        Attaching,
        Attached,
    }
    
    // Constants
    private const float SQR_TRIGGER_DISTANCE = 4f;
    /// <summary>
    /// Length of the whole flight in seconds; the rise and the approach each take half, 0.7 s.
    /// </summary>
    private const float ATTACHMENT_TIMER = 1.4f;
    
    // References
    public ToyAnimator toyAnimator;
    public AnimationCurve floatingCurve;
    public AnimationCurve attachingCurveTiming;
    public AnimationCurve attachingPointX;
    public AnimationCurve hitScaleXZ;
    public AnimationCurve hitScaleY;
    
    // Config
    [Header("Config")]
    public Mesh[] blobMeshes;
    [FormerlySerializedAs("meshes")] 
    public Mesh[] branchMeshes;
    public Material attachedMaterial;
    private Material _notAttachedMaterial;
    private int _meshIndex;
    private AttachmentPointType _meshType;
    [MinMaxRange(0.4f, 0.6f)]
    public Vector2 minMaxSize;
    /// <summary>
    /// Shuffled index order created once for all instances and applied to both mesh arrays in
    /// Setup.
    /// </summary>
    private static int[] _meshRandomIndices;
    
    // Variables
    Transform _transform;
    private Vector3 _originalPosition;
    private Vector3 _topPosition;
    private State _state;
    /// <summary>
    /// During Attaching this is a 0..1 progress value; after arrival it is reset and counts seconds
    /// of the hit animation instead.
    /// </summary>
    private float _attachmentLerp;
    private Renderer _renderer;
    /// <summary>
    /// While set, Tick still moves the flower but no longer writes its scale, so the flower that
    /// replaces it can shrink it.
    /// </summary>
    private bool _isDettaching;
    private AttachmentPoint _targetAttachmentPoint;
    private Transform _targetAttachmentPointTransform;
    private AttachmentPointType _targetAttachmentPointType;
    /// <summary>
    /// Flower that was on the target point before; this flower shrinks it near the end of the
    /// flight and frees it on arrival.
    /// </summary>
    private AttachingFlower _oldAttachingFlower;
    private CharacterPlant _targetCharacter;
    /// <summary>
    /// A zero x component marks the renderer scale as not yet captured; after that, each Setup
    /// restores it.
    /// </summary>
    private Vector3 _originalRendererScale;
    private bool _meshesPermuted;
    /// <summary>
    /// Next design index, shared by all flowers and -1 until the first Setup; with 5 meshes and a
    /// random start of 3, flowers get designs 3, 4, 0, 1, 2, and so on.
    /// </summary>
    private static int _meshIterator = -1;

    /// <summary>
    /// Only a flower that is neither flying nor attached counts as available.
    /// </summary>
    public bool Available()
    {
        return _state == State.Idle;
    }

    public void Appear()
    {
        _isDettaching = false;
        
        // The appear animation and bop are skipped during the first 0.8 s after a level loads.
        if (toyAnimator != null && Time.timeSinceLevelLoad > 0.8f)
        {
            toyAnimator.PlayAppearAnimation();
            
            var bop = GetComponentInChildren<BopAnimation>();

            if (bop != null)
            {
                bop.enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Resets a flower taken from the pool and must run before Tick, because Tick and SetMesh use
    /// the cached transform and renderer. It records the current position as the start of a later
    /// flight.
    /// </summary>
    public void Setup()
    {
        _transform = transform;
        _state = State.Idle;

        _targetAttachmentPoint = null;
        _targetAttachmentPointTransform = null;
        _targetCharacter = null;
        
        _originalPosition = _transform.position;

        _isDettaching = false;
        _meshType = AttachmentPointType.None;

        var bop = GetComponent<BopAnimation>();

        if (bop)
        {
            bop.enabled = true;
        }
        
        _transform.localScale = Vector3.one;
        _transform.localRotation = Quaternion.identity;
        
        _renderer = GetComponentInChildren<Renderer>();

        // The first material seen is cached as the unattached look, so repeated setups undo the
        // swap to attachedMaterial.
        if (_notAttachedMaterial == null)
        {
            _notAttachedMaterial = _renderer.sharedMaterial;
        }

        _renderer.sharedMaterial = _notAttachedMaterial;

        if (_originalRendererScale.x == 0)
        {
            _originalRendererScale = _renderer.transform.localScale;
        }
        else
        {
            _renderer.transform.localScale = _originalRendererScale;
        }

        if (_meshIterator == -1)
        {
            _meshIterator = Random.Range(0, branchMeshes.Length);
            _meshRandomIndices = Utils.PopulateIndexArray(branchMeshes.Length);
            Utils.ShuffleArray(_meshRandomIndices);
        }

        // Both mesh arrays are reordered with the same permutation, so index i still names a
        // matching branch and blob design. The old branch array is reused as the buffer for the
        // blob pass, so blobMeshes must hold at least branchMeshes.Length entries. A pooled flower
        // set up again keeps the order it already has.
        if (!_meshesPermuted)
        {
            Mesh[] temp = new Mesh[branchMeshes.Length];

            for (var i = 0; i < _meshRandomIndices.Length; i++)
            {
                temp[i] = branchMeshes[_meshRandomIndices[i]];
            }
        
            Mesh[] originalMeshes = branchMeshes;

            branchMeshes = temp;
            temp = originalMeshes;
        
            for (var i = 0; i < _meshRandomIndices.Length; i++)
            {
                temp[i] = blobMeshes[_meshRandomIndices[i]];
            }

            blobMeshes = temp;
            _meshesPermuted = true;
        }
            
        // SetMesh runs while _meshType is None, so the renderer is always rescaled for the branch
        // design here.
        _meshIndex = _meshIterator;
        SetMesh(_meshIterator, AttachmentPointType.Branch);
        _meshIterator = (_meshIterator + 1) % branchMeshes.Length;
        
        Appear();
    }

    /// <summary>
    /// Called each frame by the update manager. Nothing happens while Idle.
    /// </summary>
    public void Tick()
    {
        if (_state == State.Attaching)
        {
            _attachmentLerp += Time.deltaTime / ATTACHMENT_TIMER;

            Vector3 targetScale;

            // First half of the flight: floatingCurve drives a rise of 4 units up and 4 forward
            // from the original position, and the scale grows from 1 to 1.1. LerpUnclamped lets
            // the curve overshoot.
            if (_attachmentLerp < 0.5f)
            {
                float midPointLerp = floatingCurve.Evaluate(_attachmentLerp / 0.5f);

                _transform.position = Vector3.LerpUnclamped(_originalPosition, _originalPosition + Vector3.up * 4f + Vector3.forward * 4f, midPointLerp);
                targetScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.1f, midPointLerp);
                // The last position of the rise is kept as the start of the second half.
                _topPosition = _transform.position;
            }
            else
            {
                if (_targetAttachmentPointTransform)
                {
                    float targetLerp = attachingCurveTiming.Evaluate((_attachmentLerp - 0.5f) / 0.5f);
                    
                    Vector3 targetPosition = _targetAttachmentPointTransform.position;
                    Vector3 farTargetPosition = targetPosition + _targetAttachmentPointTransform.up * 5f;
                    Vector3 interpolatedPosition = Vector3.Lerp(_topPosition, targetPosition, targetLerp);
                    // Before the midpoint of the timing curve, x stays at the top position; after
                    // it, x jumps to the target's x. attachingPointX then pulls x toward a point 5
                    // units along the target's up axis, giving a sideways arc.
                    interpolatedPosition.x = targetLerp > 0.5 ? targetPosition.x : _topPosition.x;
                    interpolatedPosition.x = Mathf.Lerp(interpolatedPosition.x, farTargetPosition.x, attachingPointX.Evaluate(targetLerp));

                
                    _transform.position = interpolatedPosition;
                    _transform.rotation = Quaternion.Slerp(_transform.rotation, _targetAttachmentPointTransform.rotation, targetLerp);
                    targetScale = Vector3.Lerp(Vector3.one * 1.1f, Vector3.one, targetLerp);
                }
                else
                {
                    // With no target transform, the flower drops 2 units while shrinking to zero,
                    // and at the end it is freed.
                    float secondHalfLerp = (_attachmentLerp - 0.5f) / 0.5f;

                    _transform.position =
                        Vector3.Lerp(_topPosition,
                            _topPosition + Vector3.down * 2f,
                            Mathf.SmoothStep(0, 1, (_attachmentLerp - 0.5f) / 0.5f));
                    targetScale = Vector3.Lerp(_transform.localScale, Vector3.zero, secondHalfLerp);
                }
            }

            if (_isDettaching == false)
            {
                transform.localScale = targetScale;
            }

            if (_oldAttachingFlower != null)
            {
                // Stays at or below 0 until progress 0.85, so Vector3.Lerp leaves the old flower
                // unchanged until then. It reaches 1 at about 0.986; at 0.925 it is 0.075 / 0.15 ×
                // 1.1 = 0.55.
                float ringTargetLerp = (_attachmentLerp - 0.85f) / 0.15f * 1.1f;
                
                _oldAttachingFlower.transform.localScale = Vector3.Lerp(_oldAttachingFlower.transform.localScale, Vector3.zero, ringTargetLerp);
            }

            // Arrival: parenting with zero local offset and rotation snaps the flower onto the
            // point. The lerp restarts at 0 to time the Attached hit curves.
            if (_attachmentLerp > 1)
            {
                if (_targetAttachmentPointTransform)
                {
                    _transform.parent = _targetAttachmentPointTransform;
                    
                    _transform.localRotation = Quaternion.identity;
                    _transform.localPosition = Vector3.zero;

                    _attachmentLerp = 0;
                    _state = State.Attached;
                    _renderer.sharedMaterial = attachedMaterial;

                    // A branch target that came only as a transform, with no AttachmentPoint, gets
                    // the flower sunk 0.1 units.
                    if (_targetAttachmentPoint == null && _targetAttachmentPointType == AttachmentPointType.Branch)
                    {
                        _transform.localPosition += Vector3.down * 0.1f;
                    }

                    // Switches to the blob design, with the same index, when the point type
                    // differs from the mesh in use.
                    if (_meshType != _targetAttachmentPointType)
                    {
                        SetMesh(_meshIndex, _targetAttachmentPointType);
                    }

                    if (_oldAttachingFlower != null)
                    {
                        _oldAttachingFlower.Free();
                        _oldAttachingFlower = null;
                    }

                    if (_targetCharacter.gameObject != null)
                    {
                        _targetCharacter.characterReactor.React(ReactionEnum.StationLike, 0f, 1.5f);
                        AudioManager.PlayEffect(AudioHub.lab.labToyFlowerAttached);
                    }
                }
                else
                {
                    Free();
                }
            }
        }
        else if (_state == State.Attached)
        {
            // Seconds since arrival, used as the time input of the hit scale curves.
            _attachmentLerp += Time.deltaTime;

            float targetScaleFloat = hitScaleXZ.Evaluate(_attachmentLerp);
            Vector3 targetScale = new Vector3(targetScaleFloat, hitScaleY.Evaluate(_attachmentLerp), targetScaleFloat);
            
            // Dividing by the parent's world scale makes the flower's world size follow the curves
            // whatever the plant's scale. A zero parent axis gives an infinite value, and that
            // frame's scale is skipped.
            Vector3 parentLossyScale = _transform.parent.lossyScale;
            
            targetScale.x /= parentLossyScale.x;
            targetScale.y /= parentLossyScale.y;
            targetScale.z /= parentLossyScale.z;

            if (!Vector3Extensions.IsInfinity(targetScale) && _isDettaching == false)
            {
                _transform.localScale = targetScale;   
            }
        }
    }

    /// <summary>
    /// Comparing squared distance with 4 means positions closer than 2 units trigger.
    /// </summary>
    public bool CheckForTrigger(Vector3 position)
    {
        return (position - _transform.position).sqrMagnitude < SQR_TRIGGER_DISTANCE;
    }

    /// <summary>
    /// Called by a flower that is taking this flower's attachment point.
    /// </summary>
    public void StartDettaching()
    {
        _isDettaching = true;
    }
    
    /// <summary>
    /// Picks a target on the plant and starts the flight. An available Branch point is tried first,
    /// then a Blob point. Otherwise the plant's attachment point set places the accessory itself
    /// and may return a replaced accessory.
    /// </summary>
    public void TryAttachToPlant(CharacterPlant character)
    {
        _targetCharacter = character;
        
        _targetAttachmentPointTransform = null;

        // Try to find an available point for this flower
        _targetAttachmentPoint = character.attachmentPoints.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Branch);

        if (_targetAttachmentPoint == null)
        {
            _targetAttachmentPoint = character.attachmentPoints.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Blob);
        }

        // If no available, just attach to any point (if there is one)
        if (_targetAttachmentPoint == null)
        {
            CharacterAttachmentPoints.PickedAccessoryAttachmentPointInfo pickedPointInfo = character.attachmentPoints.AttachPickedAccessory(this, out Accessory replacedAccessory);
            _targetAttachmentPointTransform = pickedPointInfo.transform;

            _oldAttachingFlower = replacedAccessory as AttachingFlower;
            
            if (pickedPointInfo.attachmentPoint != null)
            {
                _targetAttachmentPointType = pickedPointInfo.attachmentPoint.type;
            }
            else
            {
                // With no point object, the type comes from the plant: the three seedling types
                // use branch meshes and every other type uses blob meshes.
                switch (character.blueprint.type)
                {
                    case PlantTypeID.SeedlingTree:
                    case PlantTypeID.SeedlingFern:
                    case PlantTypeID.SeedlingFlower:
                        _targetAttachmentPointType = AttachmentPointType.Branch;
                        break;
                    default:
                        _targetAttachmentPointType = AttachmentPointType.Blob;
                        break;
                }
            }
        }

        // If nothing was found at all, the Blob lookup is tried once more with its extra flag set.
        // If that also fails, the second half of Tick makes the flower fall and free itself.
        if (_targetAttachmentPointTransform == null && _targetAttachmentPoint == null)
        {
            _targetAttachmentPoint = character.attachmentPoints.GetRandomAvailableAttachmentPointForType(AttachmentPointType.Blob, true);
        }

        // The lerp reset below restarts the flight from the original position set in Setup.
        _state = State.Attaching;

        var bopAnimation = GetComponentInChildren<BopAnimation>();

        if (bopAnimation != null)
        {
            bopAnimation.enabled = false;
        }
        
        AudioManager.PlayEffect(AudioHub.lab.labToyFlowerPicked);
        
        _attachmentLerp = 0;

        // Registering on the point may displace a flower already there, and that flower becomes
        // the one to shrink and free.
        if (_targetAttachmentPoint)
        {
            _targetAttachmentPoint.AttachPickedAccessory(this, out Accessory replacedAccessory);

            AttachingFlower replacedAttachingFlower = replacedAccessory as AttachingFlower;
            
            if (replacedAttachingFlower != null)
            {
                _oldAttachingFlower = replacedAttachingFlower;
            }
            
            _targetAttachmentPointTransform = _targetAttachmentPoint.transform;
            _targetAttachmentPointType = _targetAttachmentPoint.type;
        }

        if (_oldAttachingFlower != null)
        {
            _oldAttachingFlower.StartDettaching();
        }
    }

    /// <summary>
    /// Shows design index for the given type and keeps the renderer child sized and placed for that
    /// type. Size is recomputed only when the type changes, so a repeat call for the same type
    /// keeps the current scale.
    /// </summary>
    protected void SetMesh(int index, AttachmentPointType attachmentType)
    {
        _meshIndex = index;
        
        MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
        meshFilter.sharedMesh = attachmentType == AttachmentPointType.Branch ? branchMeshes[_meshIndex] : blobMeshes[_meshIndex];

        Renderer thisRenderer = GetComponentInChildren<Renderer>();
        Bounds bounds = thisRenderer.bounds;
        
        if (_meshType != attachmentType)
        {
            float particleSize = Random.Range(minMaxSize.x, minMaxSize.y);
            float meshScaling = 1;
            
            if (attachmentType == AttachmentPointType.Blob)
            {
                meshScaling = 8;

                if (_targetCharacter != null && _targetCharacter.blueprint.type == PlantTypeID.FernAmaumau)
                {
                    meshScaling = 5;
                }
            }

            // The random size is divided by the renderer's bounds diagonal and multiplied by the
            // type factor. With size 0.5, diagonal 2 and a blob target this gives 0.5 / 2 × 8 = 2.
            // A zero diagonal gives infinity, and the scale is then left as it was.
            float meshTarget = (particleSize / bounds.size.magnitude * meshScaling);

            if (!float.IsInfinity(meshTarget))
            {
                thisRenderer.transform.localScale = Vector3.one * meshTarget;
            }
        }

        if (attachmentType == AttachmentPointType.Branch)
        {
            // Moves the renderer up so the bottom of its bounds sits at the flower's pivot height.
            // It then gets a small random tilt and a yaw of up to ±40 degrees, so branch flowers
            // vary.
            thisRenderer.transform.position += Vector3.up * (transform.position.y - thisRenderer.bounds.min.y); 
            thisRenderer.transform.localRotation =
                Quaternion.Euler(new Vector3(Random.Range(-2f, 2f), Random.Range(-40f, 40f), Random.Range(-5f, 5f)));
        }
        else
        {
            // Blob meshes sit straight, slightly above the point.
            thisRenderer.transform.localRotation = Quaternion.identity;
            thisRenderer.transform.localPosition = Vector3.up * 0.05f;
        }

        _meshType = attachmentType;
    }

    protected override void Destroy()
    {
    }

    /// <summary>
    /// Returns the flower to the pool: it is unparented, scaled to 1 and deactivated, and only then
    /// is the manager told. A later Setup restores the rest of its state.
    /// </summary>
    public void Free()
    {
        if (gameObject != null)
        {
            transform.parent = null;
            transform.localScale = Vector3.one;
            gameObject.SetActive(false);
            _state = State.Idle;
            _isDettaching = false;
        }

        if (ToyManager.Instance != null)
        {
            ToyManager.Instance.FreeAttachingFlower(this);
        }
    }
    
    #region REUSABLE

    public void PrepareForRecycle()
    {
    }

    public void Unretain()
    {
    }

    public void Retain()
    {
    }

    /// <summary>
    /// Retain and Unretain do nothing, so the count depends only on whether the GameObject is
    /// active: 0 when inactive and 1 otherwise.
    /// </summary>
    public int GetRetainCount()
    {
        if (!gameObject.activeSelf)
            return 0;
        return 1;
    }
    #endregion
}
