/*
 * Role for objects that react to a trigger; the context supplies the MonoBehaviour and the player
 * object.
 */
using UnityEngine;

public interface ITriggerReceiver
{
    void ReceiveTrigger(ITriggerContext context);
}


public interface ITriggerContext {
    MonoBehaviour Behaviour { get; }
    GameObject Player { get; }
}
