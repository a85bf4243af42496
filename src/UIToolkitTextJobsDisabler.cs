using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Sets the static enabled flag of the internal UI Toolkit text job system to false, 
/// this is a workaround for a bug in Unity UI Toolkit.
/// </summary>
public static class UIToolkitTextJobsDisabler
{
    /// <summary>
    /// Disables UI Toolkit text jobs at game startup. 
    /// Uses reflection to safely access internal properties.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void DisableTextJobs()
    {
        try
        {
            // Try to find the internal type by iterating loaded assemblies. We avoid Type.GetType string
            // lookups because they only work if the type is in the executing assembly / mscorlib.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type type = null;

            // First try GetType with the assembly-qualified-free name (may work in some Unity versions)
            foreach (var asm in assemblies)
            {
                // Exact full-name lookup per assembly without throwing; the first match wins.
                type = asm.GetType("UnityEngine.UIElements.UITKTextJobSystem", false, false);
                if (type != null) break;
            }

            // If still null, try to locate by namespace and simple name by scanning all types
            if (type == null)
            {
                // Slower fallback that scans every type, used only when the direct lookup found
                // nothing.
                foreach (var asm in assemblies)
                {
                    Type[] asmTypes = null;
                    // GetTypes can throw for assemblies whose types fail to load; those assemblies
                    // are skipped instead of ending the search.
                    try { asmTypes = asm.GetTypes(); } catch { continue; }
                    foreach (var t in asmTypes)
                    {
                        if (t.Namespace == "UnityEngine.UIElements" && t.Name == "UITKTextJobSystem")
                        {
                            type = t;
                            break;
                        }
                    }
                    if (type != null) break;
                }
            }
            
            // Without the type there is nothing to change, so startup goes on with text jobs left
            // as they are.
            if (type == null)
            {
                Debug.LogWarning("UITK Text Job System type not found; cannot disable text jobs.");
                return;
            }
            
            // Try to get the static 'enabled' property (CanWrite check)
            PropertyInfo prop = type.GetProperty("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            // A property without a setter is not usable here, so the code falls through to the
            // field lookup.
            if (prop != null && prop.CanWrite)
            {
                // The null target is used because the member is static.
                prop.SetValue(null, false, null);
                Debug.Log("UITK Text Job System disabled successfully.");
                return;
            }

            // Fallback: try to find a writable field or internal field
            FieldInfo field = type.GetField("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                              ?? type.GetField("s_Enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            // "enabled" is tried before "s_Enabled"; the first field found is the one set.
            if (field != null)
            {
                field.SetValue(null, false);
                Debug.Log("UITK Text Job System disabled successfully.");
                return;
            }

            // Reached only when the type exists but neither a writable property nor either field
            // name matched.
            Debug.LogWarning("UITK Text Job System has no writable 'enabled' property or field.");
        }
        catch (Exception ex)
        {
            // Handle any reflection errors gracefully to prevent crash during updates
            Debug.LogWarning($"Failed to disable UITK Text Job System (reflection may have changed): {ex}");
        }
    }
}
