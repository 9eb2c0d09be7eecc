// Plays the engine's part: loads the scene, runs the frames, feeds the player's typed input and
// prints what the screen then shows.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using LostAndFound;

public static class Game
{
    /// <summary>
    /// Returned in place of the screen for an unknown command, or when a guard below fails: a
    /// missing or inactive path, a target without the needed component, or a number that does not
    /// parse.
    /// </summary>
    const string Help = "? type PATH TEXT | click PATH | drag PATH PATH | tap X Y | wait SECONDS\n";

    /// <summary>
    /// Builds the scene with seed 1 and prints the screen, then for each input line echoes it after
    /// "&gt; " and prints what Do returns, until input ends or Application.isPlaying turns false.
    /// </summary>
    static void Main()
    {
        Start(1);
        Console.Write(Screen());
        string line;
        while (Application.isPlaying && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.Write(Do(line));
        }
    }

    /// <summary>Loads the scene anew, with the random numbers seeded.</summary>
    public static void Start(int seed)
    {
        // Seeded before the scene is built, so one seed repeats the same random draws through
        // loading and the later frames.
        UnityEngine.Random.InitState(seed);
        PhotonNetwork.Disconnect();
        SceneManager.Register(MainScene.Name, MainScene.Build);
        SceneManager.LoadScene(MainScene.Name);
        // LoadScene only names the scene; it is built at the end of the first frame run here, and
        // the later frames give its scripts their Start.
        Run(0.1f);
    }

    public static void Run(float seconds)
    {
        // Runs whole frames until the time has passed; the 0.001 margin stops float rounding from
        // adding a frame. With 0.05 s frames, Run(0.1f) runs two frames, Run(Time.deltaTime) runs
        // one, and zero or less runs none.
        for (float t = 0; t < seconds - 0.001f; t += Time.deltaTime) Engine.Frame();
    }

    /// <summary>Carries out a line of input, then tells what the screen shows.</summary>
    public static string Do(string line)
    {
        // At most three words, so TEXT keeps its spaces: "type UI/Chat/ChatInput hi there" sets
        // "hi there". Repeated spaces between words are dropped.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        var pointer = new PointerEventData(EventSystem.current);
        switch (words.FirstOrDefault())
        {
            case "type" when target?.GetComponent<InputField>() is InputField field:
                field.text = words.Length > 2 ? words[2] : "";
                break;
            case "click" when target?.GetComponent<IPointerClickHandler>() is IPointerClickHandler handler:
                handler.OnPointerClick(pointer);
                break;
            // Presses at the item and begins the drag, lets one frame pass, then holds the button
            // over the drop target for a second frame before letting go; the frames run after the
            // switch see the release.
            case "drag" when target?.GetComponent<IBeginDragHandler>() is IBeginDragHandler item && words.Length > 2 && Find(words[2]) is GameObject drop:
                Input.mousePosition = target.transform.position;
                Input.SetMouseButton(true);
                item.OnBeginDrag(pointer);
                Run(Time.deltaTime);
                Input.mousePosition = drop.transform.position;
                Run(Time.deltaTime);
                Input.SetMouseButton(false);
                break;
            // X and Y are screen pixels; the button is held for exactly one frame.
            case "tap" when words.Length > 2 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y):
                Input.mousePosition = new Vector3(x, y);
                Input.SetMouseButton(true);
                Run(Time.deltaTime);
                Input.SetMouseButton(false);
                break;
            // Returns at once, without the settling run that the other commands get.
            case "wait" when words.Length > 1 && float.TryParse(words[1], out float seconds):
                Run(seconds);
                return Screen();
            default:
                return Help;
        }
        // Gives the game 0.2 s of frames to react before the screen is read.
        Run(0.2f);
        return Screen();
    }

    /// <summary>The object on screen at that path: names from the scene's root, or a child's index.</summary>
    public static GameObject Find(string path)
    {
        // In "UI/TownPanel/TownItems/0" the first part names a root; each later part that parses
        // as an integer is a child index, and any other part picks the first child of that name.
        string[] names = path.Split('/');
        Transform t = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.name == names[0])?.transform;
        foreach (string name in names.Skip(1))
            t = !t ? null : int.TryParse(name, out int i) ? (i < t.childCount ? t.GetChild(i) : null) : t.Cast<Transform>().FirstOrDefault(c => c.name == name);
        // Missing or inactive objects give null, so a command can only act on what is shown.
        return t && t.gameObject.activeInHierarchy ? t.gameObject : null;
    }

    public static string Screen()
    {
        var s = new StringBuilder();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) Show(root.transform, root.name, s);
        AudioSource.played.ForEach(name => s.AppendLine("sound: " + name));
        // Cleared so that each sound appears in one Screen call only.
        AudioSource.played.Clear();
        return s.ToString();
    }

    /// <summary>
    /// Prints the visible subtree depth first. Its paths are the ones Find accepts: wherever
    /// siblings share a name, the child's index stands in for that name.
    /// </summary>
    static void Show(Transform t, string path, StringBuilder s)
    {
        GameObject g = t.gameObject;
        if (!g.activeInHierarchy) return;
        // Any text colour other than white, such as TextHighlighter's, is printed as highlighted.
        if (g.GetComponent<Text>() is Text text && text.text != "")
            s.AppendLine($"{path}: {text.text.TrimEnd()}{(text.color.Equals(Color.white) ? "" : " (highlighted)")}");
        if (g.GetComponent<Image>() is Image image && image.sprite) s.AppendLine($"{path}: <{image.sprite.name}>");
        if (g.GetComponent<InputField>() is InputField field) s.AppendLine($"{path}: [{field.text}]");
        if (g.GetComponent<Toggle>() is Toggle toggle) s.AppendLine($"{path}: [{(toggle.isOn ? "x" : " ")}]");
        if (g.GetComponent<Button>() is Button button && !button.interactable) s.AppendLine(path + " (disabled)");
        if (g.GetComponent<Town>()) s.AppendLine($"{path} stands at {Place(t)}");
        if (g.GetComponent<PlayerTrader>() is PlayerTrader trader) s.AppendLine($"{path}: {trader.playerName} stands at {Place(t)}");
        // An item list is printed on one line, as index and item, and its children are not walked
        // further; each index also works as the last part of a path.
        if (g.GetComponent<ItemList>())
        {
            s.AppendLine(path + ": " + string.Join(", ", t.Cast<Transform>().Select((c, i) => i + " " + Item(c))));
            return;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            string name = t.GetChild(i).name;
            Show(t.GetChild(i), path + "/" + (t.Cast<Transform>().Count(c => c.name == name) > 1 ? i.ToString() : name), s);
        }
    }

    static string Place(Transform t) => $"{Point(t.position)} in the world, {Point(Camera.main.WorldToScreenPoint(t.position))} on screen";

    static string Point(Vector3 v) => $"({v.x:0.#}, {v.y:0.#})";

    /// <summary>
    /// Expects each list child to carry TradeableItemUI, CanvasGroup, Toggle and Animator, as the
    /// Item prefab from MainScene does; an item with no sprite reads "(new)", as in "(new) (grey)
    /// (selected)".
    /// </summary>
    static string Item(Transform c)
    {
        TradeableItemUI ui = c.GetComponent<TradeableItemUI>();
        return (ui.image.sprite ? ui.image.sprite.name : "(new)")
            + (c.GetComponent<CanvasGroup>().alpha < 1 ? " (grey)" : "")
            + (c.GetComponent<Toggle>().isOn ? " (selected)" : "")
            + (c.GetComponent<Animator>().state == "LoseItem" ? " (leaving)" : "");
    }
}
