/*
 * At start, registers the parent's position as an enemy faction with the IncidentManager, if the
 * WorldScripts object has one.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCenterModule : Module
{
	public override void Start()
	{
		IncidentManager incidentManager = GameObject.FindWithTag("WorldScripts").GetComponent<IncidentManager>();
		if(incidentManager != null)
		{
			incidentManager.AddEnemyFaction(parent.GetPosition());
		}
	}
}
