// Stand-in for UnityEngine.Light, Projector and WindZone: they hold the values set on them; nothing is lit, projected
// or blown.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float bounceIntensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public float shadowBias = 0.05f;
        public float shadowNormalBias = 0.4f;
        public int cullingMask = -1;
        public LightRenderMode renderMode = LightRenderMode.Auto;
        public Texture cookie;
        public float cookieSize = 10f;
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
        public float fieldOfView = 60f;
        public float aspectRatio = 1f;
        public bool orthographic;
        public float orthographicSize = 10f;
        public int ignoreLayers;
    }

    public class WindZone : Component
    {
        public WindZoneMode mode = WindZoneMode.Directional;
        public float radius = 20f;
        public float windMain = 1f;
        public float windTurbulence = 1f;
        public float windPulseMagnitude = 0.5f;
        public float windPulseFrequency = 0.01f;
    }

    public enum WindZoneMode
    {
        Directional = 0,
        Spherical = 1
    }
}
