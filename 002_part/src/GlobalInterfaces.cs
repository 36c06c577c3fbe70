/*
 * Service locator. The static Instance caches a GlobalInterfaces found lazily in the scene and is
 * reset when a level transition ends, so the next access finds the new scene's object. Character,
 * target, rigid-body and input accessors forward to PhysicalCharacterCameraRigController.Instance,
 * and DayNightControl searches for a DayNightManager on every access.
 */
using UnityEngine;

public class GlobalInterfaces : MonoBehaviour, IGlobal
{
    public static volatile IGlobal instance = null;

    void OnEnable()
    {
        CustomEvents.LevelLoadTransitionEnd += CustomEvents_LevelLoadTransitionEnd;
    }

    void OnDisable()
    {
        CustomEvents.LevelLoadTransitionEnd -= CustomEvents_LevelLoadTransitionEnd;
    }

    void CustomEvents_LevelLoadTransitionEnd(string level, bool pushOnStack)
    {
        // Drops the cached reference so the next Instance call searches the newly loaded scene.
        instance = null;
    }

    public static IGlobal Instance { 
        get { 
            if (instance == null) {
                // Returns null when no GlobalInterfaces is present in the scene.
                instance = FindObjectOfType<GlobalInterfaces>();
            }
            return instance;
        }
    }

    void Awake()
    {
        // The first Awake claims the slot; later instances leave it untouched.
        if (instance == null) {
            instance = this;
        }
    }  

    public ICharacterUpdateContext CharacterUpdateContext { get { return PhysicalCharacterCameraRigController.Instance; } }
    public ITargetTransformContext TargetTransformContext { get { return PhysicalCharacterCameraRigController.Instance; } }
    public IInputStack InputStack { get { return PhysicalCharacterCameraRigController.Instance.stackInputHandler; } }
    public IRigidBodyCharacterUpdateContext RigidBodyCharacterUpdateContext { get { return PhysicalCharacterCameraRigController.Instance; } }
    public IDayNighControl DayNightControl { 
        get { return FindObjectOfType<DayNightManager>(); }
    }

}
