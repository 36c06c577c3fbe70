/*
 * Applies the shadow casting and receiving flags to this object's Renderer at start and again
 * every frame, so changes to the fields take effect while running.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CastsShadows : MonoBehaviour
{
    public bool receiveShadows;
    public bool castShadows = true;

    void Start()
    {
        GetComponent<Renderer>().shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
        GetComponent<Renderer>().receiveShadows = receiveShadows;
    }

    void Update()
    {
        GetComponent<Renderer>().shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
        GetComponent<Renderer>().receiveShadows = receiveShadows;
    }
}
