// The host's part: builds the scene in code, steps the stand-in engine's player loop in real time,
// carries typed commands to the pointer and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Canvas root, set by Build; Board, Command and Screen all search from it, so Build must run
    /// first.
    /// </summary>
    static Transform root;

    static GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The scene: the sounds, then the canvas root with the board's children in the order the
    /// scripts look them up.
    /// </summary>
    public static Mine Build()
    {
        // Clears the scripts, timers and keys of an earlier scene, so each Build starts the loop
        // afresh.
        Engine.LoadScene();
        GameObject audio = new GameObject("AudioMgr");
        audio.AddComponent<AudioMgr>().sound = audio.AddComponent<AudioSource>();

        GameObject canvas = Node("Mine", null);
        // This is the only CanvasGroup built here. Engine.Click checks every ancestor of its
        // target, so turning this group's blocksRaycasts off blocks every click.
        canvas.AddComponent<CanvasGroup>();
        root = canvas.transform;
        Transform top = Node("goTop", root).transform;
        // goCount comes before goTime, so Screen and the tests read the mine count as goTop's
        // child 0 and the time as child 1.
        Node("txtCount", Node("goCount", top).transform).AddComponent<Text>();
        Node("txtTime", Node("goTime", top).transform).AddComponent<Text>();
        Transform down = Node("goDown", root).transform;
        Node("btnStart", down).AddComponent<Button>();
        Node("btnMode", down).AddComponent<Button>();
        Transform togs = Node("goTogs", root).transform;
        foreach (string diff in new[] { "easy", "normal", "hard" })
        {
            Node(diff, togs).AddComponent<Toggle>();
        }
        // Each board gets one template cell. Its child order, txt 0, imgMine 1, btn 2 holding
        // imgTips, imgFlag 3, is what Cell, Command and the tests index by.
        foreach (string board in new[] { "goMain", "goMainDiff" })
        {
            GameObject cell = Node("item", Node(board, root).transform);
            cell.AddComponent<CGrid>();
            Node("txt", cell.transform, false).AddComponent<Text>();
            Node("imgMine", cell.transform, false).AddComponent<Image>();
            GameObject btn = Node("btn", cell.transform);
            btn.AddComponent<Button>();
            Node("imgTips", btn.transform, false).AddComponent<Image>();
            Node("imgFlag", cell.transform, false).AddComponent<Image>();
        }
        // Mine is added last because AddComponent on an active object runs Awake at once, so the
        // whole tree exists by then.
        return canvas.AddComponent<Mine>();
    }

    public static Transform Board()
    {
        Transform main = root.Find("goMain");
        return main.gameObject.activeSelf ? main : root.Find("goMainDiff");
    }

    /// <summary>
    /// click N, start, mode, easy, normal, hard or back; anything else does nothing.
    /// </summary>
    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Transform board = Board();
        int index;
        // Child 2 of a cell is its button; a word that is not a number, or an index outside the
        // board, is ignored.
        if (words.Length == 2 && words[0] == "click" && int.TryParse(words[1], out index) && index >= 0 && index < board.childCount)
        {
            Engine.Click(board.GetChild(index).GetChild(2).gameObject);
        }
        if (words.Length != 1) return;
        switch (words[0])
        {
            case "start":
                Engine.Click(root.Find("goDown/btnStart").gameObject);
                break;
            case "mode":
                Engine.Click(root.Find("goDown/btnMode").gameObject);
                break;
            case "easy":
            case "normal":
            case "hard":
                // The toggle group: the chosen toggle on turns the other two off.
                Transform togs = root.Find("goTogs");
                Toggle chosen = togs.Find(words[0]).GetComponent<Toggle>();
                Engine.Click(chosen.gameObject);
                // Runs only if the click turned the chosen toggle on. From normal to hard: hard
                // turns on, easy stays off with no event, and normal goes off and fires false.
                for (int i = 0; i < togs.childCount && chosen.isOn; i++)
                {
                    Toggle tog = togs.GetChild(i).GetComponent<Toggle>();
                    tog.isOn = tog == chosen;
                }
                break;
            case "back":
                // The key counts as down only during the next Step's Update pass.
                Engine.PressKey(KeyCode.Escape);
                break;
        }
    }

    /// <summary>
    /// Gives one character per cell, checked in priority order: F for a flag, then + or # for a
    /// covered button with or without tips, then X for a red mine or * for another mine, then the
    /// open text's first visible character, or . when the text is hidden.
    /// </summary>
    static char Cell(Transform cell)
    {
        if (cell.GetChild(3).gameObject.activeSelf) return 'F';
        if (cell.GetChild(2).gameObject.activeSelf) return cell.GetChild(2).GetChild(0).gameObject.activeSelf ? '+' : '#';
        if (cell.GetChild(1).gameObject.activeSelf) return cell.GetChild(1).GetComponent<Image>().color.Equals(Color.red) ? 'X' : '*';
        Text text = cell.GetChild(0).GetComponent<Text>();
        return text.gameObject.activeSelf ? Regex.Replace(text.text, "<[^>]*>", "")[0] : '.';
    }

    public static string Screen()
    {
        Transform top = root.Find("goTop");
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("mines " + top.GetChild(0).GetChild(0).GetComponent<Text>().text + "   time " + top.GetChild(1).GetChild(0).GetComponent<Text>().text);
        Transform board = Board();
        // Boards are square: 81 cells give width 9, so a line ends after indexes 8, 17 and so on.
        int width = (int)Math.Sqrt(board.childCount);
        for (int i = 0; i < board.childCount; i++)
        {
            screen.Append(Cell(board.GetChild(i)));
            if (i % width == width - 1) screen.AppendLine();
        }
        return screen.ToString();
    }

    static void Main()
    {
        Build();
        // A reader thread blocks on the console so the loop keeps stepping. CompleteAdding at end
        // of input makes IsCompleted true once the queue drains.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Console.WriteLine("commands: click N, start, mode, easy, normal, hard, back");
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        Engine.Step(0);
        Console.Write(Screen());
        while (!Engine.quit && !lines.IsCompleted)
        {
            string line;
            // Waits at most 50 ms, so the engine steps about twenty times a second without input.
            bool typed = lines.TryTake(out line, 50);
            double seconds = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(seconds - last));
            last = seconds;
            if (typed)
            {
                Command(line);
                // A zero-length step lets Update handle a key the command pressed, such as back,
                // before the screen is printed.
                Engine.Step(0);
                Console.Write(Screen());
            }
        }
    }
}
