using UnityEngine;

/// <summary>
/// A room for the plant alone: a floor 10 wide between walls, a shelf floating above its left
/// half, the camera in front, and the parts that a plant reads from its scene. The controller
/// places the current plant at the centre of the floor and lets touch steer it.
/// </summary>
public static class PlantScene
{
    public class Controller : SceneController
    {
        protected override void SetCurrentPlant(int plantId)
        {
            currentPlant = GameManager.Instance.plantManager.InstantiatePlant(plantId, currentCharacterAttachPoint);
            currentPlant.SetLocomotion(new LabLocomotion());
        }
    }

    public static void Build()
    {
        Controller controller = new GameObject("Controller").AddComponent<Controller>();
        controller.currentCharacterAttachPoint = new GameObject("currentCharacterAttachPoint").transform;
        GameObject hubs = new GameObject("Hubs");
        AudioHub audioHub = Art.Fill(hubs.AddComponent<AudioHub>());
        ((SceneAudioHub)audioHub).general = audioHub;
        controller.audioHub = audioHub;
        controller.particleSystemHub = Art.Fill(hubs.AddComponent<ParticleSystemHub>());

        GameObject camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0f, 6f, -15f);
        camera.AddComponent<Camera>().orthographic = true;
        camera.GetComponent<Camera>().orthographicSize = 8f;
        SceneParts.Materials();
        SceneParts.Evolution();
        SceneParts.Curves();
        SceneParts.Shadows();

        CollisionManager collision = new GameObject("CollisionManager").AddComponent<CollisionManager>();
        collision.center = new GameObject("center").transform;
        collision.center.position = new Vector3(0f, 2f, 0f);
        collision.shelfs = new Collider[] { SceneParts.Box("Shelf", "Floor", new Vector3(-2.5f, 4f, 0f), new Vector3(4f, 0.4f, 4f)) };
        collision.pushingShelfs = new Collider[0];
        SceneParts.Box("Floor", "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 8f));
        SceneParts.Box("LeftWall", "Wall", new Vector3(-5.5f, 6f, 0f), new Vector3(1f, 14f, 8f));
        SceneParts.Box("RightWall", "Wall", new Vector3(5.5f, 6f, 0f), new Vector3(1f, 14f, 8f));
    }
}
