/*
 * Builds one hidden, recoloured instance per plant type when the component wakes, and hands them
 * out by type. Awake walks every PlantTypeID value and asks GetPosePrefab for the matching
 * inspector prefab. It instantiates that prefab, replaces each renderer material through a fresh
 * MaterialCache, and applies the color set named by the type's blueprint. Each instance is stored
 * at the index equal to its type's numeric value, which is where GetPoseFromId reads it back.
 * Awake must run before GetPoseFromId, because the array is created there.
 */
using UnityEngine;
public class ChartPoseMeshHub : MonoBehaviour
{
	public GameObject algae_marimo;
	public GameObject algae_sealettuce;
	public GameObject algae_watermelonsnow;
	public GameObject fern_amaumau;
	public GameObject fern_autumn;
	public GameObject fern_horsetail;
	public GameObject fern_japanese;
	public GameObject fern_maidenhair;
	public GameObject fern_ostrich;
	public GameObject fern_skeletonfork;
	public GameObject flower_cactus;
	public GameObject flower_daisy;
	public GameObject flower_dandelion;
	public GameObject flower_drosera;
	public GameObject flower_lily;
	public GameObject flower_lupine;
	public GameObject flower_orchid;
	public GameObject flower_passion;
	public GameObject flower_rafflesia;
	public GameObject flower_sun;
	public GameObject flower_thistle;
	public GameObject moss_andreaea;
	public GameObject moss_glittering;
	public GameObject moss_hypnum;
	public GameObject moss_peat;
	public GameObject moss_redbog;
	public GameObject tree_bamboo;
	public GameObject tree_baobab;
	public GameObject tree_birch;
	public GameObject tree_coconut;
	public GameObject tree_larch;
	public GameObject tree_oak;
	public GameObject tree_pine;
	public GameObject tree_willow;
	public GameObject tree_yucca;
	/// <summary>
	/// Indexed by the numeric PlantTypeID value; slots for types without a prefab stay null.
	/// </summary>
	private GameObject[] _instantiatedPoses;
	/// <summary>
	/// Maps each plant type to its prefab field. A type not listed here, or a listed field left
	/// unassigned in the inspector, yields null, which Awake takes as "no pose for this type".
	/// </summary>
	private GameObject GetPosePrefab(PlantTypeID id)
	{
		switch (id)
		{
		case PlantTypeID.FernJapanese:
			return fern_japanese;
		case PlantTypeID.FernMaidenHair:
			return fern_maidenhair;
		case PlantTypeID.FernSkeletonFork:
			return fern_skeletonfork;
		case PlantTypeID.FernHorsetail:
			return fern_horsetail;
		case PlantTypeID.FernAutumn:
			return fern_autumn;
		case PlantTypeID.FernOstrich:
			return fern_ostrich;
		case PlantTypeID.FernAmaumau:
			return fern_amaumau;
		case PlantTypeID.AlgaeWaterMelonSnow:
			return algae_watermelonsnow;
		case PlantTypeID.AlgaeSeaLettuce:
			return algae_sealettuce;
		case PlantTypeID.AlgaeMarimo:
			return algae_marimo;
		case PlantTypeID.MossAndreaea:
			return moss_andreaea;
		case PlantTypeID.MossPeat:
			return moss_peat;
		case PlantTypeID.MossGlittering:
			return moss_glittering;
		case PlantTypeID.MossHypnum:
			return moss_hypnum;
		case PlantTypeID.MossRedBog:
			return moss_redbog;
		case PlantTypeID.TreePine:
			return tree_pine;
		case PlantTypeID.TreeLarch:
			return tree_larch;
		case PlantTypeID.TreeBaobab:
			return tree_baobab;
		case PlantTypeID.TreeWillow:
			return tree_willow;
		case PlantTypeID.TreeCoconut:
			return tree_coconut;
		case PlantTypeID.TreeBamboo:
			return tree_bamboo;
		case PlantTypeID.TreeOak:
			return tree_oak;
		case PlantTypeID.TreeYucca:
			return tree_yucca;
		case PlantTypeID.TreeBirch:
			return tree_birch;
		case PlantTypeID.FlowerCactus:
			return flower_cactus;
		case PlantTypeID.FlowerThistle:
			return flower_thistle;
		case PlantTypeID.FlowerDandelion:
			return flower_dandelion;
		case PlantTypeID.FlowerLily:
			return flower_lily;
		case PlantTypeID.FlowerLupine:
			return flower_lupine;
		case PlantTypeID.FlowerSun:
			return flower_sun;
		case PlantTypeID.FlowerDaisy:
			return flower_daisy;
		case PlantTypeID.FlowerPassion:
			return flower_passion;
		case PlantTypeID.FlowerRafflesia:
			return flower_rafflesia;
		case PlantTypeID.FlowerDrosera:
			return flower_drosera;
		case PlantTypeID.FlowerOrchid:
			return flower_orchid;
		default:
			return null;
		}
	}
	private void Awake()
	{
		// The array length is the member count, but entries are stored at the enum's numeric
		// value, so this relies on PlantTypeID values running from 0 to one below that count.
		int[] typeValues = System.Enum.GetValues(typeof(PlantTypeID)) as int[];
		_instantiatedPoses = new GameObject[typeValues.Length];
		for (int i = 0; i < typeValues.Length; i++)
		{
			PlantTypeID plantTypeID = (PlantTypeID)typeValues[i];
			GameObject posePrefab = GetPosePrefab(plantTypeID);
			if (!(posePrefab == null))
			{
				// The type is turned into a plant id and then into a blueprint, whose
				// colorSetIndex picks the colors applied below.
				PlantBlueprint blueprint = GameManager.Instance.plantManager.GetBlueprintFromID(GameManager.Instance.plantManager.GetPlantIdForType(plantTypeID));
				GameObject pose = Object.Instantiate(posePrefab);
				_instantiatedPoses[(int)plantTypeID] = pose;
				Renderer poseRenderer = pose.GetComponent<Renderer>();
				MaterialCache materialCache = new MaterialCache();
				// Edits to this array only reach the renderer once it is assigned back after the
				// loop.
				Material[] sharedMaterials = poseRenderer.sharedMaterials;
				for (int j = 0; j < sharedMaterials.Length; j++)
				{
					// Each slot is replaced by the material the cache returns for it, and that
					// material's render queue is set to 1994.
					Material material = materialCache.Get(sharedMaterials[j]);
					material.renderQueue = 1994;
					sharedMaterials[j] = material;
				}
				poseRenderer.sharedMaterials = sharedMaterials;
				Color32[] colorSet = PlantManager.GetColorSets()[blueprint.colorSetIndex];
				// The cache receives the same color set for both of its arguments.
				materialCache.SetColorSet(colorSet, colorSet);
				// Instances start inactive; a caller that gets one from GetPoseFromId decides when
				// to show it.
				pose.SetActive(value: false);
			}
		}
	}
	/// <summary>
	/// Returns null for an id outside the array, such as (PlantTypeID)(-1), and for any type that
	/// had no prefab at Awake.
	/// </summary>
	public GameObject GetPoseFromId(PlantTypeID id)
	{
		int index = (int)id;
		if (index >= 0 && index < _instantiatedPoses.Length)
		{
			return _instantiatedPoses[index];
		}
		return null;
	}
}
