/*
 * Runs once before the first scene loads and uses reflection to switch off a static text job type
 * in the UI Toolkit module. The type is looked up by assembly-qualified name first, then by
 * scanning every loaded assembly. If neither lookup finds it, a warning is logged and nothing else
 * happens. Three static APIs are tried in a fixed order: a writable enabled property, a SetEnabled
 * method taking one bool, then a parameterless Disable method. The first one that fits is used and
 * the method returns. Any exception from lookup or invocation is caught and logged as a warning,
 * so startup goes on.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Project.Utils
{
    public static class UITextJobFixer
    {
        /// <summary>
        /// BeforeSceneLoad makes Unity call this static method by itself at startup, ahead of any
        /// scene object's Awake, so no caller is needed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void DisableUITKTextJobs()
        {
            try
            {
                Type jobSystemType = Type.GetType("UnityEngine.UIElements.UITKTextJobSystem, UnityEngine.UIElementsModule");
                if (jobSystemType == null)
                {
                    // The fallback asks each loaded assembly for the type by full name and keeps
                    // the first non-null result.
                    jobSystemType = AppDomain.CurrentDomain.GetAssemblies()
                        .Select(a => a.GetType("UnityEngine.UIElements.UITKTextJobSystem"))
                        .FirstOrDefault(t => t != null);
                }

                if (jobSystemType == null)
                {
                    Debug.LogWarning("UITextJobFixer: UITKTextJobSystem type not found; skipping.");
                    return;
                }

                bool disabled = false;

                // Static, public and non-public flags together let the lookup find a static member
                // of either visibility. SetValue and Invoke get null as the target because the
                // members are static.
                PropertyInfo property = jobSystemType.GetProperty("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(null, false);
                    disabled = true;
                    Debug.Log("UITextJobFixer: disabled UITK text jobs via enabled property.");
                    return;
                }

                MethodInfo toggleMethod = jobSystemType.GetMethod("SetEnabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (toggleMethod != null)
                {
                    ParameterInfo[] parameters = toggleMethod.GetParameters();
                    // Only the exact shape of one bool parameter is invoked; a SetEnabled of any
                    // other shape falls through to the Disable attempt.
                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(bool))
                    {
                        toggleMethod.Invoke(null, new object[] { false });
                        disabled = true;
                        Debug.Log("UITextJobFixer: disabled UITK text jobs via SetEnabled method.");
                        return;
                    }
                }

                MethodInfo disableMethod = jobSystemType.GetMethod("Disable", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (disableMethod != null && disableMethod.GetParameters().Length == 0)
                {
                    disableMethod.Invoke(null, null);
                    disabled = true;
                    Debug.Log("UITextJobFixer: disabled UITK text jobs via Disable method.");
                    return;
                }

                if (!disabled)
                {
                    Debug.LogWarning("UITextJobFixer: no supported disable API found on UITKTextJobSystem.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"UITextJobFixer: failed to disable UITK text jobs. {ex}");
            }
        }
    }
}
