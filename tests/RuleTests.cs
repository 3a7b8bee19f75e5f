/*
 * Checks the rules the game's jobs rest on. These cover how turns shift the piece's columns, when
 * swipes are ignored and where a dropped piece lands. They also cover how removed lines score and
 * how the level threshold, the best score and the tutorial flag behave. The last checks show that
 * light shaft triggers and background themes cycle.
 */
using System.Collections.Generic;
using System.Linq;
using Lean;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests : GameTest {
    [Fact]
    public void TurnsShiftThePieceColumnsBothWaysAndAFullTurnComesBack() {
        StartGame(1);
        GameObject[][] start = PlayerColumns();
        Program.Do("right");
        // A right turn shifts the columns one place back; four right turns bring each piece to its
        // first column.
        AssertShifted(start, -1);
        Program.Do("wait 0.1");
        Program.Do("right");
        AssertShifted(start, -2);
        // Each wait lets the previous turn finish, so the next swipe counts.
        for (int i = 0; i < 2; i++) {
            Program.Do("wait 0.1");
            Program.Do("right");
        }
        AssertShifted(start, 0);
    }

    [Fact]
    public void SwipesArePassedOverWhilePausedOrStillTurning() {
        Program.Open(1);
        Program.Do("play");
        GameObject[][] start = PlayerColumns();
        // Right after play the piece is still moving in, so this swipe does nothing.
        LeanTouch.Swipe(new Vector2(-100, 0));
        AssertShifted(start, 0);
        Program.Do("wait 0.3");
        LeanTouch.Swipe(new Vector2(-100, 0));
        // Two swipes with no wait between them count only once, because the second comes during
        // the first turn.
        LeanTouch.Swipe(new Vector2(-100, 0));
        AssertShifted(start, 1);
        Program.Do("wait 0.1");
        // While paused, neither a swipe nor a drop changes the piece.
        Program.Do("esc");
        Program.Do("left");
        Program.Do("drop");
        AssertShifted(start, 1);
    }

    // A piece stops where the first of its columns meets the stack: over the tallest column that it
    // covers, or on the floor over empty columns, also on a stack rebuilt by a level-up.
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(true, true)]
    public void ADroppedPieceStopsOnTheFirstColumnItMeets(bool overEmptyColumns, bool afterLevelUp) {
        // Seed 4 is used for plain drops; seed 8 first passes through a level-up so the stack is
        // rebuilt.
        StartGame(afterLevelUp ? 8 : 4);
        if (afterLevelUp) {
            Program.Do("wait 2");
            Score.Score = 247;
            Program.Do("drop");
            Program.Do("wait 1.5");
        }
        List<GameLine> stack = Stack(), piece = PlayerLines();
        int[] columns = Enumerable.Range(0, 4).Where(c => piece.Any(l => l.LinePieces[c] != null)).ToArray();
        // Emptying the piece's columns in every stack line makes the piece fall to the floor.
        if (overEmptyColumns) {
            foreach (GameLine line in stack) {
                foreach (int column in columns.Where(c => line.LinePieces[c] != null)) {
                    Spawner.PoolGamePiece.FastDespawn(line.LinePieces[column]);
                    line.LinePieces[column] = null;
                }
            }
        }
        // For each column, tops holds the index of the highest stack line with a piece there, or
        // -1 when the column is empty.
        int[] tops = Enumerable.Range(0, 4).Select(c => stack.FindLastIndex(l => l.LinePieces[c] != null)).ToArray();
        // Line k of the piece would rest at tops[c] + 1 - k in column c, and the piece stops at
        // the highest of these. With tops 5 and 4, the piece's lowest line over column 0 and its
        // second line over column 1, this gives 6 and 4, so it lands at 6. Empty columns give -1 +
        // 1 - 0 = 0.
        int landing = piece.SelectMany((line, k) => columns.Where(c => line.LinePieces[c] != null).Select(c => tops[c] + 1 - k)).Max();
        Assert.Equal(overEmptyColumns ? 0 : 6, landing);
        GameObject[][] pieces = PlayerColumns();
        Program.Do("drop");
        Program.Do("wait 0.2");
        for (int k = 0; k < pieces.Length; k++) {
            foreach (int column in columns.Where(c => pieces[k][c] != null)) {
                // Each piece ends in stack line landing + k, in its own column and at that line's
                // height.
                Assert.Same(pieces[k][column], Stack()[landing + k].LinePieces[column]);
                Assert.Equal(Stack()[landing + k].transform.position.y, pieces[k][column].transform.position.y, 3);
            }
        }
    }

    [Fact]
    public void TwoLinesRemovedTogetherScoreOneAPiece() {
        // With seed 9 and one left turn, a drop fills two lines at once; their 8 pieces score 8.
        StartGame(9);
        Program.Do("left");
        Program.Do("wait 0.2");
        Program.Do("drop");
        Program.Do("wait 0.2");
        Assert.Equal(2, Stack().Count(l => l.LinePieces.All(p => p != null)));
        Program.Do("wait 0.5");
        Assert.Equal("8", Text("ScoreText"));
    }

    [Fact]
    public void ReachingTheThresholdWithoutPassingItKeepsTheLevel() {
        StartGame(8);
        // 246 plus one line's 4 points reaches 250 exactly; the level rises only past that.
        Score.Score = 246;
        Program.Do("drop");
        Program.Do("wait 1");
        Assert.Equal(("250", "1"), (Text("ScoreText"), Text("LevelText")));
        Assert.False(Shown("NewLevelText"));
    }

    [Fact]
    public void TheBestScoreIsKeptUntilItIsBeaten() {
        StartGame(1);
        GameOverAfter(7);
        Program.Do("replay");
        // A lower score leaves the best at 7; a higher one replaces it both in the text and in
        // TopScore.
        GameOverAfter(3);
        Assert.Equal("SCORE (BEST 7)", Text("GameOverBest"));
        Program.Do("replay");
        GameOverAfter(9);
        Assert.Equal("SCORE (BEST 9)", Text("GameOverBest"));
        Assert.Equal(9, PlayerPrefs.GetInt("TopScore"));
    }

    [Fact]
    public void TheTutorialShowsOnTheFirstGameOnly() {
        StartGame(1);
        // Closing the tutorial sets the seen flag to 1, and later games skip the tutorial, whether
        // replayed or started from the menu.
        Program.Do("tutorial");
        Assert.False(Shown("Tutorial"));
        Program.Do("replay");
        Assert.False(Shown("Tutorial"));
        Program.Do("menu");
        Program.Do("play");
        Assert.False(Shown("Tutorial"));
        Assert.Equal(1, DataManager.HasSeenTutorialFlag());
    }

    [Fact]
    public void WithSoundOffNoEffectOrMusicPlays() {
        Program.Open(1);
        Program.Do("sound");
        string heard = Program.Do("play") + Program.Do("wait 0.3") + Program.Do("left") + Program.Do("drop") + Program.Do("esc") + Program.Do("esc");
        // With sound off, no output from starting, turning, dropping or pausing contains the
        // sound: prefix.
        Assert.DoesNotContain("sound:", heard);
    }

    [Fact]
    public void NoLightShaftTriggerComesAgainBeforeItsListIsUsedUp() {
        StartGame(1);
        LightShaftsSpawner spawner = Engine.Find("LightShafts").GetComponent<LightShaftsSpawner>();
        // The three small shafts together receive four different triggers, so no trigger repeats
        // within the first four.
        spawner.StartAnim(0, true);
        Program.Do("wait 2");
        List<string> used = Enumerable.Range(0, 3).SelectMany(i => Program.Find<Animator>("SmallShaft" + i).triggers).ToList();
        Assert.Equal(new[] { "SmallBlink", "SmallFade", "SmallPulse", "SmallSweep" }, used.OrderBy(t => t));
        // A further start for SmallShaft2 adds exactly one trigger.
        spawner.StartAnim(2, true);
        Program.Do("wait 2");
        Assert.Equal(2, Program.Find<Animator>("SmallShaft2").triggers.Count);
    }

    [Fact]
    public void TheBackgroundThemesLoop() {
        // Two successive themes differ. After 800 calls the next theme equals the first, so the
        // cycle's length divides 800.
        ThemeColorHandler themes = new ThemeColorHandler();
        Color[] first = themes.GetNextColor();
        Color[] step = themes.GetNextColor();
        Assert.NotEqual(first[0], step[0]);
        for (int i = 2; i < 800; i++) {
            themes.GetNextColor();
        }
        Assert.Equal(first, themes.GetNextColor());
    }
}
