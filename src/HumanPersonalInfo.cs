/*
 * Rolls a random backstory for a human in one pass of the constructor: a parent wealth roll picks
 * the pool for both parents' occupations, wealth also limits the childhood event, the childhood
 * event weights the adult event, and both events decide whether the ForgetTerriblePast wish may be
 * drawn. Each step reads the results of the ones before, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class HumanPersonalInfo
{
    public int ageDays; // used as readonly

    public ParentOccupation fatherOccupation;
    public ParentOccupation motherOccupation;
    public LiveEventYoung liveEventYoung;
    public LiveEventOlder liveEventOlder;
    public LifeWish lifeWish;

    public HumanPersonalInfo()
    {
        // How did your parents met?
        int parentWealth = Random.Range(1, 100);
        List<ParentOccupation> targetList;
        // Random.Range with ints excludes the upper bound, so wealth is 1 to 99: 1 to 39 uses the
        // poor pool, 40 to 79 the middle pool, 80 to 99 the rich pool.
        if (parentWealth < 40)
        {
            targetList = new List<ParentOccupation>() {
                ParentOccupation.Servant, ParentOccupation.Farmer, ParentOccupation.Barber, 
                ParentOccupation.Shoemaker, ParentOccupation.Carpenter, ParentOccupation.Smuggler, 
                ParentOccupation.Thief, ParentOccupation.Mason,  ParentOccupation.Woodcutter, 
                ParentOccupation.Soldier, ParentOccupation.Blacksmith, ParentOccupation.CircusClown
            };
        }
        else if (parentWealth < 80)
        {
            // Doctor is listed twice here and in the rich pool, doubling its chance for the
            // father.
            targetList = new List<ParentOccupation>() {
                ParentOccupation.Shoemaker, ParentOccupation.Carpenter, ParentOccupation.Mason,  
                ParentOccupation.Woodcutter, ParentOccupation.Soldier, ParentOccupation.Blacksmith,
                ParentOccupation.Translator, ParentOccupation.Alchemist, ParentOccupation.Mage,  
                ParentOccupation.Necromancer, ParentOccupation.Doctor, ParentOccupation.Knight, 
                ParentOccupation.Scholar, ParentOccupation.Assassin, ParentOccupation.Doctor
            };
        }
        else
        {
            targetList = new List<ParentOccupation>() {
                ParentOccupation.Dragonslayer, ParentOccupation.CriminalKingpin, ParentOccupation.Alchemist, 
                ParentOccupation.Mage,  ParentOccupation.Doctor, ParentOccupation.Knight, ParentOccupation.Scholar, 
                ParentOccupation.Assassin, ParentOccupation.Doctor, ParentOccupation.Nobleman
            };
        }
        fatherOccupation = targetList[Random.Range(0, targetList.Count)];

        // We are (not) siblings
        List<ParentOccupation> without_father_occupation = targetList.Where(x => x != fatherOccupation).ToList();
        // The mother is drawn from the pool with every copy of the father's occupation removed, so
        // the two occupations always differ.
        motherOccupation = without_father_occupation[Random.Range(0, without_father_occupation.Count)];

        // How was life when child?
        IEnumerable<LiveEventYoung> youngPossibilities = Enum.GetValues(typeof(LiveEventYoung)).Cast<LiveEventYoung>();
        // GrewUpPoor survives only at wealth 40 or less and GrewUpRich only at 80 or more, so
        // wealth 40 still allows GrewUpPoor and wealth 80 allows GrewUpRich; the other childhood
        // events are always possible.
        youngPossibilities = youngPossibilities.Where(x =>
            (parentWealth <= 40 || x != LiveEventYoung.GrewUpPoor) && (parentWealth >= 80 || x != LiveEventYoung.GrewUpRich));
        // Picks uniformly among the remaining childhood events.
        liveEventYoung = youngPossibilities.ToList()[(Random.Range(0, youngPossibilities.Count()))];

        // How was life when older?
        int wiseChance = liveEventYoung == LiveEventYoung.ChildhoodDumbass ? 0 : (liveEventYoung == LiveEventYoung.ChildhoodProdigy ? 3 : 1);

        // wiseChance weights the scholar, doctor and alchemist guild outcomes: 0 after
        // ChildhoodDumbass, 3 after ChildhoodProdigy, 1 otherwise. WorldClassCarpenter drops to 0
        // only above 80, so wealth 80 still allows it.
        List<KeyValuePair<LiveEventOlder, int>> olderEventFrequency = new List<KeyValuePair<LiveEventOlder, int>>()
        {
            // normal event probability (mean value), could be altered by parent wealth or earlier life events
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.SoldierPeace, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.SoldierHorrific, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.SoldierLoneSurvivor, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.Spy, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.Assassin, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.BusinessFailing, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.BusinessSucceeding, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.TradingEmpire, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.KidnappedForcedLabor, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.PrisonerOfWar, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.PrisonerOfWarHorrific, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.LoverDiedIllness, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.LoverDiedGruesome, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.LoverKidnapped, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.BetrayedByFriends, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.WorldClassCarpenter, parentWealth > 80 ? 0 : 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.WorldClassScholar, wiseChance),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.WorldClassGladiator, 1),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.WorldClassDoctor, wiseChance),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.AlchemistGuild, wiseChance),
            new KeyValuePair<LiveEventOlder, int>(LiveEventOlder.DrunkMisfortune, 1)
        };

        // Weighted draw by repetition: each event is added as many times as its weight, then one
        // entry is picked uniformly. A prodigy gives 17 + 1 + 3×3 = 27 entries, so
        // WorldClassScholar has 3 in 27; after ChildhoodDumbass there are 18 entries and none of
        // the three wise outcomes.
        List<LiveEventOlder> olderPossibilities = new List<LiveEventOlder>();
        foreach (KeyValuePair<LiveEventOlder, int> possibility in olderEventFrequency)
        {
            for (int i = 0; i < possibility.Value; i++)
            {
                olderPossibilities.Add(possibility.Key);
            }
        }
        liveEventOlder = olderPossibilities[Random.Range(0, olderPossibilities.Count)];

        // What is your wish in live? What do you want to ask the wizard for?
        IEnumerable<LifeWish> wishPossibilities = Enum.GetValues(typeof(LifeWish)).Cast<LifeWish>();
        List<LiveEventYoung> badYoungLifeEvents = new List<LiveEventYoung>()
        {
            LiveEventYoung.KidnappedForcedLabor,
            LiveEventYoung.KidnappedMercenaryTraining,
            LiveEventYoung.ParentsDiedGruesome,
            LiveEventYoung.ParentsDiedIllness
        };
        List<LiveEventOlder> badOlderLifeEvents = new List<LiveEventOlder>()
        {
            LiveEventOlder.SoldierHorrific,
            LiveEventOlder.SoldierLoneSurvivor,
            LiveEventOlder.KidnappedForcedLabor,
            LiveEventOlder.PrisonerOfWarHorrific,
            LiveEventOlder.LoverDiedGruesome
        };
        // ForgetTerriblePast is kept only if the childhood or adult event is in one of the bad
        // lists; every other wish stays possible.
        wishPossibilities = wishPossibilities.Where(x => x != LifeWish.ForgetTerriblePast || badYoungLifeEvents.Contains(liveEventYoung) || badOlderLifeEvents.Contains(liveEventOlder));
        lifeWish = wishPossibilities.ToList()[Random.Range(0, wishPossibilities.Count())];
    }
}
