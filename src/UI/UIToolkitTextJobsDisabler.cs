/*
 * At startup, before the splash screen, the code gives a runtime TextSettings to every loaded
 * PanelSettings that lacks one, using a font asset built from a built-in font when it can. It also
 * prewarms the loaded TextCore font assets. It then creates a hidden, persistent object that
 * repeats those two steps once per frame for a while after it starts and after each scene load.
 * Finally it tries to set the job worker count to zero and to switch off the UI Toolkit text job
 * system, probing by reflection in a fixed order and stopping at the first hook that works. Each
 * helper catches its own exceptions, so a missing internal API ends in a log line or a null rather
 * than a failed startup.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UI {
    public static class UIToolkitTextJobsDisabler {
        /// <summary>
        /// The same name is looked up with GameObject.Find before a new object is created under it.
        /// </summary>
        private const string BootstrapperObjectName = "[UITK] Text Bootstrapper";

        /// <summary>
        /// Scene content may not be in memory yet at BeforeSplashScreen, so
        /// Resources.FindObjectsOfTypeAll can miss PanelSettings and font assets here;
        /// BootstrapperRunner repeats the same steps later for that reason.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        private static void DisableIfPresent() {
            try {
                // These three steps run before the job probing and regardless of its outcome.
                BootstrapPanelTextSettings();
                PrewarmFontAssets();
                EnsureBootstrapperExists();

                // Workaround: force single-threaded job execution.
                bool forcedSingleThreaded = TryForceSingleThreadedJobs(out var jobMessage);
                // The message is null only when the JobsUtility type itself was not found.
                if (jobMessage != null) {
                    Debug.Log(jobMessage);
                }

                // If the internal type is absent, the method returns quietly after the
                // worker-count step has already run.
                var targetType = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements.UITKTextJobSystem");
                if (targetType == null) {
                    return;
                }

                // The probes run in order: a writable static bool property, then SetEnabled(bool),
                // then a parameterless Disable(), then a bool field. Each one returns as soon as
                // it succeeds, so at most one hook is ever touched.
                var enabledProp = targetType.GetProperty("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (enabledProp != null && enabledProp.PropertyType == typeof(bool) && enabledProp.CanWrite) {
                    enabledProp.SetValue(null, false);
                    Debug.Log("UITK: Disabled text job system via 'enabled' property.");
                    return;
                }

                var setEnabled = targetType.GetMethod("SetEnabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
                if (setEnabled != null) {
                    setEnabled.Invoke(null, new object[] { false });
                    Debug.Log("UITK: Disabled text job system via 'SetEnabled(bool)' method.");
                    return;
                }

                var disable = targetType.GetMethod("Disable", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (disable != null) {
                    disable.Invoke(null, null);
                    Debug.Log("UITK: Disabled text job system via 'Disable()' method.");
                    return;
                }

                // The bool fields are kept in an array because the diagnostic dump below reuses
                // them.
                var staticBoolFields = targetType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(bool)).ToArray();
                foreach (var field in staticBoolFields) {
                    // The first field whose lowercased name contains "enable" is set to false. For
                    // example, "isEnabled" lowers to "isenabled" and matches, while a name like
                    // "isDisabled" does not.
                    if (field.Name.ToLowerInvariant().Contains("enable")) {
                        field.SetValue(null, false);
                        Debug.Log($"UITK: Disabled text job system via field '{field.Name}'.");
                        return;
                    }
                }

                // If no direct toggle is found, dump candidates for diagnosis.
                var fieldDump = string.Join(", ", staticBoolFields.Select(f => f.Name));
                var propDump = string.Join(", ", targetType.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(bool)).Select(p => p.Name));
                // Only methods with zero or one parameter whose names mention enable or disable
                // are listed, formatted as Name(ParamTypes), for example SetEnabled(Boolean).
                var methodDump = string.Join(", ", targetType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.GetParameters().Length <= 1 && (m.Name.ToLowerInvariant().Contains("enable") || m.Name.ToLowerInvariant().Contains("disable")))
                    .Select(m => $"{m.Name}({string.Join(",", m.GetParameters().Select(p => p.ParameterType.Name))})"));

                // The warning fires only when neither the worker-count workaround nor a direct
                // toggle worked; otherwise the same dump is logged at info level.
                if (!forcedSingleThreaded) {
                    Debug.LogWarning($"UITK: Could not find a toggle to disable text job system (API changed?). BoolFields=[{fieldDump}] BoolProps=[{propDump}] Methods=[{methodDump}]");
                } else {
                    Debug.Log($"UITK: No direct toggle found; using JobWorkerCount=0 workaround. BoolFields=[{fieldDump}] BoolProps=[{propDump}] Methods=[{methodDump}]");
                }
            }
            catch (Exception ex) {
                // Exceptions from reflection calls, such as TargetInvocationException, end up here
                // and are logged without being rethrown.
                Debug.LogWarning($"UITK: Failed to disable text job system: {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Each call builds at most one font asset, then fills textSettings only on PanelSettings
        /// where it is still null. Panels that already have settings are skipped, so repeated calls
        /// from the runner change only newly loaded panels.
        /// </summary>
        private static void BootstrapPanelTextSettings() {
            try {
                var panelSettingsAssets = Resources.FindObjectsOfTypeAll<PanelSettings>();
                if (panelSettingsAssets == null || panelSettingsAssets.Length == 0) {
                    return;
                }

                var runtimeFont = TryGetBuiltinRuntimeFont();
                var fontAsset = TryCreateFontAsset(runtimeFont);

                // The property is looked up by reflection and must have a setter, or the whole
                // step is skipped.
                var propInfo = typeof(PanelSettings).GetProperty("textSettings", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (propInfo == null || !propInfo.CanWrite) {
                    return;
                }

                var textSettingsType = propInfo.PropertyType;
                // The type must derive from ScriptableObject because the instance is made with
                // ScriptableObject.CreateInstance.
                if (textSettingsType == null || !typeof(ScriptableObject).IsAssignableFrom(textSettingsType)) {
                    return;
                }

                // Both a property and a field named defaultFontAsset are looked up; the writable
                // property is preferred and the field is the fallback.
                var defaultFontProp = textSettingsType.GetProperty("defaultFontAsset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var defaultFontField = textSettingsType.GetField("defaultFontAsset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                int assigned = 0;
                foreach (var panelSettings in panelSettingsAssets) {
                    if (panelSettings == null) {
                        continue;
                    }

                    var existing = propInfo.GetValue(panelSettings);
                    if (existing != null) {
                        continue;
                    }

                    // The TextSettings is still created and assigned when no font asset was built;
                    // it then keeps whatever default font CreateInstance gives it.
                    var created = ScriptableObject.CreateInstance(textSettingsType);
                    if (fontAsset != null) {
                        if (defaultFontProp != null && defaultFontProp.CanWrite) {
                            defaultFontProp.SetValue(created, fontAsset);
                        } else if (defaultFontField != null) {
                            defaultFontField.SetValue(created, fontAsset);
                        }
                    }

                    propInfo.SetValue(panelSettings, created);
                    assigned++;
                }

                // Logging only on a nonzero count keeps the runner's repeated calls from writing a
                // line every frame.
                if (assigned > 0) {
                    Debug.Log($"UITK workaround: Assigned runtime TextSettings to {assigned} PanelSettings assets.");
                }
            }
            catch (Exception ex) {
                Debug.LogWarning($"UITK workaround: BootstrapPanelTextSettings failed: {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// LegacyRuntime.ttf is tried first, and Arial.ttf second when the first returns null or
        /// throws. The method returns null if both fail.
        /// </summary>
        private static Font TryGetBuiltinRuntimeFont() {
            try {
                var legacyRuntime = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                if (legacyRuntime != null) {
                    return legacyRuntime;
                }
            }
            catch {
                // Ignore and fallback
            }

            try {
                return Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// The method returns object because FontAsset is resolved by name from the TextCore
        /// module. It uses the first static CreateFontAsset that takes exactly one Font, and any
        /// failure gives null so the caller leaves the default font unset.
        /// </summary>
        private static object TryCreateFontAsset(Font font) {
            try {
                if (font == null) {
                    return null;
                }

                var fontAssetType = Type.GetType("UnityEngine.TextCore.Text.FontAsset, UnityEngine.TextCoreTextEngineModule");
                if (fontAssetType == null) {
                    return null;
                }

                var createFontAsset = fontAssetType
                    .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == "CreateFontAsset" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Font));

                if (createFontAsset == null) {
                    return null;
                }

                return createFontAsset.Invoke(null, new object[] { font });
            }
            catch {
                return null;
            }
        }

        private static void PrewarmFontAssets() {
            try {
                // This is the same type lookup by name as in TryCreateFontAsset; when the module
                // is missing, prewarming is skipped.
                var fontAssetType = Type.GetType("UnityEngine.TextCore.Text.FontAsset, UnityEngine.TextCoreTextEngineModule");
                if (fontAssetType == null) {
                    return;
                }

                // Use the generic method: Resources.FindObjectsOfTypeAll<FontAsset>()
                var findAll = typeof(Resources)
                    .GetMethods(BindingFlags.Static | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == "FindObjectsOfTypeAll" && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0)
                    ?.MakeGenericMethod(fontAssetType);

                if (findAll == null) {
                    return;
                }

                // The result is only known to be a FontAsset[] at runtime, hence the cast to
                // Array.
                var all = (Array)findAll.Invoke(null, null);
                if (all == null || all.Length == 0) {
                    return;
                }

                // If ReadFontAssetDefinition is missing, the loop skips every item, read stays 0,
                // and nothing is logged.
                var readDef = fontAssetType.GetMethod("ReadFontAssetDefinition", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                int read = 0;
                foreach (var item in all) {
                    if (item == null || readDef == null) {
                        continue;
                    }

                    readDef.Invoke(item, null);
                    read++;
                }

                if (read > 0) {
                    Debug.Log($"UITK workaround: Prewarmed {read} TextCore FontAssets.");
                }
            }
            catch (Exception ex) {
                Debug.LogWarning($"UITK workaround: PrewarmFontAssets failed: {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
        /// DontDestroyOnLoad keeps it alive across scene loads, so its sceneLoaded handler keeps
        /// firing.
        /// </summary>
        private static void EnsureBootstrapperExists() {
            try {
                if (GameObject.Find(BootstrapperObjectName) != null) {
                    return;
                }

                var go = new GameObject(BootstrapperObjectName) {
                    hideFlags = HideFlags.HideAndDontSave
                };
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent<BootstrapperRunner>();
            }
            catch {
                // ignore
            }
        }

        /// <summary>
        /// Returns true when a worker-count setter was found and used, including when the count was
        /// already 0, and false otherwise. For example, an old value of 8 gives the message "Forced
        /// JobsUtility.JobWorkerCount 8 -&gt; 0".
        /// </summary>
        private static bool TryForceSingleThreadedJobs(out string message) {
            message = null;

            try {
                // JobsUtility is looked up by name in the assembly that holds JobHandle.
                var jobsUtilityType = typeof(Unity.Jobs.JobHandle).Assembly
                    .GetType("Unity.Jobs.LowLevel.Unsafe.JobsUtility");
                if (jobsUtilityType == null) {
                    return false;
                }

                var workerCountProp = jobsUtilityType.GetProperty(
                    "JobWorkerCount",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                );
                if (workerCountProp != null && workerCountProp.PropertyType == typeof(int) && workerCountProp.CanWrite) {
                    int oldValue = (int)workerCountProp.GetValue(null);
                    // The write is skipped when the count is already 0, but the method still
                    // reports success.
                    if (oldValue != 0) {
                        workerCountProp.SetValue(null, 0);
                        message = $"UITK workaround: Forced JobsUtility.JobWorkerCount {oldValue} -> 0";
                    } else {
                        message = "UITK workaround: JobsUtility.JobWorkerCount already 0";
                    }
                    return true;
                }

                var setWorkerCount = jobsUtilityType.GetMethod(
                    "SetJobWorkerCount",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(int) },
                    null
                );
                // This is the fallback when JobWorkerCount is not a writable int property.
                if (setWorkerCount != null) {
                    setWorkerCount.Invoke(null, new object[] { 0 });
                    message = "UITK workaround: Called JobsUtility.SetJobWorkerCount(0)";
                    return true;
                }

                // With no setter found, static property names and method names mentioning "worker"
                // or "job" are collected so the caller's log shows what the type does offer.
                var jobsUtilityProps = string.Join(", ", jobsUtilityType
                    .GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Select(p => p.Name));
                var jobsUtilityMethods = string.Join(", ", jobsUtilityType
                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name.ToLowerInvariant().Contains("worker") || m.Name.ToLowerInvariant().Contains("job"))
                    .Select(m => m.Name));
                message = "UITK workaround: Could not force job worker count. JobsUtility props=[" + jobsUtilityProps + "] methods=[" + jobsUtilityMethods + "]";
                return false;
            }
            catch (Exception ex) {
                message = "UITK workaround: Failed to force single-threaded jobs: " + ex.GetType().Name + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The runner retries the text bootstrap after startup and after every scene load, once per
        /// frame, for up to MaxAttempts frames.
        /// </summary>
        private sealed class BootstrapperRunner : MonoBehaviour {
            private const int MaxAttempts = 20;
            /// <summary>
            /// All running coroutines share this counter. If a scene load starts a new coroutine
            /// while an earlier one is still looping, both stop once the shared count reaches
            /// MaxAttempts.
            /// </summary>
            private int _attempts;

            /// <summary>
            /// Subscribing in OnEnable and unsubscribing in OnDisable keeps the handler attached
            /// only while the component is active.
            /// </summary>
            private void OnEnable() {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
            }

            private void OnDisable() {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= HandleSceneLoaded;
            }

            private void Start() {
                StartCoroutine(RetryBootstrap());
            }

            private void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
                // Resetting the counter gives each newly loaded scene a fresh set of attempts.
                _attempts = 0;
                StartCoroutine(RetryBootstrap());
            }

            private System.Collections.IEnumerator RetryBootstrap() {
                while (_attempts < MaxAttempts) {
                    _attempts++;
                    BootstrapPanelTextSettings();
                    PrewarmFontAssets();
                    // Yielding null waits one frame between attempts, so 20 attempts span about 20
                    // frames.
                    yield return null;
                }
            }
        }
    }
}
