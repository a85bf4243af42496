using UnityEngine;
using Core.Data;

namespace Core.Events
{
    /// <summary>Fired when a scene completes its additive load and is ready to play.</summary>
    public readonly struct SceneLoadedEvent
    {
        /// <summary>
        /// Raised only after the additive load completes, so handlers can rely on the scene's
        /// objects existing.
        /// </summary>
        public SceneLoadedEvent(string sceneName) => SceneName = sceneName;
        public string SceneName { get; }
    }
}
