// Builds the game's scene in code, as the Unity scene file would hold it; the art is blank
// placeholders. UI positions are pixels on the 800 x 600 screen.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;
using LostAndFound;

/// <summary>
/// Game.Start registers Build and the engine runs it while loading, so nothing it adds wakes until
/// the load ends. Objects passed to Engine.Asset leave the scene and serve as prefabs for
/// Instantiate to copy.
/// </summary>
static class MainScene
{
    public const string Name = "Main";
    /// <summary>
    /// Parallel to basePrices: item i takes both entries at i, and its type is i / 2. So Apple and
    /// Bread are type 0, Cloth and Silk 1, Iron and Gold 2, and Fish and Pearl 3, which makes four
    /// types, as many as the four typeColors below.
    /// </summary>
    static readonly string[] itemNames = { "Apple", "Bread", "Cloth", "Silk", "Iron", "Gold", "Fish", "Pearl" };
    static readonly int[] basePrices = { 0, 1, 0, 2, 1, 3, 0, 2 };

    public static void Build()
    {
        Node("Main Camera", null, 0, 0).AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        GameObject ground = Node("Ground", null);
        ground.layer = 8;
        ground.transform.position = new Vector3(0, 0, 0.5f);
        // The 60 by 40 box, centred on the origin, covers all three towns, which stand between x
        // -9 and 9 and between y -4 and 6.
        ground.AddComponent<BoxCollider>().size = new Vector3(60, 40, 1);

        var items = new List<TradeableItemData>();
        for (int i = 0; i < itemNames.Length; i++)
        {
            var data = ScriptableObject.CreateInstance<TradeableItemData>();
            data.name = itemNames[i];
            data.type = i / 2;
            data.basePrice = basePrices[i];
            data.sprite = new Sprite(itemNames[i]);
            items.Add(data);
        }
        // The arrays index into items: the Mill sells Apple and Bread and wants Cloth and Iron,
        // the Port sells Fish and Pearl and wants Apple and Silk, and the Mine sells Iron and Gold
        // and wants Bread, Fish and Cloth.
        var towns = new List<Town>
        {
            TownAt("Mill", 0, 6, items, new[] { 0, 1 }, new[] { 2, 4 }),
            TownAt("Port", -9, -4, items, new[] { 6, 7 }, new[] { 0, 3 }),
            TownAt("Mine", 9, -4, items, new[] { 4, 5 }, new[] { 1, 6, 2 }),
        };

        // Prefab for PhotonNetwork.Instantiate, which loads it from Resources under "PlayerTrader"
        // and makes the local player owner of each clone's PhotonView.
        GameObject trader = Engine.Asset(new GameObject("PlayerTrader"));
        trader.AddComponent<SpriteRenderer>();
        trader.AddComponent<Animator>();
        PlayerTrader playerTrader = trader.AddComponent<PlayerTrader>();
        // On each clone this reference is remapped to the clone's own PhotonView, because
        // Instantiate copies object fields through its map of originals to copies.
        playerTrader.photonView = trader.AddComponent<PhotonView>();
        playerTrader.speed = 4;
        Resources.Add("PlayerTrader", trader);

        // The item prefab: Background lies under Drag, and Drag holds the item image with the
        // rarity icon toward its upper right.
        GameObject item = Engine.Asset(new GameObject("Item"));
        Toggle toggle = item.AddComponent<Toggle>();
        toggle.interactable = false;
        item.AddComponent<Animator>();
        item.AddComponent<CanvasGroup>();
        TradeableItemUI itemUI = item.AddComponent<TradeableItemUI>();
        itemUI.background = Ui<Image>("Background", item.transform, 0, 0, 44, 44);
        itemUI.dragChild = Node("Drag", item.transform).transform;
        itemUI.image = Ui<Image>("Image", itemUI.dragChild, 0, 0, 36, 36);
        itemUI.rarityIcon = Ui<Image>("Rarity", itemUI.dragChild, 14, 14, 10, 10);
        itemUI.typeColors = new List<Color> { new Color(1, 0.8f, 0.6f), new Color(0.7f, 0.8f, 1), new Color(0.7f, 0.7f, 0.7f), new Color(0.6f, 1, 0.9f) };
        itemUI.rarityIcons = new[] { "Common", "Fine", "Rare", "Epic" }.Select(n => new Sprite(n)).ToList();
        // These listeners target this prefab's TradeableItemUI; cloning retargets them, so each
        // copy's events call that copy's own component.
        toggle.onValueChanged.AddListener(itemUI.SelectItem);
        item.AddComponent<EventTrigger>().beginDrag.AddListener(itemUI.StartDrag);
        // One prefab of each kind, which every list receives in the order sell, lost, find.
        GameObject[] effects = new[] { "SellEffect", "LostEffect", "FindEffect" }.Select(n => Engine.Asset(new GameObject(n))).ToArray();

        // Prefab for PlayerList.AddName; TextHighlighter reads the Text's colour in its Awake, so
        // the label needs both components.
        GameObject nameLabel = Engine.Asset(new GameObject("Name"));
        nameLabel.AddComponent<Text>();
        nameLabel.AddComponent<TextHighlighter>();

        GameObject gameManagerObject = Node("GameManager", null);
        // Left inactive, so the load wakes none of its scripts: GameManager gets no Awake, Start
        // or Update until the object is activated.
        gameManagerObject.SetActive(false);
        GameManager gm = gameManagerObject.AddComponent<GameManager>();
        gm.towns = towns;
        gm.worldItems = items;
        gm.sfx = Node("Sfx", Node("Sound", null).transform).AddComponent<AudioSource>();

        // Every UI path that Game's commands take starts with this root's name, "UI".
        Transform canvas = Node("UI", null).transform;
        UIManager uiManager = canvas.gameObject.AddComponent<UIManager>();
        Transform bar = Ui<Image>("InventoryBar", canvas, 400, 40, 460, 60).transform;
        // Placed relative to the bar, so the Inventory list's origin is at (200, 40) on screen.
        ListAt<PlayerInventory>("Inventory", bar, -200, 0, itemUI, effects);

        TownUI townUI = Node("TownUI", canvas).AddComponent<TownUI>();
        GameObject panel = Ui<Image>("TownPanel", canvas, 680, 500, 240, 200).gameObject;
        townUI.visitiorUI = panel;
        // Offsets are from the panel at (680, 500), so TownItems lands at (590, 560) and Wanted at
        // (590, 500).
        townUI.tradeItemList = ListAt<ItemList>("TownItems", panel.transform, -90, 60, itemUI, effects);
        townUI.buyItemList = ListAt<ItemList>("Wanted", panel.transform, -90, 0, itemUI, effects);
        // The button's label is empty, so ButtonAt adds no Text. The only Text child is the one
        // made here, and it becomes saleInfoText.
        townUI.saleInfoText = Label("Text", ButtonAt("SellButton", panel.transform, 0, -60, "", townUI.SellItems).transform, 0, 0);

        PlayerList players = Node("Players", canvas, 720, 130).AddComponent<PlayerList>();
        players.gameObject.AddComponent<LayoutGroup>().spacing = new Vector2(0, -20);
        players.namePrefab = nameLabel;

        GameObject chatPanel = Ui<Image>("Chat", canvas, 110, 490, 220, 220).gameObject;
        chatPanel.AddComponent<IgnoreUiRaycastWhenInactive>();
        ChatGui chat = chatPanel.AddComponent<ChatGui>();
        chat.ChannelsToJoinOnConnect = new[] { "General", "Trade" };
        GameObject channels = Node("Channels", chatPanel.transform, -70, 95);
        channels.AddComponent<LayoutGroup>().spacing = new Vector2(70, 0);
        // Template for the channel buttons. It gets a Text child and is then deactivated, so it
        // never shows; ChatGui.OnSubscribed clones it into Channels and activates each copy.
        chat.ChannelToggleToInstantiate = Ui<Image>("ChannelButton", channels.transform, 0, 0, 60, 20).gameObject.AddComponent<ChannelSelector>();
        Label("Text", chat.ChannelToggleToInstantiate.transform, 0, 0);
        chat.ChannelToggleToInstantiate.gameObject.SetActive(false);
        Text warning = Label("Warning", chatPanel.transform, 0, 60);
        // The checker's Description is the warning label's own Text.
        warning.gameObject.AddComponent<ChatAppIdCheckerUI>().Description = warning;
        chat.CurrentChannelText = Label("Messages", chatPanel.transform, 0, 0);
        chat.InputFieldChat = Ui<Image>("ChatInput", chatPanel.transform, -25, -85, 160, 30).gameObject.AddComponent<InputField>();
        ButtonAt("SendButton", chatPanel.transform, 80, -85, "Send", chat.OnClickSend);

        gm.dragContainer = Node("DragContainer", canvas).transform;
        Toggle audioToggle = Ui<Image>("AudioToggle", canvas, 760, 20, 30, 30).gameObject.AddComponent<Toggle>();
        Label("Text", audioToggle.transform, 0, 0, "Mute");
        audioToggle.onValueChanged.AddListener(gm.ToggleAudio);
        ButtonAt("QuitButton", canvas, 50, 20, "Quit", uiManager.Quit);

        GameObject menu = Ui<Image>("Menu", canvas, 400, 300, 300, 250).gameObject;
        gm.mainMenu = menu;
        gm.nameField = Ui<Image>("NameField", menu.transform, 0, 40, 200, 30).gameObject.AddComponent<InputField>();
        ButtonAt("StartButton", menu.transform, 0, 0, "Start", gm.StartGame);
        gm.errorMessageText = Label("ErrorText", menu.transform, 0, -40);
        Image spinner = Ui<Image>("Spinner", menu.transform, 0, -80, 30, 30);
        spinner.sprite = new Sprite("Spinner");
        gm.loadingSpinner = spinner.gameObject;
        // The spinner and the game over screen start hidden, while the menu starts shown.
        gm.loadingSpinner.SetActive(false);

        gm.gameOverScreen = Ui<Image>("GameOver", canvas, 400, 300, 300, 200).gameObject;
        gm.gameOverText = Label("Text", gm.gameOverScreen.transform, 0, 40);
        ButtonAt("PlayAgainButton", gm.gameOverScreen.transform, 0, -40, "Play Again", gm.PlayAgain);
        gm.gameOverScreen.SetActive(false);
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps x and y local, so a child's position is an
    /// offset from its parent; a null parent leaves the object a scene root.
    /// </summary>
    static GameObject Node(string name, Transform parent, float x = 0, float y = 0)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y);
        return g;
    }

    /// <summary>
    /// Width and height default to 0, so labels get no size.
    /// </summary>
    static T Ui<T>(string name, Transform parent, float x, float y, float width = 0, float height = 0) where T : Graphic, new()
    {
        T graphic = Node(name, parent, x, y).AddComponent<T>();
        graphic.size = new Vector2(width, height);
        return graphic;
    }

    static Text Label(string name, Transform parent, float x, float y, string text = "")
    {
        Text label = Ui<Text>(name, parent, x, y);
        label.text = text;
        return label;
    }

    /// <summary>
    /// Every button is a 90 by 30 Image with a Button on it; an empty label means no Text child.
    /// </summary>
    static Button ButtonAt(string name, Transform parent, float x, float y, string label, UnityAction onClick)
    {
        Button button = Ui<Image>(name, parent, x, y, 90, 30).gameObject.AddComponent<Button>();
        if (label != "") Label("Text", button.transform, 0, 0, label);
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The list object is its own listRoot and carries a ToggleGroup; effects must hold at least
    /// three prefabs, read as sell, lost and find.
    /// </summary>
    static T ListAt<T>(string name, Transform parent, float x, float y, TradeableItemUI prefab, GameObject[] effects) where T : ItemList, new()
    {
        GameObject g = Node(name, parent, x, y);
        g.AddComponent<ToggleGroup>();
        g.AddComponent<LayoutGroup>().spacing = new Vector2(50, 0);
        T list = g.AddComponent<T>();
        list.listRoot = g.transform;
        list.uiItemPrefab = prefab;
        list.sellEffect = effects[0];
        list.lostEffect = effects[1];
        list.findEffect = effects[2];
        return list;
    }

    /// <summary>
    /// The town stands at world (x, y). Sold and wanted hold indices into items, so the towns share
    /// the data objects in gm.worldItems, and an index out of range throws.
    /// </summary>
    static Town TownAt(string name, float x, float y, List<TradeableItemData> items, int[] sold, int[] wanted)
    {
        GameObject g = Node(name, null, x, y);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<PhotonView>();
        Town town = g.AddComponent<Town>();
        town.soldItems = sold.Select(i => items[i]).ToList();
        town.wantedItems = wanted.Select(i => items[i]).ToList();
        return town;
    }
}
