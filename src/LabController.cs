using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lab: places the current plant and its seedlings, lets them walk where touched, shows the
/// tutorial on the first launch and makes a tapped potted plant the current plant.
/// </summary>
public class LabController : SceneController, ILateSetuppable, ITickable, ITouchReceiver
{
	[Header("Lab")]
	public LabCameraController labCameraController;
	public GroundDeformer groundDeformer;
	public WateringCan wateringCan;
	public LabWorkStation[] workStations;
	public TutorialManager tutorialManager;
	public SeedlingManager seedlingManager;
	public StrengthBasedParticleSystemPool poofParticles;

	[System.NonSerialized]
	public PottedPlantManager pottedPlantManager;
	[System.NonSerialized]
	public List<CharacterPlant> allPlants = new List<CharacterPlant>();
	[System.NonSerialized]
	public VicinityGraph vicinityGraph = new VicinityGraph();

	private PlantsTouchProxy _plantsTouchProxy;
	private PottedPlant _touchedPottedPlant;

	public Camera camera
	{
		get { return labCameraController.labCamera.camera; }
	}

	public override void Setup()
	{
		base.Setup();
		seedlingManager.Init(currentPlant);
		allPlants.AddRange(seedlingManager.GetSeedlings());
		vicinityGraph.Init(allPlants);
		_plantsTouchProxy = new PlantsTouchProxy(allPlants);
		poofParticles.Setup("poof");
		tutorialManager.Init(this);
		FadeQuad.Instance.FadeInLoading();
		guiController.AppearGUI();
	}

	/// <summary>
	/// The tutorial queues its camera moves once the camera has set up.
	/// </summary>
	public void LateSetup()
	{
		if (tutorialManager.ShouldShowTutorial())
		{
			tutorialManager.ShowTutorial();
		}
	}

	protected override void Destroy()
	{
		base.Destroy();
		tutorialManager.Destroy();
		seedlingManager.Destroy();
		vicinityGraph.Destroy();
		if (_plantsTouchProxy != null)
		{
			_plantsTouchProxy.Destroy();
		}
	}

	public void Tick()
	{
		if (IsLoadingScene() && ShouldLoadDelayedScene())
		{
			LoadDelayedScene();
		}
	}

	/// <summary>
	/// The new plant takes the place of the old one, in the lab and in the plant list.
	/// </summary>
	protected override void SetCurrentPlant(int plantId)
	{
		base.SetCurrentPlant(plantId);
		CharacterPlant previousPlant = currentPlant;
		currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
		currentPlant.SetLocomotion(new LabLocomotion());
		labCameraController.SetFixedCameraFollow(currentPlant.transform);
		if (previousPlant == null)
		{
			allPlants.Add(currentPlant);
			return;
		}
		currentPlant.transform.position = previousPlant.transform.position;
		allPlants[allPlants.IndexOf(previousPlant)] = currentPlant;
		// The graph's nodes hold the plants it was made with.
		vicinityGraph.Destroy();
		vicinityGraph = new VicinityGraph();
		vicinityGraph.Init(allPlants);
		poofParticles.Get().Play(previousPlant.transform.position, Quaternion.identity, 1f);
		Destroy(previousPlant.gameObject);
		// The deformer keeps the plant it bulges around from its setup.
		groundDeformer.Setup();
	}

	/// <summary>
	/// The home button leaves the lab for the title.
	/// </summary>
	public override void TransitionBack()
	{
		TransitionTo("TitleScene");
	}

	public void OnCharacterFootstep(Vector3 position, CharacterPlant character)
	{
		ToyManager.Instance.OnCharacterFootstep(position, character);
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			GameManager.Instance.applicationDataManager.SaveData();
		}
	}

	/// <summary>
	/// The potted plant with a segment within 1.5 units of the touch, at the pot's depth.
	/// </summary>
	private PottedPlant PottedPlantAt(STTouch touch)
	{
		PottedPlant[] pottedPlants = pottedPlantManager.GetPottedPlants();
		for (int i = 0; i < pottedPlants.Length; i++)
		{
			PottedPlant pottedPlant = pottedPlants[i];
			if (!pottedPlant.HasPlant)
			{
				continue;
			}
			Vector3 position = SimplyTouch.PositionAtZPerspective(touch.Position, pottedPlant.transform.position.z);
			for (int j = 0; j < pottedPlant.segments.Count; j++)
			{
				if (Vector2.Distance(pottedPlant.segments[j].GetCenterPosition(), position) < 1.5f)
				{
					return pottedPlant;
				}
			}
		}
		return null;
	}

	public int GetTouchPriority()
	{
		// Above the plants, so a tap on a potted plant standing behind one still picks it.
		return 4;
	}

	/// <summary>
	/// Takes a new touch on a potted plant, unless seedlings wait to be potted, when the pots take it.
	/// </summary>
	public bool ShouldReceiveTouch(STTouch touch)
	{
		if (touch.State != STTouchState.Press || IsPreparingSceneLoad() || seedlingManager.IsActive())
		{
			return false;
		}
		_touchedPottedPlant = PottedPlantAt(touch);
		return _touchedPottedPlant != null;
	}

	public void ReceiveTouch(STTouch touch)
	{
		int plantId = GameManager.Instance.applicationDataManager.GetDataForPotID(_touchedPottedPlant.potID).plantID;
		if (plantId != currentPlant.saveData.id)
		{
			ChangeCurrentPlant(plantId);
		}
	}
}
