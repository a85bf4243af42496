// Stand-in for the map package (a layered run map of nodes), not its code: MapConfig holds the numbers
// a map is made from, MapGenerator.GetMap builds random layers of nodes from it (the last layer a
// single Boss), Map holds the nodes. NodeType and NodeStates come from src/Map. Written from what
// RunManager calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Map
{
    [CreateAssetMenu(menuName = "Map/MapConfig")]
    public class MapConfig : ScriptableObject
    {
        // Layers in a map, the boss layer included
        public int layers = 8;
        public int minNodesPerLayer = 2;
        public int maxNodesPerLayer = 4;
        // Types drawn at random for the nodes before the boss layer
        public List<NodeType> randomNodes = new List<NodeType>
        {
            NodeType.MinorEnemy, NodeType.MinorEnemy, NodeType.EliteEnemy, NodeType.RestSite,
            NodeType.Treasure, NodeType.Store, NodeType.Mystery
        };
    }

    [Serializable]
    public class Node
    {
        public NodeType nodeType;

        public Node(NodeType nodeType)
        {
            this.nodeType = nodeType;
        }
    }

    [Serializable]
    public class Map
    {
        public List<Node> nodes;

        public Map(List<Node> nodes)
        {
            this.nodes = nodes;
        }
    }

    public static class MapGenerator
    {
        public static Map GetMap(MapConfig config)
        {
            var nodes = new List<Node>();
            int layers = config.layers;

            for (int layer = 0; layer < layers; layer++)
            {
                bool bossLayer = layer == layers - 1;
                // Random.Range(int, int) excludes its max.
                int count = bossLayer ? 1 : UnityEngine.Random.Range(config.minNodesPerLayer, config.maxNodesPerLayer + 1);

                for (int i = 0; i < count; i++)
                {
                    NodeType type = bossLayer
                        ? NodeType.Boss
                        : config.randomNodes[UnityEngine.Random.Range(0, config.randomNodes.Count)];
                    nodes.Add(new Node(type));
                }
            }

            Debug.Log($"[MapGenerator] Map of {layers} layers, {nodes.Count} nodes (boss last).");
            return new Map(nodes);
        }
    }
}
