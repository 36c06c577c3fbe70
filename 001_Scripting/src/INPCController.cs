/*
 * Role for an NPC controller that is driven by repeated Update calls with a context.
 */
using UnityEngine;
 
public interface INPCController {
    void Update(IINPCControllerUpdateContext context);
}
