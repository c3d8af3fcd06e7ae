/*
 * A single GameManager object holds the game's named assets and runs the round: pause state,
 * music, the camera, tree spawning, score and difficulty. Awake builds name-keyed lookups from the
 * serialized lists and calls ResetLevel, which leaves the game in START and resets the UI. The UI
 * registers itself and each joined Player, then sets Paused to NONE to begin play. While running,
 * FixedUpdate spawns trees, adds to Score and raises speed and density, and Update keeps the
 * camera on the lowest player. KillPlayer switches to END once every registered player is dead,
 * and Update then waits for an X press to call ResetLevel again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Only NONE counts as running; every other value makes Update skip the camera logic and makes
    /// FixedUpdate skip everything.
    /// </summary>
    public enum PauseState { NONE = 0, EVENT, PAUSED, START, END};

	// read only singleton for game manager
	public static GameManager Instance { get; private set; }

    public List<Player> players = new List<Player>();

    [SerializeField]
    List<AudioClip> audioClips = new List<AudioClip>();

    [SerializeField]
    List<GameObject> gameObjects = new List<GameObject>();

    [SerializeField]
    List<Sprite> sprites = new List<Sprite>();

    /// <summary>
    /// These are filled in Awake from the serialized lists, keyed by asset name; two assets with
    /// the same name make Dictionary.Add throw.
    /// </summary>
    Dictionary<string, AudioClip> audioClipsDictionary;
    Dictionary<string, GameObject> gameObjectsDictionary;
    Dictionary<string, Sprite> spritesDictionary;

    /// <summary>
    /// Both sources come from this object's first two AudioSource components, so it needs at least
    /// two of them.
    /// </summary>
    AudioSource audioMusicSource;
    AudioSource audioSoundsSource;

    [SerializeField]
    float startGraceTime;
    /// <summary>
    /// This is set by SetLevelStartTime, and FixedUpdate waits startGraceTime seconds past it
    /// before spawning or scoring.
    /// </summary>
    float startTime;

    [SerializeField]
    float baseGameScrollSpeed;

    [SerializeField]
    float gameScrollSpeedIncreaseRate;

    [SerializeField]
    float maxGameScrollSpeed;

    /// <summary>
    /// The speed is read by players through GetGameScrollSpeed. The max is checked before adding,
    /// so it can overshoot by one step: base 5, rate 2 and max 8 give 5, 7, 9, then stop.
    /// </summary>
    float gameScrollSpeed;

    [SerializeField]
    float baseTreeDensity;
    /// <summary>
    /// The value is the number of vertical cells per camera height, so a higher density spawns a
    /// tree after less camera travel.
    /// </summary>
    float treeDensity;

    [SerializeField]
    float maxTreeDensity;

    [SerializeField]
    float treeDensityIncreaseRate;

    UI rootUI;

    [SerializeField]
    int scoreThreshold;

    public int Score;

    public GameObject MainUI;

    GameObject mainCamera;

    /// <summary>
    /// This is the camera y at the last spawn. ResetLevel sets it to infinity, which makes the
    /// first distance check pass, so a tree spawns on the first running step.
    /// </summary>
    float lastTreePosition;

    /// <summary>
    /// The counter goes up once per spawned tree and becomes that tree's sorting order, so newer
    /// trees draw over older ones.
    /// </summary>
    int treeOrder;

    /// <summary>
    /// StartBackgroundMusic sets this flag, and Update then waits for the playing clip to wrap
    /// before swapping to the gameplay loop.
    /// </summary>
    bool startGameplayMusic;

    float prevMusicTime;

    PauseState paused;

    /// <summary>
    /// Every assignment broadcasts to the objects found by FindObjectsOfType, even when the value
    /// is unchanged. Player handles these messages by freezing its animator and physics.
    /// </summary>
    public PauseState Paused {

        get { return paused; }

        set {

            paused = value;

            switch(paused) {

            case PauseState.NONE:

                foreach(GameObject gameObject in FindObjectsOfType(typeof(GameObject))) {

                    gameObject.SendMessage("OnUnpauseGame", SendMessageOptions.DontRequireReceiver);
                }

                break;

            default:

                foreach(GameObject gameObject in FindObjectsOfType(typeof(GameObject))) {

                    gameObject.SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
                }

                break;
            }
        }
    }

    void Awake () {


        // A second GameManager destroys its own GameObject and returns before any setup.
        if (Instance == null) {

            Instance = this;

        } else {

            Destroy (gameObject);

            return;
        }

        mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");

        AudioSource[] audioSources = GetComponents<AudioSource>();

        // Index 0 plays music and index 1 plays one-shot effects.
        audioMusicSource = audioSources[0];
        audioSoundsSource = audioSources[1];

        // start with a paused game so that the title screen animates
        paused = PauseState.START;

        // construct audioClips Dictionary
        audioClipsDictionary = new Dictionary<string, AudioClip>();

        // Only the lists are null-checked, not their entries.
        if (audioClips != null) {
            foreach (AudioClip audioClip in audioClips) {

                audioClipsDictionary.Add(audioClip.name, audioClip);
            }
        }

        // construct gameObject Dictionary
        gameObjectsDictionary = new Dictionary<string, GameObject>();

        if (gameObjects != null) {
            foreach (GameObject gameObject in gameObjects) {

                gameObjectsDictionary.Add(gameObject.name, gameObject);
            }
        }

        // construct sprite Dictionary
        spritesDictionary = new Dictionary<string, Sprite>();

        if (sprites != null) {
            foreach (Sprite sprite in sprites) {

                spritesDictionary.Add(sprite.name, sprite);
            }

        }

        prevMusicTime = 0;

        // ResetLevel runs last because it needs mainCamera and both audio sources.
        ResetLevel();
    }

    // Use this for initialization
    void Start () {

    }

    public void StartIntroMusic() {

        MusicStart(GetAudioClip("mainMenuLoop"), true);
    }

    /// <summary>
    /// ResetLevel resets each player before replacing the list, so players must register again
    /// through the UI join flow. rootUI is still null on the Awake call because UI registers in its
    /// own Start.
    /// </summary>
    void ResetLevel() {

        Score = 0;

        treeOrder = 0;

        lastTreePosition = float.PositiveInfinity;

        gameScrollSpeed = baseGameScrollSpeed;

        treeDensity = baseTreeDensity;

        // reset players
        foreach (Player player in players) {

            player.ResetPlayer();
        }

        if(rootUI != null) {

            rootUI.Reset();
        }

        // The old players are no longer tracked; UI.Service_start adds each one back as it joins.
        players = new List<Player>();
        
        // Reset camera
        mainCamera.transform.position = new Vector3 (0, 0, -1);

        // The property is used rather than the field so that OnPauseGame is broadcast.
        Paused = PauseState.START;

        // Intro music restarts only when nothing is playing, for example after KillPlayer's
        // MusicStop. After a pause-quit the current clip keeps playing.
        if(!audioMusicSource.isPlaying) {

            StartIntroMusic();
        }
    }

    /// <summary>
    /// KillPlayer stores the shared Score as this player's score, refreshes the kill list, and
    /// deactivates the player.
    /// </summary>
    public void KillPlayer(Player player) {

        player.isDead = true;

        player.Score = Score;

        UI ui = MainUI.GetComponent<UI>();

        ui.UpdatePlayerScore();

        int deadPlayers = 0;

        // The count includes the player just marked dead. With two players, the first death counts
        // 1 of 2 and the second counts 2 of 2, which switches to END.
        foreach (Player p in players)
            deadPlayers += p.isDead ? 1 : 0;

        if (deadPlayers == players.Count) {

            this.Paused = PauseState.END;

            ui.GetComponent<Animator>().SetTrigger("ShowScore");

            this.MusicStop();
            this.PlayOneShot(this.GetAudioClip("recordScratch"));
        }

        player.gameObject.SetActive(false);

        this.PlayOneShot(this.GetAudioClip("treeHit"));
    }

    public void StartBackgroundMusic() {

        startGameplayMusic = true;
    }

    /// <summary>
    /// The previous clip is stopped before the new one is assigned and played.
    /// </summary>
    public void MusicStart(AudioClip audioClip, bool loop = false) {

        MusicStop();

        audioMusicSource.clip = audioClip;

        audioMusicSource.loop = loop;

        audioMusicSource.Play ();
    }

    public void MusicPause() {

        audioMusicSource.Pause();
    }

    public void MusicUnpause() {

        audioMusicSource.UnPause();
    }

    public void MusicStop() {

        audioMusicSource.Stop();
    }

    public void PlayOneShot(AudioClip audioClip) {

        audioSoundsSource.PlayOneShot(audioClip);
    }

    public void PlayOneShot(string name) {

        PlayOneShot(GetAudioClip(name));
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an unknown name, as do GetGameObject
    /// and GetSprite.
    /// </summary>
    public AudioClip GetAudioClip(string name) {

        return audioClipsDictionary[name];
    }

    public GameObject GetGameObject(string name) {

        return gameObjectsDictionary[name];
    }

    public static GameObject GetExistingGameObject(string name) {

        return GameObject.Find(name);
    }

    public static void MoveObject(GameObject gameObject, Vector3 destination) {

        // set its position to the new destination
        gameObject.transform.position = destination;
    }

    public static void MoveObject(string name, Vector3 destination) {

        // set its position to the new destination
        MoveObject(GetExistingGameObject(name), destination);
    }

    /// <summary>
    /// The parent is looked up by name with GameObject.Find; without one, the object goes under the
    /// singleton's own transform.
    /// </summary>
    public static GameObject SpawnObject(GameObject type, string name, string parent,
        Vector3 position) {

        GameObject newObject = (GameObject)Instantiate(type, position, Quaternion.identity);

        newObject.name = name;

        // place new object into desired parent GameObject
        var parentTransform = parent != string.Empty
            ? GetExistingGameObject(parent).transform : Instance.transform;

        newObject.transform.SetParent(parentTransform);

        return newObject;
    }

    public static GameObject SpawnObject(string type, string name, string parent,
        Vector3 position) {

        return SpawnObject(Instance.GetGameObject(type), name, parent, position);
    }

    public static void DestroyObject(GameObject gameObject) {

        Destroy(gameObject);
    }

    public static void DestroyObject(string name) {

        Destroy(GameObject.Find(name));
    }

    public Sprite GetSprite(string name) {

        return spritesDictionary[name];
    }

    public float GetGameScrollSpeed() {

        return gameScrollSpeed;
    }

    public void RegisterPlayer(Player player) {

        players.Add(player);
    }

    public void RegisterUI(UI ui) {

        rootUI = ui;
    }

    void Update() {

        if (startGameplayMusic) {

            // A time lower than the last frame's means the looping clip wrapped, for example from
            // 11.9 to 0.1, so the gameplay loop starts on that boundary.
            if (audioMusicSource.time < prevMusicTime) {

                MusicStart(GetAudioClip("gameplayLoop"), true);

                startGameplayMusic = false;

                prevMusicTime = 0;

            }else {

                prevMusicTime = audioMusicSource.time;
            }
        }

        // The button only toggles between NONE and PAUSED. In START or END the pause sound still
        // plays but the state stays the same.
        if (Input.GetButtonDown ("Pause")) {

            switch (Paused) {

                case PauseState.NONE:
                    Paused = PauseState.PAUSED;
                    break;

                case PauseState.PAUSED:
                    Paused = PauseState.NONE;
                    break;
            }

            audioSoundsSource.PlayOneShot(GetAudioClip("pause"));
        }

        // reload the level if the player pauses and quits out
        if (Paused == PauseState.PAUSED && Input.GetButtonDown("Quit")) {

            // Quit while paused restarts the round; Quit in any other state exits the application.
            ResetLevel();

        } else if (Input.GetButtonDown("Quit")) {

            // Quit outside a pause exits the application
            Application.Quit();
        }

        // reload the level when any player presses X after the game has ended
        if (Paused == PauseState.END) {

            // Each player's X button name comes from its controller number, so Controller 3 reads
            // "P3-X".
            foreach(Player player in players) {

                string playerName = string.Format("P{0}-X", player.Controller);

                if (Input.GetButtonDown(playerName)) {

                    ResetLevel();
                }
            }

        }

        // The camera logic runs only while the game is running.
        if (Paused != PauseState.NONE) {

            return;
        }

        // move main camera to the position of the lowest player
        float lowestPlayerY = float.PositiveInfinity;

        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player")) {

            if (player.transform.position.y < lowestPlayerY) {

                lowestPlayerY = player.transform.position.y;
            }
        }

        // Infinity here means no Player-tagged object was found.
        if (!float.IsPositiveInfinity(lowestPlayerY)) {

            // keep the camera behind the lowest player
            if (lowestPlayerY < mainCamera.transform.position.y) {

                mainCamera.transform.position = new Vector3(
                    mainCamera.transform.position.x, lowestPlayerY, -1);
            }
        }
    }

    public void SetLevelStartTime() {

        startTime = Time.time;
    }
    
    void FixedUpdate () {

        if (Paused != PauseState.NONE) {
            return;
        }

        if(Time.time - startTime < startGraceTime) {

            return;
        }

        // A cell is the camera's full height (twice orthographicSize) divided by density; size 540
        // and density 4 give 270 units of camera travel between trees.
        float verticalCellSize = mainCamera.GetComponent<Camera>().orthographicSize * 2.0f / treeDensity;

        if (Mathf.Abs(mainCamera.transform.position.y - lastTreePosition) >= verticalCellSize) {

            lastTreePosition = mainCamera.transform.position.y;

            treeOrder++;

            // Each tree appears 1300 units below the camera at a random integer x in [-2400,
            // 2400), parented to the object named "GameManager".
            GameObject tree = SpawnObject(
                GetGameObject("Tree"), "Tree", "GameManager",
                    new Vector3(
                        Random.Range(-2400, 2400),
                        mainCamera.transform.position.y - 1300f, 0));

            tree.GetComponentInChildren<Tree>().SetOrderLayer(treeOrder);
        }

        // Score grows by one per physics step, not per second.
        Score += 1;

        // scoreThreshold must be nonzero, because an integer modulo by zero throws. With 500,
        // speed and density rise every 500 steps.
        if (Score % scoreThreshold == 0) {

            if(gameScrollSpeed < maxGameScrollSpeed) {

                gameScrollSpeed += gameScrollSpeedIncreaseRate;
            }

            if(treeDensity < maxTreeDensity) {

                treeDensity += treeDensityIncreaseRate;
            }
        }
    }
}
