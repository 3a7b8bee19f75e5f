using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Runs the game as the program joins it: the scenes of example/, commands, frames.
public abstract class GameTest {
    protected static SpawnController Spawner => Program.Find<SpawnController>("Game");
    protected static ScoreController Score => Program.Find<ScoreController>("UI");

    // The game scene, with the first piece moved in and ready to turn.
    protected static string StartGame(int seed) {
        Program.Open(seed);
        string view = Program.Do("play");
        // A swipe made before this wait is passed over while the first piece moves in, so every
        // turning test starts after it.
        Program.Do("wait 0.3");
        return view;
    }

    protected static string Text(string name) => Program.Find<Text>(name).text;

    protected static bool Shown(string name) => Engine.Find(name).activeSelf;

    // Bottom line first.
    protected static List<GameLine> Stack() => Spawner.spawnedClones.Select(l => l.GetComponent<GameLine>()).ToList();

    /// <summary>
    /// Ordered by height so that index 0 is the bottom line, as in Stack().
    /// </summary>
    protected static List<GameLine> PlayerLines() => Program.Pieces(Engine.Find("Player").transform)
        .OrderBy(l => l.transform.position.y).Select(l => l.GetComponent<GameLine>()).ToList();

    /// <summary>
    /// Each array is cloned, so the snapshot keeps its columns even if a line's array is later
    /// changed in place.
    /// </summary>
    protected static GameObject[][] PlayerColumns() => PlayerLines().Select(l => (GameObject[])l.LinePieces.Clone()).ToArray();

    // Each piece of the player's piece now stands that many columns on.
    protected static void AssertShifted(GameObject[][] before, int by) {
        GameObject[][] after = PlayerColumns();
        for (int line = 0; line < before.Length; line++) {
            for (int column = 0; column < 4; column++) {
                // The double modulo keeps a negative shift inside 0..3: with by -1, column 0 maps
                // to ((0 - 1) % 4 + 4) % 4 = 3.
                Assert.Same(before[line][column], after[line][((column + by) % 4 + 4) % 4]);
            }
        }
    }

    protected static string GameOverAfter(int score) {
        Score.Score = score;
        // The score is set first so that the game-over texts show it. The 25 seconds give the
        // stack time to rise to the player.
        return Program.Do("wait 25");
    }
}
