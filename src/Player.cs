/*
 * Player moves one joined player under GameManager's control. Each physics step it reads the
 * horizontal axis and boost button for its assigned controller, turns on the collider that matches
 * the animator's facing state, and sets a velocity made of GameManager's scroll speed plus any
 * boost. Hitting an Obstacle-tagged object or leaving the view calls KillPlayer. Pause broadcasts
 * stop the animator and put the rigidbody to sleep, and CompareTo orders players by score for the
 * kill list.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour, IComparable<Player>
{
    Animator animator;
    Rigidbody2D rigidBody;
    SpriteRenderer spriteRenderer;

    /// <summary>
    /// At least three colliders are expected: 0 for front, 1 for right and 2 for left, matching the
    /// animator states in FixedUpdate.
    /// </summary>
    PolygonCollider2D[] polygonCollider2D;

    [SerializeField]
    float controlDeadZone;

    [SerializeField]
    float xMoveSpeed;

    [SerializeField]
    float yBoostSpeed;

    [SerializeField]
    float xBoostPenalty;

    Vector3 basePosition;

    public int Score;

    public Vector3 Position
    {
        get { return transform.position; }
    }

    public bool isDead
    {
        get { return _isDead;}
        set { _isDead = value; }
    }

    bool _isDead;

    /// <summary>
    /// The controller number builds input names such as "P2-H" or "P2-A"; the join flow sets it,
    /// and ResetPlayer puts it back to 1.
    /// </summary>
    int _Controller = 1;

    public int Controller
    {
        get { return _Controller; }
        set { _Controller = value; }
    }

    void Awake() {

        animator = GetComponent<Animator>();

        rigidBody = GetComponent<Rigidbody2D>();

        spriteRenderer = GetComponent<SpriteRenderer>();

        polygonCollider2D = GetComponents<PolygonCollider2D>();
    }

    void Start () {

        polygonCollider2D[0].enabled = true;

        for(int i = 1; i < polygonCollider2D.GetLength(0); i++) {

            polygonCollider2D[i].enabled = false;
        }

        // The position is captured in Start, and ResetPlayer returns here.
        basePosition = transform.position;
    }

    /// <summary>
    /// ResetPlayer leaves the player inactive; it is shown again only when a controller joins it.
    /// </summary>
    public void ResetPlayer() {

        transform.position = basePosition;

        gameObject.SetActive(false);

        Score = 0;
        _isDead = false;
        _Controller = 1;

        // Clearing the trail stops a streak being drawn from the old position to the base.
        GetComponent<TrailRenderer>().Clear();
    }

    void OnPauseGame() {

        // freeze player sprite sheet
        spriteRenderer.enabled = true;
        animator.enabled = false;

        // disable player movement
        rigidBody.Sleep();
    }

    void OnUnpauseGame() {

        // unfreeze player sprite sheet
        animator.enabled = true;

        // re-enable player movement
        rigidBody.WakeUp();
    }

    public void Move(Vector3 position) {

        transform.position = position;
    }

    public void OnCollisionEnter2D(Collision2D collider) {

        if (collider.gameObject.tag == "Obstacle") {

            GameManager.Instance.KillPlayer(this);
        }
    }

    void Update() {

        if (GameManager.Instance.Paused != GameManager.PauseState.NONE) {

            return;
        }

        // disable players that go off screen
        if (!spriteRenderer.isVisible) {

            GameManager.Instance.KillPlayer(this);
        }
    }

    void FixedUpdate () {

        if (GameManager.Instance.Paused != GameManager.PauseState.NONE) {

            return;
        }

        string joystickH = string.Format("P{0}-H", _Controller);

        // move the player side to side

        float moveX 
            = Input.GetAxisRaw(joystickH);

        // Small stick input counts as none; with a dead zone of 0.2, an input of 0.15 becomes 0.
        if(Math.Abs(moveX) < controlDeadZone) {

            moveX = 0;
        }

        animator.SetFloat ("x_speed", moveX);

        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

        if (stateInfo.IsName("PlayerFront")) {

            polygonCollider2D[1].enabled = false;
            polygonCollider2D[2].enabled = false;

            polygonCollider2D[0].enabled = true;

        }else if (animator.GetCurrentAnimatorStateInfo(0).IsName("PlayerRight")) {

            polygonCollider2D[0].enabled = false;
            polygonCollider2D[2].enabled = false;

            polygonCollider2D[1].enabled = true;

        }else if (animator.GetCurrentAnimatorStateInfo(0).IsName("PlayerLeft")) {

            polygonCollider2D[0].enabled = false;
            polygonCollider2D[1].enabled = false;

            polygonCollider2D[2].enabled = true;
        }

        moveX *= xMoveSpeed;

        float boostY;

        // check for boost
        string boostButton = string.Format("P{0}-A", _Controller);

        if (Input.GetButton(boostButton))
        {
            if(moveX != 0) {

                // Boosting shrinks horizontal speed toward zero by the penalty; 10 with a penalty
                // of 3 becomes 7, and -10 becomes -7.
                moveX -= xBoostPenalty * Mathf.Sign(moveX);
            }

            boostY = -yBoostSpeed;

            animator.SetBool("boosting", true);

        }else {

            boostY = 0;

            animator.SetBool("boosting", false);
        }

        // move the player by setting X speed and scrolling with the world Y (negative boostY adds speed)
        Vector2 velocity = new Vector2(moveX, -GameManager.Instance.GetGameScrollSpeed() + boostY);

        // Vertical speed is the negative scroll speed plus boost, so scroll 5 and yBoostSpeed 3
        // give -8.
        rigidBody.velocity = velocity;
    }

    /// <summary>
    /// A higher score sorts first and equal scores compare as 0, so List.Sort gives a descending
    /// order.
    /// </summary>
    public int CompareTo(Player other)
    {
        if (Score == other.Score) return 0;
        return Score <= other.Score ? 1 : -1;
    }

    public override string ToString()
    {
        // Underscores in the object name become spaces, so "Player_1" with 120 shows "Player 1:
        // 120".
        return string.Format("{0}: {1}", name.Replace('_', ' '), Score);
    }
}
