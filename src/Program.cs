using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene that the scripts look up, as the engine would load it, then runs one
/// frame for each line of standard input and prints the screen.
/// </summary>
public static class Program {

    public static void Main() {

        Load();

        Run(Console.In);
    }

    public static void Load() {

        Engine.Load(BuildScene);

        // in the scene the title animation ends with this call; there are no clips to play it
        GameObject.Find("UI").GetComponent<UI>().StartService();
    }

    // one frame a line, until the input ends or the game quits; then the screen
    public static void Run(TextReader input) {

        string line;

        while ((line = input.ReadLine()) != null && Engine.Frame(line)) {
        }

        Engine.Print();
    }

    static void BuildScene() {

        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };

        mainCamera.AddComponent<Camera>().orthographicSize = 540;
        mainCamera.transform.position = new Vector3(0, 0, -1);

        // music first, then sounds
        GameObject managerObject = new GameObject("GameManager");
        GameManager gameManager = managerObject.AddComponent<GameManager>();

        managerObject.AddComponent<AudioSource>();
        managerObject.AddComponent<AudioSource>();

        // the Tree prefab, under an inactive holder so that it is not in play
        GameObject prefabs = new GameObject("Prefabs");

        prefabs.SetActive(false);

        GameObject tree = Child("Tree", prefabs);

        tree.tag = "Obstacle";
        tree.AddComponent<Tree>();
        tree.AddComponent<Animator>();
        tree.AddComponent<SpriteRenderer>();
        tree.AddComponent<PolygonCollider2D>().points = Shape(60, 100);

        List<Sprite> sprites = new List<Sprite>();

        for (int i = 0; i < 18; i++) {

            sprites.Add(new Sprite { name = "tree" + i });
        }

        Set(gameManager, "audioClips", new List<AudioClip> {
            Clip("mainMenuLoop", 2), Clip("gameplayLoop", 4), Clip("pause", 1), Clip("treeHit", 1), Clip("recordScratch", 2) });
        Set(gameManager, "gameObjects", new List<GameObject> { tree });
        Set(gameManager, "sprites", sprites);
        Set(gameManager, "startGraceTime", 1f);
        Set(gameManager, "baseGameScrollSpeed", 200f);
        Set(gameManager, "gameScrollSpeedIncreaseRate", 10f);
        Set(gameManager, "maxGameScrollSpeed", 400f);
        Set(gameManager, "baseTreeDensity", 4f);
        Set(gameManager, "treeDensityIncreaseRate", 0.5f);
        Set(gameManager, "maxTreeDensity", 8f);
        Set(gameManager, "scoreThreshold", 100);

        GameObject uiObject = new GameObject("UI");
        UI ui = uiObject.AddComponent<UI>();

        uiObject.AddComponent<Animator>();
        gameManager.MainUI = uiObject;

        GameObject start = Child("Start", uiObject);

        foreach (string name in new[] { "P1_join", "P2_join", "P3_join", "P4_join", "M_Start" }) {

            Child(name, start).SetActive(name == "P1_join");
        }

        GameObject main = Child("Main", uiObject);

        ui.Main_UI = main.AddComponent<Canvas>();
        Child("Score", main).AddComponent<Text>();
        Child("KillList", main).AddComponent<Text>();
        main.SetActive(false);

        Child("Forest", uiObject);

        // four hidden riders in a row near the top of the screen
        for (int i = 0; i < 4; i++) {

            GameObject rider = new GameObject("Player_" + (i + 1)) { tag = "Player" };

            rider.SetActive(false);
            rider.transform.position = new Vector3(-300 + 200 * i, 400, 0);

            Player player = rider.AddComponent<Player>();

            rider.AddComponent<Animator>();
            rider.AddComponent<Rigidbody2D>();
            rider.AddComponent<SpriteRenderer>();

            // front, right and left shapes
            for (int shape = 0; shape < 3; shape++) {

                rider.AddComponent<PolygonCollider2D>().points = Shape(20, 30);
            }

            rider.AddComponent<TrailRenderer>();

            Set(player, "controlDeadZone", 0.2f);
            Set(player, "xMoveSpeed", 300f);
            Set(player, "yBoostSpeed", 200f);
            Set(player, "xBoostPenalty", 100f);

            ui.Players[i] = rider;
        }
    }

    static GameObject Child(string name, GameObject parent) {

        GameObject child = new GameObject(name);

        child.transform.SetParent(parent.transform);

        return child;
    }

    static Vector2[] Shape(float halfWidth, float halfHeight) {

        return new[] { new Vector2(-halfWidth, -halfHeight), new Vector2(halfWidth, -halfHeight), new Vector2(0, halfHeight) };
    }

    static AudioClip Clip(string name, int seconds) {

        return AudioClip.Create(name, 44100 * seconds, 1, 44100, false);
    }

    // a serialized field set by name, as the engine's loader does it
    static void Set(object target, string field, object value) {

        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
