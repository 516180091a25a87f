using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Goblin hut: once the furniture belongs to a goblin faction, inhabitantCount goblins of that
/// faction are spawned beside it. Its inhabitants are the raiders RaidEvent picks.
/// </summary>
[Serializable]
public class EnemyHomeModule : Module
{
    public int inhabitantCount = 1;

    private List<HumanAI> livingInhabitants = new List<HumanAI>();
    private bool spawned;

    /// <summary>
    /// Dead or removed goblins are dropped on each read.
    /// </summary>
    public List<HumanAI> inhabitants
    {
        get
        {
            livingInhabitants.RemoveAll(x => !x.IsValid() || !x.alive);
            return livingInhabitants;
        }
    }

    /// <summary>
    /// The owner may be set only after Start (by the camp's center), so spawning waits in the
    /// per-frame updates. No goblins are spawned while editing in god mode.
    /// </summary>
    public override void Start()
    {
        if (!spawned && !GodMode.GodModeActive)
        {
            FurnitureFactory.RegisterForHighFrequencyUpdates(this);
        }
    }

    public override void HighFrequencyUpdate()
    {
        if (spawned || !(parent.faction is GoblinFaction))
        {
            return;
        }
        spawned = true;
        FurnitureFactory.UnregisterFromHighFrequencyUpdates(this);

        HumanManager humanManager = GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>();
        for (int i = 0; i < inhabitantCount; i++)
        {
            // Goblins appear on the ground within 2 units of the hut on x and z.
            Vector3 pos = parent.GetPosition() + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f));
            pos.y = 0;
            livingInhabitants.Add(humanManager.SpawnHuman(new HumanConfiguration(HumanType.Goblin), pos, parent.faction));
        }
    }

    /// <summary>
    /// Always saved, even when empty: world pieces count enemy homes by this entry.
    /// </summary>
    public override Module.Serializable GetModuleSerializable()
    {
        return new Serializable
        {
            name = name,
            spawned = spawned,
            inhabitantIDs = inhabitants.Select(x => x.GetID()).ToList()
        };
    }

    /// <summary>
    /// Only saves resolve references; a world piece keeps spawned unset, so a new world spawns its
    /// goblins.
    /// </summary>
    public override void InitReferencesFromSerializable(Module.Serializable serial, Dictionary<long, Referenceable> references)
    {
        if (!(serial is Serializable))
        {
            return;
        }
        Serializable s = (Serializable)serial;
        spawned = s.spawned;
        livingInhabitants = s.inhabitantIDs.Where(x => references.ContainsKey(x)).Select(x => (HumanAI)references[x]).ToList();
    }

    [Serializable]
    public class Serializable : Module.Serializable
    {
        public bool spawned;
        public List<long> inhabitantIDs = new List<long>();
    }
}
