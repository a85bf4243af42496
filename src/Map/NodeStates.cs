/*
 * Lists the states a map node can be in: locked, visited or attainable.
 */
namespace Map
{
    public enum NodeStates
    {
        Locked,
        Visited,
        Attainable
    }
}
