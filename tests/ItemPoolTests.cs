/*
 * Tests how GameManager builds, hands out and takes back item instances. Each test makes a new
 * GameManager from a list of base prices, then checks three things: how many instances each
 * definition gets, that drawn ids leave the pool, and what a town is given to stock. The pool is
 * checked by drawing up to 100 ids, which empties it.
 */
using System.Collections.Generic;
using System.Linq;
using LostAndFound;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ItemPoolTests
{
    // A GameManager woken with item definitions of these base prices, as its scene would hold it.
    static GameManager NewGameManager(params int[] basePrices)
    {
        // A fixed seed makes the random draws repeat on every run.
        Random.InitState(3);
        var go = new GameObject("GameManager");
        // The object stays inactive while worldItems is filled and is switched on only afterwards,
        // so the definitions are in place when it becomes active and its instances are made.
        go.SetActive(false);
        GameManager gm = go.AddComponent<GameManager>();
        foreach (int price in basePrices)
        {
            var data = ScriptableObject.CreateInstance<TradeableItemData>();
            data.basePrice = price;
            gm.worldItems.Add(data);
        }
        go.SetActive(true);
        return gm;
    }

    [Fact]
    public void EachDefinitionGetsFourLessItsPriceInstancesWithIdsEqualToIndices()
    {
        // Prices 0, 1, 3 and 4 give 4, 3, 1 and 0 instances, 8 in all. So the ids run from 0 to 7,
        // and the definition priced 4 has no instance.
        GameManager gm = NewGameManager(0, 1, 3, 4);

        Assert.Equal(new[] { 4, 3, 1, 0 }, gm.worldItems.Select(d => gm.worldItemInstances.Count(i => i.itemData == d)));
        Assert.Equal(Enumerable.Range(0, 8), gm.worldItemInstances.Select(i => i.id));
        Assert.Equal(Enumerable.Range(0, 4), gm.worldItems.Select(d => d.id));
        Assert.Same(gm.worldItemInstances[5], gm.GetItems(new[] { 5 })[0]);
        Assert.Same(gm.worldItems[2], gm.GetItemDeffs(new[] { 2 })[0]);
        Assert.Empty(gm.GetItems(null));
        Assert.Empty(gm.GetItemDeffs(null));
    }

    [Fact]
    public void DrawnItemsLeaveThePoolAndFreeingTwiceDoesNotDuplicate()
    {
        GameManager gm = NewGameManager(0, 1);
        // Prices 0 and 1 give 4 + 3 = 7 instances. Asking for 100 draws all seven and leaves the
        // pool empty, so the next request gets nothing.
        int[] all = gm.GetRandomItemIDs(100);
        Assert.Equal(7, all.Distinct().Count());
        Assert.Empty(gm.GetRandomItemIDs(1));

        List<TradeableItem> two = gm.GetItems(new[] { all[0], all[1] });
        gm.FreeItems(two);
        gm.FreeItems(two);
        // The pool was empty, so a full draw now returns exactly the two freed ids, once each; the
        // second FreeItems added no copies.
        Assert.Equal(new[] { all[0], all[1] }.OrderBy(i => i), gm.GetRandomItemIDs(100).OrderBy(i => i));
    }

    [Fact]
    public void TownStockPrefersWhatTheTownSells()
    {
        // The definition priced 0 has four instances and the one priced 3 has one. The town sells
        // only the first, and its four-item stock is made up of all four of the first.
        GameManager gm = NewGameManager(0, 3);
        var town = new GameObject("Town").AddComponent<Town>();
        town.soldItems.Add(gm.worldItems[0]);

        List<TradeableItem> stock = gm.GetRandomTownItems(town);

        Assert.Equal(4, stock.Count);
        Assert.All(stock, i => Assert.Same(gm.worldItems[0], i.itemData));
    }
}
