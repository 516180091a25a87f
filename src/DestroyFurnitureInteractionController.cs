using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses what a colonist in a furniture-destroying breakdown should smash next.
/// GetInteractionProposal first retries the remembered preferredVictim. It then ranks the other
/// living colonists by bedroom beauty plus random jitter and takes furniture from the first one
/// with a breakable piece, remembering that colonist. Failing both, it searches for any destroyable
/// object outside the breaker's own bedroom. If none is found, it ends the breaker's negative mood
/// and proposes nothing. preferredVictim is the only state and is saved as an ID.
/// </summary>
public class DestroyFurnitureInteractionController : InteractionController
{
    /// <summary>
    /// Set only by the ranking loop and never cleared here, so later proposals keep returning to
    /// this victim while their rooms still hold targets.
    /// </summary>
    HumanAI preferredVictim;

    /// <summary>
    /// 無參建構子
    /// </summary>
    public DestroyFurnitureInteractionController()
    {
    }

    /// <summary>
    /// 方法::取得互動建議
    /// </summary>
    /// <param name="human">Human</param>
    /// <returns>InteractionInfo</returns>
    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        // Looked up on every proposal; constructionManager is needed only for the bedroom
        // restriction in the fallback search.
        ConstructionManager constructionManager = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>();
        
        HumanManager humanManager = GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>();
        
        // 非 NULL 條件式
        if (this.preferredVictim != null)
        {
            // 條件式::確認偏好的受害者仍有效
            if (this.preferredVictim.IsValid())
            {
                // 宣告家具(物件)::取得目標家具
                Furniture furniture = this.GetTargetFurnitureInVictimRoom(this.preferredVictim, human);

                // 非 NULL 條件式
                if (furniture != null)
                {
                    return new InteractionInfo(Interaction.Destroy, furniture.GetInteractable(), null, true, UtilityModifier.OrderPriority.InteractNow, false, false, false);
                }
            }
        }
        // 迴圈::依臥室美觀度加上隨機數排序存活的殖民者
        foreach (HumanAI human2 in (from x in humanManager.colonyFaction.GetLivingHumans()
                                    orderby UnityEngine.Random.Range(0f, 1f) + ((x.GetBedroom() == null) ? 0f : x.GetBedroom().GetBeauty()) descending
                                    select x).ToList<HumanAI>())
        {
            // Candidates arrive sorted descending by a random 0 to 1 plus bedroom beauty (0
            // without a bedroom), so a beauty gap above 1 always decides the order while closer
            // rooms may swap; e.g. beauty 3.5 keys to 3.5–4.5 and 2.9 to 2.9–3.9, so either may
            // come first.
            Furniture furniture2 = this.GetTargetFurnitureInVictimRoom(human2, human);
            // 非 NULL 條件式
            if (furniture2 != null)
            {
                this.preferredVictim = human2;

                return new InteractionInfo(Interaction.Destroy, furniture2.GetInteractable(), null, true, UtilityModifier.OrderPriority.InteractNow, false, false, false);
            }
        }
        // The fallback is limited by a faction restriction and an OwnershipModule module
        // restriction, plus a restriction on the breaker's own bedroom when one exists.
        List<InteractionRestriction> restrictions = new List<InteractionRestriction>
        {
            new InteractionRestrictionFaction(),
            new InteractionRestrictionModule(typeof(OwnershipModule), false)
        };

        // 非 NULL 條件式
        if (human.GetBedroom() != null)
        {
            restrictions.Add(new InteractionRestrictionRoom(human.GetBedroom(), false, constructionManager));
        }
        Interactable interactable = human.SearchForInteractableWithInteraction(Interaction.Destroy, 50f, restrictions, false, false, default(Vector3));

        // 非 NULL 條件式
        if (interactable != null)
        {
            return new InteractionInfo(Interaction.Destroy, interactable, null, true, UtilityModifier.OrderPriority.Prudent, false, false, false);
        }
        // 取消負面情緒
        human.thoughtSet.StopNegativeMood(human);

        // 回傳 NULL
        return null;
    }

    /// <summary>
    /// 方法::取得受害者房間的目標家具
    /// </summary>
    /// <param name="victim">受害者</param>
    /// <param name="human">人類</param>
    /// <returns>家具</returns>
    private Furniture GetTargetFurnitureInVictimRoom(HumanAI victim, HumanAI human)
    {
        // 條件式::確認受害者是否就是人類本身或臥室相同
        if (victim == human || victim.GetBedroom() == human.GetBedroom())
        {
            // 回傳 NULL
            return null;
        }
        // 條件式::確認受害者的臥室為 NULL
        if (victim.GetBedroom() == null)
        {
            // 回傳 NULL
            return null;
        }
        // Returns null when the victim is the breaker, shares the breaker's bedroom (including
        // both having none), or has no bedroom. Otherwise it scans furniture in every room the
        // victim owns, skips pieces with an OwnershipModule or that the breaker probably cannot
        // reach, and returns the first piece whose interactable allows Destroy by the breaker, or
        // null.
        return (from f in victim.GetOwnedRooms().SelectMany((Room room) => room.furnitures)
                where f.GetModule<OwnershipModule>() == null && human.humanNavigation.IsInteractableProbablyReachable(f.GetID())
                select f).FirstOrDefault<Furniture>((Furniture f) => f.GetInteractable().IsPossibleInteraction(Interaction.Destroy, human, true, false));
    }

    /// <summary>
    /// 方法::互動訊息控制器更新
    /// </summary>
    public void InteractionControllerUpdate()
    {
        // 不作任何事
    }

    /// <summary>
    /// 方法::玩家中斷互動
    /// </summary>
    /// <param name="interaction">互動</param>
    public void PlayerAbortedInteraction(Interaction interaction)
    {
        // 不作任何事
    }

    /// <summary>
    /// 方法::從序列化資料取得參考
    /// </summary>
    /// <param name="serial">序列化資料</param>
    /// <param name="references">參考</param>
    public void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references)
    {
        // An ID of zero or below means no victim, matching the 0 that Serializable writes for
        // null; a positive ID missing from references throws KeyNotFoundException.
        this.preferredVictim = (serial.preferredVictimID <= 0L) ? null : (references[serial.preferredVictimID] as HumanAI);
    }

    /// <summary>
    /// 序列化::破壞家具互動控制器
    /// </summary>
    [Serializable]
    public class Serializable
    {
        /// <summary>
        /// 長整數::偏好受害者身份
        /// </summary>
        public long preferredVictimID;

        /// <summary>
        /// 建構子::儲存偏好受害者身份
        /// </summary>
        /// <param name="controller">破壞家具互動控制器</param>
        public Serializable(DestroyFurnitureInteractionController controller)
        {
            // 0 stands for no victim, so the round trip relies on real HumanAI IDs being positive.
            this.preferredVictimID = ((controller.preferredVictim == null) ? 0L : controller.preferredVictim.GetID());
        }
    }
}
