/*
 * Persistent singleton that tracks scene changes. It keeps a stack of visited scenes and a
 * LevelState saved for each scene. It also applies per-scene shadow distance, physics step and sun
 * shadow quality from static tables keyed by scene name. A LevelLoadTransitionEnd event records
 * the destination in loadNext and loads the LoadingLevel scene. When that scene arrives, a
 * coroutine frees memory and loads loadNext asynchronously. When a scene with saved state loads,
 * that state is sent back through CustomEvents.FireApplyLevelState. An empty level name means
 * going back to the previous scene on the stack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameState : MonoBehaviour
{
    public static GameState Instance;

    public static readonly string UnknownLevel = "unknown", LoadingLevel = "loading", TerrainLevel = "terrain_test", EarthLevel = "main_scene",
        GlobeLevel = "globe", PhotosphereLevel = "photosphere", EverestLevel = "everest";

    /// <summary>
    /// Scenes missing from these tables keep whatever settings are already active; each setter
    /// checks ContainsKey first.
    /// </summary>
    public static readonly Dictionary<string, float> shadowDistances = new Dictionary<string, float>() { { EarthLevel, 1600f }, { GlobeLevel, 1600f }, { TerrainLevel, 100f }, { EverestLevel, 100f } };
    public static readonly Dictionary<string, float> fixedTimeSteps = new Dictionary<string, float>() { { EarthLevel, 0.02f }, { GlobeLevel, 0.02f }, { TerrainLevel, 0.04f }, { EverestLevel, 0.04f } };
    public static readonly Dictionary<string, LightShadows> shadowQualities = new Dictionary<string, LightShadows>() { { EarthLevel, LightShadows.Hard }, { GlobeLevel, LightShadows.Hard }, { TerrainLevel, LightShadows.None }, { EverestLevel, LightShadows.None } };

    /// <summary>
    /// The top is the current scene; Awake seeds it with the scene active at startup.
    /// </summary>
    public Stack<string> levelStack = new Stack<string>();
    public Dictionary<string, LevelState> levelStates = new Dictionary<string, LevelState>();

    public Color fadeColor = Color.white;
    /// <summary>
    /// Supplied through the OverrideStoreLevelState event. It replaces the freshly built state at
    /// the next save and is then cleared.
    /// </summary>
    private LevelState overrideState;

    public string photosphereToLoad;
    public bool lastLoadWasBack;
    public bool loadRequestWasFromBinoculars;

    public string currentLevel;
    public string loadNext;

    private AsyncOperation asyncLoadOp;

    public bool displayedActionTutorial;
    public bool displayedDpadTutorial;

    void Awake()
    {
        // The first instance is kept across loads; any later copy destroys itself, so only one
        // GameState remains.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            levelStack.Push(SceneManager.GetActiveScene().name);
            SetShadowDistance();
            SetTimeFixedStep();
            Application.backgroundLoadingPriority = ThreadPriority.Low;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Requires a GameObject named "Sun" with a Light whenever the active scene is in
        // shadowQualities.
        SetShadowQuality();
    }

    private void SetShadowDistance()
    {
        if (shadowDistances.ContainsKey(SceneManager.GetActiveScene().name))
        {
            QualitySettings.shadowDistance = shadowDistances[SceneManager.GetActiveScene().name];
        }
    }

    private void SetTimeFixedStep()
    {
        if (fixedTimeSteps.ContainsKey(SceneManager.GetActiveScene().name))
        {
            Time.fixedDeltaTime = fixedTimeSteps[SceneManager.GetActiveScene().name];
        }
    }

    private void SetShadowQuality()
    {
        if (shadowQualities.ContainsKey(SceneManager.GetActiveScene().name))
        {
            GameObject.Find("Sun").GetComponent<Light>().shadows = shadowQualities[SceneManager.GetActiveScene().name];
        }
    }

    void OnLevelWasLoaded(int i)
    {
        // Only the retained singleton reacts to loads.
        if (Instance == this)
        {
            // Returning to a scene replays the state saved when it was left.
            if (levelStates.ContainsKey(SceneManager.GetActiveScene().name))
            {
                LevelState levelState = levelStates[SceneManager.GetActiveScene().name];
                CustomEvents.FireApplyLevelState(levelState);
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("OnLevelWasLoaded() : " + SceneManager.GetActiveScene().name);
            }
            SetShadowDistance();
            SetTimeFixedStep();
            SetShadowQuality();

            // Arriving in the loading scene is what starts the real load of loadNext.
            if (SceneManager.GetActiveScene().name == LoadingLevel)
            {
                StartCoroutine(LoadProgressCoroutine());
            }
        }
    }

    IEnumerator LoadProgressCoroutine()
    {
        Debug.Log("Calling UnloadUnusedAssets() then yeilding");
        Resources.UnloadUnusedAssets();
        // Each cleanup step gets its own frame before the next begins.
        yield return null;

        Debug.Log("Forcing System.GC.Collect() then yeilding");
        System.GC.Collect();
        yield return null;

        Debug.Log("Calling  LoadLevelAsync() from coroutine");
        // loadNext was set by the transition handler just before the loading scene was loaded.
        asyncLoadOp = SceneManager.LoadSceneAsync(loadNext);

        while (!asyncLoadOp.isDone)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Async Level loading: " + loadNext + " progress:" + asyncLoadOp.progress);
            }
            yield return null;
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log("Async Level Load Complete: " + loadNext);
        }
        asyncLoadOp = null;
    }

    void OnEnable()
    {
        CustomEvents.LevelLoadTransitionEnd += new CustomEvents.LevelDelegate(CustomEvents_LevelLoadTransitionEnd);
        CustomEvents.OverrideStoreLevelState += new CustomEvents.LevelStateDelegate(CustomEvents_OverrideStoreLevelState);
    }

    void OnDisable()
    {
        CustomEvents.LevelLoadTransitionEnd -= new CustomEvents.LevelDelegate(CustomEvents_LevelLoadTransitionEnd);
        CustomEvents.OverrideStoreLevelState -= new CustomEvents.LevelStateDelegate(CustomEvents_OverrideStoreLevelState);
    }

    void CustomEvents_OverrideStoreLevelState(LevelState levelState)
    {
        this.overrideState = levelState;
    }

    void CustomEvents_LevelLoadTransitionEnd(string level, bool saveState)
    {
        // Back navigation pops the current scene and targets the one below it. It needs at least
        // two entries, or Peek throws InvalidOperationException.
        if (string.IsNullOrEmpty(level))
        {
            lastLoadWasBack = true;
            levelStack.Pop();
            level = levelStack.Peek();
        } else if (SceneManager.GetActiveScene().name != LoadingLevel)
        {
            lastLoadWasBack = false;
            if (saveState)
            {
                levelStack.Push(level);
            }
            // Listeners fill this empty state via FireStoreLevelState before it is saved.
            LevelState state = new LevelState();
            if (loadRequestWasFromBinoculars)
            {
                state.onBinoculars = true;
                loadRequestWasFromBinoculars = false;
            }
            CustomEvents.FireStoreLevelState(state);
            if (saveState)
            {
                if (overrideState != null)
                {
                    // Saved under the scene being left, so OnLevelWasLoaded finds it on return.
                    levelStates[SceneManager.GetActiveScene().name] = overrideState;
                    overrideState = null;
                } else
                {
                    levelStates[SceneManager.GetActiveScene().name] = state;
                }
            }
        }
        // Both branches end by routing through the loading scene.
        loadNext = level;
        SceneManager.LoadScene(LoadingLevel);
    }
}
