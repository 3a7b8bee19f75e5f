/*
 * Drives the game through the test host one job at a time. Each test opens the menu scene with a
 * seed and sends commands such as play, left, drop, esc or wait, then checks the returned output
 * text, which objects are shown and the stack lines. Every test opens afresh because all tests
 * share one world. StartGame waits until the first piece is ready to turn before any swipe is
 * sent.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test for each job of the game: the menu's, then the game scene's.
public class JobTests : GameTest {
    [Fact]
    public void TheMenuOpensWithDecorationPiecesInTheirPatternColours() {
        Program.Open(1);
        string view = Program.View();
        Assert.True(DataManager.Instance.Initialized && AudioManager.Instance.Initialized);
        Assert.Contains("ads: loaded", view);
        Assert.Contains("analytics: screen MainMenu", view);
        Assert.Equal("sound on", Program.Find<Image>("SoundIcon").sprite.name);
        // Every colour of every falling pattern goes into one flat list; the pieces at a spawn
        // point must all share one colour taken from that list.
        Color[] patternColours = FallingPatterns.colorPatterns.Cast<Color[]>().SelectMany(c => c).ToArray();
        int pointsUsed = 0;
        // Eight spawn points are checked. A point with no pieces counts as unused, and between two
        // and six of them must hold pieces.
        for (int i = 0; i < 8; i++) {
            Color[] colours = Program.Pieces(Engine.Find("SpawnPoint" + i).transform).Select(p => p.GetComponent<MeshRenderer>().material.color).ToArray();
            pointsUsed += colours.Length > 0 ? 1 : 0;
            Assert.All(colours, c => Assert.Equal(colours[0], c));
            Assert.All(colours, c => Assert.Contains(c, patternColours));
        }
        Assert.InRange(pointsUsed, 2, 6);
    }

    [Fact]
    public void PlayLoadsTheGameScene() {
        Program.Open(1);
        Program.Do("play");
        // Scene 1 is the game scene and scene 0 the menu, as the later menu and escape checks
        // show.
        Assert.Equal(1, Engine.Scene);
        Assert.NotNull(Spawner);
    }

    [Fact]
    public void SoundFlipsSoundAndMusicTogether() {
        Program.Open(1);
        Program.Do("sound");
        Assert.Equal("sound off", Program.Find<Image>("SoundIcon").sprite.name);
        Assert.False(AudioManager.HasSound());
        // With sound off, starting a game plays no music. Turning sound back on during the game
        // starts the music at once, and turning it off again stops it.
        Assert.DoesNotContain("GameMusic", Program.Do("play"));
        Assert.Contains("GameMusic plays", Program.Do("sound"));
        Assert.Equal("sound on", Program.Find<Image>("SoundIcon").sprite.name);
        Assert.Contains("GameMusic stopped", Program.Do("sound"));
    }

    [Fact]
    public void ShareShowsTheShareLayoutForTheScreenshotThenRestoresIt() {
        Program.Open(1);
        // ShareClicked swaps the menu buttons for the share logo, so the screenshot shows the
        // logo. After a short wait the picture is shared and the buttons come back.
        Program.Find<MainMenuHandler>("MainMenu").ShareClicked();
        Assert.True(Shown("MenuShareLogo") && !Shown("MenuButtons"));
        Assert.Contains("share: jengris_share.png \"#Jengris\"", Program.Do("wait 0.02"));
        Assert.True(!Shown("MenuShareLogo") && Shown("MenuButtons"));

        StartGame(1);
        Score.Score = 12;
        Score.ShareClicked();
        // The in-game share text carries the current score, here 12.
        Assert.Equal("I just scored 12 points at #Jengris", Text("ShareText"));
        Assert.True(Shown("ShareLogo") && !Shown("GameOverButtons"));
        Assert.Contains("share: jengris_share.png \"I just scored 12 points at #Jengris\"", Program.Do("wait 0.02"));
        Assert.True(!Shown("ShareLogo") && Shown("GameOverButtons"));
    }

    [Fact]
    public void LeaderboardIsAskedFromMenuAndGame() {
        Program.Open(1);
        Assert.Contains("leaderboard: not signed in", Program.Do("leaderboard"));
        Program.Do("play");
        Assert.Contains("leaderboard: not signed in", Program.Do("leaderboard"));
    }

    [Fact]
    public void EscapeInTheMenuShowsTheExitPopUp() {
        Program.Open(1);
        Program.Do("esc");
        Assert.True(Shown("ExitPopUp"));
        // stay only hides the pop-up; quit asks the engine to quit rather than leaving the scene.
        Program.Do("stay");
        Assert.False(Shown("ExitPopUp"));
        Program.Do("quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void AGameStartsWithItsStackPieceAndScores() {
        string view = StartGame(1);
        Assert.Contains("GameMusic plays", view);
        Assert.False(AdManager.Instance.BannerShown);
        // A fresh handler gives the stack colours in the order the lines were coloured, and the
        // stack is walked top down. With six lines and five colours, the top line gets colour 0
        // and the bottom line wraps round to colour 0 again.
        StackColorHandler palette = new StackColorHandler();
        Assert.Equal(6, Stack().Count);
        foreach (GameLine line in Enumerable.Reverse(Stack())) {
            Color colour = palette.GetNextColor();
            // Each starting line has three of its four columns filled, so no line is full at the
            // start.
            Assert.Equal(3, line.LinePieces.Count(p => p != null));
            Assert.All(line.LinePieces.Where(p => p != null), p => Assert.Equal(colour, p.GetComponent<ColoredMesh>().cubeColor));
        }
        // The lowest line of the first piece stands at height 3.
        Assert.Equal(3f, PlayerLines()[0].transform.position.y, 3);
        Assert.NotEmpty(Spawner.spawnedNextClones);
        Assert.Equal(("1", "0"), (Text("LevelText"), Text("ScoreText")));
        Assert.True(Shown("Tutorial"));
    }

    [Fact]
    public void ALeftSwipeTurnsThePiece() {
        StartGame(1);
        GameObject[][] before = PlayerColumns();
        Assert.Contains("LineSwipe", Program.Do("left"));
        // A left swipe shifts every column one place on at once, before the turn animation ends;
        // 0.1 seconds later the player has turned 90 degrees about y.
        AssertShifted(before, 1);
        Program.Do("wait 0.1");
        Assert.Equal(90f, Engine.Find("Player").transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void ADroppedPieceLandsAndJoinsTheStack() {
        StartGame(1);
        GameObject[][] piece = PlayerColumns();
        GameObject next = Spawner.spawnedNextClones[0];
        // The landing sound is looked for in the output of both the drop and the wait after it.
        Assert.Contains("LineLand", Program.Do("drop") + Program.Do("wait 0.2"));
        for (int line = 0; line < piece.Length; line++) {
            for (int column = 0; column < 4; column++) {
                if (piece[line][column] != null) {
                    // Each piece keeps its column when it joins a stack line.
                    Assert.Contains(Stack(), l => l.LinePieces[column] == piece[line][column]);
                }
            }
        }
        // No piece of the dropped piece stays under the player. A new piece is taken from the
        // preview, so the first preview clone changes.
        Assert.DoesNotContain(PlayerLines(), l => l.LinePieces.Intersect(piece.SelectMany(p => p)).Any(p => p != null));
        Assert.NotSame(next, Spawner.spawnedNextClones[0]);
    }

    [Fact]
    public void AFullLineFlashesAndGoesAwayForItsPieces() {
        StartGame(8);
        Program.Do("drop");
        // With seed 8, the first drop completes exactly one line.
        GameLine full = Stack().Single(l => l.LinePieces.All(p => p != null));
        GameObject piece = full.LinePieces[0];
        Color colour = piece.GetComponent<ColoredMesh>().cubeColor;
        Program.Do("wait 0.2");
        Color flash = piece.GetComponent<ColoredMesh>().cubeColor;
        // Mid-flash, the piece is brighter in red and green than its own colour, yet its red is
        // still below full.
        Assert.True(flash.r > colour.r && flash.g > colour.g && flash.r < 1f);
        string view = Program.Do("wait 0.3");
        Assert.Contains("LineRemove", view);
        // One removed line of four pieces scores 4.
        Assert.Equal("4", Text("ScoreText"));
        Assert.False(piece.activeSelf);
        Assert.True(Engine.Find("DestroyEffect").activeSelf);
        Assert.DoesNotContain(Stack(), l => l.LinePieces.All(p => p != null));
        float[] heights = Spawner.spawnedClones.Select(l => l.transform.position.y).ToArray();
        // After the removal the lines above close the gap, so each remaining line stands one piece
        // height above the one below it.
        Assert.All(heights.Skip(1).Zip(heights, (upper, lower) => upper - lower), gap => Assert.Equal(Scenes.PieceHeight, gap, 3));
    }

    [Fact]
    public void PassingTheThresholdRaisesTheLevelAndRebuildsTheStack() {
        StartGame(8);
        // The line's 4 points take 247 to 251, past the threshold of 250, so the level goes to 2.
        Score.Score = 247;
        Program.Do("drop");
        Program.Do("wait 0.5");
        Assert.Equal("2", Text("LevelText"));
        Assert.Equal("LEVEL 2", Text("NewLevelText"));
        Assert.True(Shown("NewLevelText"));
        Program.Do("wait 0.5");
        // The new level rebuilds a stack of six lines with three pieces each.
        Assert.Equal(6, Stack().Count);
        Assert.All(Stack(), l => Assert.Equal(3, l.LinePieces.Count(p => p != null)));
        float bottom = Stack()[0].transform.position.y;
        Program.Do("wait 1");
        // The rebuilt stack then rises: its bottom line goes up 0.1 in one second.
        Assert.Equal(0.1f, Stack()[0].transform.position.y - bottom, 3);
    }

    [Fact]
    public void WhenTheStackReachesThePlayerTheGameIsOver() {
        StartGame(1);
        // GameOverAfter sets the score, then waits 25 seconds so the rising stack reaches the
        // player.
        string view = GameOverAfter(7);
        Assert.True(Shown("GameOver"));
        Assert.Equal(("7", "1", "SCORE (BEST 7)"), (Text("GameOverScore"), Text("GameOverLevel"), Text("GameOverBest")));
        // The best score is stored in PlayerPrefs under TopScore.
        Assert.Equal(7, PlayerPrefs.GetInt("TopScore"));
        Assert.Contains("ads: banner shown", view);
        Assert.Contains("ads: interstitial shown", view);
        Assert.Contains("GameMusic stopped", view);
        // Escape on the game over screen goes back to the menu scene.
        Program.Do("esc");
        Assert.Equal(0, Engine.Scene);
    }

    [Fact]
    public void EscapePausesTheGameAndGoesOn() {
        StartGame(1);
        string view = Program.Do("esc");
        Assert.True(Shown("Pause"));
        Assert.Contains("GameMusic paused", view);
        Assert.Contains("ads: banner shown", view);
        // While the game is paused the stack does not rise; after resuming it rises again.
        float top = Stack().Last().transform.position.y;
        Program.Do("wait 1");
        Assert.Equal(top, Stack().Last().transform.position.y);
        Assert.Contains("GameMusic goes on", Program.Do("esc"));
        Assert.False(Shown("Pause"));
        // An application pause brings up the same pause screen, and resume closes it.
        Program.Do("apppause");
        Assert.True(Shown("Pause"));
        Program.Do("resume");
        Assert.False(Shown("Pause"));
        Program.Do("wait 0.5");
        Assert.True(Stack().Last().transform.position.y > top);
    }

    [Fact]
    public void RestartReplayAndMenu() {
        StartGame(1);
        GameOverAfter(5);
        // restart resets the scene in place: level, score and a stack at the floor. replay loads
        // the scene again, so a new SpawnController is found.
        Program.Do("restart");
        Assert.False(Shown("GameOver"));
        Assert.Equal(("1", "0"), (Text("LevelText"), Text("ScoreText")));
        Assert.Equal(6, Stack().Count);
        Assert.Equal(0f, Stack()[0].transform.position.y, 1);
        SpawnController first = Spawner;
        Program.Do("replay");
        Assert.Equal(1, Engine.Scene);
        Assert.NotSame(first, Spawner);
        // menu stops the music and loads scene 0.
        Assert.Contains("GameMusic stopped", Program.Do("menu"));
        Assert.Equal(0, Engine.Scene);
    }

    [Fact]
    public void TheBackgroundChangesInSmallSteps() {
        StartGame(1);
        Material background = Program.Find<MeshRenderer>("Background").material;
        Material stars = Program.Find<MeshRenderer>("Stars").material;
        Color top = background.GetColor("_TopColor"), bottom = background.GetColor("_BottomColor"), star = stars.GetColor("_Color");
        Program.Do("wait 0.3");
        foreach ((Color was, Color now) in new[] { (top, background.GetColor("_TopColor")), (bottom, background.GetColor("_BottomColor")), (star, stars.GetColor("_Color")) }) {
            Assert.NotEqual(was, now);
            // After 0.3 seconds each colour has changed, but by at most 0.1 in any channel.
            Assert.InRange(new[] { now.r - was.r, now.g - was.g, now.b - was.b }.Max(System.Math.Abs), 0f, 0.1f);
        }
    }

    [Fact]
    public void EachLightShaftStartsWithATriggerFromItsList() {
        StartGame(1);
        Program.Do("wait 2");
        foreach (string name in new[] { "BigShaft0", "BigShaft1", "SmallShaft0", "SmallShaft1", "SmallShaft2" }) {
            // Each shaft's animator gets exactly one trigger, and its name begins with the shaft
            // name's first three letters, Big or Sma.
            string trigger = Assert.Single(Program.Find<Animator>(name).triggers);
            Assert.StartsWith(name.Substring(0, 3), trigger);
        }
        // StartAnim with index 1 and false gives BigShaft1 a second trigger.
        Engine.Find("LightShafts").GetComponent<LightShaftsSpawner>().StartAnim(1, false);
        Program.Do("wait 2");
        Assert.Equal(2, Program.Find<Animator>("BigShaft1").triggers.Count);
    }
}
