/*
 * Drives the whole game through the Game helper, as a player would. Game.Start sets up the scene,
 * Game.Do performs a typed command (type, click, tap, drag or wait) and returns the screen as
 * text, and Game.Find looks objects up by path. Most checks search that text for "path: text"
 * lines or read the static singletons: GameManager.main, PlayerTrader.myPlayer,
 * PlayerInventory.main and TownUI.main. Those singletons and the Photon settings are shared by
 * every test, so the tests rely on the assembly setting that turns off parallel runs.
 */
using System.Collections.Generic;
using System.Linq;
using LostAndFound;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job of the game, played through the example's scene and input as a player would.
public class JobTests
{
    /// <summary>
    /// Enters the name and presses Start, then waits one second so the game is set up. It returns
    /// the screen after that wait, which the chat test searches for its warning.
    /// </summary>
    static string Start(string name = "Al")
    {
        Game.Start(1);
        Game.Do("type UI/Menu/NameField " + name);
        Game.Do("click UI/Menu/StartButton");
        return Game.Do("wait 1");
    }

    static string Walk(Vector3 world)
    {
        // Turns the world point into a screen point through the camera and taps there, so the
        // player walks toward it. The six-second wait gives the walk time to finish, which the
        // position checks below rely on.
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        Game.Do($"tap {p.x} {p.y}");
        return Game.Do("wait 6");
    }

    static string GoTo(string town) => Walk(Game.Find(town).transform.position);

    static Town Town(string name) => Game.Find(name).GetComponent<Town>();

    /// <summary>
    /// Copies the held items into a new list, so a list taken before a trip can be compared with
    /// one taken after.
    /// </summary>
    static List<TradeableItem> Held() => PlayerInventory.main.currentItems.ToList();

    // Every item is in exactly one place: held, in a town's stock, or in the pool (drawn out here).
    static void AssertEachItemInOnePlace()
    {
        GameManager gm = GameManager.main;
        // Draws up to 100 ids out of the pool, which stays empty afterwards. The ids held, in town
        // stocks and drawn must together be 0 to count - 1, each once.
        IEnumerable<int> places = Held().Concat(gm.towns.SelectMany(t => t.currentItems)).Select(i => i.id).Concat(gm.GetRandomItemIDs(100));
        Assert.Equal(Enumerable.Range(0, gm.worldItemInstances.Count), places.OrderBy(i => i));
    }

    [Fact]
    public void NameBoundsThenTheGameStarts()
    {
        Game.Start(1);
        Game.Do("type UI/Menu/NameField Abcdefghijklmnopqrstuvwxyz");
        // A 26-letter name is accepted: the spinner appears.
        Assert.Contains("UI/Menu/Spinner: <Spinner>", Game.Do("click UI/Menu/StartButton"));

        Game.Start(1);
        Game.Do("type UI/Menu/NameField A");
        Assert.Contains("ErrorText: Name is too short!", Game.Do("click UI/Menu/StartButton"));
        // One letter is too short and 27 characters too long, so names of 2 to 26 characters pass.
        Game.Do("type UI/Menu/NameField Abcdefghijklmnopqrstuvwxyz1");
        Assert.Contains("ErrorText: Name is too long!", Game.Do("click UI/Menu/StartButton"));
        Game.Do("type UI/Menu/NameField Al");

        // After starting, the menu is gone, every town stocks 4 items, the player holds 3, and the
        // player list shows "Al" with score 0, highlighted.
        string screen = Game.Do("click UI/Menu/StartButton") + Game.Do("wait 1");
        Assert.Null(Game.Find("UI/Menu"));
        Assert.Contains("PlayerTrader(Clone): Al stands at", screen);
        Assert.All(GameManager.main.towns, t => Assert.Equal(4, t.currentItems.Count));
        Assert.Equal(3, Held().Count);
        Assert.Contains("UI/Players/Name(Clone): Al: 0 (highlighted)", screen);
    }

    [Fact]
    public void WalkingNearATownOpensItsPanelAndRoadLossesNeedFiveUnits()
    {
        Start();
        var held = Held();
        Walk(new Vector3(0, 4.9f));
        Assert.Equal(4.9f, PlayerTrader.myPlayer.transform.position.y, 3);
        Assert.NotNull(Game.Find("UI/TownPanel"));
        Assert.Equal(Town("Mill").currentItems.Count, Game.Find("UI/TownPanel/TownItems").transform.childCount);
        // Tapping the panel at screen point (400, 40) shows the town's wanted list; the next
        // assertion checks that the tap did not move the player.
        Assert.Contains("Wanted: 0 Cloth, 1 Iron (grey)", Game.Do("tap 400 40"));
        Assert.Equal(4.9f, PlayerTrader.myPlayer.transform.position.y, 3);

        // Walking from y 4.9 to 0.9 is 4 units and leaves the items as they were. Walking from 0.9
        // to 5.9 below is 5 units and changes them.
        Walk(new Vector3(0, 0.9f));
        Assert.Null(Game.Find("UI/TownPanel"));
        Assert.Equal(held, Held());

        Walk(new Vector3(0, 5.9f));
        Assert.NotEqual(held, Held());
    }

    [Fact]
    public void RoadLossesAndFindsKeepEachItemInOnePlaceAndAtMostNineHeld()
    {
        Start();
        GameManager gm = GameManager.main;
        foreach (string town in new[] { "Mill", "Mine", "Port", "Mill", "Mine", "Port", "Mill", "Mine" })
        {
            // Before each trip, tops the held items up to nine with ids drawn from the pool. Then
            // it checks that the trip changed them and left between 1 and 9.
            PlayerTrader.myPlayer.SetItems(gm.GetItemIDs(Held()).Concat(gm.GetRandomItemIDs(9 - Held().Count)).ToArray());
            var held = Held();
            GoTo(town);
            Assert.NotEqual(held, Held());
            Assert.InRange(Held().Count, 1, 9);
        }
        AssertEachItemInOnePlace();
    }

    [Fact]
    public void DraggingAnItemOntoATownItemSwapsThem()
    {
        Start();
        GoTo("Mill");
        TradeableItem mine = Held()[1], theirs = Town("Mill").currentItems[3];
        // A second raycast target on the item, beside its background: the drop still swaps once.
        var frame = new GameObject("Frame");
        // Passing false keeps the frame's local position at zero, so it sits on the centre of item
        // 3, over its background.
        frame.transform.SetParent(Game.Find("UI/TownPanel/TownItems/3").transform, false);
        frame.AddComponent<Image>().size = new Vector2(44, 44);

        // Drags held slot 1 onto town slot 3; the two items trade places.
        Game.Do("drag UI/InventoryBar/Inventory/1 UI/TownPanel/TownItems/3");

        Assert.Same(theirs, Held()[1]);
        Assert.Same(mine, Town("Mill").currentItems[3]);
        AssertEachItemInOnePlace();
    }

    [Fact]
    public void SellingWantedItemsPaysAndRenewsTheWishes()
    {
        Start();
        GoTo("Mill");
        Town mill = Town("Mill");
        var held = Held();
        var sold = mill.wantedItems.Where(d => Held().Any(i => i.itemData == d)).ToList();
        // The price is the sum of basePrice + 1 over the wanted definitions held, times 10, times
        // one more than their count. For example, wanted items priced 0 and 2 give (1 + 3) * 10 *
        // 3 = 120.
        int price = sold.Sum(d => d.basePrice + 1) * 10 * (sold.Count + 1);
        Assert.Contains($"SellButton/Text: Sell for {price}", Game.Screen());

        string screen = Game.Do("click UI/TownPanel/SellButton") + Game.Do("wait 1");

        // A "sound:" line names each source that played, here the Sfx one.
        Assert.Contains("sound: Sfx", screen);
        Assert.Contains($"Al: {price}", screen);
        Assert.Contains("SellButton/Text: Please find us these!", screen);
        Assert.False(Game.Find("UI/TownPanel/SellButton").GetComponent<Button>().interactable);
        Assert.Equal(held.Count - sold.Count, Held().Count);
        Assert.DoesNotContain(mill.wantedItems, sold.Contains);
        AssertEachItemInOnePlace();

        // Makes the town want only the first held item's definition, then sells it. A sale renews
        // the wishes, so the list is not left empty.
        mill.wantedItems = new List<TradeableItemData> { Held()[0].itemData };
        TownUI.main.UpdateBuyItemList();
        Game.Do("click UI/TownPanel/SellButton");
        Assert.NotEmpty(mill.wantedItems);
    }

    [Fact]
    public void PassingAThousandWinsAndPlayAgainReloads()
    {
        Start();
        PlayerTrader.myPlayer.AddScore(1000);
        Assert.Null(Game.Find("UI/GameOver"));
        // A score of 1000 has not yet won; one more point ends the game.
        PlayerTrader.myPlayer.AddScore(1);
        Assert.Contains("UI/GameOver/Text: Al Wins!", Game.Do("wait 1"));

        // Playing again brings the menu back and removes the player.
        Game.Do("click UI/GameOver/PlayAgainButton");

        Assert.NotNull(Game.Find("UI/Menu/StartButton"));
        Assert.Null(Game.Find("UI/GameOver"));
        Assert.Null(Object.FindObjectOfType<PlayerTrader>());
    }

    [Fact]
    public void MutedSalesPlayNothing()
    {
        Start();
        GoTo("Mill");
        // Muting removes the Sound object, so a sale still happens but no sound line appears.
        // Unmuting brings Sound/Sfx back.
        Game.Do("click UI/AudioToggle");
        Assert.Null(Game.Find("Sound"));
        string screen = Game.Do("click UI/TownPanel/SellButton");
        Assert.Contains("(leaving)", screen);
        Assert.DoesNotContain("sound:", screen);
        Game.Do("click UI/AudioToggle");
        Assert.NotNull(Game.Find("Sound/Sfx"));
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        Start();
        Game.Do("click UI/QuitButton");
        Assert.False(Application.isPlaying);
    }

    [Fact]
    public void ChatNeedsAnAppIdAndShowsTheChosenChannel()
    {
        Assert.Contains("UI/Chat/Warning: <Color=Red>WARNING:</Color>", Start());
        Assert.Null(Game.Find("UI/Chat/Channels/1"));

        // The chat app id is shared static settings, so the finally block clears it again for the
        // other tests.
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "test";
        try
        {
            Assert.DoesNotContain("UI/Chat/Warning", Start());
            Game.Do("type UI/Chat/ChatInput hello");
            Assert.Contains("UI/Chat/Messages: Al: hello", Game.Do("click UI/Chat/SendButton"));
            // Each channel keeps its own messages: the Trade channel does not show "hello", and
            // channel 1 still does.
            Assert.Contains("UI/Chat/Channels/2/Text: Trade", Game.Do("click UI/Chat/Channels/2"));
            Game.Do("type UI/Chat/ChatInput silk");
            string screen = Game.Do("click UI/Chat/SendButton");
            Assert.Contains("UI/Chat/Messages: Al: silk", screen);
            Assert.DoesNotContain("hello", screen);
            Assert.Contains("UI/Chat/Messages: Al: hello", Game.Do("click UI/Chat/Channels/1"));
        }
        finally
        {
            PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "";
        }
    }

    [Fact]
    public void UiRaycastsHitWhatIsUnderThePointer()
    {
        Start();
        GameObject chat = Game.Find("UI/Chat");
        Assert.True(Utils.UIUtils.IsPointerOverUIObject(chat.transform.position));
        // The chat panel's centre counts as over UI, but the screen centre (400, 300) does not.
        Assert.False(Utils.UIUtils.IsPointerOverUIObject(new Vector3(400, 300)));

        Input.mousePosition = Game.Find("UI/InventoryBar/Inventory/0").transform.position;
        // The hits come topmost first: the slot's image, its background, then the bar.
        Assert.Equal(new[] { "Image", "Background", "InventoryBar" }, Utils.UIUtils.Raycast().Select(h => h.gameObject.name));

        Assert.True(chat.GetComponent<IgnoreUiRaycastWhenInactive>().IsRaycastLocationValid(new Vector2(0, 0), null));
        // Once the chat is inactive, its filter refuses every point, so its position is no longer
        // over UI.
        chat.SetActive(false);
        Assert.False(chat.GetComponent<IgnoreUiRaycastWhenInactive>().IsRaycastLocationValid(new Vector2(0, 0), null));
        Assert.False(Utils.UIUtils.IsPointerOverUIObject(chat.transform.position));
    }

    [Fact]
    public void OtherPlayersCopiesFollowTheOwner()
    {
        Start();
        Walk(new Vector3(3, 2));
        GameManager gm = GameManager.main;
        var copy = Object.Instantiate(Resources.Load<GameObject>("PlayerTrader")).GetComponent<PlayerTrader>();
        // The copy is owned by another player. After a short wait it holds 3 items of its own, and
        // the local player still holds 3.
        copy.GetComponent<PhotonView>().TransferOwnership(new Player());
        Game.Do("wait 0.1");
        Assert.Equal(3, copy.currentItems.Count);
        Assert.Equal(3, Held().Count);

        // Writing the local player into a stream and reading that into the copy moves the copy to
        // x 3 and gives it the name.
        var written = new PhotonStream(true, null);
        PlayerTrader.myPlayer.OnPhotonSerializeView(written, new PhotonMessageInfo());
        copy.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), new PhotonMessageInfo());
        Assert.Equal(3f, copy.transform.position.x, 3);
        Assert.Equal("Al", copy.playerName);

        written = new PhotonStream(true, null);
        // A town's stock survives the same write-then-read round trip onto a copy of the town.
        Town("Mill").OnPhotonSerializeView(written, new PhotonMessageInfo());
        Town townCopy = Object.Instantiate(Town("Mill"));
        townCopy.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), new PhotonMessageInfo());
        Assert.Equal(Town("Mill").currentItems, townCopy.currentItems);

        TradeableItem lost = copy.currentItems[0], found = gm.GetItems(gm.GetRandomItemIDs(1))[0];
        // LoseItems swaps the lost item for the found one on the copy only; the local player's
        // items stay at 3.
        copy.LoseItems(new[] { lost.id }, new[] { found.id });
        Assert.DoesNotContain(lost, copy.currentItems);
        Assert.Contains(found, copy.currentItems);
        Assert.Equal(3, Held().Count);

        // Selling by definition name returns the copy's item of that definition to the pool, where
        // a full draw finds it.
        copy.SellItems(found.itemData.name);
        Assert.Contains(copy.currentItems.First(i => i.itemData == found.itemData).id, gm.GetRandomItemIDs(100));
    }
}
