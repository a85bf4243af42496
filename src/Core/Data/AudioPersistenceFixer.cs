/*
 * Runs one pass over the scene after a short wait. It looks for components that count as volume
 * controllers, either by type name or because they have a LoadSettings method. On each one it
 * calls, by reflection, LoadSettings and then a fixed series of parameterless refresh methods. It
 * then looks up VolumeManager and VolumeControl across all loaded assemblies and calls their
 * Refresh, first through a static Instance and then as a static method. Nothing is shared between
 * calls except the read-only name table, and no result flows back to the caller other than log
 * output.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Core.Data
{
    /// <summary>
    /// Defensive monobehaviour that attempts to ensure audio settings persisted by SaveManager
    /// are applied on scene load. It will:
    ///  - find components in the current scene that look like volume controllers,
    ///  - invoke commonly-named refresh/apply methods (via reflection) so that the UI updates,
    ///  - optionally attempt calling static/singleton update methods if present.
    ///
    /// This approach is non-invasive: it doesn't require knowing the names of every volume
    /// component up-front and is robust to differing implementations across your project.
    /// </summary>
    [DisallowMultipleComponent]
    public class AudioPersistenceFixer : MonoBehaviour
    {
        /// <summary>
        /// Matched case-sensitively against the simple type name (Type.Name, without namespace).
        /// </summary>
        private static readonly string[] KnownNames = new[]
        {
            "VolumeSlider",
            "VolumeControl",
            "VolumeManager",
            "VC_VolumeSlider",
            "VolumeUI"
        };

        private async UniTaskVoid Start()
        {
            // Give other Awake/OnEnable a moment to run and initialize.
            await UniTask.Yield();

            // Set only when a LoadSettings call completes. Components refreshed through the other
            // methods do not count, so the "none detected" message can still print after refreshes
            // ran.
            bool foundAny = false;
            // A single try wraps the scan and every fallback. An exception escaping it ends the
            // pass and skips any remaining components and fallbacks, for example from HasMethod
            // when a type overloads LoadSettings.
            try
            {
                // Find all MonoBehaviours in the scene (including inactive)
                var monoBehaviours = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                // Includes components on inactive objects and disabled components, so they also
                // receive the calls below.
                foreach (var mb in monoBehaviours)
                {
                    var t = mb.GetType();
                    // A component passes if its type name is in KnownNames, contains "Volume" in
                    // any case, or has an instance LoadSettings method. For example,
                    // MasterVolumeSlider passes by substring and a SettingsPanel with LoadSettings
                    // passes by method.
                    if (!KnownNames.Contains(t.Name) && t.Name.IndexOf("Volume", StringComparison.OrdinalIgnoreCase) < 0 && !HasMethod(t, "LoadSettings"))
                        continue;

                    // This component looks like a volume controller.
                    if (InvokeIfExists(mb, "LoadSettings"))
                        foundAny = true;

                    // Also call refresh/apply methods so the UI matches SaveManager values.
                    InvokeIfExists(mb, "UpdateValue");
                    // Each name is tried on its own in this fixed order. A missing method is
                    // skipped silently and a throwing one is logged without stopping the rest.
                    InvokeIfExists(mb, "Apply");
                    InvokeIfExists(mb, "ApplyToMixer");
                    InvokeIfExists(mb, "Refresh");
                    InvokeIfExists(mb, "RefreshSlider");
                    InvokeIfExists(mb, "UpdateAudio");
                }

                // Fallback: attempt to call common singleton/static update methods by type name
                TryInvokeSingletonMethod("VolumeManager", "Instance", "Refresh");
                TryInvokeSingletonMethod("VolumeControl", "Instance", "Refresh");
                // These static attempts run whatever the scan found. The singleton calls above
                // need an instance Refresh, while these need a static Refresh.
                TryInvokeStaticMethod("VolumeManager", "Refresh");
                TryInvokeStaticMethod("VolumeControl", "Refresh");
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AudioPersistenceFixer] Exception during initialization: {ex}");
            }

            if (foundAny)
            {
                Debug.Log("[AudioPersistenceFixer] Applied saved volume settings on startup.");
            }
            else
            {
                Debug.Log("[AudioPersistenceFixer] No explicit volume components detected; attempted global refreshes.");
            }
        }

        /// <summary>
        /// Searches public and non-public instance methods by name. Unlike InvokeIfExists it does
        /// not catch the AmbiguousMatchException that GetMethod throws when the name has several
        /// overloads.
        /// </summary>
        private static bool HasMethod(Type t, string methodName)
        {
            var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m != null;
        }

        /// <summary>
        /// Returns true only when the method is found and the call finishes. A method that needs
        /// arguments fails with TargetParameterCountException when given null arguments, and an
        /// exception thrown inside the method arrives wrapped in TargetInvocationException. In both
        /// cases the failure is logged and the result is false.
        /// </summary>
        private static bool InvokeIfExists(MonoBehaviour mb, string methodName)
        {
            try
            {
                var t = mb.GetType();
                var method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(mb, null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AudioPersistenceFixer] Failed to invoke '{methodName}' on {mb.GetType().FullName}: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Returns quietly when the type or the static parameterless method is absent, and logs
        /// only on a call or a failure.
        /// </summary>
        private static void TryInvokeStaticMethod(string typeName, string methodName)
        {
            try
            {
                var t = FindTypeByName(typeName);
                if (t == null) return;
                var m = t.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null)
                {
                    m.Invoke(null, null);
                    Debug.Log($"[AudioPersistenceFixer] Called static {typeName}.{methodName}()");
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AudioPersistenceFixer] Error invoking static {typeName}.{methodName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads a static member named instanceMemberName to get an instance, then calls an
        /// instance method on it. A missing type, member, null instance or missing method all end
        /// quietly.
        /// </summary>
        private static void TryInvokeSingletonMethod(string typeName, string instanceMemberName, string methodName)
        {
            try
            {
                var t = FindTypeByName(typeName);
                if (t == null) return;

                object instance = null;
                // Try property first
                var prop = t.GetProperty(instanceMemberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // The property takes precedence: if it exists but returns null, the field is not
                // consulted and nothing is invoked.
                if (prop != null)
                {
                    instance = prop.GetValue(null);
                }
                else
                {
                    // Then try field
                    var field = t.GetField(instanceMemberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        instance = field.GetValue(null);
                    }
                }

                if (instance != null)
                {
                    // The method is looked up on the resolved type t, not on the runtime type of
                    // the instance.
                    var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m != null)
                    {
                        m.Invoke(instance, null);
                        Debug.Log($"[AudioPersistenceFixer] Called {typeName}.{instanceMemberName}.{methodName}()");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AudioPersistenceFixer] Error invoking singleton {typeName}.{instanceMemberName}.{methodName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Scans loaded assemblies in AppDomain order and returns the first type whose simple Name
        /// or FullName equals typeName. A bare name such as VolumeManager therefore matches in any
        /// namespace, and the first assembly wins.
        /// </summary>
        private static Type FindTypeByName(string typeName)
        {
            try
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = asm.GetTypes();
                    }
                    catch
                    {
                        // An assembly whose GetTypes throws, such as with
                        // ReflectionTypeLoadException, is skipped whole rather than searched
                        // partially.
                        continue;
                    }

                    var t = types.FirstOrDefault(x => x.Name == typeName || x.FullName == typeName);
                    if (t != null)
                        return t;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AudioPersistenceFixer] Error finding type {typeName}: {ex.Message}");
            }
            return null;
        }
    }
}
