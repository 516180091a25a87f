using System;
using UnityEngine;

/// <summary>
/// Furniture of a goblin camp: it joins the enemy furniture, which makes it belong to the nearest
/// goblin faction (now, or when that faction's center appears).
/// </summary>
[Serializable]
public class FactionOwnedModule : Module
{
    /// <summary>
    /// A loaded save already lists the furniture, so it is added only once.
    /// </summary>
    public override void Start()
    {
        IncidentManager incidentManager = GameObject.FindWithTag("WorldScripts").GetComponent<IncidentManager>();
        if (incidentManager != null && !incidentManager.enemyFurniture.Contains(parent))
        {
            incidentManager.AddEnemyFurniture(parent);
        }
    }
}
