/*
 * Pushes a plant's joints away from the top of a crossbreed container on every late tick, so the
 * plant appears fitted inside the bottle. BottleFitter owns a list of BottleFixedTransform
 * entries. SetBottle stores the container and tells each entry whether it applies to that bottle
 * type. LateSetup has each entry find its matching joints under the plant and record their rest
 * pose. LateTick then has each entry recompute its correction from that recorded rest pose rather
 * than the current pose, so corrections never build up across frames.
 */
using System;
using System.Collections.Generic;
using Altered.Colossus;
using UnityEngine;

[Serializable]
public class BottleFitter : UpdateManagedBehaviour, ILateTickable, ILateSetuppable
{
    [NonSerialized]
    public CharacterPlant plant;
    
    [NonSerialized]
    public CrossBreedContainer bottle;

    public BottleFixedTransform[] fixedTransforms;

    /// <summary>
    /// Destroy sets this, and LateTick then stops writing to joints.
    /// </summary>
    private bool _destroyed = false;
    /// <summary>
    /// LateSetup clears this when the scene has no CrossBreedController, which turns LateTick into
    /// a no-op.
    /// </summary>
    private bool _shouldUpdate = true;
    
    public bool useTopBottleMask = true;

    public BottleFitter()
    {

    }

    /// <summary>
    /// The bottle must already be assigned through SetBottle. LateSetup reads its affectLegs here,
    /// and entries tied to a bottle type only cache their joints if SetBottle has already enabled
    /// them.
    /// </summary>
    public void LateSetup()
    {
        CrossBreedController controller = GameManager.Instance.GetCurrentSceneController<CrossBreedController>();

        if(controller == null)
        {
            _shouldUpdate = false;
            return;
        }

        _shouldUpdate = true;

        plant = gameObject.GetComponent<CharacterPlant>();
        List<Transform> unaffectedTransforms = null;

        // - Cache
        for (int i = 0; i < fixedTransforms.Length; i++)
        {
            var fix = fixedTransforms[i];
            fix.Setup(this);

            // When the bottle leaves legs alone, the knee and leg physics joints are searched only
            // once, when first needed, and then excluded from each entry's correction.
            if(!bottle.affectLegs)
            {
                if(unaffectedTransforms == null)
                {
					unaffectedTransforms = plant.transform.FindAllMatchingRecursively("knee_._jnt_phys|leg_._jnt_phys", false);
                }
                if(unaffectedTransforms != null)
                {
                    fix.SetUnaffectedTransforms(unaffectedTransforms);
                }
            }
        }
        // - ! Cache
    }

    public void LateTick()
    {
        if (!_shouldUpdate || bottle == null || _destroyed)
            return;

        for (int i = 0; i < fixedTransforms.Length; i++)
        {
            fixedTransforms[i].Resolve();
        }
    }

    protected override void Destroy()
    {
        _destroyed = true;
    }
    
    /// <summary>
    /// Call this before LateSetup, because BottleFixedTransform.Setup depends on the flag that
    /// SetBottle sets on each entry.
    /// </summary>
    public void SetBottle(CrossBreedContainer bottle)
    {
        this.bottle = bottle;

        for (int i = 0; i < fixedTransforms.Length; i++)
        {
            var fix = fixedTransforms[i];

            fix.SetBottle(bottle.bottleType);
        }
    }
}

/// <summary>
/// One configured correction. Each joint under the plant whose name matches jointInfo is moved,
/// scaled and rotated toward the max correction values as its rest position nears the bottle's top
/// pivot.
/// </summary>
[Serializable]
public class BottleFixedTransform
{
    public string jointInfo;
    
    public BottleTargetEnum bottleTarget = BottleTargetEnum.None;

    public float toPivotOffset;
    /// <summary>
    /// Vertical distance over which the correction fades in. It must not be zero, because Resolve
    /// divides by it.
    /// </summary>
    public float maxDistanceLerp = 1.5f;

    public Vector3 maxTranslationCorrection = Vector3.zero;
    public Vector3 maxScaleCorrection = Vector3.one;
    public Vector3 maxRotationCorrection = Vector3.zero;
	public bool useTransformSign;

    private BottleFixTransInfo[] _trans;

    private BottleFitter _bottleFitter;

    private bool _shouldUpdate = false;

    /// <summary>
    /// An entry with a bottleTarget only caches joints after SetBottle has matched its type.
    /// Otherwise _trans stays null, and SetUnaffectedTransforms skips the entry.
    /// </summary>
    public void Setup(BottleFitter fitter)
    {
        if (bottleTarget == BottleTargetEnum.None || _shouldUpdate)
        {
            _bottleFitter = fitter;

            var transforms = fitter.plant.transform.FindAllMatchingRecursively(jointInfo, false);

            _trans = new BottleFixTransInfo[transforms.Count];

            for (int j = 0; j < transforms.Count; j++)
            {
                _trans[j] = new BottleFixTransInfo(transforms[j], fitter.plant.transform);
            }
        }
    }
    
    public void SetBottle(BottleTargetEnum bottle)
    {
        _shouldUpdate = bottleTarget == BottleTargetEnum.None || bottleTarget == bottle;
    }

    /// <summary>
    /// Matching joints get applyCorrection set to false, so Resolve never writes to them and they
    /// keep whatever pose other code gives them.
    /// </summary>
    public void SetUnaffectedTransforms(List<Transform> transforms)
    {
        if (_trans == null)
            return;

        for (int t = 0; t < transforms.Count; ++t)
        {
            var transform = transforms[t];

            for (int i = 0; i < _trans.Length; i++)
            {
                var tr = _trans[i];
                
                if(tr.transform == transforms[t])
                {
                    tr.applyCorrection = false;
                }
            }
        }
    }

    public void Resolve()
    {
        if (_shouldUpdate)
        {
            for (int i = 0; i < _trans.Length; i++)
            {
                var trans = _trans[i];

                if (trans.applyCorrection)
                {
                    var constraint = _bottleFitter.bottle.topOfContainerPivot.position;
                    // The rest position is placed under the parent's current transform, so the
                    // correction is not fed back into the next frame's distance.
                    var local = trans.transform.parent.TransformPoint(trans.originalLocalPosition);

                    // Example with maxDistanceLerp 1.5: a dist of 0.75 gives t = 0.5, and a dist
                    // of 1.5 or more gives t = 0, meaning no correction. When the rest position
                    // sits above pivot plus offset, dist is negative and t grows past 1.
                    var dist = constraint.y - local.y + toPivotOffset;

                    dist = Mathf.Min(maxDistanceLerp, dist);

                    var t = 1f - dist / maxDistanceLerp;

                    float distForward = local.z - constraint.z;

                    // Fade for joints that start far forward while the pivot is very low. For
                    // example, distForward 3.5 scales t by 0.5, and distForward 6 or more scales
                    // it to 0, since Mathf.Lerp clamps its factor.
                    if(distForward > 1f && constraint.y < -10f)
                    {
                        t *= Mathf.Lerp(1f, 0f, (distForward - 1f) / 5f);
                    }
                 
                    trans.transform.localPosition = trans.originalLocalPosition +Utils.MemberWiseLerp(Vector3.zero, maxTranslationCorrection, t);
                    trans.transform.localScale = trans.originalLocalScale + Utils.MemberWiseLerp(Vector3.zero, maxScaleCorrection, t);
					// With useTransformSign set, the rotation is multiplied by the joint's side
					// sign, so joints on opposite sides of the plant rotate as mirror images.
					trans.transform.localEulerAngles = trans.originalLocalRotation + ( useTransformSign ? trans.sign : 1f) * Utils.MemberWiseLerp (Vector3.zero, maxRotationCorrection, t);
                }
            }
        }
    }

    class BottleFixTransInfo
    {
        public BottleFixTransInfo(Transform transform, Transform plantTrans)
        {
            this.transform = transform;
            // This is +1 or -1 depending on which side of the plant root the joint starts on in
            // world x. Mathf.Sign returns +1 for exactly 0.
            this.sign = Mathf.Sign(transform.position.x - plantTrans.position.x);
            this.originalLocalPosition = transform.localPosition;
            this.originalLocalRotation = transform.localEulerAngles;
            this.originalLocalScale = transform.localScale;
            this.originalParentOffset = transform.parent.TransformVector(originalLocalPosition);
        }

        public Transform transform;

        public Vector3 originalParentOffset;

        public Vector3 originalLocalPosition;
        public Vector3 originalLocalScale;
        
        public Vector3 originalLocalRotation;
        
        public float sign = 1f;

        [NonSerialized]
        public bool applyCorrection = true;
    }
}
