// The game's two scenes, built in code as the Unity scenes would hold them: the real components
// of src/ with their serialized fields set as the scene sets them.
using System;
using System.Reflection;
using Lean;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
    /// <summary>
    /// The index in this array is the scene number given to Engine.Open and to later loads: 0
    /// builds the menu and 1 the game. Program treats scene 0 as the menu.
    /// </summary>
    public static readonly Action[] All = { BuildMenu, BuildGame };

    /// <summary>
    /// The same value goes to both the menu handler and the spawner.
    /// </summary>
    public const float PieceHeight = 0.25f;

    /// <summary>
    /// One offset per column of a line: the corners of a 1 by 1 square centred on the line in x and
    /// z, shared by the menu and the game.
    /// </summary>
    private static readonly Vector3[] columns = {
        new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f)
    };

    // Scene 0: the main menu.
    private static void BuildMenu() {
        GameObject menu = new GameObject("MainMenu");
        MainMenuHandler handler = menu.AddComponent<MainMenuHandler>();
        menu.AddComponent<ShareUtils>();
        // The popup object starts inactive, so it stays hidden until ShowExitPopUps turns it on.
        ExitPopUpUtils exitPopUp = new GameObject("ExitPopUpUtils").AddComponent<ExitPopUpUtils>();
        Set(exitPopUp, "exitPopUp", Item("ExitPopUp", false));

        // Set writes the serialized fields by reflection, as a scene file would. Components added
        // here wake only after the builder returns, so Awake already sees these values.
        Set(handler, "analytics", new GameObject("Analytics").AddComponent<GoogleAnalyticsV4>());
        Set(handler, "exitPopUtils", exitPopUp);
        SetSoundIcon(handler);
        Set(handler, "gameOverItems", new[] { Item("MenuButtons", true) });
        Set(handler, "gameShareOverItems", new[] { Item("MenuShareLogo", false) });
        // PoolGamePiece is public, so it is assigned directly.
        handler.PoolGamePiece = Pool("Piece", typeof(ColoredMesh), typeof(MeshRenderer));
        Set(handler, "gameStepSpownPositions", columns);
        GameObject[] spawnPoints = new GameObject[8];
        // This makes eight points at x = -7, -5 and so on up to 7 (i * 2 - 7), all at y = -2 and z
        // = 6. View finds them by these names.
        for (int i = 0; i < spawnPoints.Length; i++) {
            spawnPoints[i] = new GameObject("SpawnPoint" + i);
            spawnPoints[i].transform.position = new Vector3(i * 2 - 7, -2, 6);
        }
        Set(handler, "objSpawnPoints", spawnPoints);
        Set(handler, "pieceHeight", PieceHeight);
    }

    // Scene 1: the game.
    private static void BuildGame() {
        // View reads the children of World and of Player as lines, and Next sits at (2, 3, 0).
        GameObject world = new GameObject("World");
        GameObject player = new GameObject("Player");
        GameObject next = new GameObject("Next");
        next.transform.position = new Vector3(2, 3, 0);

        // Game and UI are the names Program looks up.
        SpawnController spawner = new GameObject("Game").AddComponent<SpawnController>();
        GameObject ui = new GameObject("UI");
        ScoreController score = ui.AddComponent<ScoreController>();
        ui.AddComponent<ShareUtils>();

        spawner.Pool = Pool("Line", typeof(GameLine));
        spawner.PoolGamePiece = Pool("Piece", typeof(ColoredMesh), typeof(MeshRenderer));
        spawner.NextPoolGamePiece = Pool("NextPiece", typeof(ColoredMesh), typeof(MeshRenderer));
        // The destroy effect's prefab has only its Transform.
        spawner.DestroyEffectPool = Pool("DestroyEffect");
        Set(spawner, "scoreController", score);
        Set(spawner, "gameWorldContainer", world);
        Set(spawner, "currentPlayerStepContainer", player);
        Set(spawner, "nextStepContainer", next);
        Set(spawner, "gameStepSpownPositions", columns);
        Set(spawner, "pieceHeight", PieceHeight);
        Set(spawner, "startStepsCount", 6);
        Set(spawner, "bottomPositionStart", 0f);
        Set(spawner, "playerPiecesPosition", 3f);
        Set(spawner, "playerPiecesSpawnPosition", 1f);
        Set(spawner, "rotationSpeed", 5f);

        // Pause and GameOver start hidden, and View prints them only once something activates
        // them.
        GameObject pause = Item("Pause", false);
        GameObject gameOver = Item("GameOver", false);
        Set(score, "pauseContainer", pause);
        Set(score, "gameOverContainer", gameOver);
        Set(score, "tutorialImage", Item("Tutorial", false));
        Set(score, "bgRenderer", new GameObject("Background").AddComponent<MeshRenderer>());
        Set(score, "starsRenderers", new[] { new GameObject("Stars").AddComponent<MeshRenderer>() });
        SetSoundIcon(score);
        Set(score, "scoreText", Label("ScoreText", true));
        Set(score, "levelText", Label("LevelText", true));
        Set(score, "newLevelText", Label("NewLevelText", false));
        // These labels are active themselves but sit inside the inactive GameOver, so they show
        // only with it.
        Set(score, "gameOverScoreText", Label("GameOverScore", true, gameOver));
        Set(score, "gameOverLevelText", Label("GameOverLevel", true, gameOver));
        Set(score, "gameOverBestText", Label("GameOverBest", true, gameOver));
        // ShareText is both the share score label and one of the share-only items, and it starts
        // hidden.
        Text shareText = Label("ShareText", false, gameOver);
        Set(score, "shareScoreText", shareText);
        Set(score, "gameOverItems", new[] { Item("GameOverButtons", true, gameOver) });
        Set(score, "gameShareOverItems", new[] { Item("ShareLogo", false, gameOver), shareText.gameObject });

        LightShaftsSpawner shafts = new GameObject("LightShafts").AddComponent<LightShaftsSpawner>();
        Set(shafts, "bigLightShafts", Shafts("BigShaft", 2));
        Set(shafts, "smallLightShafts", Shafts("SmallShaft", 3));
        Set(shafts, "bigLineTriggers", new[] { "BigSweep", "BigPulse", "BigFade" });
        Set(shafts, "smallLineTriggers", new[] { "SmallSweep", "SmallPulse", "SmallFade", "SmallBlink" });
    }

    private static void Set(object target, string field, object value) {
        // GetField looks on the target's own type, public or not. A misspelt name gives null, and
        // SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject Item(string name, bool active, GameObject parent = null) {
        GameObject item = new GameObject(name);
        // With no parent, null is passed and the object stays at the root.
        item.transform.SetParent(parent?.transform);
        item.SetActive(active);
        return item;
    }

    private static Text Label(string name, bool active, GameObject parent = null) {
        return Item(name, active, parent).AddComponent<Text>();
    }

    private static void SetSoundIcon(MonoBehaviour handler) {
        Set(handler, "toggleSoundImage", new GameObject("SoundIcon").AddComponent<Image>());
        // Index 0 is named sound on and index 1 sound off, so View's sound icon line names
        // whichever sprite the icon holds.
        Set(handler, "soundImages", new[] { new Sprite { name = "sound on" }, new Sprite { name = "sound off" } });
    }

    // A prefab is not in the scene: it stays inactive, and the pool copies its component types.
    private static LeanPool Pool(string prefabName, params Type[] components) {
        GameObject prefab = Item(prefabName, false);
        foreach (Type component in components) {
            prefab.AddComponent(component);
        }
        LeanPool pool = new GameObject(prefabName + "Pool").AddComponent<LeanPool>();
        pool.Prefab = prefab;
        return pool;
    }

    private static GameObject[] Shafts(string name, int count) {
        GameObject[] shafts = new GameObject[count];
        for (int i = 0; i < count; i++) {
            // The shafts are named name0, name1 and so on, each with an Animator.
            shafts[i] = new GameObject(name + i);
            shafts[i].AddComponent<Animator>();
        }
        return shafts;
    }
}
