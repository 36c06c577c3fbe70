/*
 * Holds a capture key setting, while Start and Update have empty bodies.
 */
using UnityEngine;

public class ScreenshotCapture : MonoBehaviour
{
    public string captureKey = "t";

    void Start()
    {
    }

    void Update()
    {
    }
}
