/*
 * Forwards each lock-on event raised through CustomEvents to whichever of the two assigned
 * handlers is set, and listens only while enabled.
 */
using UnityEngine;

public class CharacterLockonListener : MonoBehaviour {
    public CharacterLockOnNavHandler navHandler;
    public CharacterLockonMoveHandler moveHandler;

    private bool isJumping;

    private void OnEnable() {
        CustomEvents.LockOn += CustomEvents_LockOn;
    }

    private void OnDisable() {
        CustomEvents.LockOn -= CustomEvents_LockOn;
    }

    /// <summary>
    /// The move handler runs first, and either handler may be left unassigned.
    /// </summary>
    private void CustomEvents_LockOn(GameObject source, LockTarget lockTarget) {
        if (moveHandler != null) {
            moveHandler.HandleLockOn(source, lockTarget);
        }
        if (navHandler != null) {
            navHandler.HandleLockOn(source, lockTarget);
        }
    }
}
