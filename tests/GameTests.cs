/*
 * Plays the game end to end through the scene that Program builds. The constructor points the
 * console at a StringWriter and reloads the scene, so each test starts at the title with frame 0,
 * the seeded random and cleared input. Run feeds lines to Program.Run, and each line is one frame
 * of 0.02 s whose words are buttons held and whose name=value words set axes. Tests then check
 * GameManager and rider state, which objects Find still sees, and the text captured in output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// the scene and the engine's state are shared
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game played through the scene that Program builds and its frame loop, fed lines of input.
/// </summary>
public class GameTests {

    /// <summary>
    /// Captures the engine's log lines, such as "sound treeHit" or "Tree animates Hit", and the
    /// screen that each Run prints at its end; tests count a phrase by splitting on it, so N
    /// occurrences give N + 1 parts.
    /// </summary>
    StringWriter output = new StringWriter();

    public GameTests() {

        // Redirected before loading, so anything logged during Load lands in output too.
        Console.SetOut(output);

        Program.Load();
    }

    static GameManager Game {

        get { return GameManager.Instance; }
    }

    static AudioSource Music {

        // Index 0 is the music source, the first of the two AudioSources that BuildScene adds.
        get { return Game.GetComponents<AudioSource>()[0]; }
    }

    static Vector3 CameraPosition {

        get { return GameObject.FindGameObjectWithTag("MainCamera").transform.position; }
    }

    static Player Rider(int number) {

        // Rider numbers run from 1 to 4, while Players is indexed from 0.
        return GameObject.Find("UI").GetComponent<UI>().Players[number - 1].GetComponent<Player>();
    }

    static string KillList {

        get { return GameObject.Find("KillList").GetComponent<Text>().text; }
    }

    static void Run(params string[] lines) {

        // The trailing newline makes each entry one frame, an empty one included, so an empty
        // array still gives one blank frame; frames stop early once the game quits, and the screen
        // is printed either way.
        Program.Run(new StringReader(string.Join("\n", lines) + "\n"));
    }

    static void Wait(int frames, string line = "") {

        Run(Enumerable.Repeat(line, frames).ToArray());
    }

    static void Shown(bool shown, params string[] names) {

        foreach (string name in names) {

            // Find sees only objects active in their hierarchy, so this checks what is shown, not
            // what exists.
            Assert.Equal(shown, GameObject.Find(name) != null);
        }
    }

    // a tree just below the rider, in its way
    static void TreeUnder(Player rider) {

        // With the shapes from BuildScene, the tree's box reaches 100 above its centre and the
        // rider's box 30 below its own, so the two start 20 units apart and do not touch at once.
        GameManager.SpawnObject("Tree", "Tree", "GameManager", new Vector3(rider.Position.x, rider.Position.y - 150, 0));
    }

    [Fact]
    public void TitleWaitsOnTheJoinScreenWithTheIntroMusic() {

        Run("");

        Assert.Equal(GameManager.PauseState.START, Game.Paused);
        Assert.True(Music.isPlaying && Music.loop);
        Assert.Equal("mainMenuLoop", Music.clip.name);
        Assert.True(GameObject.Find("UI").GetComponent<UI>().startService);
        Shown(true, "P1_join");
        Shown(false, "P2_join", "M_Start", "Main", "Player_1");
    }

    [Fact]
    public void PadsJoinTheNextFreeRiderOnceEach() {

        // Blank lines release the buttons, so the next A counts as a new press: pad 2 presses
        // first and takes rider 1, pad 1 takes rider 2, and pad 2's second press adds no one.
        Run("P2-A", "", "P1-A", "", "P2-A");

        Assert.Equal(2, Rider(1).Controller);
        Assert.Equal(1, Rider(2).Controller);
        Assert.Equal(new[] { Rider(1), Rider(2) }, Game.players);
        Shown(true, "Player_1", "Player_2", "P3_join", "M_Start");
        Shown(false, "Player_3", "P1_join", "P2_join");
    }

    [Fact]
    public void PadsPressingTogetherEachTakeARider() {

        Run("P1-A P2-A P3-A P4-A", "", "P1-A");

        Assert.Equal(new[] { 1, 2, 3, 4 }, Game.players.Select(player => player.Controller));
        Shown(false, "P1_join", "P2_join", "P3_join", "P4_join");
    }

    [Fact]
    public void OnlyThePadThatJoinedFirstStartsPlay() {

        Run("P2-A", "", "P1-A", "", "P1-X");

        Assert.Equal(GameManager.PauseState.START, Game.Paused);
        Shown(true, "Start");

        Run("P2-X", "");

        Assert.Equal(GameManager.PauseState.NONE, Game.Paused);
        Shown(false, "Start", "Forest");
        Shown(true, "Main");
        // BuildScene places riders at y 400, so a lower y shows that rider 1 has begun falling.
        Assert.True(Rider(1).Position.y < 400);
    }

    [Fact]
    public void GameplayMusicBeginsWhenTheIntroLoopWraps() {

        Run("P1-A", "P1-X");

        // The intro loop is 2 s long; two frames in, its time is near 0.04 s, which gives about 98
        // frames to the wrap, and truncation may drop one, so stopping one short and then running
        // three more crosses the wrap either way.
        int framesLeft = (int)((Music.clip.length - Music.time) / 0.02f);

        Wait(framesLeft - 1);

        Assert.Equal("mainMenuLoop", Music.clip.name);

        Wait(3);

        Assert.Equal("gameplayLoop", Music.clip.name);
        Assert.True(Music.isPlaying && Music.loop);
    }

    [Fact]
    public void RidersFallSteerBoostAndTheCameraFollowsTheLowest() {

        Run("P1-A", "", "P2-A", "", "P1-X", "");

        Vector3 before = Rider(1).Position;

        // inside the dead zone the rider only falls, at the scroll speed
        Run("P1-H=0.1");

        Vector3 fall = Rider(1).Position;

        Assert.Equal(before.x, fall.x);
        // One frame at the scroll speed, for example 200 units/s × 0.02 s = 4 units lower,
        // compared to three decimal places.
        Assert.Equal(before.y - Game.GetGameScrollSpeed() * 0.02f, fall.y, 3);

        Run("P1-H=1");

        float steer = Rider(1).Position.x - fall.x;

        Run("P1-H=1 P1-A");

        Vector3 boost = Rider(1).Position;

        Assert.True(steer > 0);
        // The boost frame must still move the rider right, but by less than the plain steer frame
        // did.
        Assert.InRange(boost.x - fall.x - steer, 0.01f, steer - 0.01f);
        Assert.True(Rider(1).Position.y < Rider(2).Position.y);

        Wait(60, "P1-A");

        Assert.Equal(Rider(1).Position.y, CameraPosition.y);
        Assert.True(Rider(2).Position.y > CameraPosition.y);
    }

    [Fact]
    public void AfterTheGraceTimeScoreTicksTreesSpawnAndTheSpeedRises() {

        Run("P1-A", "P1-X", "");

        float speed = Game.GetGameScrollSpeed();

        Assert.Equal(0, Game.Score);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Obstacle"));

        // startGraceTime is 1 s, or 50 frames: 50 frames in, the score still reads 0, and three
        // frames later it has started and one tree has spawned.
        Wait(47);

        Assert.Equal(0, Game.Score);

        Wait(3);

        Assert.InRange(Game.Score, 1, 2);

        GameObject tree = GameObject.FindGameObjectsWithTag("Obstacle").Single();

        // Trees appear 1300 units below the camera, well past the 540 half-height of its view.
        Assert.Equal(CameraPosition.y - 1300, tree.transform.position.y);
        Assert.Matches("^tree([0-9]|1[0-7])$", tree.GetComponent<SpriteRenderer>().sprite.name);

        Wait(200);

        GameObject[] trees = GameObject.FindGameObjectsWithTag("Obstacle");

        Assert.True(trees.Length > 1);
        Assert.True(trees[1].GetComponent<SpriteRenderer>().sortingOrder > trees[0].GetComponent<SpriteRenderer>().sortingOrder);
        Assert.True(Game.GetGameScrollSpeed() > speed);

        // a tree passed above the camera and off screen goes; one still below stays
        GameManager.SpawnObject("Tree", "Passed", "GameManager", new Vector3(0, CameraPosition.y + 600, 0));
        GameManager.SpawnObject("Tree", "Coming", "GameManager", new Vector3(0, CameraPosition.y - 600, 0));

        Run("");

        Shown(false, "Passed");
        Shown(true, "Coming");
    }

    [Fact]
    public void RidersOutAreRankedAndTheLastOutEndsTheGame() {

        Run("P1-A", "", "P2-A", "", "P1-X");

        // rider 2 boosts ahead and rider 1 is left behind, off screen
        Wait(180, "P2-A");

        Assert.True(Rider(1).isDead);
        Assert.False(Rider(2).isDead);
        Assert.Equal(GameManager.PauseState.NONE, Game.Paused);

        int firstScore = Rider(1).Score;

        TreeUnder(Rider(2));
        Wait(20);

        Assert.True(Rider(2).isDead);
        Shown(false, "Player_1", "Player_2");
        // The kill list puts the last rider out first, and each line ends in a newline.
        Assert.Equal("Player 2: " + Rider(2).Score + "\nPlayer 1: " + firstScore + "\n", KillList);
        Assert.True(Rider(2).Score > firstScore);
        Assert.Equal(GameManager.PauseState.END, Game.Paused);
        Assert.False(Music.isPlaying);
        Assert.Contains("Tree animates Hit", output.ToString());
        Assert.Contains("UI animates ShowScore", output.ToString());
        Assert.Contains("sound recordScratch", output.ToString());
        // Splitting gives one more part than the phrase appears, so this asks for exactly two
        // tree-hit sounds in the run.
        Assert.Equal(2, output.ToString().Split("sound treeHit").Length - 1);
    }

    [Fact]
    public void XOnAJoinedPadAfterTheEndStartsOver() {

        Run("P1-A", "P1-X");
        Wait(150);
        TreeUnder(Rider(1));
        Wait(20);

        Assert.Equal(GameManager.PauseState.END, Game.Paused);
        Assert.True(CameraPosition.y < 0);

        Run("P2-X", "");

        Assert.Equal(GameManager.PauseState.END, Game.Paused);

        Run("P1-X", "");

        Assert.Equal(GameManager.PauseState.START, Game.Paused);
        Assert.Equal(0, Game.Score);
        Assert.Equal(new Vector3(0, 0, -1), CameraPosition);
        Assert.Equal(new Vector3(-300, 400, 0), Rider(1).Position);
        Assert.Empty(Game.players);
        Shown(true, "Start", "P1_join", "Forest");
        Shown(false, "Player_1", "Main", "M_Start");
        Assert.Equal("mainMenuLoop", Music.clip.name);
        Assert.True(Music.isPlaying);

        Run("P2-A", "", "P2-X", "");

        Assert.Equal(GameManager.PauseState.NONE, Game.Paused);
        Assert.False(Rider(1).isDead);
        Assert.Equal(2, Rider(1).Controller);
    }

    [Fact]
    public void PauseFreezesTheRidersUntilPressedAgain() {

        // a held button acts once
        Run("Pause", "Pause", "");

        Assert.Equal(GameManager.PauseState.START, Game.Paused);

        Run("P1-A", "P1-X", "", "Pause");

        Vector3 paused = Rider(1).Position;

        Wait(10);

        Assert.Equal(GameManager.PauseState.PAUSED, Game.Paused);
        Assert.Equal(paused, Rider(1).Position);

        Run("Pause", "");

        Assert.Equal(GameManager.PauseState.NONE, Game.Paused);
        Assert.True(Rider(1).Position.y < paused.y);
        // There are three new presses in all, one at the title, one to pause and one to resume,
        // and one pause sound is logged for each.
        Assert.Equal(3, output.ToString().Split("sound pause").Length - 1);
    }

    [Fact]
    public void QuitWhilePausedGoesBackToTheTitleAndInPlayEndsTheRun() {

        Run("P1-A", "P1-X", "", "Pause", "", "Quit", "");

        Assert.Equal(GameManager.PauseState.START, Game.Paused);
        // All seven lines ran, so Quit in the pause menu does not stop the frame loop.
        Assert.Equal(7 * 0.02f, Time.time, 3);
        Shown(true, "P1_join");
        Shown(false, "Player_1");

        Run("P1-A", "");

        Shown(true, "Player_1");

        // in play Quit only ends the run
        Program.Load();
        Run("P1-A", "P1-X", "Quit", "");

        Assert.Equal(GameManager.PauseState.NONE, Game.Paused);
        // Only three of the four lines ran: the Quit frame returned false, so the last blank line
        // was never read.
        Assert.Equal(3 * 0.02f, Time.time, 3);
    }

    [Fact]
    public void TheScoreShowsAsItCounts() {

        Run("P1-A", "P1-X");
        Wait(80);

        Assert.True(Game.Score > 0);
        Assert.Equal("Score: " + Game.Score, GameObject.Find("Score").GetComponent<Text>().text);
        // The screen printed at the end of Run shows the Score object at its unmoved origin, with
        // its text in quotes.
        Assert.Contains("Score (0, 0) \"Score: " + Game.Score + "\"", output.ToString());
    }

    [Fact]
    public void AssetsAndObjectsAreFoundByName() {

        Assert.Equal("treeHit", Game.GetAudioClip("treeHit").name);
        Assert.Equal("Tree", Game.GetGameObject("Tree").name);
        Assert.Equal("tree17", Game.GetSprite("tree17").name);
        Assert.Throws<KeyNotFoundException>(() => Game.GetAudioClip("tree17"));
        Assert.Throws<KeyNotFoundException>(() => Game.GetGameObject("Player_1"));
        // tree18 is one past the 18 sprites, tree0 to tree17; a lookup of a name that is not there
        // throws.
        Assert.Throws<KeyNotFoundException>(() => Game.GetSprite("tree18"));

        GameObject marker = GameManager.SpawnObject("Tree", "Marker", "UI", new Vector3(10, 20, 0));
        GameObject unparented = GameManager.SpawnObject("Tree", "Unparented", string.Empty, new Vector3(0, 0, 0));

        Assert.Same(marker, GameObject.Find("UI").transform.Find("Marker").gameObject);
        // An empty parent name puts the copy under GameManager.
        Assert.Same(unparented, GameObject.Find("GameManager").transform.Find("Unparented").gameObject);
        Assert.NotSame(Game.GetGameObject("Tree"), marker);

        GameManager.MoveObject("Marker", new Vector3(30, 40, 0));

        Assert.Equal(new Vector3(30, 40, 0), marker.transform.position);

        GameManager.DestroyObject("Marker");

        // The destroyed object compares equal to null through Object's overloaded ==.
        Assert.True(marker == null);
        Assert.Null(GameObject.Find("Marker"));
    }
}
