/// <summary>
/// The scene controllers' base; for now it holds which scene was loaded before the current one.
/// </summary>
public class SceneController
{
	public static int previousLoadedScene;
	public static string previousLoadedSceneName;
}
