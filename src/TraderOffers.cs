/*
 * Builds a trader's random stock: a list of items it will buy and a map of items it sells, each
 * with a quantity. Static tables give each item a weight and a typical amount, and on first use
 * they are extended with every equipment description's probabilities and trade amount. Reset,
 * which the constructor runs, draws buy items with weights raised by item value and colony stock.
 * It draws sell items by weight alone, each with a random amount around its typical one. Sell then
 * lowers the remaining amount of an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TraderOffers
{
    /// <summary>
    /// readonly only fixes the reference, so Init still adds equipment entries to this table.
    /// </summary>
    static readonly Dictionary<CloudItem, float> resourceBuyProbabilities = new Dictionary<CloudItem, float>
         {
              {new CloudItem(Resource.Tomato), 1},
              {new CloudItem(Resource.Pumpkin), 1},
              {new CloudItem(Resource.Wheat), 1},
              {new CloudItem(Resource.Potato), 1},
              {new CloudItem(Resource.PotatoSoup), 1},
              {new CloudItem(Resource.PumpkinStew), 1},
              {new CloudItem(Resource.FruitSalad), 1},
              {new CloudItem(Resource.Bread), 1},
              {new CloudItem(Resource.StrawberryCake), 1},
              {new CloudItem(Resource.AppleStrudel), 1},
              {new CloudItem(Resource.Beer), 1},
              {new CloudItem(Resource.Medicine), 3f},
              {new CloudItem(Resource.HealingPotion), 3f},
              {new CloudItem(Resource.IronOre), 3f},
              {new CloudItem(Resource.Wood), 1f},
              {new CloudItem(Resource.Stone), 1f}
         };
    static Dictionary<CloudItem, float> resourceSellProbabilities = new Dictionary<CloudItem, float>
        {
            {new CloudItem(Resource.Apple), 1},
            {new CloudItem(Resource.Potato), 1},
            {new CloudItem(Resource.Tomato), 1},
            {new CloudItem(Resource.Strawberry), 1},
             {new CloudItem(Resource.Wheat), 1},
             {new CloudItem(Resource.PumpkinStew), 1},
             {new CloudItem(Resource.Bread), 1},
             {new CloudItem(Resource.AppleStrudel), 1},
             {new CloudItem(Resource.Beer), 1},
             {new CloudItem(Resource.Medicine), 3f},
             {new CloudItem(Resource.HealingPotion), 3f},
             {new CloudItem(Resource.IronOre), 1f},
             {new CloudItem(Resource.Wood), 1f},
             {new CloudItem(Resource.Stone), 1f},
             {new CloudItem(Resource.Scroll), 5f}
        };
    /// <summary>
    /// Every sell candidate needs an entry here, because GetRandomSellAmount throws for items that
    /// are missing.
    /// </summary>
    static Dictionary<CloudItem, int> typicalSellAmount = new Dictionary<CloudItem, int>
             {
              {new CloudItem(Resource.Apple), 20},
              {new CloudItem(Resource.Potato), 30},
              {new CloudItem(Resource.Tomato ), 20},
              {new CloudItem(Resource.Strawberry),20 },
              {new CloudItem(Resource.Wheat), 20},
              {new CloudItem(Resource.PumpkinStew), 10},
              {new CloudItem(Resource.Bread), 30},
              {new CloudItem(Resource.AppleStrudel), 10},
              {new CloudItem(Resource.Medicine), 5},
              {new CloudItem(Resource.HealingPotion), 5},
              {new CloudItem(Resource.IronOre), 40},
              {new CloudItem(Resource.Wood), 200},
              {new CloudItem(Resource.Stone), 200},
              {new CloudItem(Resource.Scroll), 10},
              {new CloudItem(Resource.Beer), 25}
             };

    static bool initialized = false;
    static void Init() 
    {
        // The tables are static, so equipment entries are merged only once and are shared by every
        // instance.
        if (initialized) return;

        foreach (EquipmentDescription ed in Equipment.GetDescriptions().Values)
        {
            // Equipment with a positive probability adds or overrides a table entry. Every
            // equipment description gets a typical amount, even one that is never traded.
            if (ed.buyProbability > 0) resourceBuyProbabilities[new CloudItem(ed.name)] = ed.buyProbability;
            if (ed.sellProbability> 0) resourceSellProbabilities[new CloudItem(ed.name)] = ed.sellProbability;
            typicalSellAmount[new CloudItem(ed.name)] = ed.typicalTradeAmount;
        }

        initialized = true;
    }

    public List<CloudItem> itemsBuying = new List<CloudItem>();

    public Dictionary<CloudItem, int> itemsSelling = new Dictionary<CloudItem, int>();

    public TraderOffers()
    {
        Reset();
    }

    public void Reset()
    {
        Init();

        // The weight is 100 times the table value plus the default price times the colony's stock
        // of the item. For example, a table value of 3 with a price of 2 and 10 in stock gives 300
        // + 20 = 320. Random.Range with ints excludes the upper bound, so at most 10 to 14 items
        // are taken.
        itemsBuying = Helper.ShuffleWithProbability(resourceBuyProbabilities
            .Select(kvp => new Pair<CloudItem, float>(kvp.Key, 100 * kvp.Value + GameState.GetDefaultPriceOfItem(kvp.Key) * GameState.Instance.GetItem(kvp.Key))) // Probability of buying item depends on how many there are and the value of the item
            .ToList()).Take(UnityEngine.Random.Range(10, 15)).ToList();

        // Sell weights are the table values alone and are unaffected by price or stock.
        itemsSelling = Helper.ShuffleWithProbability(resourceSellProbabilities
            .Select(kvp => new Pair<CloudItem, float>(kvp.Key, kvp.Value)) // Probability of selling item depends only on how much the item value to us
            .ToList()) // Shuffle with only sell probabilities as weights
            .Take(UnityEngine.Random.Range(10, 15))
            .ToDictionary(x => x, x => GetRandomSellAmount(x));
    }

    /// <summary>
    /// The item must already be in itemsSelling, because the indexer throws for an item that is not
    /// on sale.
    /// </summary>
    public void Sell(CloudItem cloudItem, int amount)
    {
        // Decrease the number for sale
        itemsSelling[cloudItem] -= amount;
    }

    private int GetRandomSellAmount(CloudItem cloudItem)
    {
        if (!typicalSellAmount.ContainsKey(cloudItem))
        {
            throw new Exception("TypicalSellAmount list doesn't contain resource " + cloudItem.ToString());
        }
        int typicalAmount = typicalSellAmount[cloudItem];
        // The typical amount is halved by integer division and the upper bound is exclusive: 20
        // gives 10 to 39, and 25 gives 12 to 49.
        return UnityEngine.Random.Range(typicalAmount / 2, typicalAmount * 2);
    }
}
