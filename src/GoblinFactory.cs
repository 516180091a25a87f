/*
 * Spawns goblins near this object's position, by key press or on a countdown raid timer. Each raid
 * gated by the attention manager creates one new goblin faction shared by its spawned goblins. The
 * timer value can be saved and restored through the nested Serializable.
 */
using UnityEngine;
using System;

public class GoblinFactory : MonoBehaviour
{
    public HumanManager humanManager;
    public AttentionManager attentionManager;
    
    public float timeToNextRaid = 40;
    
    void Start() {
    }

    void Update()
    {
        if (Input.GetButtonDown("SpawnGoblin"))
        {
            // Each press creates a separate faction for a single goblin.
            SpawnGoblin(humanManager.CreateFaction<GoblinFaction>());
        }

        timeToNextRaid -= Time.deltaTime;

        if (timeToNextRaid < 0)
        {
            // Update the time
            timeToNextRaid = 500 + UnityEngine.Random.Range(-120, 120);
            
            // if the attention manager is activated
            if (attentionManager.IsAttentionDrawn())
            {
                var goblinFaction = humanManager.CreateFaction<GoblinFaction>();
                // The bound is re-rolled on each pass: the first goblin always spawns, and a
                // second only if that roll gives 2.
                for (int i = 0; i < UnityEngine.Random.Range(1, 3); i++)
                {
                    SpawnGoblin(goblinFaction);
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "evilface", true);
    }

    HumanAI SpawnGoblin(Faction faction)
    {
        Vector3 pos = this.gameObject.transform.position;
        // Goblins spawn at ground height, within 4 units on x and z.
        pos.y = 0;

        pos.x += UnityEngine.Random.Range(-4f, 4f);
        pos.z += UnityEngine.Random.Range(-4f, 4f);
        return humanManager.SpawnHuman(new HumanConfiguration(HumanType.Goblin), pos, faction);
    }
    
    public void InitWithSerializable(Serializable serial)
    {
        timeToNextRaid = serial.timeToNextRaid;
    }


    [System.Serializable]
    public class Serializable
    {
        public float timeToNextRaid;
        
        public Serializable(GoblinFactory factory)
        {
            timeToNextRaid = factory.timeToNextRaid;
        }
    }
}
