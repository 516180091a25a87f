/*
 * Schedules and runs colony incidents from a per-frame Update. Each frame it decays a block on bad
 * events, updates every current GameEvent and drops finished ones. CheckForNewEvents then advances
 * separate timers for random bad events, limb injuries, traders and migrants. Mood breakdowns,
 * parties and cheats arrive through public calls that build an event and keep it only if
 * TryStartEvent succeeds. Enemy furniture is owned by the nearest goblin faction centre. Loading
 * rebuilds events by serializable class, then resolves IDs in a second pass.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(HumanManager))]
[RequireComponent(typeof(AttentionManager))]
public class IncidentManager : MonoBehaviour 
{
    /// <summary>
    /// Seconds until the next random bad event is tried; the first try comes after 40.
    /// </summary>
    public float timeToBadEvent = 40f;
    /// <summary>
    /// While positive, no random bad event or terrible-mood breakdown starts; it keeps sinking
    /// below zero when idle, which is why BlockBadEvents takes a Max.
    /// </summary>
    public float badEventsBlockedTime = 0f;

    /// <summary>
    /// Negative means unset; Start then draws 5400 to 8999 seconds, and a loaded non-negative value
    /// is kept.
    /// </summary>
    public float timeToHurtEvent = -1f;
    /// <summary>
    /// True after an injury attempt found nobody to hurt, when a retry is scheduled in 150 seconds.
    /// </summary>
    public bool shouldHurtSoon = false;

    /// <summary>
    /// Each of these two countdowns advances only while no event of its own type is active.
    /// </summary>
    public float timeToNextTrader = 1900;
    public float timeToNextMigrant = 200;

    /// <summary>
    /// Finished events are removed right after their update each frame, so between frames the list
    /// holds only unfinished events.
    /// </summary>
    public List<GameEvent> currentEvents { get; private set; }
    /// <summary>
    /// Each entry is owned by the goblin faction whose centre is nearest, as assigned by
    /// AddEnemyFurniture and AddEnemyFaction.
    /// </summary>
    public List<Furniture> enemyFurniture;
    /// <summary>
    /// 敵對派系列表
    /// </summary>
    public List<GoblinFaction> enemyFactions { get; private set; }

    /// <summary>
    /// 不佳殖民者情緒
    /// </summary>
    public static readonly List<GameEventType> negativeMoodEvents = new List<GameEventType>
    {
        GameEventType.CrazyColonist,
        GameEventType.NotWorkingColonist,
        GameEventType.LazyDay,
        GameEventType.DestroyFurniture
    };

    private bool wereDifficultEventsHappening = false;

    /// <summary>
    /// 建構子
    /// </summary>
    public IncidentManager()
    {
        // The lists exist from construction, so InitWithSerializable and the public calls can add
        // to them before Start runs.
        enemyFurniture = new List<Furniture>();
        enemyFactions = new List<GoblinFaction>();

        currentEvents = new List<GameEvent>();
    }

    /// <summary>
    /// Mono 開啟時執行
    /// 初始化::遊戲事件
    /// </summary>
    private void Start()
    {
        // 條件式::如果 受傷事件所需時間 小於 0
        if(timeToHurtEvent < 0)
        {
            // 設定 受傷事件所需時間 = 隨機::整數(5400, 9000)
            timeToHurtEvent = UnityEngine.Random.Range(5400, 9000);
        }

        // 迴圈::遊戲事件 for (GameEvent x in 當下事件)
        foreach(GameEvent e in currentEvents)
        {
            // 開啟事件
            e.Start();
        }
    }

    /// <summary>
    /// Mono 更新
    /// 更新::遊戲事件
    /// </summary>
    private void Update()
    {
        // Decays every frame, but while a raid or crazy colonist runs it is pinned at 240, so bad
        // events stay blocked for 240 seconds after the last one ends.
        badEventsBlockedTime -= Time.deltaTime;
        
        // 條件式::如果 當下有困難事件
        if(AreDifficultEventsHappening())
        {
            // 設定 數值::不佳事件封鎖時間 = 240f
            badEventsBlockedTime = 240f;
        }

        // Events are updated before new ones are checked, so finished events are already gone when
        // AreDifficultEventsHappening is asked, and an event started now gets its first Update
        // next frame.
        UpdateCurrentEvents();
        CheckForNewEvents();
    }

    /// <summary>
    /// 更新目前的事件
    /// </summary>
    private void UpdateCurrentEvents()
    {
        // 更新 遊戲事件 for (GameEvent x in 當下事件)
        currentEvents.ForEach(x => { x.Update(gameObject); });
        
        // 移除 已結束的事件
        currentEvents.RemoveAll(x => x.IsFinished());
    }

    /// <summary>
    /// 方法::回傳(困難事件正在發生)
    /// </summary>
    /// <returns>TRUE : FALSE </returns>
    private bool AreDifficultEventsHappening()
    {
        // Only raids and crazy colonists count as difficult; they pin the bad-event block and stop
        // new random bad events.
        return currentEvents.Any(x => x.GetEventType() == GameEventType.GoblinRaid || x.GetEventType() == GameEventType.CrazyColonist);
    }

    /// <summary>
    /// 方法::回傳(新事件: 遊戲事件類型):遊戲事件
    /// </summary>
    /// <param name="type">遊戲事件類型</param>
    /// <returns>遊戲事件</returns>
    private GameEvent GetNewEvent(GameEventType type)
    {
        // Only the three types CheckForNewEvents offers can be built here; any other type throws
        // ArgumentException.
        switch(type)
        {
            case GameEventType.GoblinRaid:
                return new RaidEvent(-1);
            case GameEventType.Flu:
                return new FluEvent();
            case GameEventType.BugInfestation:
                return new BugInfestationEvent();
            default:
                throw new ArgumentException("Trying to get new gameEvent for unsupported GameEventType " + type.ToString());
        }
    }

    /// <summary>
    /// 方法::確認可獲得的新事件
    /// </summary>
    private void CheckForNewEvents()
    {        
        // 倒數計時決定新事件
        timeToBadEvent -= Time.deltaTime;

        // 條件式::如果 決定新事件剩餘時間 < 0 And 不佳事件封鎖時間 <= 0 And 當下沒有困難事件
        if (timeToBadEvent < 0 && badEventsBlockedTime <= 0 && !AreDifficultEventsHappening())
        {
            // A successful start sets the next try to 2600 plus int Range(-700, 700), i.e. 1900 to
            // 3299 seconds, times 0.65 on difficulty 2 (about 1235 to 2144). If every type
            // refuses, the timer is still negative and becomes 400.
            List<GameEventType> newEventTypes = new List<GameEventType>();

            newEventTypes.Add(GameEventType.GoblinRaid);
            newEventTypes.Add(GameEventType.Flu);
            newEventTypes.Add(GameEventType.BugInfestation);

            // 宣告 事件類型與機率的列表
            List<Pair<GameEventType, float>> shuffleList = new List<Pair<GameEventType, float>>();

            // ShuffleWithProbability orders the types by these weights, and each is tried in turn
            // until one TryStartEvent succeeds; e.g. a flu refused for having five or fewer
            // colonists falls through to the next type.
            shuffleList.Add(new Pair<GameEventType, float>(GameEventType.GoblinRaid, 0.5f));
            shuffleList.Add(new Pair<GameEventType, float>(GameEventType.Flu, 0.25f));
            shuffleList.Add(new Pair<GameEventType, float>(GameEventType.BugInfestation, 0.25f));

            // 依機率打亂後逐一嘗試
            foreach (GameEventType type in Helper.ShuffleWithProbability<GameEventType>(shuffleList))
            {
                // 遊戲事件
                GameEvent evt = GetNewEvent(type);
                
                // 條件式::如果 成功開啟遊戲事件
                if (evt.TryStartEvent(gameObject))
                {
                    // 增加 當下事件<遊戲事件>
                    currentEvents.Add(evt);

                    // 設定 下一次事件時間 = 2600 + 隨機::整數(-700, 700)
                    timeToBadEvent = 2600 + UnityEngine.Random.Range(-700, 700);

                    // 條件式::如果 困難度 等於 困難
                    if (GameState.Instance.worldSettings.difficulty == 2)
                    {
                        // 縮短時間
                        timeToBadEvent *= 0.65f;
                    }
                    // 跳出
                    break;
                }
            }
            // 條件式::如果 下一次事件時間 < 0f
            if (timeToBadEvent < 0f)
            {
                // 設定 下一次事件時間 = 400f
                timeToBadEvent = 400f;
            }
        }

        // 倒數計時受傷事件
        timeToHurtEvent -= Time.deltaTime;

        // 條件式::如果 受傷事件時間 < 0
        if (timeToHurtEvent < 0)
        {
            // 宣告 旗標::已經受傷
            bool hurt = false;

            // 宣告 派系
            Faction faction = GetComponent<HumanManager>().colonyFaction;

            // 宣告 能受傷(手或腿)的存活人類
            IEnumerable<HumanAI> matching = from x in faction.GetLivingHumans()
                                            where x.CanHurtArm() || x.CanHurtLeg()
                                            select x;

            // 宣告 嚴重受傷機率 0.3f
            float hurtChance = 0.3f;

            // 條件式::如果 能走且會自動工作的存活人類 少於 4
            if (faction.GetLivingHumans().Where(delegate (HumanAI x)
            {
                // Fewer than four colonists who can walk and work automatically lower the chance
                // of a break instead of a minor hurt from 0.3 to 0.1.
                return x.CanWalk() && x.WillWorkAutomatically();
            }).Count() < 4)
            {
                // 嚴重受傷機率 降低
                hurtChance = 0.1f;
            }

            // 宣告 腿部 = 隨機 < 0.5f
            bool leg = UnityEngine.Random.Range(0f, 1f) < 0.5f;

            // 迴圈 : for (整數 = 0 開始 i 小於 2 之後 i = i + 1)
            for (int i = 0; i < 2; i++)
            {
                // 依隨機順序逐一嘗試
                foreach (HumanAI x in from item in matching
                                      orderby UnityEngine.Random.Range(0f, 1f)
                                      select item)
                {
                    // 宣告 嚴重受傷 = 隨機 < 嚴重受傷機率
                    bool high = UnityEngine.Random.Range(0f, 1f) < hurtChance;
                    // 條件式::如果(腿 並且 x 能受傷(腿) )
                    if (leg && x.CanHurtLeg())
                    {
                        // 條件式::如果 x 效果集 有效果 腿部受傷
                        if (x.effectSet.HasEffect(Effect.Type.LegHurt))
                        {
                            // 設定 嚴重受傷 = true
                            high = true;
                        }
                        // 條件式::如果 (嚴重受傷 並且 x 沒有效果 腿部骨折)
                        if (high && !x.effectSet.HasEffect(Effect.Type.LegBroken))
                        {
                            // x 增加效果(新 固定時間效果(效果 腿部骨折), x)
                            x.effectSet.AddEffect(new TimedEffect(Effect.Type.LegBroken), x);

                            // 設定 受傷 = True
                            hurt = true;
                        }
                        // 條件式::如果 (!嚴重受傷 And x 沒有效果 腿部受傷)
                        else if (!high && !x.effectSet.HasEffect(Effect.Type.LegHurt))
                        {
                            // x 增加效果(新 固定時間效果(效果 腿部受傷), x)
                            x.effectSet.AddEffect(new TimedEffect(Effect.Type.LegHurt), x);

                            // 設定 受傷 = True
                            hurt = true;
                        }
                    }
                    // 條件式::如果(非腿 並且 x 能受傷(手) )
                    else if (!leg && x.CanHurtArm())
                    {
                        // 條件式::如果 x 效果集 有效果 手臂受傷
                        if (x.effectSet.HasEffect(Effect.Type.ArmHurt))
                        {
                            // 設定 嚴重受傷 = true
                            high = true;
                        }
                        // 條件式::如果 (嚴重受傷 並且 x 沒有效果 手臂骨折)
                        if (high && !x.effectSet.HasEffect(Effect.Type.ArmBroken))
                        {
                            // x 增加效果(新 固定時間效果(效果 手臂骨折), x)
                            x.effectSet.AddEffect(new TimedEffect(Effect.Type.ArmBroken), x);

                            // 設定 受傷 = True
                            hurt = true;
                        }
                        // 條件式::如果 (!嚴重受傷 And x 沒有效果 手臂受傷)
                        else if (!high && !x.effectSet.HasEffect(Effect.Type.ArmHurt))
                        {
                            // x 增加效果(新 固定時間效果(效果 手臂受傷), x)
                            x.effectSet.AddEffect(new TimedEffect(Effect.Type.ArmHurt), x);

                            // 設定 受傷 = True
                            hurt = true;
                        }
                    }
                    // A candidate that already has a minor hurt on the chosen limb is forced to a
                    // break. A limb already broken is left alone, and a minor hurt is added only
                    // where none exists, so a candidate may get nothing and the next is tried.
                    if (hurt)
                    {
                        // At most one colonist is injured per expiry; the first success ends both
                        // loops.
                        break;
                    }
                }
                if (hurt)
                {
                    break;
                }
                // The second pass tries the other limb; matching is a deferred query, so its
                // filter and random order are evaluated afresh for that pass.
                leg = !leg;
            }
            if (!hurt)
            {
                // Nobody could be hurt on either limb, so the attempt repeats after 150 seconds
                // instead of a full interval.
                shouldHurtSoon = true;
                timeToHurtEvent = 150f;
            }
            else
            {
                shouldHurtSoon = false;
                // GetLivingHumanCount() / 11f divides as float, so the factor falls from 10 with
                // no living humans to 4 at eleven or more. The wait is drawn between 600 and 600 ×
                // (2·factor − 1); e.g. 5 living give ≈7.27 and an upper bound near 8127 s, while
                // 11 give 4 and 4200 s.
                float hurtIntervalFactor = 10f - 6f * Mathf.Clamp01(faction.GetLivingHumanCount() / 11f);
                timeToHurtEvent = UnityEngine.Random.Range(600f, 600f * (hurtIntervalFactor * 2f - 1f));
                if (GameState.Instance.worldSettings.difficulty == 2)
                {
                    // Difficulty 2 shortens the injury interval by the same 0.65 factor used for
                    // bad events.
                    timeToHurtEvent *= 0.65f;
                }
            }
        }
        if (!currentEvents.Any(delegate (GameEvent x)
        {
            return x.GetEventType() == GameEventType.Trader;
        }))
        {
            // Time spent with a trader present does not count toward the next one.
            this.timeToNextTrader -= Time.deltaTime;
        }
        if (this.timeToNextTrader < 0f)
        {
            if (!this.currentEvents.Any(delegate (GameEvent x)
            {
                return x.GetEventType() == GameEventType.Trader;
            }))
            {
                // Without drawn attention no trader is tried, yet the timer below is still reset,
                // so the next chance waits a full interval.
                if (base.GetComponent<AttentionManager>().IsAttentionDrawn())
                {
                    TraderEvent traderEvent = new TraderEvent();
                    if (traderEvent.TryStartEvent(base.gameObject))
                    {
                        this.currentEvents.Add(traderEvent);
                    }
                }
                // The int Range excludes its upper bound, giving 2400 to 3599 seconds.
                this.timeToNextTrader = (float)(3000 + UnityEngine.Random.Range(-600, 600));
            }
        }
        if (!this.currentEvents.Any(delegate (GameEvent x)
        {
            return x.GetEventType() == GameEventType.Migrant;
        }))
        {
            this.timeToNextMigrant -= Time.deltaTime;
        }
        if (this.timeToNextMigrant < 0f)
        {
            if (!this.currentEvents.Any(delegate (GameEvent x)
            {
                return x.GetEventType() == GameEventType.Migrant;
            }))
            {
                // As with traders, a migrant is only tried when AttentionManager reports drawn
                // attention, but the interval is reset either way.
                if (base.GetComponent<AttentionManager>().IsAttentionDrawn())
                {
                    MigrantEvent migrantEvent = new MigrantEvent();
                    if (migrantEvent.TryStartEvent(base.gameObject))
                    {
                        this.currentEvents.Add(migrantEvent);
                    }
                }
                // The interval grows with colony size. Under 3 colonists within the first 3600 s
                // of total game time gives 600; otherwise under 5 gives 1200, under 8 gives 1800,
                // else 2400. E.g. 2 colonists at time 5000 get 1200. The returns only leave this
                // method, whose work ends here.
                int colonistCount = base.GetComponent<HumanManager>().GetColonistCount();
                if (colonistCount < 3 && TimeManager.totalGameTime < 3600f)
                {
                    this.timeToNextMigrant = 600f;
                    return;
                }
                if (colonistCount < 5)
                {
                    this.timeToNextMigrant = 1200f;
                    return;
                }
                if (colonistCount < 8)
                {
                    this.timeToNextMigrant = 1800f;
                    return;
                }
                this.timeToNextMigrant = 2400f;
            }
        }
    }
    /// <summary>
    /// Mono 破壞(Destroy)式
    /// </summary>
    public void OnDestroy()
    {
        // 迴圈 for each : 當下事件
        foreach (GameEvent gameEvent in this.currentEvents)
        {
            // 通知事件被破壞
            gameEvent.OnDestroy();
        }
    }

    public void StartParty(PartyModule partyModule)
    {
        PartyEvent partyEvent = new PartyEvent(partyModule);
        // Forced to start, and this path checks neither the bad-event block nor any timer; a
        // refused party is not kept.
        if (partyEvent.TryStartEvent(base.gameObject, true))
        {
            this.currentEvents.Add(partyEvent);
        }
    }

    public RaidEvent CheatEnemyAttack(int fixedAttackerCount = -1)
    {
        RaidEvent raidEvent = new RaidEvent(fixedAttackerCount);
        if (this.CheatEvent(raidEvent))
        {
            return raidEvent;
        }
        return null;
    }

    public void CheatInfestation()
    {
        this.CheatEvent(new BugInfestationEvent());
    }

    public void CheatTrader()
    {
        this.CheatEvent(new TraderEvent());
    }

    public void CheatMigrants()
    {
        this.CheatEvent(new MigrantEvent());
    }

    /// <summary>
    /// Cheats pass forceStart true and bypass every timer and block; an event refused anyway is
    /// discarded.
    /// </summary>
    public bool CheatEvent(GameEvent e)
    {
        if (e.TryStartEvent(base.gameObject, true))
        {
            this.currentEvents.Add(e);
            return true;
        }
        return false;
    }

    public void ColonistHasBadMood(HumanAI colonist)
    {
        // Colonists with hunger below 0.3 get no mood event here.
        if (colonist.hunger < 0.3f)
        {
            return;
        }
        int negativeMoodEventCount = this.currentEvents.Where((GameEvent x) => IncidentManager.negativeMoodEvents.Contains(x.GetEventType())).Count<GameEvent>();
        int livingHumanCount = colonist.faction.GetLivingHumanCount();
        // A colonist who is the only one alive never gets a mood event.
        if (livingHumanCount <= 1)
        {
            return;
        }
        // From three living colonists on, concurrent mood events are capped at a third of them by
        // integer division; e.g. 7 living gives 2, so a third mood event is refused, while with
        // two living no cap applies.
        if (negativeMoodEventCount >= livingHumanCount / 3 && livingHumanCount >= 3)
        {
            return;
        }
        // Index 0 (weight 50) yields a NotWorkingColonistEvent and index 1 (weight 50) a
        // LazyDayEvent.
        int choice = Helper.GetChoiceFromProbabilities(new int[]
        {
            50,
            50
        });
        GameEvent gameEvent = null;
        if (choice != 0)
        {
            if (choice == 1)
            {
                gameEvent = new LazyDayEvent(colonist);
            }
        }
        else
        {
            gameEvent = new NotWorkingColonistEvent(colonist);
        }
        if (gameEvent.TryStartEvent(base.gameObject))
        {
            this.currentEvents.Add(gameEvent);
        }
    }

    public void ColonistHasTerribleMood(HumanAI colonist)
    {
        if (colonist.hunger < 0.3f)
        {
            return;
        }
        bool hasBreakdownEvent = this.currentEvents.Any((GameEvent x) => x.GetEventType() == GameEventType.DestroyFurniture || x.GetEventType() == GameEventType.CrazyColonist);
        // A breakdown is refused while bad events are blocked, which includes the 240 seconds
        // after any raid or crazy colonist. It is also refused when a breakdown already runs
        // alongside a difficult event, or when the colonist is the only one alive.
        if (this.badEventsBlockedTime > 0f)
        {
            return;
        }
        if (hasBreakdownEvent && this.AreDifficultEventsHappening())
        {
            return;
        }
        if (colonist.faction.GetLivingHumanCount() <= 1)
        {
            return;
        }
        // Index 0 (weight 20) yields a CrazyColonistEvent and index 1 (weight 80) a
        // DestroyFurnitureEvent.
        int choice = Helper.GetChoiceFromProbabilities(new int[]
        {
            20,
            80
        });
        GameEvent gameEvent = null;
        if (choice != 0)
        {
            if (choice == 1)
            {
                gameEvent = new DestroyFurnitureEvent(colonist);
            }
        }
        else
        {
            gameEvent = new CrazyColonistEvent(colonist);
        }
        // DestroyFurnitureEvent subscribes to the colonist in its constructor, and a refused
        // TryStartEvent removes that subscription itself before the event is discarded here.
        if (gameEvent.TryStartEvent(base.gameObject))
        {
            this.currentEvents.Add(gameEvent);
        }
    }

    private bool HasCurrentEvent(GameEventType type)
    {
        return this.currentEvents.Any((GameEvent x) => x.GetEventType() == type);
    }

    public void BlockBadEvents(float time)
    {
        // Keeps the longer block; e.g. 100 s left and a request of 60 keeps 100, while -30 left
        // and 60 gives 60.
        this.badEventsBlockedTime = Mathf.Max(this.badEventsBlockedTime, time);
    }

    public void AddEnemyFurniture(Furniture newFurniture)
    {
        this.enemyFurniture.Add(newFurniture);
        GoblinFaction closestFaction = null;
        float closestDistance = -1f;
        foreach (GoblinFaction enemyFaction in this.enemyFactions)
        {
            float distance = Vector3.Distance(enemyFaction.centerPosition, newFurniture.GetPosition());
            // -1 marks that no distance has been measured, so the first faction always becomes the
            // candidate; with no enemy factions the owner passed is null.
            if (closestDistance < 0f || distance < closestDistance)
            {
                closestDistance = distance;
                closestFaction = enemyFaction;
            }
        }
        newFurniture.SetOwner(closestFaction);
    }

    public void AddEnemyFaction(Vector3 position)
    {
        // A position within 10 units of an existing faction centre adds no faction.
        if (this.enemyFactions.Any((GoblinFaction x) => Vector3.Distance(x.centerPosition, position) < 10f))
        {
            return;
        }
        GoblinFaction goblinFaction = base.GetComponent<HumanManager>().CreateFaction<GoblinFaction>(-1L);
        goblinFaction.centerPosition = position;
        this.enemyFactions.Add(goblinFaction);
        // Known enemy furniture moves to the new faction when it has no faction, or when the new
        // centre is strictly nearer than its current faction's centre; ties keep the old owner.
        foreach (Furniture furniture in this.enemyFurniture)
        {
            Vector3 furniturePosition = furniture.GetPosition();
            if (furniture.faction == null)
            {
                furniture.SetOwner(goblinFaction);
            }
            else
            {
                Vector3 centerPosition = (furniture.faction as GoblinFaction).centerPosition;
                if (Vector3.Distance(furniturePosition, centerPosition) > Vector3.Distance(furniturePosition, goblinFaction.centerPosition))
                {
                    furniture.SetOwner(goblinFaction);
                }
            }
        }
    }

    /// <summary>
    /// Restores the timers and recreates events by testing each saved serializable's class; links
    /// are still IDs until InitReferencesFromSerializable runs, and a class matching none of these
    /// tests is not recreated.
    /// </summary>
    public void InitWithSerializable(Serializable serial)
    {
        timeToBadEvent = serial.timeToBadEvent;
        timeToHurtEvent = serial.timeToHurtEvent;
        shouldHurtSoon = serial.shouldHurtSoon;
        timeToNextTrader = serial.timeToNextTrader;
        timeToNextMigrant = serial.timeToNextMigrant;
        foreach (GameEvent.Serializable serializable in serial.currentEvents)
        {
            if (serializable is RaidEvent.Serializable)
            {
                currentEvents.Add(new RaidEvent(serializable as RaidEvent.Serializable));
            }
            else if (serializable is CrazyColonistEvent.Serializable)
            {
                currentEvents.Add(new CrazyColonistEvent(serializable as CrazyColonistEvent.Serializable));
            }
            else if (serializable is FluEvent.Serializable)
            {
                currentEvents.Add(new FluEvent(serializable as FluEvent.Serializable));
            }
            else if (serializable is BugInfestationEvent.Serializable)
            {
                currentEvents.Add(new BugInfestationEvent(serializable as BugInfestationEvent.Serializable));
            }
            else if (serializable is NotWorkingColonistEvent.Serializable)
            {
                currentEvents.Add(new NotWorkingColonistEvent(serializable as NotWorkingColonistEvent.Serializable));
            }
            else if (serializable is DestroyFurnitureEvent.Serializable)
            {
                currentEvents.Add(new DestroyFurnitureEvent(serializable as DestroyFurnitureEvent.Serializable));
            }
            else if (serializable is LazyDayEvent.Serializable)
            {
                currentEvents.Add(new LazyDayEvent(serializable as LazyDayEvent.Serializable));
            }
            else if (serializable is TraderEvent.Serializable)
            {
                currentEvents.Add(new TraderEvent(serializable as TraderEvent.Serializable));
            }
            else if (serializable is MigrantEvent.Serializable)
            {
                currentEvents.Add(new MigrantEvent(serializable as MigrantEvent.Serializable));
            }
            else if (serializable is PartyEvent.Serializable)
            {
                currentEvents.Add(new PartyEvent(serializable as PartyEvent.Serializable));
            }
        }
    }

    public void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references)
    {
        // Must run after every saved referenceable is registered in references, since each lookup
        // indexes the dictionary directly and a missing ID throws KeyNotFoundException.
        enemyFurniture = (from x in serial.enemyFurnitureIDs
                          select (Furniture)references[x]).ToList<Furniture>();
        enemyFactions = (from x in serial.enemyFactionIDs
                         select (GoblinFaction)references[x]).ToList<GoblinFaction>();
        // Each event now resolves its own links; e.g. DestroyFurnitureEvent re-subscribes to its
        // colonist and reattaches its controller.
        currentEvents.ForEach(delegate (GameEvent x)
        {
            x.InitReferencesFromSerializable(references);
        });
    }
    /// <summary>
    /// 序列化：事件管理員
    /// </summary>
    [Serializable]
    public class Serializable
    {
        public float timeToBadEvent;

        public List<GameEvent.Serializable> currentEvents;

        public List<long> enemyFurnitureIDs;
        public List<long> enemyFactionIDs;

        public float timeToHurtEvent;
        public bool shouldHurtSoon;

        public float timeToNextTrader;
        public float timeToNextMigrant;

        public Serializable(IncidentManager incidentManager)
        {
            timeToBadEvent = incidentManager.timeToBadEvent;

            // Each event returns its own GameEvent.Serializable subclass, whose runtime class
            // later decides what InitWithSerializable rebuilds.
            currentEvents = (from x in incidentManager.currentEvents
                             select x.GetSerializable()).ToList<GameEvent.Serializable>();

            timeToHurtEvent = incidentManager.timeToHurtEvent;
            shouldHurtSoon = incidentManager.shouldHurtSoon;

            timeToNextTrader = incidentManager.timeToNextTrader;
            timeToNextMigrant = incidentManager.timeToNextMigrant;

            // Furniture failing IsValid is left out of the save, so the loaded list holds only
            // valid pieces; factions are saved with no such filter.
            enemyFurnitureIDs = (from x in incidentManager.enemyFurniture
                                 where x.IsValid()
                                 select x.GetID()).ToList<long>();

            enemyFactionIDs = (from x in incidentManager.enemyFactions
                               select x.GetID()).ToList<long>();
        }
    }
}
