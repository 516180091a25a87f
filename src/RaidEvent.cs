using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class RaidEvent : GameEvent
{
    public List<HumanAI> goblinAttackers { get; private set; }

    private HumanAI goblinKidnapper;

    private RaidEvent.Serializable mySerial;
    private List<Furniture> furnitureToAttack = new List<Furniture>();

    private float targetColonyWealth; //raid is over when colony is below that wealth again
    private bool messageShown;

    private bool triesToKidnap;

    private int checkForKidnappingSlicingIndex;

    private int fixedAttackerCount = -1;

    public RaidEvent(int fixedAttackerCount = -1)
    {
        this.fixedAttackerCount = fixedAttackerCount;
        this.goblinAttackers = new List<HumanAI>();
    }

    public RaidEvent(RaidEvent.Serializable serial) : base(serial)
    {
        mySerial = serial;
        messageShown = serial.messageShown;
        triesToKidnap = serial.triesToKidnap;

        goblinAttackers = new List<HumanAI>();
    }

    public override void Start()
    {
        if (messageShown)
        {
            MusicManager.RequestTheme(this, MusicManager.MusicTheme.Fight);
        }
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.GoblinRaid;
    }

    private Vector3 GetAveragePosition(List<DBScan.Point> points)
    {
        float avgX = 0;
        float avgZ = 0;

        foreach (DBScan.Point p in points)
        {
            avgX += p.x;
            avgZ += p.y;
        }

        return new Vector3(avgX / points.Count(), 0, avgZ / points.Count());
    }

    private float GetRaidDifficulty(HumanAI human)
    {
        return 8f + human.equipmentSet.GetBaseDamage() + human.equipmentSet.GetBaseProtection();
    }

    private bool TryAttackWithFixedAmount(GameObject worldScripts)
    {
        foreach (GoblinFaction goblinFaction in worldScripts.GetComponent<IncidentManager>().enemyFactions)
        {
            if (goblinFaction.GetLivingHumans().Count() >= fixedAttackerCount)
            {
                foreach (HumanAI human in goblinFaction.GetLivingHumans().Take(fixedAttackerCount))
                {
                    human.hunger = 1;
                    human.energy = 1;

                    goblinAttackers.Add(human);
                }

                furnitureToAttack = FurnitureFactory.GetFurnitureOwnedBy(worldScripts.GetComponent<HumanManager>().colonyFaction)
                .Where(x => x.HasModule<DestroyableModule>() && x.IsBuilt()).ToList();

                return true;
            }
        }

        return false;
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        if (fixedAttackerCount > 0)
        {
            return TryAttackWithFixedAmount(worldScripts);
        }

        //Calculate target raid difficulty based on colony wealth
        float targetRaidDifficulty = Furniture.totalWealth * 0.15f + worldScripts.GetComponent<HumanManager>().GetColonistCount() * 8 - 30;

        if (GameState.Instance.worldSettings.difficulty == 0)
        {
            targetRaidDifficulty *= 0.5f;
        }
        else if (GameState.Instance.worldSettings.difficulty == 1)
        {
            targetRaidDifficulty *= 0.9f;
        }
        else
        {
            targetRaidDifficulty *= 1.1f;
        }

        targetColonyWealth = Furniture.totalWealth * 0.7f;

        Debug.Log("Target Raid Difficulty: " + targetRaidDifficulty);


        //Attacking colony
        HumanManager humanManager = worldScripts.GetComponent<HumanManager>();

        IEnumerable<Furniture> colonyFurniture = FurnitureFactory.GetFurnitureOwnedBy(humanManager.colonyFaction)
            .Where(x => x.HasModule<DestroyableModule>() && x.IsBuilt());

        if (colonyFurniture.Count() == 0)
        {
            return false;
        }

        List<DBScan.Point> points = colonyFurniture.Select(f => new DBScan.Point(f.GetPosition().x, f.GetPosition().z, f.GetID())).ToList();
        var clusters = DBScan.Cluster(points, 10f, 2);

        if (clusters.Count == 0)
        {
            //Nothing found near enough to each other -> search for any colony furniture
            clusters = DBScan.Cluster(points, 20f, 1);

            if (clusters.Count == 0)
            {
                return false;
            }
        }

        goblinAttackers.Clear();

        List<GoblinFaction> factions = worldScripts.GetComponent<IncidentManager>().enemyFactions;

        //Search faction with direct attack
        if (targetRaidDifficulty < 39)
        {
            GoblinFaction selectedFaction = factions.Where(x => !x.HasAdvancedWeapons()).OrderBy(x => Vector3.SqrMagnitude(x.centerPosition - Helper.RandomElement(colonyFurniture.Select(f => f.GetPosition())))).FirstOrDefault();

            if (selectedFaction != null && TryStartRaidWithFaction(selectedFaction, worldScripts, colonyFurniture, clusters, targetRaidDifficulty, forceStart))
            {
                return true;
            }
        }

        //try to find some goblins to start a raid
        //order remaining goblin bases by proximity to colony
        foreach (GoblinFaction faction in factions.OrderBy(x => Vector3.SqrMagnitude(x.centerPosition - Helper.RandomElement(colonyFurniture.Select(f => f.GetPosition())))))
        {
            if (TryStartRaidWithFaction(faction, worldScripts, colonyFurniture, clusters, targetRaidDifficulty, forceStart))
            {
                return true;
            }
        }

        return false;
    }

    private bool TryStartRaidWithFaction(GoblinFaction faction, GameObject worldScripts, IEnumerable<Furniture> colonyFurniture, List<List<DBScan.Point>> clusters, float targetRaidDifficulty, bool forceStart)
    {
        HashSet<long> selectedCluster = clusters.OrderBy(c => Vector3.Distance(faction.centerPosition, GetAveragePosition(c))).First().Select(p => p.id).ToHashSet();

        furnitureToAttack = colonyFurniture.Where(f => selectedCluster.Contains(f.GetID())).ToList();


        HumanAI lastGoblin = null;
        float usedRaidStrength = 0;

        //Find some goblins in the faction
        foreach (var furniture in worldScripts.GetComponent<IncidentManager>().enemyFurniture.Where(x => x.HasModule<EnemyHomeModule>()))
        {
            if ((usedRaidStrength > targetRaidDifficulty) && !forceStart)
            {
                break;
            }

            if (furniture != null)
            {
                if (furniture.faction == faction)
                {
                    foreach (var human in furniture.GetModule<EnemyHomeModule>().inhabitants)
                    {
                        if ((usedRaidStrength > targetRaidDifficulty) && !forceStart)
                        {
                            break;
                        }

                        human.hunger = 1;
                        human.energy = 1;

                        usedRaidStrength += GetRaidDifficulty(human);
                        lastGoblin = human;
                        goblinAttackers.Add(human);
                    }

                }
            }
        }

        if (lastGoblin != null)
        {
            GameStatsCollector.LogGameEvent("incident_goblin_raid", new Dictionary<string, object> { { "strength", usedRaidStrength } });

            if (faction.humanManager.colonyFaction.GetLivingHumanCount() > 7)
            {
                triesToKidnap = true;
            }
            else if (faction.humanManager.colonyFaction.GetLivingHumanCount() > 4)
            {
                triesToKidnap = UnityEngine.Random.Range(0f, 1f) < 0.5f;
            }
            else
            {
                triesToKidnap = false;
            }

            this.Start();
            return true;
        }
        return false;
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        furnitureToAttack.RemoveAll(x => !x.IsValid());
        goblinAttackers.RemoveAll(x => !x.conscious);

        if ((goblinAttackers.Count() == 0) || (goblinAttackers.All(x => !x.alive)) || furnitureToAttack.Count() == 0 || Furniture.totalWealth <= targetColonyWealth || (timeSinceStart > 200f))
        {
            this.Finish();
            return;
        }

        if (timeSinceStart > 2f && !messageShown)
        {
            MessagePanel.ShowMessage(GameMessageType.GoblinsAttacking, goblinAttackers.First());
            MusicManager.RequestTheme(this, MusicManager.MusicTheme.Fight);
            messageShown = true;
        }

        bool kidnappersRequired = triesToKidnap && goblinKidnapper == null && FurnitureFactory.GetFurnitureOwnedBy(goblinAttackers[0].faction).Select(x => x.GetModule<PositionControlModule>()).Any(x => x != null && x.locksUpOccupant && x.GetOccupant() == null);

        if (goblinAttackers.Count > 0)
        {
            checkForKidnappingSlicingIndex = (checkForKidnappingSlicingIndex + 1) % goblinAttackers.Count;
            HumanAI goblin = goblinAttackers[checkForKidnappingSlicingIndex];

            if (goblin.alive && goblin.conscious)
            {
                if (kidnappersRequired && goblin != goblinKidnapper)
                {
                    HumanAI colonist = goblin.SearchForInteractablesWithInteraction(Interaction.LockUp, 15f).Select(x => x.GetPrimaryHolder<HumanAI>())
                        .FirstOrDefault(x => x.faction.GetFactionType() == FactionType.Colony);
                    if (colonist != null)
                    {
                        goblin.SetCurrentTask(new InteractionInfo(Interaction.LockUp, colonist.GetInteractable(), null, true, 94, true, true, false), false);
                        goblinKidnapper = goblin;
                    }
                }

                //Attack blindly
                if (!goblin.IsFighting() && goblin.GetCurrentInteraction() != Interaction.LockUp)
                {
                    Furniture randomFurniture = furnitureToAttack.OrderBy(f => Extensions.DistanceSquared(f.GetPosition(), goblin.GetPosition()) + UnityEngine.Random.Range(0, 80)).First();
                    goblin.SetCurrentTask(new InteractionInfo(Interaction.Destroy, randomFurniture.GetInteractable(), null, true, 100, false, false, false), false);
                }
            }
        }
    }

    public override void OnDestroy()
    {
        MusicManager.UnrequestTheme(this);
    }

    public override string GetHumanReadableEventName() { return "incident_raid"; }

    protected override void OnFinish()
    {
        foreach(HumanAI w in GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().colonyFaction.GetLivingHumans().Where(x => x.health / x.maxHealth < 0.5f))
        {
            w.thoughtSet.AddThought(new TimedThought(Thought.Type.BarelySurvivedRaid, w), w);
        }

        MusicManager.UnrequestTheme(this);

        GameStatsCollector.LogGameEvent("incident_end_goblin_raid");
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new RaidEvent.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        goblinAttackers = mySerial.goblinAttackersIds.Select(x => references[x] as HumanAI).ToList();
        furnitureToAttack = mySerial.furnitureToAttackIds.Select(x => references[x] as Furniture).ToList();
        mySerial = null;
    }

#if UNITY_EDITOR
    public void RemoveReferences()
    {

    }
#endif

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public List<long> goblinAttackersIds;
        public List<long> furnitureToAttackIds;

        public bool messageShown;

        public bool triesToKidnap;

        public Serializable(RaidEvent e) : base(e)
        {
            this.goblinAttackersIds = e.goblinAttackers.Select(x => x.GetID()).ToList();
            this.furnitureToAttackIds = e.furnitureToAttack.Select(x => x.GetID()).ToList();

            messageShown = e.messageShown;
            triesToKidnap = e.triesToKidnap;
        }
    }
}
