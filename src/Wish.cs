/*
 * Defines the game's wish system: each wish subclass describes something a human wants, decides
 * when it counts as fulfilled, supplies its display text and icon, and can be saved and restored.
 * Fulfillment is detected in one of three ways: the wish manager polls
 * CheckFulfillmentContinuously or CheckFulfillmentOnce, the wish reacts to an event on the human
 * it subscribed to in its constructor, or outside code calls a handler such as FurnitureRoomSet.
 * Saving goes through GetSerializable, which returns a nested Serializable subclass holding the
 * wish's fields. Loading goes through CreateWishFromSerial, which picks the matching constructor;
 * after that, InitReferencesFromSerializable fills in object references that can only be resolved
 * once all saved objects exist. Wishes that subscribe to events must have DestroyWish called when
 * they are discarded, so their handlers are detached from the human.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base class for all wishes
/// </summary>
public abstract class Wish {
    /// <summary>
    /// The human who holds this wish. Subclasses read its state to test fulfillment and attach
    /// their event handlers to it, so it must be non-null for every wish.
    /// </summary>
    protected HumanAI human;
    /// <summary>
    /// determines whether or not this wish is still fulfilled
    /// </summary>
    public bool fulfilled { get; protected set; }
    /// <summary>
    /// The satisfaction points this wish grants when fulfilled
    /// </summary>
    public int satisfactionPoints { get; private set; }

    /// <summary>
    /// New wishes always start unfulfilled; only subclass checks or event handlers set fulfilled
    /// afterwards.
    /// </summary>
    protected Wish(int satisfactionPoints, HumanAI human) {
        this.human = human;
        this.satisfactionPoints = satisfactionPoints;
        fulfilled = false;
    }
    /// <summary>
    /// Restores the shared state, the fulfilled flag and the point value, from a save. Because
    /// every subclass declares its own nested Serializable, a subclass constructor taking
    /// Serializable receives its own subtype and passes it up here as the base type.
    /// </summary>
    protected Wish(Serializable serial, HumanAI human) {
        this.human = human;
        fulfilled = serial.fulfilled;
        satisfactionPoints = serial.satisfactionPoints;
    }
    /// <summary>
    /// When wishes become invalid, the human asks for a new one
    /// </summary>
    public virtual bool IsValid() { return true; }
    /// <returns>the wish text displayed to the player</returns>
    public string GetDisplayText() {
        return GetWishText();
    }
    /// <summary>
    /// This method is for events tied to the human's activity or position
    /// </summary>
    public virtual void CheckFulfillmentContinuously() { }
    /// <summary>
    /// This method is for checking the state of different furnitures (like housse, bedroom, general possessions)
    /// </summary>
    public virtual void CheckFulfillmentOnce() { }
    /// <summary>
    /// Subclasses decide what makes two wishes the same, for example the same tech or the same
    /// trait. It is only ever called with a non-null argument, because EqualsWish screens out null
    /// first.
    /// </summary>
    protected abstract bool EqualsImpl(Wish otherWish);
    public bool EqualsWish(Wish otherWish) {
        // A null comparison yields false rather than reaching EqualsImpl, so subclass
        // implementations can cast and dereference otherWish without their own null check.
        if (otherWish == null) return false;
        return EqualsImpl(otherWish);
    }
    /// <returns>a serilizeable object used for saving the game</returns>
    public abstract Serializable GetSerializable();
    /// <summary>
    /// Most wishes don't need references, but some do (like the InteractionWish)
    /// </summary>
    public virtual void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references) { }
    /// <returns>the icon that is shown in the wish window (wish history)</returns>
    public virtual Sprite GetIcon() {
        return null;
    }
    /// <summary>
    /// Removes all listeners in a wish that are not directly tied to a human (such as subscirbing to the event "SiteChanged" with a Colony reference)
    /// </summary>
    public virtual void DestroyWish() { }

    /// <returns>the wish text displayed in the wish history window</returns>
    public abstract string GetWishText();

    /// <summary>
    /// Rebuilds a live wish from saved data by matching the runtime type of serial. Wishes that
    /// need references, such as an InteractionWish target, are not complete until
    /// InitReferencesFromSerializable is also called with the loaded reference table.
    /// </summary>
    public static Wish CreateWishFromSerial(Serializable serial, HumanAI human) {
        // Each case matches one nested Serializable subtype and casts it back for the matching
        // constructor. A plain Wish.Serializable, or any subtype not listed, throws, so a new wish
        // type must be added here or its saves cannot be loaded.
        return serial switch
        {
            InteractionWish.Serializable _ => new InteractionWish(serial as InteractionWish.Serializable, human),
            ResearchWish.Serializable _ => new ResearchWish(serial as ResearchWish.Serializable, human),
            BasicWish.Serializable _ => new BasicWish(serial as BasicWish.Serializable, human),
            PromotionWish.Serializable _ => new PromotionWish(serial as PromotionWish.Serializable, human),
            FurnitureWish.Serializable _ => new FurnitureWish(serial as FurnitureWish.Serializable, human),
            UseSatisfactionPointsWish.Serializable _ => new UseSatisfactionPointsWish(serial as UseSatisfactionPointsWish.Serializable, human),
            TraitRemovalWish.Serializable _ => new TraitRemovalWish(serial as TraitRemovalWish.Serializable, human),
            FullHealthWish.Serializable _ => new FullHealthWish(serial as FullHealthWish.Serializable, human),
            EffectRemovalWish.Serializable _ => new EffectRemovalWish(serial as EffectRemovalWish.Serializable, human),
            PaydayWish.Serializable _ => new PaydayWish(serial as PaydayWish.Serializable, human),
            DefeatGoblinWish.Serializable _ => new DefeatGoblinWish(serial as DefeatGoblinWish.Serializable, human),
            FoodStoreWinterWish.Serializable _ => new FoodStoreWinterWish(serial as FoodStoreWinterWish.Serializable, human),
            _ => throw new Exception("unsupported wish type"),
        };
    }

    /// <summary>
    /// Holds the state shared by every wish. Each subclass extends it with its own fields, and that
    /// concrete subtype is what CreateWishFromSerial switches on.
    /// </summary>
    [Serializable]
    public class Serializable {
        public bool fulfilled;
        public int satisfactionPoints;
        /// <summary>
        /// Records the concrete wish type alongside the flags. Not written into the save file: .NET
        /// cannot serialize a Type, and nothing reads it back.
        /// </summary>
        [NonSerialized]
        public Type wishType;

        /// <summary>
        /// Snapshots the wish's current values. Later changes to the wish are not reflected in an
        /// already created Serializable.
        /// </summary>
        public Serializable(Wish wish) {
            wishType = wish.GetType();
            fulfilled = wish.fulfilled;
            satisfactionPoints = wish.satisfactionPoints;
        }
    }
}

/// <summary>
/// A wish to perform a given interaction, optionally with a specific target. It is fulfilled by
/// reacting to the human's interaction-started event rather than by polling.
/// </summary>
public class InteractionWish : Wish {
    /// <summary>
    /// Which kind of interaction is wanted; compared against the interaction the human actually
    /// starts.
    /// </summary>
    private Interaction interaction;
    /// <summary>
    /// The object to interact with. Null means any target is accepted. When loaded from a save it
    /// stays null until InitReferencesFromSerializable resolves it.
    /// </summary>
    private Interactable target;

    public InteractionWish(Interaction interaction, Interactable target, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.interaction = interaction;
        this.target = target;
        // Registers the handler on the human's event. DestroyWish removes it, so a discarded wish
        // must be destroyed or it keeps reacting to this human's interactions.
        human.onInteractionStarted.AddListener(HumanStartedInteraction);
    }
    /// <summary>
    /// Only the interaction kind is restored here. The target is stored as an ID and is filled in
    /// later by InitReferencesFromSerializable, once the referenced objects have been loaded.
    /// </summary>
    public InteractionWish(Serializable serial, HumanAI human) : base(serial, human) {
        interaction = serial.interaction;
        human.onInteractionStarted.AddListener(HumanStartedInteraction);
    }
    /// <summary>
    /// Detaches exactly the handler added in both constructors.
    /// </summary>
    public override void DestroyWish() {
        human.onInteractionStarted.RemoveListener(HumanStartedInteraction);
    }

    public override string GetWishText() {
        // Talk needs a target whose primary holder is a HumanAI, to show that person's name. Sit
        // uses a fixed text key. Every other interaction looks up a localization key equal to its
        // enum name.
        return interaction switch
        {
            Interaction.Talk => Helper.SubstituteText(Localization.GetText("TalkTo"), new Pair<string, string>("name", target.GetPrimaryHolder<HumanAI>().GetFullName())),
            Interaction.Sit => Localization.GetText("SitOnChair"),
            _ => Localization.GetText(interaction.ToString()),
        };
    }

    /// <summary>
    /// Runs on each interaction start. It re-checks validity first, so interactions with a target
    /// that has died or become invalid never fulfill the wish.
    /// </summary>
    public void HumanStartedInteraction() {
        if (!IsValid()) return;
        var ii = human.GetCurrentInteractionInfo();
        // The target matches if it is the same interactable the human is using, or if no target
        // was requested. For example, a Sit wish with a null target is fulfilled by sitting on any
        // chair.
        var validTarget = ii != null && ((ii.interactable == target) || target == null);
        // Fulfillment needs both the right interaction kind and a matching target. A mismatch
        // leaves fulfilled untouched rather than clearing it.
        if (ii != null && ii.interaction == interaction && validTarget) fulfilled = true;
    }
    /// <summary>
    /// Tells the wish manager whether to keep this wish. For a human target, both the interactable
    /// and the person must still be valid, and the person must be alive. Other targets only need to
    /// be valid. No target is always valid.
    /// </summary>
    public override bool IsValid() {
        if (target is HumanInteractable) {
            return (target as HumanInteractable).IsValid() && (target as HumanInteractable).GetHuman().alive;
        } else {
            return target == null || target.IsValid();
        }
    }
    public override Sprite GetIcon() {
        // The icon is loaded by naming convention from Resources, using a sprite named after the
        // interaction enum value.
        return Resources.Load<Sprite>("Sprites/" + interaction.ToString());
    }
    protected override bool EqualsImpl(Wish otherWish) {
        if (GetType() != otherWish.GetType()) return false;
        // Wishes are equal when they are the same class, ask for the same interaction, and point
        // at the very same target object (reference equality), or when both have no target.
        return interaction == (otherWish as InteractionWish).interaction && target == (otherWish as InteractionWish).target;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }

    /// <summary>
    /// Called after all saved objects are recreated and indexed by ID in references; until then
    /// target is null. An ID missing from the dictionary makes the indexer throw.
    /// </summary>
    public override void InitReferencesFromSerializable(Wish.Serializable serial, Dictionary<long, Referenceable> references) {
        long targetID = (serial as Serializable).targetID;
        // An ID of 0 is what the serializer writes for a null target, so anything not positive
        // leaves target null and keeps the wish target-free.
        if (targetID > 0) {
            // A saved ID may belong either to a holder object or directly to an interactable.
            // Holders are unwrapped through GetInteractable, and anything else is cast straight to
            // Interactable.
            if (references[targetID] is InteractableHolder) {
                target = (references[targetID] as InteractableHolder).GetInteractable();
            } else {
                target = (Interactable)references[(serial as Serializable).targetID];
            }
        }
    }
    /// <summary>
    /// The new keyword hides Wish.Serializable inside this class, so the unqualified name
    /// Serializable in the constructors refers to this subtype.
    /// </summary>
    [Serializable]
    public new class Serializable : Wish.Serializable {
        public Interaction interaction;
        public long targetID;

        public Serializable(InteractionWish wish) : base(wish) {
            interaction = wish.interaction;
            // A null target is stored as 0, which InitReferencesFromSerializable treats as no
            // target. Otherwise the target's game representation ID is saved, to be looked up
            // again on load.
            targetID = wish.target == null ? 0 : wish.target.GetGameRepresentationID();
        }
    }
}

/// <summary>
/// Wish type in which the human wants a certain tech to be researched (e.g. "certifiedChef")
/// </summary>
 public class ResearchWish : Wish {

    /// <summary>
    /// The research identifier. It is used as-is for the fulfillment check and prefixed with
    /// "tech_" to form the localization key of its name.
    /// </summary>
    string tech;

    public ResearchWish(string tech, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.tech = tech;
    }
    public ResearchWish(Serializable serial, HumanAI human) : base(serial, human) {
        tech = serial.tech;
    }

    public override string GetWishText() {
        // Fills the "tech" placeholder of the "discover" text with the localized tech name.
        return Helper.SubstituteText(Localization.GetText("discover"), new Pair<string, string>("tech", Localization.GetText("tech_" + tech)));
    }
    public override void CheckFulfillmentContinuously() {
        // Polled repeatedly. Once the tech is researched the flag is set, and nothing here ever
        // clears it again.
        if (ResearchManager.Instance.IsResearched(tech)) {
            fulfilled = true;
        }
    }
    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/research");
    }
    protected override bool EqualsImpl(Wish otherWish) {
        if (GetType() != otherWish.GetType()) return false;
        // Two research wishes are the same only when they name the same tech string.
        return tech == (otherWish as ResearchWish).tech;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    [Serializable]
    public new class Serializable : Wish.Serializable {
        public string tech;
        public Serializable(ResearchWish wish) : base(wish) {
            tech = wish.tech;
        }
    }
}

/// <summary>
/// Basic wish type which has *some* special checks for fulfillment
/// </summary>
 public class BasicWish : Wish {

    /// <summary>
    /// Selects which of the built-in checks below applies; text, icon and fulfillment each switch
    /// on it.
    /// </summary>
    Type type;

    public BasicWish(Type type, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.type = type;
    }
    public BasicWish(Serializable serial, HumanAI human) : base(serial, human) {
        type = serial.type;
    }

    public override string GetWishText() {
        // Each enum value uses its own name as the localization key. An unlisted value, possible
        // only through an out-of-range cast, throws instead of returning text.
        switch (type) {
            case Type.GetProfession:
            case Type.GetSleepingSpot:
            case Type.GetBedroom:
                return Localization.GetText(type.ToString());
            default:
                // Failing loudly here surfaces a new Type value that was added without wish text.
                throw new Exception("Missing wish text for basic wish type " + type.ToString());
        }
    }

    /// <summary>
    /// Each case tests one condition on the human and only ever sets fulfilled to true. An unknown
    /// type leaves the wish unfulfilled.
    /// </summary>
    public override void CheckFulfillmentContinuously() {
        switch (type) {
            case Type.GetProfession:
                // Any profession other than NoJob counts as having a job.
                if (human.profession.type != ProfessionType.NoJob) {
                    fulfilled = true;
                }
                break;
            case Type.GetSleepingSpot:
                // Owning something in the Bed category is enough to count as having a sleeping
                // spot.
                if (human.GetOwnedStuff(OwnershipCategory.Bed) != null) {
                    fulfilled = true;
                }
                break;
            case Type.GetBedroom:
                // Having any bedroom at all fulfills this case.
                if (human.GetBedroom() != null) {
                    fulfilled = true;
                }
                break;
        }
    }
    /// <summary>
    /// Each type maps to a fixed sprite path. Unknown types fall back to the base, which returns no
    /// icon.
    /// </summary>
    public override Sprite GetIcon() {
        switch (type) {
            case Type.GetProfession:
                return Resources.Load<Sprite>("Sprites/getJob");
            case Type.GetSleepingSpot:
                return Resources.Load<Sprite>("Sprites/sleepingSpot");
            case Type.GetBedroom:
                return Resources.Load<Sprite>("Sprites/bedroom");
            default:
                // The base implementation returns null, so callers must handle a missing icon.
                return base.GetIcon();
        }
    }
    protected override bool EqualsImpl(Wish otherWish) {
        if (GetType() != otherWish.GetType()) return false;
        return type == (otherWish as BasicWish).type;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }

    [Serializable]
    public new class Serializable : Wish.Serializable {
        public Type type;

        public Serializable(BasicWish wish) : base(wish) {
            type = wish.type;
        }
    }
    /// <summary>
    /// The kinds of basic wishes. Their names double as localization keys, so renaming a value also
    /// changes the text key it looks up.
    /// </summary>
    public enum Type {
        GetProfession,
        GetSleepingSpot,
        GetBedroom
    }
}

/// <summary>
/// Wish type in which the human wants to be promoted (3 Stars or for example the visitor wants a cultural level of 3 which is achieved by being a confident trader for a while)
/// </summary>
 public class PromotionWish : Wish {

    /// <summary>
    /// The profession whose level is checked; the human does not have to be currently working in
    /// it.
    /// </summary>
    ProfessionType professionType;
    /// <summary>
    /// Target level, compared with &gt;=, so for example level 3 is fulfilled at level 3 or above.
    /// </summary>
    int level;

    public PromotionWish(ProfessionType professionType, int level, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.professionType = professionType;
        this.level = level;
    }
    public PromotionWish(Serializable serial, HumanAI human) : base(serial, human) {
        professionType = serial.professionType;
        level = serial.level;
    }

    public override void CheckFulfillmentContinuously() {
        // Polled repeatedly and only ever sets fulfilled. For example, with level 3, a reported
        // level of 2 leaves the wish open and a level of 3 or 4 fulfills it.
        if (human.profession.GetProfessionLevel(professionType) >= level) {
            fulfilled = true;
        }
    }

    public override string GetWishText() {
        // Fills both the "level" and "profession" placeholders of the "reachLevelAsA" text.
        var subs = new Pair<string, string>[]{
                    new Pair<string, string>("level", level.ToString()),
                    new Pair<string, string>("profession", Profession.GetProfessionName(professionType))
                };
        return Helper.SubstituteText(Localization.GetText("reachLevelAsA"), subs);
    }
    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/promotion");
    }
    protected override bool EqualsImpl(Wish otherWish) {
        if (GetType() != otherWish.GetType()) return false;
        // Same profession and same target level are required. A level-2 and a level-3 wish for the
        // same profession count as different wishes.
        return professionType == (otherWish as PromotionWish).professionType && level == (otherWish as PromotionWish).level;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    [Serializable]
    public new class Serializable : Wish.Serializable {
        public ProfessionType professionType;
        public int level;

        public Serializable(PromotionWish wish) : base(wish) {
            professionType = wish.professionType;
            level = wish.level;
        }
    }
}

/// <summary>
/// Wish type in which the human wants new furniture for his bedroom or house or the colony (also the "GetBack" wishes)
/// </summary>
 public class FurnitureWish : Wish {

    /// <summary>
    /// Describes the wanted furniture: either a specific furniture name or a category, plus where
    /// it must be (colony, house or bedroom).
    /// </summary>
    public FurniturePossession furniturePossession;
    public bool getBackWish;

    public FurnitureWish(FurniturePossession furniturePossession, bool getBackWish, int satisfactionPoints, HumanAI human) : base(satisfactionPoints,human) {
        this.furniturePossession = furniturePossession;
        this.getBackWish = getBackWish;
    }

    public FurnitureWish(Serializable serial, HumanAI human) : base(serial, human) {
        furniturePossession = serial.furniturePossession;
        getBackWish = serial.getBackWish;
    }

    public override string GetWishText() {
        return furniturePossession.GetPossessionWishText(getBackWish, human.gender);
    }
    /// <summary>
    /// Called with a piece of furniture that has just been placed, and checks whether it satisfies
    /// this wish. The early return on an already fulfilled wish also keeps the possession from
    /// being recorded twice.
    /// </summary>
    public void FurnitureRoomSet(Furniture furniture) {
        if (fulfilled)
            return;
        // Looks up the scene object tagged "WorldScripts" on every call, whether or not the wish
        // ends up fulfilled.
        var constructionManager = GameObject.FindGameObjectWithTag("WorldScripts").GetComponent<ConstructionManager>();
        // hack to make furniture sets easier
        if (furniturePossession.category == FurniturePossession.Category.None) {
            // With no category, the placed furniture must have exactly the wanted name, belong to
            // the colony faction, and stand at the required location. Otherwise its wish
            // description must exist, have the wanted category, and also pass the location test.
            if (furniture.furnitureName == furniturePossession.specificName
                && furniture.faction.GetFactionType() == FactionType.Colony
                && furniturePossession.IsFurnitureAtLocation(new GridPoint(furniture.GetPosition(),true), human)) {
                fulfilled = true;
            }
        } else if (furniture.GetDescription().wishDescription != null
           && furniture.GetDescription().wishDescription.GetCategory() == furniturePossession.category
           && furniturePossession.IsFurnitureAtLocation(new GridPoint(furniture.GetPosition(), true), human)) {
            fulfilled = true;
        }
        // Only new-furniture wishes record the possession as important. A get-back wish is
        // fulfilled without adding it again.
        if (fulfilled && !getBackWish) {
            human.AddToImportantPossessions(furniturePossession);
        }
    }

    /// <summary>
    /// A one-off scan of existing furniture. Unlike the continuous check, it also covers
    /// colony-wide wishes by going through all constructed furniture.
    /// </summary>
    public override void CheckFulfillmentOnce() {
        if (fulfilled)
            return;
        var room = human.GetBedroom();
        // Location decides the search scope: every constructed piece, the human's bedroom only, or
        // every room of the house that contains the bedroom.
        switch (furniturePossession.location) {
            case FurniturePossession.Location.Colony:
                // The loop keeps going after a match, but the outcome is the same because
                // fulfilled is only ever set to true.
                foreach (var f in FurnitureFactory.GetConstructedFurniture()) {
                    if (furniturePossession.FitsPossession(f.GetDescription())) {
                        fulfilled = true;
                    }
                }
                break;
            case FurniturePossession.Location.Room:
                // Without a bedroom, Room and House wishes cannot be checked and return at once,
                // which also skips recording the possession.
                if (room == null) return;
                foreach (var f in room.furnitures) {
                    if (furniturePossession.FitsPossession(f.GetDescription())) {
                        fulfilled = true;
                    }
                }
                break;
            case FurniturePossession.Location.House:
                if (room == null) return;
                // SelectMany flattens the furniture of all rooms in the bedroom's house into one
                // sequence, so a matching piece in any room counts.
                foreach (var f in room.house.GetRooms().SelectMany(x => x.furnitures)) {
                    if (furniturePossession.FitsPossession(f.GetDescription())) {
                        fulfilled = true;
                    }
                }
                break;
        }
        // Same rule as in FurnitureRoomSet: the possession is recorded only for new-furniture
        // wishes.
        if (fulfilled && !getBackWish) {
            human.AddToImportantPossessions(furniturePossession);
        }
    }
    /// <summary>
    /// The polled check only re-scans the bedroom and the house. Colony-wide wishes are handled by
    /// CheckFulfillmentOnce and FurnitureRoomSet instead.
    /// </summary>
    public override void CheckFulfillmentContinuously() {
        if (fulfilled)
            return;
        var room = human.GetBedroom();
        // A Colony location matches no case here, so the wish is left as it was and the possession
        // step is skipped because fulfilled is still false.
        switch (furniturePossession.location) {
            case FurniturePossession.Location.Room:
                if (room == null) return;
                foreach (var f in room.furnitures) {
                    if (furniturePossession.FitsPossession(f.GetDescription())) {
                        fulfilled = true;
                    }
                }
                break;
            case FurniturePossession.Location.House:
                if (room == null) return;
                foreach (var f in room.house.GetRooms().SelectMany(x => x.furnitures)) {
                    if (furniturePossession.FitsPossession(f.GetDescription())) {
                        fulfilled = true;
                    }
                }
                break;
        }
        if (fulfilled && !getBackWish) {
            human.AddToImportantPossessions(furniturePossession);
        }
    }
    public override Sprite GetIcon() {
        return furniturePossession.GetIcon();
    }
    protected override bool EqualsImpl(Wish otherWish) {
        if (GetType() != otherWish.GetType()) return false;
        // Compares the possession descriptions with ==, so the result depends on how
        // FurniturePossession defines equality; getBackWish is not part of the comparison.
        return furniturePossession == (otherWish as FurnitureWish).furniturePossession;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }

    [Serializable]
    public new class Serializable : Wish.Serializable {
        public FurniturePossession furniturePossession;
        public bool getBackWish;

        public Serializable(FurnitureWish wish) : base(wish) {
            furniturePossession = wish.furniturePossession;
            getBackWish = wish.getBackWish;
        }
    }
}

/// <summary>
/// Wish type in which the hument wants to spend lifetime satisfaction points
/// </summary>
 public class UseSatisfactionPointsWish : Wish {
    /// <summary>
    /// The baseline of lifetime satisfaction points. The wish is fulfilled once the total drops
    /// below it, which is taken as a sign that points were spent.
    /// </summary>
    private int currentPoints;

    public UseSatisfactionPointsWish(int satisfactionPoints , HumanAI human): base(satisfactionPoints, human) {
        // A new wish takes the human's current total as the baseline.
        currentPoints = human.wishManager.lifetimeSatisfactionPoints;
    }
    /// <summary>
    /// The baseline is not saved, so after loading it starts at 0 and the first check adopts the
    /// current total if that total is positive.
    /// </summary>
    public UseSatisfactionPointsWish(Serializable serial, HumanAI human) : base(serial, human) { }

    public override string GetWishText() {
        return Localization.GetText("useSatisfactionRewardPoints");
    }

    /// <summary>
    /// A rising total raises the baseline, so earning never counts as spending. For example,
    /// baseline 10, earn to 15 gives baseline 15, then spend down to 12 and 12 &lt; 15 fulfills the
    /// wish.
    /// </summary>
    public override void CheckFulfillmentContinuously() {
        if (human.wishManager.lifetimeSatisfactionPoints > currentPoints) {
            currentPoints = human.wishManager.lifetimeSatisfactionPoints;
        } else if (human.wishManager.lifetimeSatisfactionPoints < currentPoints) {
            fulfilled = true;
        }
    }
    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/useLifeSatisfaction");
    }
    protected override bool EqualsImpl(Wish otherWish) {
        // Any two wishes of this kind count as equal, since there is nothing else to tell them
        // apart.
        return otherWish is UseSatisfactionPointsWish;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    [Serializable]
    public new class Serializable : Wish.Serializable {
        public Serializable(UseSatisfactionPointsWish wish) : base(wish) { }
    }
}

/// <summary>
/// Wish in which the humand wants to get rid of certain trait
/// </summary>
 public class TraitRemovalWish : Wish {
    /// <summary>
    /// The trait the human wants to lose. The wish counts as fulfilled whenever the human's trait
    /// collection does not contain it.
    /// </summary>
    private TraitType trait;
    public TraitRemovalWish(TraitType trait, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.trait = trait;
    }
    public TraitRemovalWish(Serializable serial, HumanAI human) : base (serial, human) {
        trait = serial.trait;
    }

    public override string GetWishText() {
        return Helper.SubstituteText(Localization.GetText("getRidOfTrait"), new Pair<string, string>("trait", TraitSet.GetTraitTitle(trait, human.gender)));
    }

    public override void CheckFulfillmentContinuously() {
        // Also fulfilled right away if the trait was never present. Once set, the flag is never
        // cleared here, even if the trait returns.
        if (!human.traitSet.traits.Contains(trait)) {
            fulfilled = true;
        }
    }
    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/traitRemove");
    }
    protected override bool EqualsImpl(Wish otherWish) {
        // Equal only to another trait-removal wish for the same trait; the is test also rejects
        // null.
        return otherWish is TraitRemovalWish && (otherWish as TraitRemovalWish).trait == trait;
    }

    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    [Serializable]
    public new class Serializable : Wish.Serializable {
        public TraitType trait;
        public Serializable(TraitRemovalWish wish) : base(wish) {
            trait = wish.trait;
        }
    }
}

/// <summary>
/// Wish in which the human wants to get rid of a certain condition (e.g. "Flu")
/// </summary>
 public class EffectRemovalWish : Wish {
    /// <summary>
    /// The condition type to be rid of. Every active effect of this type must be gone before the
    /// wish counts as fulfilled.
    /// </summary>
    private Effect.Type effectType;
    public EffectRemovalWish(Effect.Type effectType, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.effectType = effectType;
    }
    public EffectRemovalWish(Serializable serial, HumanAI human) : base(serial, human) {
        effectType = serial.effectType;
    }

    public override string GetWishText() {
        return Helper.SubstituteText(Localization.GetText("getRidOfCondition"), new Pair<string, string>("condition", Localization.GetText("effectTitle_" + effectType.ToString())));
    }
    public override void CheckFulfillmentContinuously() {
        // Any remaining effect of the given type blocks fulfillment. When none are left, including
        // when the human never had one, the flag is set.
        if (!human.effectSet.effects.Any(x => x.type == effectType)) {
            fulfilled = true;
        }
    }
    public override Sprite GetIcon() {
        // Only Flu has its own sprite. Every other effect type gets the base's null icon.
        switch (effectType) {
            case Effect.Type.Flu:
                return Resources.Load<Sprite>("Sprites/healFlu");
            default:
                return base.GetIcon();
        }
    }
    protected override bool EqualsImpl(Wish otherWish) {
        // Matches another effect-removal wish for the same effect type.
        return otherWish is EffectRemovalWish && (otherWish as EffectRemovalWish).effectType == effectType;
    }
    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    [Serializable]
    public new class Serializable: Wish.Serializable {
        public Effect.Type effectType;
        public Serializable(EffectRemovalWish wish) : base(wish) {
            effectType = wish.effectType;
        }
    }
}

/// <summary>
/// Wish in which the human wants to receive more coins per hour
/// </summary>
 public class PaydayWish : Wish {

    /// <summary>
    /// The payment a single salary must reach. A payment equal to this amount counts as enough.
    /// </summary>
    private int minimumCoins;

    public PaydayWish(int minimumCoins, int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        this.minimumCoins = minimumCoins;
        // Subscribes to salary payments. DestroyWish removes the handler, so it must be called
        // when the wish is dropped.
        human.onSalaryPaid.AddListener(SalaryPaid);
    }
    public PaydayWish(Serializable serial, HumanAI human) : base(serial, human) {
        minimumCoins = serial.minimumCoins;
        human.onSalaryPaid.AddListener(SalaryPaid);
    }

    public void SalaryPaid(int salaryCoins) {
        // Unlike the polled wishes, this overwrites the flag on every payment, so a later smaller
        // salary clears fulfilled again. For example, with minimumCoins 20, a payment of 25 sets
        // true and a following payment of 18 sets false.
        fulfilled = salaryCoins >= minimumCoins;
    }

    /// <summary>
    /// Currently this checks for whether or not the human already earns more than the minimum coins
    /// </summary>
    public override bool IsValid() {
        // Converts the human's currently expected salary level into coins by using it as an index
        // into paymentLevelCoins.
        var curSalary = HumanAI.paymentLevelCoins[human.expectations.salaryExpectation.GetCurrentlyExpectedSalaryLevel(human)];
        // The wish stays valid only while its threshold is strictly above that expected pay. For
        // example, with minimumCoins 20, an expected 15 keeps it and an expected 20 drops it.
        return minimumCoins > curSalary;
    }

    public override string GetWishText() {
        return Helper.SubstituteText(Localization.GetText("getBigPayday"), new Pair<string, string>("coins", minimumCoins.ToString()));
    }

    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/getPayday");
    }

    protected override bool EqualsImpl(Wish otherWish) {
        // Any two payday wishes are equal regardless of their thresholds, so a human cannot hold
        // two at different amounts if duplicates are rejected via EqualsWish.
        return otherWish is PaydayWish;
    }

    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }
    /// <summary>
    /// Detaches exactly the handler added in both constructors.
    /// </summary>
    public override void DestroyWish() {
        human.onSalaryPaid.RemoveListener(SalaryPaid);
    }

    [Serializable]
    public new class Serializable: Wish.Serializable {
        public int minimumCoins;
        public Serializable(PaydayWish wish) : base(wish) {
            minimumCoins = wish.minimumCoins;
        }
    }
}

/// <summary>
/// Wish in which the human want to defeat one goblin (not necessarily in combat)
/// </summary>
 public class DefeatGoblinWish : Wish {

    /// <summary>
    /// Has no fields of its own. Fulfillment comes entirely from the knock-out event on the human,
    /// which both constructors subscribe to.
    /// </summary>
    public DefeatGoblinWish(int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human) {
        human.onEnemyKnockedOut.AddListener(EnemyKnockedOut);
    }
    public DefeatGoblinWish(Serializable serial, HumanAI human) : base(serial, human) {
        human.onEnemyKnockedOut.AddListener(EnemyKnockedOut);
    }
    /// <summary>
    /// Removes the knock-out handler so a discarded wish no longer reacts to this human's fights.
    /// </summary>
    public override void DestroyWish() {
        human.onEnemyKnockedOut.RemoveListener(EnemyKnockedOut);
    }
    public override string GetWishText() {
        return Localization.GetText("defeatGoblin");
    }

    protected override bool EqualsImpl(Wish otherWish) {
        return otherWish is DefeatGoblinWish;
    }
    public void EnemyKnockedOut(HumanAI enemy) {
        // Only a knocked-out goblin counts; knocking out any other kind of human leaves the wish
        // unchanged.
        if (enemy.humanType == HumanType.Goblin) {
            fulfilled = true;
        }
    }

    /// <summary>
    /// Invalid if there are no living goblins anymore
    /// </summary>
    public override bool IsValid() {
        return IsValidForHuman(human);
    }
    /// <summary>
    /// Static so the same test can be made before a wish exists, for example when deciding whether
    /// to offer one. It is true while at least one living goblin is among the humans known to this
    /// human's manager.
    /// </summary>
    public static bool IsValidForHuman(HumanAI human) {
        return human.humanManager.GetHumans().Any(x => x.alive && x.humanType == HumanType.Goblin);
    }

    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("Sprites/defeatGoblin");
    }

    public override Wish.Serializable GetSerializable() {
        return new Serializable(this);
    }

    [Serializable]
    public new class Serializable: Wish.Serializable {
        /// <summary>
        /// Adds nothing to the base state, but the distinct type still lets CreateWishFromSerial
        /// tell this wish apart when loading.
        /// </summary>
        public Serializable(DefeatGoblinWish wish) : base(wish) {}
    }
}
