/*
 * Sets up and drives the lab's potted plants found among this object's children. Setup must run
 * first: it gathers the pots, gives each the shared segment animations, registers this manager on
 * the current LabController and creates a null segment. Growth and the queries fan out over every
 * pot. The halo indicators are shown on each pot, then faded through one shared material copy by a
 * coroutine that finally disables them and clears the two status flags.
 */
using UnityEngine;
using System.Collections;

public class PottedPlantManager : UpdateManagedBehaviour, ISetuppable
{
	//all potted plants
	private PottedPlant[] _pottedPlants;    
    public Transform particleCollisionPlane;
	
	//ring material
	private Material _haloMaterial;
    [System.NonSerialized] public bool isHaloIndicatorAnimating;
    [System.NonSerialized] public bool isHaloIndicatorOn;
    [System.NonSerialized] private PottedPlantSegmentAnimations pottedPlantSegmentsAnimations;

    //null segment machine
    [System.NonSerialized] public PottedPlantSegment nullSegment;

    public static int growthInterval = 30;
    public static int growthIncreaseFactor = 2;
    public static int growthMaxInterval = 24 * 3600;

    public void Setup() {
        _pottedPlants = GetComponentsInChildren<PottedPlant>();
        pottedPlantSegmentsAnimations = Resources.Load<PottedPlantSegmentAnimations>("PottedPlants/PottedSegmentAnimations");        
        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            _pottedPlants[i].segmentsAnimations = pottedPlantSegmentsAnimations;
        }
        LabController labCont = GameManager.Instance.GetCurrentSceneController<LabController>();
        labCont.pottedPlantManager = this;
        // Parented to this manager, so it goes when the manager's object is destroyed; it is
        // placed 42 units below the world origin.
        nullSegment = new GameObject("NullSegment").AddComponent<PottedPlantSegment>();
        nullSegment.transform.parent = transform;
        nullSegment.transform.position = Vector3.down * 42f;        
        //plants were potted during lab is open
        if(labCont.seedlingManager.GetSeedlings().Count > 0) ShowPotIndicators();        
    }

	public void GrowPlants()
	{
        for (int i = 0; i < _pottedPlants.Length; i++)
		{
            PottedPlant pot = _pottedPlants[i];
            pot.Grow();
        }
	}

    public PottedPlant GetNextPottedPlant()
    {   
        // Starts from the first pot and the current time, so a pot replaces it only when its
        // potted time is strictly earlier. With times of now-10 and now-50 the second pot wins,
        // and if no pot is earlier than now the first is returned. An empty array throws here.
        PottedPlant nextPotPlant = _pottedPlants[0];   
        long minTime = Timestamp.Now();        

        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            PottedPlant potPlant = _pottedPlants[i];
            long potTime = potPlant.GetPottedTime();
            if (potTime < minTime)
            {
                minTime = potTime;
                nextPotPlant = potPlant;
            }
        }
        return nextPotPlant;
    }

    public void ShowPotIndicators()
    {
        isHaloIndicatorAnimating = true;
        isHaloIndicatorOn = true;
        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            PottedPlant potPlant = _pottedPlants[i];
            potPlant.halo.Show();
        }
    }

    public void HidePotIndicators(PottedPlant pressedPottedPlant)
    {
        // The fade runs on a copy of the first pot's material, made at the first hide and set back
        // after each fade. The pressed pot keeps the material it has, its original unless an
        // earlier hide gave it the copy.
        if (_haloMaterial == null) _haloMaterial = new Material(_pottedPlants[0].halo.haloRenderer.sharedMaterial);

        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            PottedPlant potPlant = _pottedPlants[i];
            if(potPlant != pressedPottedPlant) potPlant.halo.haloRenderer.sharedMaterial = _haloMaterial;
        }
        StartCoroutine(FadeIndicator());
    }

    public PottedPlant[] GetPottedPlants()
    {
        return _pottedPlants;
    }

    //returns the time window, in seconds, in wich the first segment animation will play out
    //from any of the potted plants (x inclusive) to (y exclusive)
    public Vector2 GetPottedPlantNextGrowingSegment() {
        // Picks the pot with the narrowest window, y minus x, not the earliest start: windows
        // (5,20) and (0,30) give (5,20). Pots without a plant are skipped, and if none has one the
        // result stays (-infinity, +infinity). Ties keep the first pot found.
        Vector2 nextSeg = new Vector2(float.NegativeInfinity, float.PositiveInfinity);
        float minSeg = Mathf.Infinity;   
        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            PottedPlant potPlant = _pottedPlants[i];
            if (!potPlant.HasPlant) continue;
            Vector2 seg = _pottedPlants[i].SecondsLeftToGrowNextSegment(); 
            float segDiff = seg.y - seg.x;                       
            if (segDiff < minSeg) {
                minSeg = segDiff;
                nextSeg = seg;
            }
        }
        return nextSeg;
    }

    private IEnumerator FadeIndicator()
	{
		float time = 0;
		int fadeID = Shader.PropertyToID("_fadeLimitRange");
        float fade = _haloMaterial.GetFloat(fadeID);

        while (time < 1)
		{
            _haloMaterial.SetFloat(fadeID, Mathf.Lerp(fade, 0, time));
            yield return null;
            // Advancing at half the frame time makes the fade last about two seconds.
            time += Time.deltaTime * 0.5f;
		}

        for (int i = 0; i < _pottedPlants.Length; i++)
        {
            _pottedPlants[i].halo.Disable();
        }
        // Restoring the start value after the halos are disabled lets the next hide fade from the
        // same level.
        _haloMaterial.SetFloat(fadeID, fade);
        isHaloIndicatorOn = false;
        isHaloIndicatorAnimating = false;		
	}

    protected override void Destroy()
    {
        // The copy was created with new Material, so it is destroyed here.
        if(_haloMaterial != null) {
            Destroy(_haloMaterial);
            _haloMaterial = null;
        }
    }
}
