// The evolution manager as the stations hold it: the camera targets beside the plant, the seed's
// flights (out of the plant, idling left of it, down to where the plant stands), the seed prefab
// and its particles, and the chart that comes down when a new plant is found. The station
// builders call Join once the plant's attach point and the cameras are placed.
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

public static class EvolutionSetup
{
    public static EvolutionManager Join(SceneController controller)
    {
        EvolutionManager evolution = Object.FindObjectOfType<EvolutionManager>();
        if (evolution == null)
        {
            evolution = Art.Fill(new GameObject("EvolutionManager").AddComponent<EvolutionManager>());
        }
        Vector3 plant = controller.currentCharacterAttachPoint.position;
        float cameraZ = Camera.main.transform.position.z;
        evolution.cameraZoomInTarget = SceneParts.Place(evolution.transform, "cameraZoomInTarget", new Vector3(plant.x, plant.y + 2f, cameraZ + 5f));
        evolution.cameraZoomInTargetSeedFlyDown = SceneParts.Place(evolution.transform, "cameraZoomInTargetSeedFlyDown", new Vector3(plant.x, plant.y + 1f, cameraZ + 5f));

        // Spline points are relative to the plant's x, which the manager adds when the seed spawns;
        // the first point of each is set to where the flight starts.
        Vector3 idle = new Vector3(-2.5f, plant.y + 5f, plant.z - 1f);
        evolution.spitSpline = Flight(evolution, "spitSpline", new Vector3(0f, plant.y + 2f, plant.z), new Vector3(0f, plant.y + 7f, plant.z), new Vector3(-2.5f, plant.y + 7f, plant.z), idle);
        evolution.fartSpline = Flight(evolution, "fartSpline", new Vector3(0f, plant.y + 0.5f, plant.z), new Vector3(1f, plant.y + 3f, plant.z), new Vector3(-2.5f, plant.y + 7f, plant.z), idle);
        evolution.flyDownSpline = Flight(evolution, "flyDownSpline", idle, new Vector3(-2f, plant.y + 8f, plant.z), new Vector3(plant.x, plant.y + 3f, plant.z), new Vector3(plant.x, plant.y, plant.z - 1f));
        // The seed keeps its size while it falls and after it lands, and idles in place.
        evolution.flyDownSpline.sizeCurve = Flat(0f);
        evolution.landingBounceX = Flat(1f);
        evolution.landingBounceY = Flat(1f);
        evolution.seedIdleX = Flat(0f);
        evolution.seedIdleY = Flat(0f);
        evolution.seedIdleScale = Flat(1f);

        evolution.seedPrefab = Engine.Asset(Seed);
        evolution.seedParticlesPrefab = Engine.Asset(() => new GameObject("seedParticlesPrefab").AddComponent<ParticleSystem>());
        if (controller.chartOpener == null)
        {
            controller.chartOpener = Chart(controller);
        }
        return evolution;
    }

    private static EvolutionManager.SeedFlyingSpline Flight(EvolutionManager evolution, string name, params Vector3[] points)
    {
        EvolutionManager.SeedFlyingSpline flight = Art.Fill(new EvolutionManager.SeedFlyingSpline());
        flight.rotationAngle = Vector3.forward;
        flight.spline = SceneParts.Place(evolution.transform, name, Vector3.zero).gameObject.AddComponent<PlaygroundSplines.PlaygroundSpline>();
        flight.spline.controlPoints = points;
        return flight;
    }

    /// <summary>
    /// The seed: two shell halves, one mesh pair for each seed type, a collider to tap it by, and
    /// the receiver of its open clip's event.
    /// </summary>
    private static GameObject Seed()
    {
        GameObject go = new GameObject("Seed");
        Seed seed = Art.Fill(go.AddComponent<Seed>());
        seed.animator = go.AddComponent<Animator>();
        seed.leftFilter = Half(go, "left");
        seed.rightFilter = Half(go, "right");
        seed.graphics = new Seed.SeedGraphicsContainer[3];
        for (int i = 0; i < seed.graphics.Length; i++)
        {
            Seed.SeedType type = (Seed.SeedType)i;
            seed.graphics[i] = new Seed.SeedGraphicsContainer { type = type, leftMesh = new Mesh { name = "leftMesh" + type }, rightMesh = new Mesh { name = "rightMesh" + type } };
        }
        go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
        go.AddComponent<SeedEventReceiver>();
        go.AddComponent<SeedOpenClip>().animator = seed.animator;
        return go;
    }

    private static MeshFilter Half(GameObject seed, string name)
    {
        GameObject half = new GameObject(name);
        half.transform.SetParent(seed.transform, false);
        Art.Renderer(half, name);
        return half.AddComponent<MeshFilter>();
    }

    /// <summary>
    /// The seed's animator controller: either open trigger plays its open clip, whose last frame
    /// calls the event receiver, as the clip's event does in the game.
    /// </summary>
    public class SeedOpenClip : MonoBehaviour
    {
        public Animator animator;
        public float length = 0.5f;
        private float _openedAt = -1f;

        private void Update()
        {
            if (_openedAt < 0f)
            {
                if (animator.enabled && (animator.GetBool("open1") || animator.GetBool("open2")))
                {
                    _openedAt = Time.time;
                }
            }
            else if (Time.time - _openedAt >= length)
            {
                enabled = false;
                GetComponent<SeedEventReceiver>().WasOpened();
            }
        }
    }

    /// <summary>
    /// The chart, hidden above the station until an evolution brings it down; as in the lab.
    /// </summary>
    private static ChartOpener Chart(SceneController controller)
    {
        Vector3 top = Camera.main.transform.position + Vector3.up * 12f;
        top.z = 0f;
        GameObject chartObject = new GameObject("ChartOpener");
        chartObject.transform.position = top;
        ChartOpener chartOpener = Art.Fill(chartObject.AddComponent<ChartOpener>());
        // One body for chart, connector and handle: the stand-in has no joints to hang them by, so
        // the force that pulls the handle down moves the chart itself. It is the root, so that the
        // bottom it is snapped to reads back exactly.
        Rigidbody body = chartObject.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 10f;
        chartOpener.chartRigidBody = body;
        chartOpener.connectorRigidBody = body;
        chartOpener.handleRigidBody = body;
        chartOpener.handleCollider = body.gameObject.AddComponent<BoxCollider>();
        chartOpener.handleRootTransform = SceneParts.Place(chartObject.transform, "handleRoot", top);
        chartOpener.chartDivisions = new[] { SceneParts.Place(chartObject.transform, "division", top) };
        chartOpener.screenshotRenderer = Art.Renderer(chartObject, "screenshotRenderer");
        chartOpener.screenshotTransform = chartOpener.screenshotRenderer.transform;
        chartObject.SetActive(false);
        return chartOpener;
    }

    /// <summary>A curve that holds one value for a second.</summary>
    private static AnimationCurve Flat(float value)
    {
        return new AnimationCurve(new Keyframe(0f, value), new Keyframe(1f, value));
    }
}
