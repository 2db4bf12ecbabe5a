using UnityEngine;
using System.Collections;

/// <summary>
/// Class of functions for creating oneshot GameObjects for plants in specified poses
/// </summary>
public class PoseManager : MonoBehaviour
{
    
    [System.Serializable]
    public class Pose
    {
        public AnimationClip mainPose;
        public AnimationClip mouthPose;
        public AnimationClip[] eyePoses;
        public Vector3 lookDir = Vector3.forward;
    }

    private static PoseManager _runtimeSnapshotAgent;
    private static GameObject _retainedXBreedPose;
    private static int _retainedXBreedId = -1;

    /// <summary>
    /// Creates a static snapshot GameObject from a plant & pose
    /// </summary>
    /// <param name="plant">The plant that the pose is being generated for</param>
    /// <param name="pose">Body animation clip set</param>
    /// <param name="eyePose">Eye animation data</param>
    /// <param name="mouthPose">Mouth animation data</param>
    public static GameObject CreatePoseForPlant(CharacterPlant plant, Pose pose, Pose eyePose = null, Pose mouthPose = null)
    {
        //fill temporary arrays with plant mouth/eye pose lookup gameObject animations
        var mouths = plant.attachmentPoints.GetAccessories<MouthAccessory>();
        var eyes = plant.attachmentPoints.GetAccessories<EyeAccessory>();

        //stop any jiggle motion processes
        JiggleBone[] jiggles = plant.GetComponentsInChildren<JiggleBone>(true);
        foreach(JiggleBone j in jiggles) j.Stop(true);

        // Facing is reset before legs and clips are sampled, so the snapshot always faces world
        // forward whatever way the plant was turned.
        plant.transform.forward = Vector3.forward; //reset forward transform

        //movement that can cause overlapping leg bodies reset
        CharacterLeg[] legs = plant.GetComponents<CharacterLeg>();
        foreach (CharacterLeg l in legs)
        {
            l.ResetTransforms();  
        }

        //disabling plant animator component to manipulate lookat transform vectors
        plant.animator.enabled = false; 

        //sample pose animation
        pose.mainPose.SampleAnimation(plant.animator.gameObject, pose.mainPose.length);        
            
        //SampleAnimation samples a pose at given time

        var mouthClip = pose.mouthPose;
        if (mouthPose != null)
            mouthClip = mouthPose.mouthPose;

        //sample the mouth pose animations
        for (int i = 0; i < mouths.Count; i++)
        {
            mouths[i].animator.enabled = false;
            mouthClip.SampleAnimation(mouths[i].animator.gameObject, mouthClip.length);
        }

        //go down the eyes in order, always skipping the odd _squint ones
        //set eye type based on the pose index

        var eyeClips = pose.eyePoses;
        if (eyePose != null)
            eyeClips = eyePose.eyePoses;
        
        //let's sort out the squinting poses first
        //this is because the default pose is the one without _squint in the name, not the first one necessarily
        bool[] squints = new bool[eyeClips.Length];
        int defaultPose = -1;
        for (int i = 0; i < eyeClips.Length; i++)
        {
            // A pose counts as squint when "_squint" appears anywhere in its clip name.
            // defaultPose ends up as the last non-squint index, or -1 when there is none.
            squints[i] = eyeClips[i].name.Contains("_squint");
            if (!squints[i])
                defaultPose = i;
        }

        int index = 0;
        //sample the eyepose animations
        for (int i = 0; i < eyes.Count; i++)
        {
            eyes[i].animator.enabled = false;
            int newIndex = index;
            //first let's see if we know for sure that the next one is not a squint one
            for (int j = 0; j < squints.Length; j++)
            {
                // Starts one past the last picked pose and wraps, so successive eyes cycle through
                // non-squint poses. With poses [a, a_squint, b] and index 0, the first eye gets 2
                // (b), the next wraps to 0 (a).
                int idx = (newIndex + j + 1) % squints.Length;
                if (!squints[idx])
                {
                    newIndex = idx;
                    break;
                }
            }
            //if we didn't find a useful thing...
            if (newIndex == index)
            {
                newIndex = Mathf.Max(defaultPose, 0);
            }
            //otherwise the new index becomes the current index
            else
            {
                index = newIndex;
            }
            //set the desired eyepose to screen
            eyeClips[newIndex].SampleAnimation(eyes[i].gameObject, eyeClips[newIndex].length);
            for(int j = 0; j < eyes[i].lookAtTransforms.Length; j++)
                eyes[i].lookAtTransforms[j].Reset();
        }

        //instantiate the GameObject that has *just* mesh-related components that need to be converted
        //to a static "stamp"-pose
        return CreateSnapshot(plant.gameObject);
    }

    /// <summary>
    /// Creates a mesh "snapshot" GameObject that will not rotate or do anything special
    /// </summary>
    /// <param name="go">GO usually the body of a character</param>
    public static GameObject CreateSnapshot(GameObject go)
    {
        // Strips "(Clone)" so a snapshot of an instantiated plant is named after its prefab, e.g.
        // "Rose(Clone)" becomes "Rose_pose".
        GameObject pose = new GameObject(go.name.Replace("(Clone)", string.Empty) + "_pose");
        pose.transform.CopyTRS(go.transform);
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            CopyRenderer(pose.transform, renderers[i]);
        }
        return pose;
    }

    /// <summary>
    /// Copies a renderer to a new parent as a MeshRenderer
    /// </summary>
    /// <param name="parent">Parent transform</param>
    /// <param name="fromRenderer">Target renderer</param>
    private static void CopyRenderer(Transform parent, Renderer fromRenderer)
    {
        GameObject go = new GameObject(fromRenderer.name);        
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        MeshFilter filter = go.AddComponent<MeshFilter>();
        renderer.sharedMaterials = fromRenderer.sharedMaterials;
        bool skipscale = false;

        // Skinned meshes are baked into a new Mesh owned by the snapshot. Plain meshes share the
        // source mesh asset, so changing it later also changes the snapshot.
        if (fromRenderer as SkinnedMeshRenderer != null)
        {
            Mesh mesh = new Mesh();
            (fromRenderer as SkinnedMeshRenderer).BakeMesh(mesh);
            filter.sharedMesh =  mesh;
        }
        else
        {
            filter.sharedMesh = fromRenderer.GetComponent<MeshFilter>().sharedMesh;
            skipscale = true;
        }

        go.transform.CopyTRS(fromRenderer.transform);
        if (skipscale)
            go.transform.localScale = fromRenderer.transform.lossyScale;
        // Parenting after the transform copy keeps the copied values as world values, since the
        // parent is not set during the copy.
        go.transform.parent = parent;
    }


    /// <summary>
    /// Gets the cached prefab for the latest cross-bred plant.
    /// If it is not cached yet, starts caching it and returns null.
    /// </summary>
    /// <returns>An instance of the last cross-bred plant, or null while it is not cached</returns>
    public static GameObject GetPoseForCrossBreed()
    {
        // The cache is valid only while the stored id matches the latest cross-breed id. Callers
        // get a fresh active instance and own it; the retained template stays inactive.
        if(_retainedXBreedPose != null && _retainedXBreedId == GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed())
        {
            GameObject go = Instantiate(_retainedXBreedPose);
            go.SetActive(true);
            return go;
        }
        else 
        {
            // A miss starts the snapshot without waiting for it, so the caller gets null now and a
            // pose on a later call.
            CachePoseForCrossBreed();
        }        
        return null;
    }

    public static void CachePoseForCrossBreed()
    {
        int latestCrossBreedID = GameManager.Instance.applicationDataManager.GetIdOfLatestCrossBreed();

        //nothing has changed or user hasn't bred this type yet - let's just return
        if (_retainedXBreedId == latestCrossBreedID || latestCrossBreedID < 0)
            return;

        //we are already in processing a snapshot, so we return.
        //technically, this should never happen unless we get the call to snapshot
        //before we can finish processing the breed
        if (_runtimeSnapshotAgent)
            return;

        //instantiate a new PoseManager
        _retainedXBreedId = latestCrossBreedID;
        var managerGO = new GameObject("PoseManager").AddComponent<PoseManager>();
        _runtimeSnapshotAgent = managerGO;
        _runtimeSnapshotAgent.StartCoroutine(_runtimeSnapshotAgent.TakeCrossBreedSnapshot());
    }

    IEnumerator TakeCrossBreedSnapshot()
    {
        //first we instantiate the cross bred plant with a small delay
        var plant = GameManager.Instance.plantManager.InstantiatePlant(_retainedXBreedId, Vector3.right * 1000f);
        // The plant is spawned far off to the side, and the short wait gives its setup time to run
        // before it is posed.
        yield return new WaitForSeconds(0.1f);
        var hub = Resources.Load<GameObject>("ChartPoseHub").GetComponent<ChartPoseHub>();
        //find the correct eye and mouth poses to display it in
        var crossBreedID = plant.saveData.breedAttributes.plantIdCurves;
        var personality = plant.GetPersonality();
        // An eye or mouth id of 0 falls back to the blueprint's default accessory.
        PoseBlueprint eyePose = hub.FindPoseForEyeID((int)plant.saveData.eyeID == 0 ? plant.blueprint.eyeAccessory : plant.saveData.eyeID, personality, PlantTypeID.None, PlantTypeID.None);
        PoseBlueprint mouthPose = hub.FindPoseForMouthID((int)plant.saveData.mouthID == 0 ? plant.blueprint.mouthAccessory : plant.saveData.mouthID, personality);
        //then we make calculate the pose transform to front facing transform by using the method above
        var pose = CreatePoseForPlant(plant, hub.GetPoseFromId(plant.GetPlantType()).pose, eyePose ? eyePose.pose : null, mouthPose ? mouthPose.pose : null);
        //if somehow we got here, destroy the existing pose
        if (_retainedXBreedPose)
            Destroy(_retainedXBreedPose);
        //store the cross breed for future use
        _retainedXBreedPose = pose;
        // The stored template is kept inactive and survives scene loads; GetPoseForCrossBreed
        // hands out active copies of it.
        _retainedXBreedPose.SetActive(false);
        DontDestroyOnLoad(_retainedXBreedPose);
        //destroy the plant and the runtime agent MonoBehaviour
        Destroy(plant.gameObject);
        Destroy(gameObject);
    }
}
