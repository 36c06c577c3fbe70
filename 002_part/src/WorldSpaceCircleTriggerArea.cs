/*
 * Turns the character's horizontal distance from the world origin into a level exit. Update maps
 * that XZ distance onto a 0–1 percent across the ring between beginRadius and endRadius. Inside
 * the ring it requests a screen fade by that percent, optionally takes the action button through
 * the input stack, and calls Trigger once percent passes percentTrigger or the button is pressed.
 * Crossing endRadius forces the load with no fade. When a level state is applied, a target beyond
 * beginRadius is pulled back onto that circle, set on the ground and turned toward the origin.
 */
using UnityEngine;

public class WorldSpaceCircleTriggerArea : MonoBehaviour, IActionButtonHandler {
    public float beginRadius = 450f;
    public float endRadius = 500f;

    public bool forceTriggerAtEnd = true;
    public bool useFogColor = true;

    public float percentTrigger = .75f;
    public bool pushStateOnTrigger = true;

    public bool takeOverActionButton = true;

    public ActionButtonIcon iconToShow;

    // debug
    public float distance = 0;
    public bool inTriggerArea = false;
    /// <summary>
    /// Set only by Trigger and never cleared in this class, so this class sends the level load
    /// request at most once per instance.
    /// </summary>
    public bool triggered = false;
    public float percent = 0;
    float previousPercent = 0f;
    public bool handlingActionButton = false;

    ICharacterUpdateContext context;
    IInputStack inputStack;

    // Use this for initialization
    void Start () {
        context = GlobalInterfaces.Instance.CharacterUpdateContext;
        inputStack = GlobalInterfaces.Instance.InputStack;
    }
	
	void OnEnable () {
        CustomEvents.ApplyLevelState += CustomEvents_ApplyLevelState;
	}

	void OnDisable () {
        CustomEvents.ApplyLevelState -= CustomEvents_ApplyLevelState;       
	}

    void CustomEvents_ApplyLevelState(LevelState level) {
        // OnEnable subscribes before Start runs, so this event can arrive while these are still
        // unassigned; fetching them here covers that.
        context = GlobalInterfaces.Instance.CharacterUpdateContext;
        inputStack = GlobalInterfaces.Instance.InputStack;

        Vector3 targetPosition = level.targetPosition;
        Quaternion targetOrientation = level.targetOrientation;

        // Horizontal distance only, height ignored: a target at (300, 80, 400) is 500 from the
        // vertical axis.
        float levelDistance = Mathf.Sqrt(targetPosition.x * targetPosition.x + targetPosition.z * targetPosition.z);

        // block areas outside the circle
        if(levelDistance > beginRadius) {
            // Flattening before normalizing keeps the direction horizontal: (600, 0, 800) becomes
            // (270, 0, 360) with beginRadius 450.
            targetPosition.y = 0;
            targetPosition = targetPosition.normalized * beginRadius;

            RaycastHit? hitInfo = Utils.RaycastWorld(targetPosition, Vector3.down, 9000, 1e6f);

            if(hitInfo.HasValue) {
                targetPosition = hitInfo.Value.point;
            } else {
                // fallback if the raycast didn't succeed
                targetPosition.y = level.targetPosition.y;
            }

            targetOrientation = Utils.LookRotationUpPriority(-targetPosition.normalized, Vector3.up);
        }

        context.TargetTransform.position = targetPosition;
        context.CharacterSurfaceTransform.position = targetPosition;

        context.TargetTransform.rotation = targetOrientation;
        context.CharacterSurfaceTransform.rotation = targetOrientation;

        level.targetPosition = targetPosition;
        level.targetOrientation = targetOrientation;
    }

	void Update () {
        distance = Mathf.Sqrt(context.TargetTransform.position.x * context.TargetTransform.position.x + context.TargetTransform.position.z * context.TargetTransform.position.z);
        float range = endRadius - beginRadius;

        // With the defaults, distance 487.5 gives 37.5 / 50 = 0.75, which does not yet exceed
        // percentTrigger 0.75. Anything closer than 450 clamps to 0 and anything beyond 500 clamps
        // to 1.
        percent = Mathf.Clamp01((distance - beginRadius) / range);

        Color fogColor = useFogColor ? RenderSettings.fogColor : Color.white;

        if (distance > endRadius) {
            // outside
            
            if(inTriggerArea) {
                handlingActionButton = false;
                inputStack.StopHandling(this);
                inTriggerArea = false;
            }

            if (forceTriggerAtEnd && !triggered) {
                Trigger(true, 1);
            }
        }
        else if (distance > beginRadius) {
            // inside
            if(!inTriggerArea) {
                if (takeOverActionButton) {
                    handlingActionButton = true;
                    inputStack.StartHandling(this);
                }
                inTriggerArea = true;
            }

            if(!triggered) {
                // The fade request goes out only when percent changed since last frame, so
                // standing still sends nothing.
                if (percent != previousPercent) {
                    CustomEvents.FireScreenFadePercentRequest(percent, fogColor);
                }

                if (percent > percentTrigger) {
                    Trigger(false, percent);
                }
            }
        }
        else if(distance < beginRadius && inTriggerArea) {
            inputStack.StopHandling(this);
            handlingActionButton = false;
            inTriggerArea = false;

            CustomEvents.FireScreenFadePercentRequest(0, fogColor);
        }

        // Stored after all branches so next frame's change check compares against this frame.
        previousPercent = percent;
	}

    void Trigger(bool skipFade, float startPercent) {
        triggered = true;
        CustomEvents.FireLevelLoadRequest(GameState.GlobeLevel, true, skipFade, startPercent);
    }

    #region Action button handling

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        if (buttonInput.WasPressedThisFrame && !triggered) {
            // A press starts the load from the current percent with the fade kept, unless a load
            // was already requested.
            Trigger(false, percent);
        }

        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.TakeOff;
    } 

    #endregion
}
