/*
 * Reloads graphics settings one frame after start, optionally applies them and refreshes the UI,
 * and saves them when the component is disabled or the application quits. Every call to the
 * manager goes through reflection by method name, so a method the manager lacks is skipped
 * silently, and one that throws is logged as a warning without stopping the rest of the sequence.
 */
using System;
using System.Collections;
using System.Reflection;
using Ilumisoft.GraphicsControl;
using UnityEngine;

namespace Core.Data
{
    /// <summary>
    /// Forces graphics settings to reload and apply at the very start of the game,
    /// and saves them when disabled or on quit.
    /// Attach this to a persistent GameObject (pre-loaded/bootstrapper).
    /// </summary>
    public class GraphicsPersistenceFixer : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GraphicSettingsManager _manager;

        [Header("Options")]
        [SerializeField] private bool _applyAfterLoad = true;
        [SerializeField] private bool _syncUIAfterLoad = true;
        [SerializeField] private bool _saveOnDisable = true;
        [SerializeField] private bool _saveOnQuit = true;

        private void Awake()
        {
            if (_manager == null)
            {
                // Falls back to a manager on the same GameObject; Start still checks for null in
                // case none is found there.
                _manager = GetComponent<GraphicSettingsManager>();
            }
        }

        /// <summary>
        /// Load runs before apply and UI sync, so both of those act on the freshly loaded values.
        /// </summary>
        private IEnumerator Start()
        {
            // Wait one frame before loading.
            yield return null;

            if (_manager == null)
            {
                Debug.LogWarning("GraphicsPersistenceFixer: GraphicSettingsManager not found.");
                yield break;
            }

            // Force load
            InvokeIfExists(_manager, "LoadSettings");

            // Apply settings
            if (_applyAfterLoad)
            {
                InvokeIfExists(_manager, "ApplySettings");
            }

            // Refresh UI if available (UpdateUI or RefreshUI)
            if (_syncUIAfterLoad)
            {
                // RefreshUI is tried only when UpdateUI is missing or throws, because both cases
                // return false.
                if (!InvokeIfExists(_manager, "UpdateUI"))
                {
                    InvokeIfExists(_manager, "RefreshUI");
                }
            }
        }

        private void OnDisable()
        {
            if (_saveOnDisable)
            {
                InvokeIfExists(_manager, "SaveSettings");
            }
        }

        private void OnApplicationQuit()
        {
            if (_saveOnQuit)
            {
                InvokeIfExists(_manager, "SaveSettings");
            }
        }

        /// <summary>
        /// Finds an instance method of any visibility by name and calls it with no arguments.
        /// Returns true only when the call completes; a null target, a missing method or a thrown
        /// exception gives false.
        /// </summary>
        private static bool InvokeIfExists(object target, string methodName)
        {
            if (target == null)
            {
                return false;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo method = target.GetType().GetMethod(methodName, flags);
            if (method == null)
            {
                return false;
            }

            try
            {
                method.Invoke(target, Array.Empty<object>());
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"GraphicsPersistenceFixer: Failed to invoke {methodName}: {e.Message}");
                return false;
            }
        }
    }
}
