/*
 * Loads equipment descriptions from a JSON text resource and from asset-bundle text assets into
 * one static dictionary keyed by name, filled on the first GetDescriptions call. Each Equipment
 * carries only a name and an ID and finds its description through that dictionary, so every lookup
 * depends on the lazy load having found that name. Equipment records who wears it or which storage
 * module holds it. Its Serializable form stores those links as IDs that the loading constructor
 * turns back into objects through a reference map. EquipmentComponent is the scene object that
 * forwards its ID to its Equipment and owns an interactable created on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// GetCenter and GetSize read indices 0 to 2 as x, y and z, so each array needs at least three
/// elements or the call throws.
/// </summary>
public class EquipmentCollider
{
    public float[] center;
    public float[] size;

    public Vector3 GetCenter()
    {
        return new Vector3(this.center[0], this.center[1], this.center[2]);
    }

    public Vector3 GetSize()
    {
        return new Vector3(this.size[0], this.size[1], this.size[2]);
    }
}

public abstract class EquipmentDescription : RequiredTechDescription{
    public string name; // name entry in JSON
    public string equipmentEffectName;
    public float equipmentEffectFactor;

    public string requiredSkillName;

    public int defaultPrice = 100;

    public string storageShape;

    public float buyProbability;
    public float sellProbability;
    public int typicalTradeAmount;

    public string[] requiredTech = new string[0];

    public List<EquipmentProductionDescription> productionDescriptions;

    private bool initialized = false;
    private EquipmentEffect effect;
    public EquipmentEffect GetEquipmentEffect(){
        Init();
        return this.effect;
    }

    private Skill requiredSkill;
    public Skill GetRequiredSkill(){
        Init();
        return this.requiredSkill;
    }

    /// <summary>
    /// Both string fields are parsed again on every getter call, with EquipmentEffect.None and
    /// Skill.Undefined passed as the fallbacks, so the getters always reflect the current string
    /// values.
    /// </summary>
    private void Init(){
        this.effect = Helper.GetEnumFromString<EquipmentEffect>(this.equipmentEffectName, EquipmentEffect.None);
        this.requiredSkill = Helper.GetEnumFromString<Skill>(this.requiredSkillName, Skill.Undefined);
    }

    public string GetDisplayName()
    {
        return Localization.GetText("equipmentName_" + this.name);
    }

    public string GetDescriptionText(){
        return Localization.GetText("equipmentDescription_" + this.name);
    }

    public string GetLongDescriptionText()
    {
        // The result is the short description, a blank line, the damage or protection line from
        // the subclass, then the sell price line, which may be empty.
        return this.GetDescriptionText() + "\n\n" + this.GetDamageProtectionText() + "\n" + this.GetSellPriceText();
    }

    public abstract string GetDamageProtectionText();

    public string GetSellPriceText()
    {
        // A price is shown only when the item can be traded in at least one direction; a positive
        // sell or buy probability is enough.
        if (sellProbability > 0f || buyProbability > 0f)
        {
            return Localization.GetText("sellPrice") + ": " + this.defaultPrice + " " + GameState.GetDisplayNameOfResource(Resource.Coins);
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// The Resources path "EquipmentIcons/&lt;name&gt;Icon" is tried first, and the asset bundle is
    /// searched by "&lt;name&gt;Icon" only if it is absent; the result can still be null.
    /// </summary>
    public Sprite GetSprite(){
        var sprite = UnityEngine.Resources.Load<Sprite>("EquipmentIcons/" + this.name + "Icon");
        if (sprite == null)
        {
            sprite = AssetBundleLoader.GetSprite(this.name + "Icon");
        }

        return sprite;
    }

    /// <summary>
    /// A null production list means the item can be produced nowhere; otherwise the furniture name
    /// must match exactly.
    /// </summary>
    public bool CanBeProducedAt(string furniture){
        if (this.productionDescriptions == null)
        {
            return false;
        }

        return this.productionDescriptions.Any(x => x.productionFurniture == furniture);
    }

    public IEnumerable<string> GetRequiredTech()
    {
        return this.requiredTech;
    }
}

public class ActionEquipmentDescription : EquipmentDescription{
    public float damage;
    public bool ranged;
    public string hitSound;
    public bool rightHand;
    public bool isAnimated;

    public override string GetDamageProtectionText()
    {
        return Localization.GetText("damage") + ": " + damage.ToString("F0");
    }
}

public class ClothingEquipmentDescription : EquipmentDescription{ // for all clothing, i.e. floppy hat, boots etc.
    public enum ObjectHideMode{
        None,
        Body,
        BodyAndHead,
        BodyAndHat
    }

    public float protection; // if not nuclear suit, protection is against physical attacks
    public string objectHideModeName; // can be Body (default), BodyAndHead & BodyAndHat

    /// <summary>
    /// The name is parsed on each call, with Body passed as the fallback for a missing or unknown
    /// value.
    /// </summary>
    public ObjectHideMode GetObjectHideMode(){
        return Helper.GetEnumFromString<ObjectHideMode>(this.objectHideModeName, ObjectHideMode.Body);
    }

    public override string GetDamageProtectionText()
    {
        return Localization.GetText("protection") + ": " + protection.ToString("F0");
    }
}

public class EquipmentDescriptions
{
    public ActionEquipmentDescription[] actionEquipment;
    public ClothingEquipmentDescription[] clothingEquipment;
}

public class Equipment : Referenceable, InteractableHolder
{
    public HumanAI wornByHuman; // only one of wornByHuman, placedOnStorageModule and interactable should be filled
    public EquipmentStorageModule placedOnStorageModule;
    public EquipmentComponent componentOnFloor;
    public EquipmentComponent componentInHand;
    public EquipmentComponent componentInStorage;

    public string equipmentName;

    /// <summary>
    /// An ID of 0 means no link; for storage, the ID of the module's parent furniture is saved, not
    /// the ID of the module itself.
    /// </summary>
    [Serializable]
    public class Serializable
    {
        public long humanID;
        public long furnitureID;

        public long ID;
        public string equipmentName;

        public Serializable(Equipment equipment)
        {
            this.humanID = equipment.wornByHuman == null ? 0 : equipment.wornByHuman.GetID();
            this.furnitureID = equipment.placedOnStorageModule == null ? 0 : equipment.placedOnStorageModule.parent.GetID();
            this.equipmentName = equipment.equipmentName;
            this.ID = equipment.ID;
        }
    }

    /// <summary>
    /// The ID starts at -1, so the name-only constructor always draws a fresh ID from GameState.
    /// </summary>
    private long ID = -1;

    public Equipment(string equipmentName)
    {        
        this.equipmentName = equipmentName;

        if(this.ID < 0){
            this.ID = GameState.Instance.GetNextID();
        }
    }

    /// <summary>
    /// The references map must already contain the wearer and the furniture. If the human ID is
    /// missing, the error is logged and the constructor returns early, which also skips placing the
    /// item in storage. The flag passed to PutInStorage is true only when the item is not worn.
    /// </summary>
    public Equipment(Equipment.Serializable serial, Dictionary<long, Referenceable> references)
    {
        this.ID = serial.ID;
        this.equipmentName = serial.equipmentName;
        if (serial.humanID > 0)
        {
            if (!references.ContainsKey(serial.humanID))
            {
                ExceptionReporter.LogException("Human ID should be set properly!", "Equipment constructor");
                return;
            }

            HumanAI human = references[serial.humanID] as HumanAI;
            human.equipmentSet.Equip(this, human); // this is a hack, bypassing some checks. Might be non-optimal
        }

        if(serial.furnitureID > 0)
        {
            (references[serial.furnitureID] as Furniture).GetModule<EquipmentStorageModule>().PutInStorage(this, serial.humanID <= 0);
        }
    }

    public List<Interaction> GetEverPossibleInteractions(){
        return new List<Interaction> { Interaction.Equip };
    }

    /// <summary>
    /// For object interactions the method returns null rather than an empty list. Otherwise it
    /// returns a single Equip interaction, restricted by the description's required skill when one
    /// is set.
    /// </summary>
    public List<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction=false)
    {
        List<InteractionRestricted> interactions = new List<InteractionRestricted>();
        
        if (objectInteraction) // don't allow this for object interactions
        {
            return null;
        }

        var restrictions = new List<InteractionRestriction>();
        if (this.GetDescription().GetRequiredSkill() != Skill.Undefined)
        {
            restrictions.Add(new InteractionRestrictionSkill(this.GetDescription().GetRequiredSkill()));
        }

        interactions.Add(new InteractionRestricted(Interaction.Equip, restrictions));
        return interactions;
    }
    
    private static Dictionary<string, EquipmentDescription> descriptions;
    /// <summary>
    /// The base "equipment" JSON is loaded first and the bundle assets after it. The indexer
    /// assignment lets a later entry replace an earlier one with the same name. Bundles are loaded
    /// only after all descriptions have been read.
    /// </summary>
    public static Dictionary<string, EquipmentDescription> GetDescriptions()
    {
        if (descriptions == null)
        {
            descriptions = new Dictionary<string, EquipmentDescription>();

            TextAsset textAsset = UnityEngine.Resources.Load<TextAsset>("equipment"); // json with all descriptions
            LoadDescriptionsFromTextAsset(textAsset);

            foreach (var asset in AssetBundleLoader.GetEquipment())
            {
                LoadDescriptionsFromTextAsset(asset);
            }
            
            AssetBundleLoader.LoadBundles();
        }

        return descriptions;
    }

    /// <summary>
    /// inStorage picks the "OnGround" or "Equipped" suffix; for example, name "axe" with inStorage
    /// true loads "Equipment/axeOnGround". If neither Resources nor the bundle has the object, an
    /// exception is thrown. Only the direct children of the loaded prefab get fixed skinned-mesh
    /// bounds: centre (-0.8, 0, 0) and size 3 on each axis.
    /// </summary>
    public static GameObject LoadGameObject(string name, bool inStorage)
    {
        string postfix = inStorage ? "OnGround" : "Equipped";
        var gameObject = Resources.Load<GameObject>("Equipment/" + name + postfix);
        if(gameObject == null){
            gameObject = AssetBundleLoader.GetGameObject(name + postfix);
        }

        if (gameObject == null)
        {
            throw new Exception("Couldn't load equipment gameObject " + name + postfix);
        }

        foreach(Transform child in gameObject.transform){
            var skinnedRenderer = child.gameObject.GetComponent<SkinnedMeshRenderer>();
            if(skinnedRenderer != null){
                skinnedRenderer.localBounds = new Bounds(new Vector3(-0.8f, 0f, 0f), Vector3.one * 3f);
            }
        }

        return gameObject;
    }

    /// <summary>
    /// Parse errors are rethrown with the message and stack trace. The JSON must contain both
    /// arrays, because each one is iterated without a null check.
    /// </summary>
    private static void LoadDescriptionsFromTextAsset(TextAsset textData)
    {
        EquipmentDescriptions equipmentDescriptions;
        try
        {
            equipmentDescriptions = JsonConvert.DeserializeObject<EquipmentDescriptions>(textData.text);
        }
        catch (Exception e)
        {
            throw new Exception("Couldn't load equipment json: " + e.Message + "\n" + e.StackTrace);
        }

        foreach (var action in equipmentDescriptions.actionEquipment)
        {
            descriptions[action.name] = action;
        }

        foreach (var clothing in equipmentDescriptions.clothingEquipment)
        {
            descriptions[clothing.name] = clothing;
        }
    }

    /// <summary>
    /// The first call here can start the full lazy load of descriptions. An unknown name throws
    /// instead of returning null.
    /// </summary>
    public EquipmentDescription GetDescription(){
        if(!Equipment.GetDescriptions().ContainsKey(this.equipmentName)){
            throw new Exception("Equipment description for " + this.equipmentName + " not found");
        }
        return Equipment.GetDescriptions()[this.equipmentName];
    }

    public void SetWornByHuman(HumanAI human){
        this.wornByHuman = human;
    }


    public void SetPlacedOnFurniture(EquipmentStorageModule storageModule){
        this.placedOnStorageModule = storageModule;
    }

    public long GetID(){
        return this.ID;
    }

    public Interactable GetInteractable(){
        if(this.componentOnFloor != null){
            return this.componentOnFloor.GetInteractable();
        }else{
            return null;
        }
    }

    /// <summary>
    /// As a side effect, this clears the wearer reference once that human is no longer valid. The
    /// item counts as valid only while it is worn by a valid human or held by a storage module;
    /// lying on the floor alone does not count.
    /// </summary>
    public bool IsValid(){
        if(this.wornByHuman != null && !this.wornByHuman.IsValid()){
            this.wornByHuman = null;
        }

        return (this.wornByHuman != null && this.wornByHuman.IsValid()) || this.placedOnStorageModule != null;
    }
}

/// <summary>
/// The interactable is created in Start or on the first GetInteractable call, whichever comes
/// first. OnDestroy tells the interactable that its game object is gone.
/// </summary>
public class EquipmentComponent : MonoBehaviour, Referenceable, InteractableHolder
{
    public Equipment equipment;
    EquipmentInteractable interactable;

    private void Start()
    {
        this.SetupInteractable();
    }

    private void OnDestroy()
    {
        if (this.interactable != null)
        {
            this.interactable.GameObjectDestroyed();
        }
    }

    public Interactable GetInteractable()
    {
        this.SetupInteractable();
        return this.interactable;
    }

    private void SetupInteractable()
    {
        if (this.interactable == null)
        {
            this.interactable = new EquipmentInteractable(this);
        }
    }

    public long GetID(){
        return this.equipment.GetID();
    }
}
