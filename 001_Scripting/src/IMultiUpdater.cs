/*
 * Role for objects that are handed the IInputStack, so they can register themselves in several
 * updater roles.
 */
using UnityEngine;

public interface IMultiUpdater {
    void SetInputStack(IInputStack inputStack);
}
