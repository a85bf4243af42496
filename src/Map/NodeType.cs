/*
 * Lists the kinds of map node, from minor and elite enemies to rest sites, stores and the boss.
 */
using UnityEngine;

namespace Map
{
    public enum NodeType
    {
        MinorEnemy,
        EliteEnemy,
        RestSite,
        Treasure,
        Store,
        Boss,
        Mystery
    }
}
