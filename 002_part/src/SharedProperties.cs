/*
 * Holds scene-wide references and the globe radius EarthSize that other components read. Start
 * keeps the screen awake and, if LoadFromSettings is set, loads EarthSize from PlayerPrefs,
 * keeping the inspector value when none is saved; SetEarthSize saves it.
 */
using UnityEngine;

public class SharedProperties : MonoBehaviour
{
    public bool LoadFromSettings;
    public ScreenFader screenFader;
    public GameObject playerCharacter;

    public float EarthSize = 50f;
    public Transform targetTransform;
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if(LoadFromSettings)
        {
            EarthSize = PlayerPrefs.GetFloat("EarthSize", EarthSize);
        }
    }

    public void SetEarthSize(float earthSize)
    {
        EarthSize = earthSize;
        PlayerPrefs.SetFloat("EarthSize", EarthSize);
    }
}
