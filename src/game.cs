/*
 * Randomizes and applies the look of one humanoid character model, and runs the AI that picks what
 * a human does next and whom it fights. WilhelmAppearance rolls colors, a face, a hair style and a
 * hat in Randomize, then Apply swaps those parts in from prefabs and tints their materials.
 * DecisionMaker keeps a threat score per nearby human that decays over time and starts fights
 * against the highest one. Separately, it polls its interaction controllers, such as the equipment
 * and goblin controllers below, and lets the best proposal replace the current task.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine.Rendering;
using System.Net.Http;
using UnityEngine.Profiling;
using UnityEngine.Animations;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using uint256 = System.UInt64;
using uint160 = System.UInt64;
using nuint = System.UInt64;
using System.Net.Http.Headers;

/// <summary>
/// Randomize only writes the fields below, and Apply reads them, so Apply shows the defaults until
/// Randomize has run.
/// </summary>
[System.Serializable]
public class WilhelmAppearance : Appearance
{
    /// <summary>
    /// The first entry matches the default hairColor, so a character that was never randomized gets
    /// one of these colors.
    /// </summary>
    private readonly Color[] optionsHairColor = new Color[]
{
        new Color(192.0f/255.0f, 106.0f/255.0f, 13.0f/255.0f),
        new Color(76.0f/255.0f, 51.0f/255.0f, 23.0f/255.0f),
        new Color(173.0f/255.0f, 141.0f/255.0f, 68.0f/255.0f),
        new Color(106.0f/255.0f, 84.0f/255.0f, 29.0f/255.0f)
    };
    private readonly Color[] optionsShirtColor = new Color[]{
        new Color(0.06207725f, 0.4245283f, 0.4056724f),
        new Color(41.0f/255.0f, 83.0f/255.0f, 133.0f/255.0f),
        new Color(94.0f/255.0f, 157.0f/255.0f, 204.0f/255.0f),
        new Color(102.0f/255.0f, 180.0f/255.0f, 89.0f/255.0f),
        new Color(57.0f/255.0f, 105.0f/255.0f, 49.8962f/255.0f),
        new Color(180.0f/255.0f, 163.0f/255.0f, 26.0f/255.0f),
        new Color(197.0f/255.0f, 194.0f/255.0f, 157.0f/255.0f),
        new Color(202.0f/255.0f, 117.0f/255.0f, 35.0f/255.0f),
        new Color(135.0f/255.0f, 99.0f/255.0f, 154.0f/255.0f),
        new Color(154.0f/255.0f, 31.0f/255.0f, 50.0f/255.0f)
    };
    /// <summary>
    /// Only the primary hat color comes from this list; Randomize derives the secondary color from
    /// it.
    /// </summary>
    private readonly Color[] optionsHatColor = new Color[] {
        new Color(164.0f/255.0f, 32.0f/255.0f, 30.0f/255.0f),
        new Color(55.0f/255.0f, 147.0f/255.0f, 38.0f/255.0f),
        new Color(197.0f/255.0f, 162.0f/255.0f, 14.0f/255.0f),
        new Color(171.0f/255.0f, 58.0f/255.0f, 21.0f/255.0f),
    };

    private Color hatColorPrimary = new Color(195.0f/255.0f, 22.0f/255.0f, 19.0f/255.0f);
    private Color hatColorSecondary = new Color(57.0f/255.0f, 5.0f/255.0f, 7.0f/255.0f);
    private Color hairColor = new Color(192.0f / 255.0f, 106.0f / 255.0f, 13.0f / 255.0f);
    private Color shirtColor = new Color(0.0f / 255.0f, 173.0f / 255.0f, 164.00f / 255.0f);

    /// <summary>
    /// Both names are used as StartsWith prefixes, and "hatDark" also starts with "hat", so dark
    /// materials match the primary prefix as well.
    /// </summary>
    private const string hatMatPrimaryName = "hat";
    private const string hatMatSecondaryName = "hatDark";
    private const int eyebrowMatIndex = 2;
    private const int lipMatIndex = 3;

    /// <summary>
    /// Apply and SetBaseModelVisibility look up direct children by these names; if one is missing,
    /// Find returns null and reading .gameObject throws.
    /// </summary>
    public const string hatObjectName = "hat";
    public const string hairObjectName = "hair";
    public const string bodyObjectName = "torso";
    public const string faceObjectName = "face";

    private int faceIndex = 0;
    private int hairIndex = 0;
    private string hatName = null;
    private bool femaleLips = false;

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so every index below
    /// stays within its array.
    /// </summary>
    public override void Randomize(Gender gender)
    {
        Appearance.Init();

        hairColor = optionsHairColor[UnityEngine.Random.Range(0, optionsHairColor.Length)];
        shirtColor = optionsShirtColor[UnityEngine.Random.Range(0, optionsShirtColor.Length)];
        hatColorPrimary = optionsHatColor[UnityEngine.Random.Range(0, optionsHatColor.Length)];
        // Keeps hue and saturation and scales brightness by 0.7; for (164,32,30)/255 each channel
        // is scaled, giving about (115,22,21)/255.
        Color.RGBToHSV(hatColorPrimary, out var h, out var s, out var v);
        hatColorSecondary = Color.HSVToRGB(h, s, v * 0.7f);

        // Male faces come from 0, 1, 2, 5, 6, 7 and female faces from 0 to 4; the index becomes
        // the suffix of the face prefab name in Apply.
        faceIndex = gender == Gender.Male ? Helper.RandomElement(new[] { 0, 1, 2, 5, 6, 7 }) : Helper.RandomElement(new[] { 0, 1, 2, 3, 4 });
        bool hairForOldMen = gender == Gender.Female || faceIndex == 5 || faceIndex == 6 || faceIndex == 7;
        bool hairForWomen = gender == Gender.Female;
        // Women get hair 3, 4 or 5 because hairForWomen is tested first. Men with face 5, 6 or 7
        // may get any of 0 to 5, and other men only 0 to 2.
        hairIndex = hairForWomen ? Helper.RandomElement(new[] { 3, 4, 5 }) : (hairForOldMen ? Helper.RandomElement(new[] { 0, 1, 2, 3, 4, 5 }) : Helper.RandomElement(new[] { 0, 1, 2 }));
        femaleLips = gender == Gender.Female;

        // The chosen name is used in Apply as a Resources path under the Variations folder, or as
        // an asset-bundle name if that load fails.
        hatName = Helper.RandomElement(possibleHats);
    }

    public override void Apply(GameObject gameObject)
    {
        if (gameObject == null) return;

        GameObject nextHat = gameObject.transform.Find(hatObjectName).gameObject;
        GameObject hair = gameObject.transform.Find(hairObjectName).gameObject;
        GameObject torso = gameObject.transform.Find(bodyObjectName).gameObject;
        GameObject face = gameObject.transform.Find(faceObjectName).gameObject;

        {
            // Face
            Object.DestroyImmediate(face);
            // With faceIndex 5 this loads "Characters/Wilhelm/Variations/WilhelmFace5". The whole
            // prefab is instantiated, and only its child named "face" is kept.
            GameObject newFace = Object.Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Variations/WilhelmFace" + faceIndex));
            face = newFace.transform.Find(faceObjectName).gameObject;
            // Reparenting must come before the wrapper is destroyed, or the new face would be
            // destroyed with it.
            face.transform.SetParent(gameObject.transform);
            face.layer = gameObject.layer;
            Object.Destroy(newFace);
            // Binds the new skinned mesh to this character's own Armature, so it is not left on
            // the wrapper's bones, which go away with the wrapper.
            Helper.ApplySkinnedRendererBonesToArmature(face.gameObject.GetComponent<SkinnedMeshRenderer>(), gameObject.transform.Find("Armature"));

            // Hair
            Object.DestroyImmediate(hair);
            // Same steps as the face: hairIndex 3 loads "WilhelmHair3", and the child named "hair"
            // is kept and rebound.
            GameObject newHair = Object.Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Variations/WilhelmHair" + hairIndex));
            hair = newHair.transform.Find(hairObjectName).gameObject;
            hair.transform.SetParent(gameObject.transform);
            hair.layer = gameObject.layer;
            Object.Destroy(newHair);
            Helper.ApplySkinnedRendererBonesToArmature(hair.gameObject.GetComponent<SkinnedMeshRenderer>(), gameObject.transform.Find("Armature"));

            // Hat
            Object.DestroyImmediate(nextHat);
            string resPath = "Characters/Wilhelm/Variations/" + hatName;
            // Resources is tried first. If nothing is found, the same bare hatName is looked up
            // through AssetBundleLoader.
            GameObject hat = Resources.Load<GameObject>(resPath);
            if (hat == null)
            {
                hat = AssetBundleLoader.GetGameObject(hatName);
            }

            if (hat == null)
            {
                // The old hat has already been destroyed at this point, so a failed load leaves
                // the character without a hat when this exception is thrown.
                throw new System.Exception("Couldn't load hat: " + hatName + " from path " + resPath);
            }

            GameObject newHat = Object.Instantiate(hat);
            nextHat = newHat.transform.Find(hatObjectName).gameObject;
            nextHat.transform.SetParent(gameObject.transform);
            nextHat.layer = gameObject.layer;
            Object.Destroy(newHat);
            Helper.ApplySkinnedRendererBonesToArmature(nextHat.gameObject.GetComponent<SkinnedMeshRenderer>(), gameObject.transform.Find("Armature"));
            // Renderer.materials hands back per-renderer material instances, so tinting them here
            // affects only this character; they are written back below.
            var hatMat = nextHat.GetComponent<SkinnedMeshRenderer>().materials;
            foreach (var mat in hatMat.Where(x => x.name.StartsWith(hatMatPrimaryName)))
            {
                mat.color = hatColorPrimary;
            }

            // This loop must run after the primary one: "hatDark" materials were also tinted by
            // the "hat" prefix and are overwritten here with the darker color.
            foreach (var mat in hatMat.Where(x => x.name.StartsWith(hatMatSecondaryName)))
            {
                mat.color = hatColorSecondary;
            }

            nextHat.GetComponent<SkinnedMeshRenderer>().materials = hatMat;

            // Renderer.material instantiates the material for this renderer, so this tint does not
            // spread to other characters that share the asset.
            hair.GetComponent<SkinnedMeshRenderer>().material.color = hairColor;
        }

        Material torsoMat = torso.GetComponent<SkinnedMeshRenderer>().material;
        // The torso shader takes the shirt color through its _Color1 property; the material is
        // read, changed and assigned back.
        torsoMat.SetColor("_Color1", shirtColor);
        torso.GetComponent<SkinnedMeshRenderer>().material = torsoMat;

        Material matFace = face.GetComponent<SkinnedMeshRenderer>().material;
        // The face shader's _Color6 gets the same hair color. Lips (_Color2) change only for
        // women, and men keep the material's own value.
        matFace.SetColor("_Color6", hairColor);
        if (femaleLips)
        {
            matFace.SetColor("_Color2", new Color(219.0f / 255.0f, 107.0f / 255.0f, 102.0f / 255.0f));
        }
        face.GetComponent<SkinnedMeshRenderer>().material = matFace;

        foreach (Transform childRenderer in gameObject.transform)
        {
            SkinnedMeshRenderer skinnedMesh = childRenderer.gameObject.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMesh != null)
                skinnedMesh.localBounds = new Bounds(new Vector3(-0.8f, 0, 0), Vector3.one * 3);
        }

        Validate(gameObject, false);
    }

    public override void Validate(GameObject gameObject, bool hasClothingEquipment)
    {
        if (hasClothingEquipment) return;
    }

    /// <summary>
    /// Each hide mode sets all four parts explicitly. A mode with no case below leaves their active
    /// states as they were.
    /// </summary>
    public override void SetBaseModelVisibility(ClothingEquipmentDescription.ObjectHideMode objectHideMode, GameObject gameObject)
    {
        if (gameObject == null) return;

        GameObject hat = gameObject.transform.Find(hatObjectName).gameObject;
        GameObject hair = gameObject.transform.Find(hairObjectName).gameObject;
        GameObject torso = gameObject.transform.Find(bodyObjectName).gameObject;
        GameObject face = gameObject.transform.Find(faceObjectName).gameObject;

        switch (objectHideMode)
        {
            case ClothingEquipmentDescription.ObjectHideMode.None:
                torso.SetActive(true);
                face.SetActive(true);
                hair.SetActive(true);
                hat.SetActive(true);
                break;
            case ClothingEquipmentDescription.ObjectHideMode.Body:
                torso.SetActive(false);
                face.SetActive(true);
                hair.SetActive(true);
                hat.SetActive(true);
                break;
            case ClothingEquipmentDescription.ObjectHideMode.BodyAndHead:
                torso.SetActive(false);
                face.SetActive(false);
                hair.SetActive(false);
                hat.SetActive(false);
                break;
            case ClothingEquipmentDescription.ObjectHideMode.BodyAndHat:
                torso.SetActive(false);
                face.SetActive(true);
                hair.SetActive(true);
                hat.SetActive(false);
                break;
        }
    }
}

/// <summary>
/// Belongs to one human. CustomUpdate runs every frame: it ticks the controllers and, about every
/// 0.7 s, refreshes threat scores and may start a fight. MakeDecisions, at most every 2 s, lets the
/// controllers' proposals replace the current task.
/// </summary>
public class DecisionMaker
{
    /// <summary>
    /// Seconds left during which threat logic may not start a fight. It is set to 30 by a player
    /// abort and counts down to 0 in CustomUpdate.
    /// </summary>
    private float fightForbiddenTimer = 0;

    /// <summary>
    /// Absolute Time.time until which MakeDecisions does nothing.
    /// </summary>
    private float decisionBlockTime = 0;

    private float lastDecisionTime;
    private const float decisionWaitTime = 2.0f;
    List<InteractionController> interactionControllers = new List<InteractionController>();

    /// <summary>
    /// Threat score per human. Scores decay by 2 per second of elapsed threat-update time, and
    /// non-enemies are dropped when they reach 0.
    /// </summary>
    Dictionary<HumanAI, float> threats = new Dictionary<HumanAI, float>();
    /// <summary>
    /// The human this AI is currently fighting because of threat logic. It is cleared once the
    /// current interaction stops being a fight against it.
    /// </summary>
    private HumanAI latestBiggestThreat = null;
    /// <summary>
    /// Seconds remaining during which IsEnemy treats that human as not hostile.
    /// </summary>
    private Dictionary<HumanAI, float> harmlessTimes = new Dictionary<HumanAI, float>();

    HumanAI thisHuman;
    private float lastThreatUpdateTime = 0.0f;
    private const float threatUpdatePeriod = 0.7f;

    public DecisionMaker(HumanAI thisHuman)
    {
        this.thisHuman = thisHuman;

        ResetInteractionControllers();

        // A faction change rebuilds the list, which also drops any controller added through
        // AddInteractionController.
        thisHuman.onFactionChanged.AddListener(ResetInteractionControllers);

        // The random offset spreads humans created together over different frames. With an offset
        // of 1.3, the first decision comes 0.7 s later.
        lastDecisionTime = Time.time - Random.Range(0, decisionWaitTime);
        lastThreatUpdateTime = Time.time - Random.Range(0, threatUpdatePeriod);
    }

    /// <summary>
    /// Every faction gets the needs and idle controllers. Goblin, visitor and colony factions add
    /// their own, and any other faction keeps just those two.
    /// </summary>
    public void ResetInteractionControllers()
    {
        interactionControllers.Clear();
        
        interactionControllers.Add(new NeedsInteractionController());
        interactionControllers.Add(new IdleInteractionController(thisHuman));

        if (thisHuman.faction is GoblinFaction)
        {
            interactionControllers.Add(new GoblinInteractionController(thisHuman));
        }
        else if (thisHuman.faction is VisitorFaction)
        {
            interactionControllers.Add(new VisitorInteractionController(thisHuman.faction as VisitorFaction));
            interactionControllers.Add(new PartyInteractionController());
        }
        else if (thisHuman.faction is ColonyFaction)
        {
            interactionControllers.Add(new WorkInteractionController());
            interactionControllers.Add(new EquipmentInteractionController());
            interactionControllers.Add(new PartyInteractionController());
        }
    }

    public void AddInteractionController(InteractionController controller)
    {
        interactionControllers.Add(controller);
    }

    public void RemoveInteractionController(InteractionController controller)
    {
        interactionControllers.Remove(controller);
    }

    public void CustomUpdate()
    {
        // This countdown runs every frame, even while the threat pass below is skipped.
        fightForbiddenTimer = Mathf.Max(fightForbiddenTimer - Time.deltaTime, 0);
        interactionControllers.ForEach(x => x.InteractionControllerUpdate());

        // deltaTime is the time since the last threat pass, for example 0.75 s. Decay amounts are
        // based on it, not on the frame time.
        float deltaTime = Time.time - lastThreatUpdateTime;
        if (deltaTime > threatUpdatePeriod)
        {
            // The timestamp moves before the early return, so a human that cannot fight also waits
            // a full period before being checked again.
            lastThreatUpdateTime = Time.time;


            // When fighting isn't possible, threats are neither refreshed nor decayed; they stay
            // as they were until the human can fight again.
            if (!thisHuman.alive || !thisHuman.conscious || !thisHuman.traitSet.IsFightingAllowed(thisHuman)) return;

            CustomUpdateCheckForValidThreats();

            CustomUpdateLowerThreats(deltaTime);
            
            CustomUpdateLowerHarmlessTimes(deltaTime);

            if (latestBiggestThreat != null)
            {
                if (!Interactable.IsFighting(thisHuman.GetCurrentInteraction()) || thisHuman.GetCurrentInteractionInfo().interactable != latestBiggestThreat.GetInteractable())
                {
                    latestBiggestThreat = null;
                }
            }

            HumanAI biggestThreat = GetBiggestThreat();

            if (biggestThreat != null)
            {
                // Margin the new top threat must beat. If the current target scores 8, a rival
                // needs more than 12 with the AI margin of 4, or more than 20 when the player
                // ordered the fight (margin 12).
                int fightValue = (Interactable.IsFighting(thisHuman.GetCurrentInteraction()) && !thisHuman.GetCurrentInteractionInfo().issuedByAI) ? 12 : 4;
                bool isThreatMuchLessThanFightedFor = latestBiggestThreat == null || !threats.ContainsKey(latestBiggestThreat) || threats[latestBiggestThreat] + fightValue < threats[biggestThreat];
                // A positive score is enough to fight a non-enemy, while an enemy is attacked even
                // at score 0.
                if (threats[biggestThreat] > 0 || IsEnemy(biggestThreat, thisHuman))
                {
                    // Skips fights identical to the one already running. Also skips while a player
                    // abort still blocks fighting, or while the current target is within the
                    // margin.
                    if (!new InteractionInfo(Interaction.Fight, biggestThreat.GetInteractable(), null, true, 90).EqualsInteraction(thisHuman.GetCurrentInteractionInfo()) && fightForbiddenTimer == 0 && isThreatMuchLessThanFightedFor)
                    {
                        StartFightAgainstBiggestThreat(biggestThreat);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds newly valid humans at score 0 and removes those no longer valid, so the dictionary
    /// tracks who is near enough to matter.
    /// </summary>
    private void CustomUpdateCheckForValidThreats()
    {
        var thisHumanPos = thisHuman.GetPosition();
        foreach (var human in thisHuman.humanManager.GetHumans())
        {
            bool validThreat = IsHumanValidThreat(human, thisHuman, thisHumanPos);
            bool containsKey = threats.ContainsKey(human);
            if (validThreat != containsKey)
            {
                if (validThreat)
                {
                    threats.Add(human, 0);
                }
                else
                {
                    threats.Remove(human);
                }
            }
        }
    }

    private void CustomUpdateLowerThreats(float deltaTime)
    {
        // Keys are copied with ToList because changing a Dictionary while enumerating it throws.
        foreach (var human in threats.Keys.ToList())
        {
            // Scores decay by 2 per second, floored at 0; 10 with deltaTime 0.75 becomes 8.5.
            // Enemies stay listed at 0.
            threats[human] = Mathf.Max(0, threats[human] - deltaTime * 2f);
            if (threats[human] <= 0 && !IsEnemy(human, thisHuman))
            {
                threats.Remove(human);
            }
        }
    }

    /// <summary>
    /// Each entry counts down by the elapsed period and is removed at 0 or below, which ends that
    /// human's harmless status.
    /// </summary>
    private void CustomUpdateLowerHarmlessTimes(float deltaTime)
    {
        foreach (var human in harmlessTimes.Keys.ToList())
        {
            harmlessTimes[human] = harmlessTimes[human] - deltaTime;
            if (harmlessTimes[human] <= 0)
            {
                harmlessTimes.Remove(human);
            }
        }
    }

    /// <summary>
    /// Score plus 2 for enemies, among reachable humans only. A neutral human at 3 scores 3 and an
    /// enemy at 2 scores 4, so the enemy wins. Starting at -1 lets a score of 0 qualify, and ties
    /// keep the earlier dictionary entry.
    /// </summary>
    private HumanAI GetBiggestThreat()
    {
        float maxThreat = -1;
        HumanAI biggestThreat = null;
        foreach (var threat in threats)
        {
            float threatValue = threat.Value + ((IsEnemy(threat.Key, thisHuman)) ? 2 : 0);
            if (threatValue > maxThreat && thisHuman.humanNavigation.IsInteractableProbablyReachable(threat.Key.GetID()))
            {
                maxThreat = threatValue;
                biggestThreat = threat.Key;
            }
        }

        return biggestThreat;
    }

    private void StartFightAgainstBiggestThreat(HumanAI biggestThreat)
    {
        // A fight against someone else is aborted before the new target is set. A fight already
        // against this target only records it as latestBiggestThreat.
        if (Interactable.IsFighting(thisHuman.GetCurrentInteraction()))
        {
            if (thisHuman.GetCurrentInteractionInfo().interactable != biggestThreat.GetInteractable())
            {
                thisHuman.AbortInteractionAt(0, false);
                fightForbiddenTimer = 0;
            }
            else
            {
                latestBiggestThreat = biggestThreat;
                return;
            }
        }

        // Both this call and the equality check in CustomUpdate build the same fight
        // InteractionInfo, so a running fight against the same human is recognized as a duplicate.
        thisHuman.SetCurrentTask(new InteractionInfo(Interaction.Fight, biggestThreat.GetInteractable(), null, true, 90));

        float distance = Vector3.Distance(thisHuman.GetPosition(), biggestThreat.GetPosition());
        thisHuman.Log("Setting new threat: " + biggestThreat.GetFullName() + ", latestBiggest: " + (latestBiggestThreat == null ? "null" : latestBiggestThreat.GetFullName()) + ", distance: " + distance);
        if (latestBiggestThreat != null && threats.ContainsKey(latestBiggestThreat))
        {
            thisHuman.Log("LB info - threat: " + threats[latestBiggestThreat] + ", new: " + threats[biggestThreat]);
        }
        latestBiggestThreat = biggestThreat;
    }

    /// <summary>
    /// Needs both humans alive, conscious and not locked up, and a target other than this human. It
    /// must be within 15 m, or within 50 m if it already has a positive score. Squared distances
    /// avoid a square root: 225 and 2500.
    /// </summary>
    private bool IsHumanValidThreat(HumanAI human, HumanAI thisHuman, Vector3 thisHumanPos)
    {
        if (human == null) return false;
        float sqrDistance = Vector3.SqrMagnitude(human.GetPosition() - thisHumanPos);
        bool recentlyThreatened = threats.ContainsKey(human) && threats[human] > 0;
        if (human.alive && human.conscious && !human.IsLockedUp() && !thisHuman.IsLockedUp()
            && (sqrDistance < 15f * 15f 
            || recentlyThreatened && sqrDistance < 50f * 50f))
            return human != thisHuman;
        return false;
    }

    /// <summary>
    /// Hostile when the factions are aggressive to each other or this human attacks friends, unless
    /// a harmless timer is running for that human.
    /// </summary>
    private bool IsEnemy(HumanAI human, HumanAI thisHuman)
    {
        bool isEnemy = thisHuman.faction.GetFactionRelationship(human.faction) == FactionRelationship.Aggressive;
        bool attackFriends = thisHuman.DoesAttackFriends();
        return human != null && (isEnemy || attackFriends) && !harmlessTimes.ContainsKey(human);
    }

    public void ResetThreats()
    {
        threats.Clear();
    }

    /// <summary>
    /// Each call replaces the block end instead of adding to it, so a later, shorter call can
    /// shorten an earlier block.
    /// </summary>
    public void NoDecisionsForSeconds(float seconds)
    {
        decisionBlockTime = Time.time + seconds;
    }

    public void MakeDecisions()
    {
        if (Time.time < decisionBlockTime) return;

        if (Time.time - lastDecisionTime < decisionWaitTime) return;

        lastDecisionTime = Time.time;

        // Threshold for dropping a long task: 200 normally, or 60 for a lazy human doing work,
        // compared with GetWorkingOnCurrentTaskTime.
        int timeToWorkUntilLazyAbort = 200;
        if (thisHuman.IsLazy() && Interactable.IsWork(thisHuman.GetCurrentInteraction()))
        {
            timeToWorkUntilLazyAbort = 60;
        }

        if (thisHuman.GetWorkingOnCurrentTaskTime() > timeToWorkUntilLazyAbort)
        {
            // Only AI-issued tasks, or any task of a lazy human, are aborted, and never one marked
            // shouldBeFinished.
            if (thisHuman.GetCurrentInteractionInfo() != null && (thisHuman.GetCurrentInteractionInfo().issuedByAI || thisHuman.IsLazy()) && !thisHuman.GetCurrentInteractionInfo().shouldBeFinished)
            {
                thisHuman.AbortInteractionAt(0, false);
            }
        }

        // Null proposals are dropped and the rest sorted by priority, highest first.
        // OrderByDescending is stable, so on a tie the earlier controller in the list comes first.
        var interactionProposals = interactionControllers.Select(x => x.GetInteractionProposal(thisHuman)).Where(x => x != null).OrderByDescending(x => x.priority);

        foreach (var proposal in interactionProposals)
        {
            UnityEngine.Profiling.Profiler.BeginSample("DecisionMaker - Setting decision");

            if (thisHuman == null)
            {
                throw new Exception("Human is null");
            }
            if (proposal == null)
            {
                throw new Exception("Proposal is null");
            }

            // A proposal wins if the human is idle, or if it is urgent and has strictly higher
            // priority. An urgent 90 replaces a current 60, but an urgent 60 does not; non-urgent
            // proposals never replace a running task.
            if (thisHuman.GetCurrentInteractionInfo() == null || (proposal.urgent && proposal.priority > thisHuman.GetCurrentInteractionInfo().priority))
            {
                if (thisHuman.GetCurrentInteractionInfo() != null)
                {
                    thisHuman.Log("DecisionMaker, : " + proposal.interaction.ToString() + ", " + proposal.priority + ", won over " + thisHuman.GetCurrentInteractionInfo().interaction.ToString() + ", " + thisHuman.GetCurrentInteractionInfo().priority);
                }
                else
                {
                    thisHuman.Log("DecisionMaker: Human is not doing anything");
                }
                thisHuman.Log("DecisionMaker: Setting interaction to " + proposal.interaction.ToString() + ", " + proposal.priority);

                thisHuman.SetCurrentTask(proposal, false);
                // The sample is ended before the return so every BeginSample has a matching
                // EndSample.
                UnityEngine.Profiling.Profiler.EndSample();
                return;
            }
            UnityEngine.Profiling.Profiler.EndSample();
        }
    }

    /// <summary>
    /// Starting any fight or kill clears the abort block. A player-ordered fight against a human
    /// also makes that human the top threat, so threat logic doesn't switch away from it.
    /// </summary>
    public void StartedInteraction(Interaction interaction, Interactable interactable, bool issuedByAI)
    {
        if (interaction == Interaction.Fight || interaction == Interaction.Kill)
        {
            fightForbiddenTimer = 0;
        }

        if (!issuedByAI && Interactable.IsFighting(interaction))
        {
            if (interactable.GetPrimaryHolder<HumanAI>() != null)
                SetBiggestThreat(interactable.GetPrimaryHolder<HumanAI>());
        }
    }

    /// <summary>
    /// A player abort of a fight or kill blocks fights started by threat logic for 30 s. Every
    /// controller is also told about the abort.
    /// </summary>
    public void PlayerAbortedInteraction(Interaction interaction)
    {
        if (interaction == Interaction.Fight || interaction == Interaction.Kill)
        {
            fightForbiddenTimer = 30;
        }

        foreach (var controller in interactionControllers)
        {
            controller.PlayerAbortedInteraction(interaction);
        }
    }

    public void SetBiggestThreat(HumanAI enemy)
    {
        if (enemy == null)
        {
            return;
        }

        // Puts the enemy 10 above the current top score: with a maximum of 7 it gets 17, and with
        // no threats it gets 10.
        threats[enemy] = (threats.Count() > 0 ? threats.Values.Max() : 0) + 10f;
        harmlessTimes.Remove(enemy);

        latestBiggestThreat = enemy;
    }

    public void GotAttacked(HumanAI enemy)
    {
        if (enemy == null)
            return;

        // An attacker whose current interaction targets someone else is ignored; one with no
        // interaction info still counts.
        if (enemy.GetCurrentInteractionInfo() != null && enemy.GetCurrentInteractionInfo().interactable != thisHuman.GetInteractable())
            return;

        float maxThreat = threats.ContainsKey(enemy) ? threats[enemy] : 0;

        // Raises the score by at most 3 and only up to 10. 0 becomes 3, 8 becomes 10, and 12 stays
        // 12.
        threats[enemy] = Mathf.Min(Mathf.Max(maxThreat, 10f), maxThreat + 3f);
        harmlessTimes.Remove(enemy);
    }

    public bool TrySetHarmless(HumanAI human)
    {
        // Humans scoring above 5 can't be made harmless. Otherwise the 40 s timer is set, and any
        // running timer is replaced.
        if (human == null || (threats.ContainsKey(human) && threats[human] > 5f))
            return false;

        harmlessTimes[human] = 40f;
        return true;
    }
}

/// <summary>
/// Proposes equipping the item from a storage the human owns when that item differs from what the
/// human is wearing or holding.
/// </summary>
public class EquipmentInteractionController : InteractionController
{
    public static EquipmentStorageModule CheckShouldEquipEquipment(HumanAI human, bool actionEquipment)
    {
        OwnershipModule ownedStuff;
        if (human.controlMode == ControlMode.Civilian)
        {
            // Civilians use tool and clothes storage; any other control mode uses weapon and armor
            // storage.
            ownedStuff = human.GetOwnedStuff(actionEquipment ? OwnershipCategory.ToolStorage : OwnershipCategory.ClothesStorage);            
        } 
        else
        {
            ownedStuff = human.GetOwnedStuff(actionEquipment ? OwnershipCategory.WeaponStorage : OwnershipCategory.ArmorStorage);
        }

        // A storage module is returned only if it is reachable, holds equipment, and that
        // equipment differs from the matching slot in equipmentSet.
        if (ownedStuff != null && human.humanNavigation.IsInteractableProbablyReachable(ownedStuff.parent.GetID()))
        {
            var equipmentStorageModule = ownedStuff.parent.GetModule<EquipmentStorageModule>();
            if (equipmentStorageModule != null && equipmentStorageModule.equipment != null)
            {
                if (equipmentStorageModule.equipment != (actionEquipment ? human.equipmentSet.actionEquipment : human.equipmentSet.clothingEquipment))
                {
                    return equipmentStorageModule;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Action equipment is checked first, so when both slots would change, the tool or weapon is
    /// handled before clothing.
    /// </summary>
    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        if (human.IsLockedUp()) return null;

        EquipmentStorageModule wantedItem = CheckShouldEquipEquipment(human, true);

        if (wantedItem != null)
        {
            if(wantedItem.equipment != null)
            {
                var interactions = wantedItem.GetInteractions(human, true);
                // An interaction value of 0 is treated as no Equip entry being offered.
                var equipInteraction = interactions.FirstOrDefault(x => x.interaction == Interaction.Equip);
                if (equipInteraction.interaction != 0 && !equipInteraction.IsRestricted(wantedItem.parent.GetInteractable(), human, true))
                {
                    return new InteractionInfo(Interaction.Equip, wantedItem.parent.GetInteractable(), null, true, 60, true, true);
                }
            }
            else
            {
                Interactable unequipInteractable = human.SearchForInteractableWithInteraction(Interaction.PlaceTool, 60f, null, true, false, default(Vector3));
                return new InteractionInfo(Interaction.PlaceTool, unequipInteractable, null, true, 60, true, true);
            }
        }

        // Reached only when the action slot produced no proposal.
        wantedItem = CheckShouldEquipEquipment(human, false);
        if (wantedItem != null)
        {
            if (wantedItem.equipment != null)
            {
                var interactions = wantedItem.GetInteractions(human, true);
                var equipInteraction = interactions.FirstOrDefault(x => x.interaction == Interaction.Equip);
                if (equipInteraction.interaction != 0 && !equipInteraction.IsRestricted(wantedItem.parent.GetInteractable(), human, true))
                {
                    return new InteractionInfo(Interaction.Equip, wantedItem.parent.GetInteractable(), null, true, 60, true, true);
                }
            }
            else
            {
                Interactable unequipInteractable = human.SearchForInteractableWithInteraction(Interaction.PlaceClothes, 60f, null, true, false, default(Vector3));
                return new InteractionInfo(Interaction.PlaceTool, unequipInteractable, null, true, 60, true, true);
            }
        }

        return null;
    }

    public void InteractionControllerUpdate()
    {
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {
    }
}

/// <summary>
/// Keeps goblins near their faction's center and has them feed an occupant locked up in furniture
/// the faction owns.
/// </summary>
public class GoblinInteractionController : InteractionController
{
    public GoblinInteractionController(HumanAI human)
    {
    }

    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        if (human.IsLockedUp()) return null;

        // The cast holds because ResetInteractionControllers adds this controller only for a
        // GoblinFaction. Each call picks a new point up to 4 m off the center on x and z.
        Vector3 point = ((human.faction as GoblinFaction).centerPosition
        + new Vector3(Random.Range(-4f, 4f), 0f, Random.Range(-4f, 4f)));

        // The distance is taken to that jittered point, so the 25 and 40 thresholds shift slightly
        // from call to call.
        float distance = Vector3.Distance(human.GetPosition(), point);

        // Only an idle or talking goblin returns home, and only once it is more than 25 m from the
        // point.
        if (human.GetCurrentInteractionInfo() == null || human.GetCurrentInteraction() == Interaction.Talk)
        {
            if (distance > 25)
                return new InteractionInfo(Interaction.GoHere, new WorldTarget(point), null, true, 50);
        }

        if (distance < 40 && human.GetCurrentInteractionInfo() == null)
        {
            // Takes the first furniture owned by the faction whose position module locks up an
            // occupant and has one.
            var positionModule
                = FurnitureFactory.GetFurnitureOwnedBy(human.faction).Select(x => x.GetModule<PositionControlModule>()).FirstOrDefault(x => x != null && x.locksUpOccupant && x.GetOccupant() != null);
            // Food is offered only when that furniture lists GiveFood as possible for this goblin
            // right now.
            if (positionModule != null && positionModule.parent.GetInteractable().GetPossibleInteractions(human, true).Contains(Interaction.GiveFood))
            {
                return new InteractionInfo(Interaction.GiveFood, positionModule.parent.GetInteractable(), null, true, 90, true, true);
            }
        }

        return null;
    }

    public void InteractionControllerUpdate()
    {
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {
    }
}
