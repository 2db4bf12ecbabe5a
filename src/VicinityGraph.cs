/*
 * Keeps, for each plant in the current lab scene, the distance and unit direction to every plant,
 * and refreshes these on every tick. Init registers with the update manager and builds one node
 * per plant, each with one edge per plant, itself included. Tick recomputes each unordered pair
 * once and writes it into both nodes. Nodes and edges are addressed by their index in the
 * controller's allPlants, so that list must keep the order and count it had when the graph was
 * built.
 */
using UnityEngine;
using System.Collections.Generic;
using BELMEZA;

public class VicinityGraph : ITickable, IUpdateManaged
{
    List<Node> _graph = new List<Node>();
    List<CharacterPlant> _plants;

    public class Node
    {
        public CharacterPlant plant;
        public List<VicinityInfo> edges = new List<VicinityInfo>();

        /// <summary>
        /// Linear search over this node's edges; returns null if no edge points to the plant.
        /// </summary>
        public VicinityInfo VicinityInfoForPlant(CharacterPlant plant)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                VicinityInfo info = edges[i];

                if (info.toPlant == plant)
                {
                    return info;
                }
            }

            return null;
        }


    }

    public class VicinityInfo
    {
        public CharacterPlant toPlant;
        public float distance;
        public Vector3 direction;
    }

    #region  INIT
	public void Init(List<CharacterPlant> plants)
    {
        _plants = plants;
        UpdateManager.Add(this);
        SetupVicinityGraph();
	}

    public void Destroy()
    {
        UpdateManager.Remove(this);
    }
    #endregion

    #region ITickable

    public void Tick()
    {
        UpdateVicinityGraph();
    }
    #endregion

    /// <summary>
    /// Linear search over all nodes; returns null if the plant was never added.
    /// </summary>
    public Node GetNodeForPlant(CharacterPlant plant)
    {                     
        for (int i = 0; i < _graph.Count; i++)
        {
            Node node = _graph[i];
            if (node.plant == plant)
            {
                return node;
            }
        }

        return null;
    }

    void SetupVicinityGraph()
	{
        var controller = GameManager.Instance.GetCurrentSceneController<LabController>();
        // With no LabController the graph stays empty.
        if (controller == null)
            return;

        var plants = controller.allPlants;

        // Add all nodes
        for (int i = 0; i < plants.Count; i++)
        {
            var plant = plants[i];
            Node node = new Node();

            node.plant = plant;

            // Setting up edges between all other plants in graph
            for (int j = 0; j < plants.Count; j++)
            {
                var toPlant = plants[j];

                VicinityInfo info = new VicinityInfo();
                info.toPlant = toPlant;

                node.edges.Add(info);
            }

            _graph.Add(node);
        }
	}

	void UpdateVicinityGraph()
	{
        LabController controller = GameManager.Instance.GetCurrentSceneController<LabController>();
        if (controller == null)
            return;

        var plants = controller.allPlants;
        for (int i = 0; i < plants.Count; i++)
		{
            CharacterPlant fromPlant = plants[i];            
            Node fromNode = _graph[i];

            // Starting at i + 1 visits each pair once; with 3 plants this computes (0,1), (0,2)
            // and (1,2), and the mirrored edges are filled from the same result.
            for (int j = i + 1; j < plants.Count; j++)
            {
                CharacterPlant toPlant = plants[j];
                Node toNode = _graph[j];

                Vector3 diff = toPlant.transform.position - fromPlant.transform.position;

                float distance = diff.magnitude;
                // If two plants share a position, Unity's normalized returns a zero vector.
                Vector3 direction = diff.normalized;

                fromNode.edges[j].distance = distance;
                fromNode.edges[j].direction = direction;

                toNode.edges[i].distance = distance;
                // The reverse edge has the same distance and the opposite direction.
                toNode.edges[i].direction = -direction;
            }
		}
	}
}
