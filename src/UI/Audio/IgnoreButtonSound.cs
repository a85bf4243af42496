using UnityEngine;

namespace UI.Audio
{
    /// <summary>
    /// Apply to any Button that should NOT play the UI sound.
    /// </summary>
    public class IgnoreButtonSound : MonoBehaviour { }
}
