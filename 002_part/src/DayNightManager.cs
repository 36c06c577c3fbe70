/*
 * Runs a looping day cycle. A normalized time of day advances each frame and is mapped to a
 * darkness value. Its inverse, dayNightFactor, sets sun intensity and color, fog and ambient
 * colors, two shader floats on each listed material, and the camera background. Start first pushes
 * the materialMaps textures into the materials and can sample the three gradients for fog and
 * ambient colors. AdvanceToTime temporarily changes the speed so the cycle reaches a chosen time
 * after given seconds, returning a flag the caller can set to stop early.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Flag shared between AdvanceToTime's caller and its coroutine, which polls it once per frame.
/// </summary>
public class Cancelable : ICancelable
{
    private bool canceled;
    public bool Canceled
    {
        get
        {
            return canceled;
        }
        set
        {
            canceled = value;
        }
    }
}

public class DayNightManager : MonoBehaviour , IDayNighControl 
{
    public Material[] materials;
    public MaterialMap[] materialMaps;
    public Light sun;
    [Range(0.0f,1.0f)]
    public float day=0;
    /// <summary>
    /// 1 at full day and 0 at full night; TimeStepUpdate recomputes it every frame, so a value set
    /// from outside lasts only until the next Update.
    /// </summary>
    [Range(0.0f,1.0f)]
    public float dayNightFactor;
    public float daysPerSecond;
    public float groundLookup;

    public float DaysPerSecond
    {
        get
        {
            return daysPerSecond;
        }
        set
        {
            daysPerSecond=value;
        }
    }
    public float DayNightFactor
    {
        get
        {
            return dayNightFactor;
        }
        set
        {
            dayNightFactor=value;
        }
    }
    public float Daytime
    {
        get
        {
            return day;
        }
        set
        {
            day=value;
        }
    }
    public Light Sun
    {
        get
        {
            return sun;
        }
    }

    private Texture2D dayGradient;
    private Texture2D sunsetGradient;
    private Texture2D nightGradient;

    public bool useGradientForAmbientValues;
    
    public Color dayFog;
    public Color sunsetFog;
    public Color nightFog;
    
    public Color daySunColor;
    public Color sunsetSunColor;
    public Color nightSunColor;

    public Color dayAmbientSky;
    public Color sunsetAmbientSky;
    public Color nightAmbientSky;
        
    public Color dayAmbientEquator;
    public Color sunsetAmbientEquator;
    public Color nightAmbientEquator;
    
    public Color dayAmbientGround;
    public Color sunsetAmbientGround;
    public Color nightAmbientGround;

    public float lightIntensityPower=2;
    [Range(0,1)]
    public float minLightIntensity=0.1f;
    
    public bool useDarknessCurve;
    public AnimationCurve darknessCurve;
    
    public float skyLookup=1;
    public float equatorLookup=0.1f;
    
    public bool useGradientBottomForFog=true;

    void Start () 
    {
        SetTextures ();
        TimeStepUpdate ();        
    }

    /// <summary>
    /// For each non-null material, every map whose name the material exposes is assigned; the three
    /// gradients are picked out by name in the same loop.
    /// </summary>
    void SetTextures()    
    {
        for (int i=0; i<materials.Length; i++) {
            Material m=materials[i];

            for (int j=0; j<materialMaps.Length; j++) {
                MaterialMap p=materialMaps[j];
                if(m!=null && m.HasProperty(p.name)){
                    m.SetTexture(p.name,p.texture);
                }

                if(p.name=="_DayGradient")
                {
                    dayGradient=p.texture;
                }
                if(p.name=="_SunsetGradient")
                {
                    sunsetGradient=p.texture;
                }
                if(p.name=="_NightGradient")
                {
                    nightGradient=p.texture;
                }
            }
        }

        if(dayGradient==null)
        {
            Debug.LogError("Missing _DayGradient texture");
        }
        if(sunsetGradient==null)
        {
            Debug.LogError("Missing _SunsetGradient texture");
        }
        if(nightGradient==null)
        {
            Debug.LogError("Missing _NightGradient texture");
        }

        //set some of the ambient colors from the gradient
        if (useGradientBottomForFog) {
            // Row 0 of each gradient, its bottom, becomes the fog color.
            dayFog=dayGradient.GetPixel (0,0);
            sunsetFog=sunsetGradient.GetPixel (0,0);
            nightFog=nightGradient.GetPixel (0,0);
        }

        if (useGradientForAmbientValues) {
            dayAmbientSky=dayGradient.GetPixel (0,(int)(dayGradient.height*skyLookup));
            sunsetAmbientSky=sunsetGradient.GetPixel (0,(int)(sunsetGradient.height*skyLookup));
            nightAmbientSky=nightGradient.GetPixel (0,(int)(nightGradient.height*skyLookup));
            
            // Rows are chosen as a fraction of the texture height: equatorLookup 0.1 on a
            // 256-pixel gradient reads row 25.
            dayAmbientEquator=dayGradient.GetPixel (0,(int)(dayGradient.height*equatorLookup));
            sunsetAmbientEquator=sunsetGradient.GetPixel (0,(int)(sunsetGradient.height*equatorLookup));
            nightAmbientEquator=nightGradient.GetPixel (0,(int)(nightGradient.height*equatorLookup));            
        }
    }

    /// <summary>
    /// With the default power 2, a factor of 0.5 gives 0.25.
    /// </summary>
    float DarknessToLightIntensity(float dayNightFactor)
    {
        return Mathf.Pow (dayNightFactor,lightIntensityPower);
    }

    /// <summary>
    /// Without a curve, day is reshaped by a centered cube that flattens the curve around midday,
    /// then a cosine passed through a sine gives a smooth 0..1 darkness. Day 0 and 1 give darkness
    /// 1 (night); day 0.5 gives 0 (full day).
    /// </summary>
    float DayTimeToDarkness (float day)
    {
        if (useDarknessCurve) {
            return darknessCurve.Evaluate(day);
        }

        day=Mathf.Pow(day*2-1,3)*0.5f+0.5f;
        float t1=(Mathf.Sin(Mathf.Cos(day*Mathf.PI*2)*Mathf.PI/2)+1)*0.5f;
        return t1;
    }

    /// <summary>
    /// Blends through three colors: below 0.5 from c1 to c2 with the factor doubled, otherwise from
    /// c2 to c3 with (factor-0.5) doubled, so 0.75 lands halfway between c2 and c3. The branch is
    /// picked by the dayNightFactor field, which each caller here also passes as factor.
    /// </summary>
    Color TriLerp(float factor,Color c1,Color c2,Color c3)
    {
        if (dayNightFactor < 0.5) {
            return Color.Lerp (c1, c2, factor*2);
        } else {
            return Color.Lerp (c2, c3, (factor-0.5f)*2);
        }
    }

    void TimeStepUpdate () 
    {
        //timestep and convert to interpolator 
        day += Time.deltaTime *daysPerSecond;
        // Keeps day in 0..1: 0.98 plus a step of 0.05 becomes 0.03.
        day = day % 1.0f;
        float darkness = DayTimeToDarkness (day);
        dayNightFactor = 1 - darkness;


        // Remaps intensity into minLightIntensity..1; with defaults, a factor of 0.5 gives
        // 0.25*0.9+0.1 = 0.325.
        sun.intensity =DarknessToLightIntensity (dayNightFactor)*(1-minLightIntensity)+minLightIntensity;

        for (int i=0; i<materials.Length; i++) {
            Material m=materials[i];
            if(m==null)continue;

            if(m.HasProperty("_DayNightFactor"))
            {
                m.SetFloat("_DayNightFactor",dayNightFactor);
            }

            if(m.HasProperty("_LightIntensity"))
            {
                m.SetFloat("_LightIntensity",sun.intensity);
            }
        }

        // Arguments go night, sunset, day, so factor 0 is night and 1 is full day.
        sun.color = TriLerp (dayNightFactor, nightSunColor, sunsetSunColor, daySunColor);
        RenderSettings.fogColor =TriLerp(dayNightFactor,nightFog,sunsetFog,dayFog);
        
        RenderSettings.ambientSkyColor =TriLerp(dayNightFactor,nightAmbientSky,sunsetAmbientSky,dayAmbientSky);
        RenderSettings.ambientEquatorColor=TriLerp(dayNightFactor,nightAmbientEquator,sunsetAmbientEquator,dayAmbientEquator);
        RenderSettings.ambientGroundColor=TriLerp(dayNightFactor,nightAmbientGround,sunsetAmbientGround,dayAmbientGround);
        // Reads back the ambient sky color just set, so the background follows it.
        Camera.main.backgroundColor=RenderSettings.ambientSkyColor;
    }

    void Update ()
    {
        TimeStepUpdate();
    }

    /// <summary>
    /// Sets a speed covering the forward distance to timeOfDay in secondsToTransition, wrapping
    /// past 1 when the target is not ahead. From 0.8 to 0.2 the distance is 0.4, so over 4 seconds
    /// the speed is 0.1 days per second. A target equal to the current time counts as a full day.
    /// When time runs out, day snaps to the target unless canceled; the after speed is applied
    /// either way.
    /// </summary>
    IEnumerator AdvanceToTimeCoroutine(ICancelable c,float timeOfDay,float secondsToTransition,float daysPerSecondAfter)
    {
        float startTime=Time.time;
        float timeLeft;
        float todDiff=timeOfDay>day?timeOfDay-day:(1f-day)+timeOfDay;
        
        daysPerSecond=todDiff/secondsToTransition;
        while(true)
        {
            timeLeft=secondsToTransition-(Time.time-startTime);
            if(timeLeft<0)break;
            if(c.Canceled)break;
            yield return null;
        }
        if(!c.Canceled)day=timeOfDay;
        daysPerSecond=daysPerSecondAfter;
    }

    /// <summary>
    /// Starts the transition on this component and returns the flag at once; setting Canceled stops
    /// the transition at the coroutine's next frame check.
    /// </summary>
    public ICancelable AdvanceToTime(float timeOfDay,float secondsToTransition,float daysPerSecondAfter)
    {
        Cancelable c=new Cancelable();
        StartCoroutine(AdvanceToTimeCoroutine(c,timeOfDay,secondsToTransition,daysPerSecondAfter));
        return c;
    }
}
