using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Knows the lit attention furniture (bonfires). While one burns, the colony is noticed: traders,
/// migrants and raiders come.
/// </summary>
public class AttentionManager : MonoBehaviour
{
    private readonly HashSet<AttentionModule> litModules = new HashSet<AttentionModule>();

    public void SetAttentionModuleEnabled(AttentionModule module, bool enabled)
    {
        if (enabled)
        {
            litModules.Add(module);
        }
        else
        {
            litModules.Remove(module);
        }
    }

    /// <summary>
    /// Destroyed furniture is dropped, and only built furniture counts.
    /// </summary>
    public bool IsAttentionDrawn()
    {
        litModules.RemoveWhere(x => !x.parent.IsValid());
        return litModules.Any(x => x.parent.IsBuilt());
    }
}
