/*
 * Handles the gate's far side. A trigger opens the linked GateHandler and briefly puts this object
 * on the input stack for delayTime seconds. While it is registered, its action-button handler
 * returns false and reports the BINOCS icon.
 */
using UnityEngine;
using System.Collections;

public class GateBacksideTriggerHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler
{
    public GateHandler gateHandler;
    public IInputStack inputStack;
    /// <summary>
    /// Seconds the input stack stays taken; default 0.1.
    /// </summary>
    public float delayTime = 0.1f;

    void Start()
    {
        if (gateHandler == null)
        {
            // Falls back to the first GateHandler found in the scene.
            gateHandler = FindObjectOfType<GateHandler>();
        }
        inputStack = GlobalInterfaces.Instance.InputStack;
    }

    IEnumerator TakeOverActionButtonForTime(float seconds)
    {
        inputStack.StartHandling(this);
        yield return new WaitForSeconds(seconds);
        inputStack.StopHandling(this);

    }

    public void ReceiveTrigger(ITriggerContext context)
    {
        gateHandler.Open();
        // Each trigger starts its own coroutine, so rapid triggers overlap their StartHandling and
        // StopHandling pairs.
        StartCoroutine(TakeOverActionButtonForTime(delayTime));
    }

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
    {
        return ActionButtonIcon.BINOCS;
    }
}
