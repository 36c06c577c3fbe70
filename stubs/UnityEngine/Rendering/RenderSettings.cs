// Stand-in for UnityEngine.RenderSettings and QualitySettings, and the UnityEngine.Rendering enums: they hold the values
// set on them, starting from Unity's defaults for a new scene, and go back to those when the host resets the player.
namespace UnityEngine
{
    public static class RenderSettings
    {
        static RenderSettings()
        {
            Reset();
            Engine.ResetHooks += Reset;
        }

        public static bool fog;
        public static Color fogColor;
        public static float fogDensity;
        public static FogMode fogMode;
        public static float fogStartDistance;
        public static float fogEndDistance;
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientSkyColor;
        public static Color ambientEquatorColor;
        public static Color ambientGroundColor;
        public static float ambientIntensity;
        public static Material skybox;
        public static Light sun;
        public static float reflectionIntensity;
        public static float haloStrength;
        public static float flareStrength;

        // Another name for ambientSkyColor.
        public static Color ambientLight
        {
            get { return ambientSkyColor; }
            set { ambientSkyColor = value; }
        }

        static void Reset()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            fogMode = FogMode.ExponentialSquared;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            ambientMode = Rendering.AmbientMode.Skybox;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            ambientIntensity = 1f;
            skybox = null;
            sun = null;
            reflectionIntensity = 1f;
            haloStrength = 0.5f;
            flareStrength = 1f;
        }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level;

        static QualitySettings()
        {
            Reset();
            Engine.ResetHooks += Reset;
        }

        public static float shadowDistance;
        public static ShadowQuality shadows;
        public static int shadowCascades;
        public static int pixelLightCount;
        public static int antiAliasing;
        public static int vSyncCount;

        public static string[] names { get { return (string[])levelNames.Clone(); } }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        /// <summary>
        /// Only the index changes here, and applyExpensiveChanges is ignored. In Unity a new level
        /// also brings its own shadow, anti-aliasing, pixel-light and vSync settings into effect.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
        }

        static void Reset()
        {
            level = levelNames.Length - 1;
            shadowDistance = 150f;
            shadows = ShadowQuality.All;
            shadowCascades = 4;
            pixelLightCount = 4;
            antiAliasing = 2;
            vSyncCount = 1;
        }
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }
}
