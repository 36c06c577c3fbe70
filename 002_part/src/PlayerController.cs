using UnityEngine;

// PlayerController manages the player object (i.e. the capsule collider), given input and some environmental query inputs, which can be used
// to define different movement modes.
public class PlayerController : MonoBehaviour {
        
    /// <summary>
    /// Swaps which physics controller drives the player capsule and controls debug visibility.
    /// </summary>
    public Animator playerAnimator = null;
    public CapsuleCollider playerCapsule = null;
    public Renderer playerRenderer = null;
    public bool debugDrawCapsule = false;
    public bool debugDrawMesh = true;
    public CharacterDefaultMoveController characterDefaultMoveController = null;
    
    CharacterPhysicsController characterPhysicsController = null;

    // Use this for initialization
    void Start() {     
        // defaults

        SetCharacterPhysicsController(characterDefaultMoveController);
    }
    
    void Update() {

        // Renderer visibility follows the debug flags every frame.
        playerCapsule.GetComponent<Renderer>().enabled = debugDrawCapsule;
        playerRenderer.enabled = debugDrawMesh;
    }

    /// <summary>
    /// Only one physics controller is enabled at a time; passing the active one again does nothing.
    /// </summary>
    public void SetCharacterPhysicsController(CharacterPhysicsController newCharacterPhysicsController) {
        // already active
        if (characterPhysicsController == newCharacterPhysicsController) {
            return;
        }
        // else, disable current
        if (characterPhysicsController != null) {
            characterPhysicsController.enabled = false;
            characterPhysicsController.StopHandling();
        }
        // and enable new
        characterPhysicsController = newCharacterPhysicsController;
        // A null argument throws here after the old controller has already been stopped.
        characterPhysicsController.enabled = true;
    }

    public void SetCharacterPhysicsDefault() {
        SetCharacterPhysicsController(characterDefaultMoveController);
    }
}
