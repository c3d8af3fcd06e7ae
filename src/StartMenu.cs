/*
 * StartMenu binds up to four controllers to the player objects in the order their A buttons are
 * pressed, showing the start prompt and moving the join prompt to the next slot. Pressing P1-X
 * after at least one join only writes a debug log.
 */
using UnityEngine;

public class StartMenu : MonoBehaviour
{
    int current_player = 0;

    public GameObject[] Players = new GameObject[4];
    /// <summary>
    /// The array is indexed by controller number minus one; a filled entry means that controller
    /// has already joined, so its later A presses are skipped.
    /// </summary>
    Player[]  controller_assignment = new Player[4];

	// Use this for initialization
	void Start ()
    {
    }

	// Update is called once per frame
	void Update ()
    {

        if (current_player < 4)
        {
            for (int i = 1; i <= 4; ++i)
            {
                var controllerName = string.Format("P{0}", i);

                if (Input.GetButtonDown(controllerName + "-A"))
                {
                    if (current_player >= 4) break;
                    if (controller_assignment[i-1] != null) continue;

                    var player = Players[current_player];

                    player.SetActive(true);
                    player.GetComponent<Player>().Controller = i;
                    current_player++;

                    controller_assignment[i-1] = player.GetComponent<Player>();

                    GameObject startMenu = GameObject.Find("Canvas").transform.Find("Panel").gameObject;

                    startMenu.transform.Find("M_Start").gameObject.SetActive(true);

                    // The prompt for the slot just filled is hidden; after the first join,
                    // "P1_join" is hidden and "P2_join" is shown.
                    startMenu.transform.Find(string.Format("P{0}_join", current_player)).gameObject.SetActive(false);

                    // The join prompt for the next slot is shown only while slots remain.
                    if(current_player < 4)
                        startMenu.transform.Find(string.Format("P{0}_join", current_player + 1)).gameObject.SetActive(true);
                        
                }
            }
        }

        if (current_player > 0 && Input.GetButtonDown("P1-X"))
        {
            Debug.Log("Start Game");
        }
    }
}
