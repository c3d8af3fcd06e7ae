using UnityEngine;
using UnityEngine.UI;

public class Tree : MonoBehaviour {

    SpriteRenderer spriteRenderer;
    Animator animator;


	// Use this for initialization
    void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        animator = GetComponent<Animator>();
    }

	void Start ()
    {

        // set the sprite to a random sprite of a tree
        spriteRenderer.sprite = GameManager.Instance.GetSprite(string.Format("tree{0}", Random.Range(0, 18)));
    }
    public void SetOrderLayer(int order)
    {
        spriteRenderer.sortingOrder = order;
    }

    public void OnCollisionEnter2D() {

        animator.SetTrigger("Hit");
    }
	
	// Update is called once per frame
	void Update () {

        GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");

        // if the tree has gone offscreen and can't be seen by the player, destroy it
        if (!spriteRenderer.isVisible) {

            // Only trees above the camera, already passed, are destroyed; ones not yet in view
            // below are kept.
            if (transform.position.y > mainCamera.transform.position.y) {

                DestroyObject(gameObject);
            }
        }
	}
}
