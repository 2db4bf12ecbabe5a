// Temporary: the two members of issue 5's classes that the title uses, until issue 5 brings
// CharacterPlant and CharacterAnimationCurvesBlueprint into the build; then this file is deleted.
using UnityEngine;
public class CharacterPlant : MonoBehaviour
{
	public static bool sayHelloOnSceneLoad = false;
}
public class CharacterAnimationCurvesBlueprint : ScriptableObject
{
}
