using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class GameData
{
	/// <summary>
	/// The chart's pose for each plant type, which the cross-breed snapshot samples: a body clip,
	/// a mouth clip and an open and a squinting eye clip, named after the hub's field.
	/// </summary>
	private static Object ChartPoses()
	{
		GameObject go = new GameObject("ChartPoseHub");
		ChartPoseHub hub = go.AddComponent<ChartPoseHub>();
		foreach (FieldInfo field in typeof(ChartPoseHub).GetFields())
		{
			PoseBlueprint blueprint = ScriptableObject.CreateInstance<PoseBlueprint>();
			blueprint.name = field.Name;
			blueprint.pose = new PoseManager.Pose
			{
				mainPose = new AnimationClip { name = field.Name, length = 1f },
				mouthPose = new AnimationClip { name = field.Name + "_mouth", length = 1f },
				eyePoses = new[] { new AnimationClip { name = field.Name + "_eyes", length = 1f }, new AnimationClip { name = field.Name + "_eyes_squint", length = 1f } }
			};
			field.SetValue(hub, blueprint);
		}
		return go;
	}
}
