// Stand-in for Unity's Camera and Gizmos, not Unity's code. Nothing is rendered: a camera keeps its orthographic size
// and takes its aspect from the stand-in's Screen; Gizmos draw nothing (there is no editor). The host's look shows where a
// camera is and its orthographic size.
namespace UnityEngine
{
    public sealed class Camera : Behaviour, IHostView
    {
        [SerializeField] private float _orthographicSize = 5f;

        /// <summary>Half the height of the view in world units.</summary>
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }

        /// <summary>Width over height of the screen.</summary>
        public float aspect => (float)Screen.width / Screen.height;

        string IHostView.HostView() => $"(camera at {transform.position}, size {_orthographicSize:0.00})";
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
