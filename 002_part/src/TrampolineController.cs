using UnityEngine;

/// <summary>
/// Holds a move handler reference; collisions with the player tag currently trigger nothing.
/// </summary>
public class TrampolineController : MonoBehaviour {
    public Animator animator;
    public CharacterTrampolineMoveHandler moveHandler;

    // Use this for initialization
    void Start() {
        // Defaults to the Animator on the same object.
        if (animator == null) {
            animator = GetComponent<Animator>();
        }
    }

    // Update is called once per frame
    void Update() {

    }

    void OnCollisionEnter(Collision collision) {
        if (collision.collider.gameObject.CompareTag("Player")) {
        }
    }
}
