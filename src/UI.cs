/*
 * UI runs the join screen and the in-game score text. Reset, called from GameManager.ResetLevel,
 * restores the join screen and sets startService. While that flag is set, Update runs
 * Service_start, which binds controllers to player slots and registers each one with GameManager.
 * An X press from the first slot's controller then shows Main_UI, queues the gameplay music,
 * unpauses and records the start time. Otherwise Update refreshes the score text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI : MonoBehaviour
{

    public Canvas Main_UI;
    [HideInInspector]
    public bool startService;

    GameObject KillList;

    public GameObject[] Players = new GameObject[4];
    /// <summary>
    /// This is the 1-based next free slot; 5 means all four slots are filled.
    /// </summary>
    int current_player = 1;


    Player[] controller_assignment = new Player[4];

    void Awake()
    {
        startService = false;
    }

    void Start()
    {
        // Registration happens in Start, so GameManager's first ResetLevel call in Awake finds no
        // UI.
        GameManager.Instance.RegisterUI(this);
        KillList = Main_UI.transform.Find("KillList").gameObject;

        KillList.GetComponent<Text>().text = string.Empty;
    }

    void Update_UI()
    {
        int score = GameManager.Instance.Score;

        GameObject scoreText = Main_UI.transform.Find("Score").gameObject;

        scoreText.GetComponent<Text>().text = "Score: " + score;
    }

    public void UpdatePlayerScore() {

        string deadList = string.Empty;

        // Sorting uses Player.CompareTo and reorders GameManager's shared list in place, highest
        // score first.
        GameManager.Instance.players.Sort();

        foreach (Player player in GameManager.Instance.players) {

            if (player.isDead) {

                deadList += player.ToString() + "\n";
            }
        }

        KillList.GetComponent<Text>().text = deadList;
    }

    public void Reset()
    {
        GetComponent<Animator>().SetTrigger("ResetScore");

        current_player = 1;
        controller_assignment = new Player[4];

        KillList.GetComponent<Text>().text = string.Empty;

        // After a reset only P1_join is visible.
        for (int i = 1; i <= 4; ++i)
        {
            var controllerName = string.Format("P{0}", i);

            if (i != 1)
                transform.Find("Start").Find(controllerName + "_join").gameObject.SetActive(false);

            else
                transform.Find("Start").Find(controllerName + "_join").gameObject.SetActive(true);
        }

        GameObject startMenu = transform.Find("Start").gameObject;

        startMenu.SetActive(true);

        startMenu.transform.Find("M_Start").gameObject.SetActive(false);

        transform.Find("Main").gameObject.SetActive(false);
        transform.Find("Forest").gameObject.SetActive(true);

        StartService();
    }

    void Service_start() {

        if (current_player <= 4)
        {
            for (int i = 1; i <= 4; ++i)
            {
                var controllerName = string.Format("P{0}", i);

                if (Input.GetButtonDown(controllerName + "-A"))
                {
                    if (current_player > 4) break;
                    if (controller_assignment[i - 1] != null) continue;

                    var player = Players[current_player - 1];

                    player.SetActive(true);
                    player.GetComponent<Player>().Controller = i;

                    controller_assignment[i - 1] = player.GetComponent<Player>();

                    GameObject startMenu = GameObject.Find("Start");

                    startMenu.transform.Find("M_Start").gameObject.SetActive(true);

                    startMenu.transform.Find(string.Format("P{0}_join", current_player)).gameObject.SetActive(false);

                    GameManager.Instance.RegisterPlayer(player.GetComponent<Player>());

                    // The slot number goes up first, and the next join prompt is shown only while
                    // a slot remains.
                    if ((current_player = current_player + 1) <= 4)
                        startMenu.transform.Find(string.Format("P{0}_join", current_player)).gameObject.SetActive(true);
                }
            }
        }

        if (current_player > 1)
        {
            // Only the controller bound to the first slot can start; if controller 3 joined first,
            // that button is "P3-X".
            string playerName = string.Format("P{0}-X", Players[0].GetComponent<Player>().Controller);

            if (Input.GetButtonDown(playerName))
            {
                transform.Find("Start").gameObject.SetActive(false);
                transform.Find("Forest").gameObject.SetActive(false);

                Main_UI.gameObject.SetActive(true);

                GameManager.Instance.StartBackgroundMusic();

                GameManager.Instance.Paused = GameManager.PauseState.NONE;

                startService = false;

                GameManager.Instance.SetLevelStartTime();
            }
        }
    }
    public void StartService() {
        startService = true;
    }

    public void StartIntroMusic() {

        GameManager.Instance.StartIntroMusic();
    }

    void Update() {

        if (startService) {

            Service_start();

        } else {

            Update_UI();
        }
    }
}
