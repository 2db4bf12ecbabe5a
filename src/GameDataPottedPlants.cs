/*
 * Builds a potted plant's blueprint in code from one name, with a bottom, a middle and a top
 * segment blueprint. Each segment has one prefab: an Animation, a "mesh" child with an empty mesh
 * and a material made from the shader found by the segment's name, and a "locator" child one unit
 * up that becomes the segment's growing pivot.
 */
using UnityEngine;

public static partial class GameData
{
	/// <summary>
	/// How a plant grows in a pot: a base, a top and middle segments, one unit high each, whose
	/// growing pivot carries the next one.
	/// </summary>
	private static PottedPlantBlueprint PottedPlant(string name)
	{
		PottedPlantBlueprint blueprint = ScriptableObject.CreateInstance<PottedPlantBlueprint>();
		// For example, "Cactus" yields "CactusPotted", with segments "CactusBottom",
		// "CactusMiddle" and "CactusTop".
		blueprint.name = name + "Potted";
		blueprint.bottomSegmentBlueprint = Segment(name + "Bottom");
		blueprint.middleSegmentBlueprint = Segment(name + "Middle");
		blueprint.topSegmentBlueprint = Segment(name + "Top");
		blueprint.silhouetteModifier = new PottedPlantSilhouetteModifier { leftSilhouette = new SilhouetteCurve(), rightSilhouette = new SilhouetteCurve() };
		blueprint.segmentStructureModifier = new PottedPlantSegmentStructure();
		return blueprint;
	}

	private static PottedPlantSegmentBlueprint Segment(string name)
	{
		PottedPlantSegmentBlueprint blueprint = ScriptableObject.CreateInstance<PottedPlantSegmentBlueprint>();
		blueprint.name = name;
		// An empty array rather than null, so code looping over the configs finds none.
		blueprint.materialConfigs = new PottedPlantMaterialBlueprint[0];
		GameObject segment = new GameObject(name);
		segment.AddComponent<Animation>();
		GameObject mesh = new GameObject("mesh");
		mesh.transform.SetParent(segment.transform, false);
		mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
		mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name)) { name = name };
		GameObject pivot = new GameObject("locator");
		pivot.transform.SetParent(segment.transform, false);
		// The next segment grows from here, so segments stack one unit apart.
		pivot.transform.localPosition = Vector3.up;
		PottedPlantSegment prefab = segment.AddComponent<PottedPlantSegment>();
		prefab.growingPivot = pivot.transform;
		blueprint.prefabs = new[] { prefab };
		return blueprint;
	}
}
