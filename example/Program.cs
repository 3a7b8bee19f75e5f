// The console program that plays the engine's part: it opens the menu scene, runs frames at a
// fixed delta time, reads one command a line from standard input, calls what the scene's button,
// key or swipe would call, and prints what a player would see, then what the stand-ins printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lean;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every method here works through Engine's static state, so only one game runs at a time. Open has
/// to run before Do, View or Find, which all read the scene Engine holds.
/// </summary>
public static class Program {
    /// <summary>
    /// This is the game time of one Engine.Frame, and Run turns seconds into frames with it: wait 1
    /// runs 50 frames, and the 0.1 after each command runs 5.
    /// </summary>
    public const float FrameTime = 0.02f;

    public static int Main(string[] args) {
        // The number after "--seed" seeds UnityEngine.Random, so the same seed and the same
        // commands give the same transcript; without the flag the tick count is used.
        int seedIndex = Array.IndexOf(args, "--seed");
        Open(seedIndex >= 0 ? int.Parse(args[seedIndex + 1]) : Environment.TickCount);
        Console.WriteLine(View());
        string line;
        // The loop ends at the end of input or as soon as Engine.QuitRequested is set. Each
        // command is echoed after "> " before its view, so the output reads as a transcript.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) {
            Console.WriteLine("> " + line);
            Console.WriteLine(Do(line));
        }
        return 0;
    }

    public static void Open(int seed) {
        // Random is seeded before the scene is built, so whatever the builders or the first frames
        // draw follows the seed.
        UnityEngine.Random.InitState(seed);
        Engine.Open(Scenes.All, 0);
        // These 5 frames let Awake, Start and the first Updates run before the first view is
        // printed.
        Run(0.1f);
    }

    public static void Run(float seconds) {
        // The count is rounded, not truncated: wait 0.3 gives 15 frames, and zero or a negative
        // time runs none.
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++) {
            Engine.Frame(FrameTime);
        }
    }

    // Runs one command, then a few frames, and returns what the player sees.
    public static string Do(string command) {
        // Empty entries are dropped, so extra spaces between or around words still match.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The table is rebuilt on each call, because its entries depend on which scene is open and
        // on the components that scene holds at that moment.
        Dictionary<string, Action> commands = Commands();
        // The seconds are parsed in the invariant culture, so "0.5" means half a second whatever
        // the machine's locale.
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) {
            Run(seconds);
        } else if (words.Length == 1 && commands.TryGetValue(words[0], out Action action)) {
            action();
            // These frames matter. Engine answers a key press only in the next frame, and tweens
            // or coroutines the command started need frames before they show.
            Run(0.1f);
        } else {
            // Any other input runs no frame and lists this scene's commands. That includes a wait
            // with a bad number or a command of the other scene.
            return "commands: " + string.Join(", ", commands.Keys) + ", wait S";
        }
        return View();
    }

    public static T Find<T>(string name) {
        // The name must exist in the scene; when there are several, Engine.Find prefers an active
        // object.
        return Engine.Find(name).GetComponent<T>();
    }

    private static Dictionary<string, Action> Commands() {
        // esc presses the key instead of calling a method, so whatever reads Escape in the open
        // scene decides what it does.
        Action escape = () => Engine.Press(KeyCode.Escape);
        if (Engine.Scene == 0) {
            MainMenuHandler menu = Find<MainMenuHandler>("MainMenu");
            ExitPopUpUtils exitPopUp = Find<ExitPopUpUtils>("ExitPopUpUtils");
            return new Dictionary<string, Action> {
                ["play"] = menu.PlayGame, ["sound"] = menu.ToogleSound, ["share"] = menu.ShareClicked,
                ["leaderboard"] = menu.ShowLeaderboard, ["esc"] = escape,
                ["quit"] = exitPopUp.QuitClicked, ["stay"] = exitPopUp.StayClicked
            };
        }
        SpawnController spawner = Find<SpawnController>("Game");
        ScoreController score = Find<ScoreController>("UI");
        // A swipe of 100 along one axis stands for a finger: negative x is left, positive x right
        // and negative y down. apppause sends pause and then resume, as if the app left the
        // foreground and came back.
        return new Dictionary<string, Action> {
            ["left"] = () => LeanTouch.Swipe(new Vector2(-100, 0)),
            ["right"] = () => LeanTouch.Swipe(new Vector2(100, 0)),
            ["drop"] = () => LeanTouch.Swipe(new Vector2(0, -100)),
            ["esc"] = escape, ["resume"] = spawner.unpauseApp,
            ["apppause"] = () => { Engine.PauseApp(true); Engine.PauseApp(false); },
            ["sound"] = score.ToogleSound, ["share"] = score.ShareClicked,
            ["leaderboard"] = score.LeaderBoardsClicked, ["tutorial"] = score.hideTutorialImage,
            ["restart"] = spawner.RestartLevel, ["replay"] = spawner.ReplayClicked, ["menu"] = score.LoadMainMenu
        };
    }

    public static string View() {
        StringBuilder view = new StringBuilder();
        if (Engine.Scene == 0) {
            view.AppendLine("MAIN MENU  [play] [share] [leaderboard]  sound icon: " + Find<Image>("SoundIcon").sprite.name);
            int points = 0, pieces = 0;
            // Spawn points are probed as SpawnPoint0, SpawnPoint1 and so on until a name is
            // missing. points counts those with at least one active child, and pieces counts all
            // those children.
            for (int i = 0; Engine.Find("SpawnPoint" + i) != null; i++) {
                int count = Pieces(Engine.Find("SpawnPoint" + i).transform).Count();
                points += count > 0 ? 1 : 0;
                pieces += count;
            }
            view.AppendLine("decoration: " + pieces + " pieces at " + points + " spawn points");
            Shown(view, "ExitPopUp", "EXIT? [quit] [stay]");
        } else {
            SpawnController spawner = Find<SpawnController>("Game");
            view.AppendLine("LEVEL " + Text("LevelText") + "  SCORE " + Text("ScoreText") + "  sound icon: " + Find<Image>("SoundIcon").sprite.name);
            Shown(view, "NewLevelText", Text("NewLevelText"));
            Shown(view, "Tutorial", "TUTORIAL: swipe left or right to turn the piece, down to drop it");
            view.AppendLine("next piece:");
            // The preview's clones are grouped into rows by local height, top row first. Column c
            // of a row shows # when a clone in that row is named "::" followed by c.
            foreach (IGrouping<float, GameObject> row in spawner.spawnedNextClones.GroupBy(p => p.transform.localPosition.y).OrderByDescending(g => g.Key)) {
                view.AppendLine("  [" + string.Concat(Enumerable.Range(0, 4).Select(c => row.Any(p => p.name == "::" + c) ? '#' : '.')) + "]");
            }
            Lines(view, "player's piece:", Pieces(Engine.Find("Player").transform));
            // Active children of World that are not yet in the spawner's stack list count as
            // falling.
            Lines(view, "falling:", Pieces(Engine.Find("World").transform).Where(l => !spawner.spawnedClones.Contains(l)));
            Lines(view, "stack:", spawner.spawnedClones);
            Shown(view, "Pause", "PAUSED  [esc] or [resume] to go on");
            Shown(view, "GameOver", "GAME OVER  score " + Text("GameOverScore") + "  level " + Text("GameOverLevel") + "  " + Text("GameOverBest") + "  [restart] [replay] [menu] [share]");
            Shown(view, "ShareText", "share layout: " + Text("ShareText"));
        }
        // Everything Debug logged since the last view is shown once, indented, and the log is then
        // emptied.
        foreach (string printed in Debug.Logged) {
            view.AppendLine("  | " + printed);
        }
        Debug.Logged.Clear();
        return view.ToString().TrimEnd();
    }

    private static string Text(string name) {
        return Find<Text>(name).text;
    }

    private static void Shown(StringBuilder view, string name, string text) {
        // activeInHierarchy needs the object and all its parents to be active, so the labels
        // inside GameOver appear only with it.
        if (Engine.Find(name).activeInHierarchy) {
            view.AppendLine(text);
        }
    }

    // The active children.
    public static IEnumerable<GameObject> Pieces(Transform parent) {
        // Enumerating a Transform gives its direct children. The query is lazy, so it reflects the
        // hierarchy at the moment it is iterated.
        return parent.Cast<Transform>().Select(t => t.gameObject).Where(o => o.activeInHierarchy);
    }

    // Top line first, each as its four columns.
    private static void Lines(StringBuilder view, string title, IEnumerable<GameObject> lines) {
        view.AppendLine(title);
        foreach (GameObject line in lines.OrderByDescending(l => l.transform.position.y)) {
            // Each slot of LinePieces prints # when filled and . when null, followed by the line's
            // world height to two places, as in "[##.#] y=0.75".
            GameObject[] pieces = line.GetComponent<GameLine>().LinePieces;
            view.AppendLine(string.Format(CultureInfo.InvariantCulture, "  [{0}] y={1:0.00}",
                string.Concat(pieces.Select(p => p == null ? '.' : '#')), line.transform.position.y));
        }
    }
}
