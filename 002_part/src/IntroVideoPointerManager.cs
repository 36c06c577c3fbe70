/*
 * Turns a tap on the intro video into a skip: the press is consumed and the release calls the
 * assigned manager's SkipIntroMovie, doing nothing but a debug log when no manager is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IntroVideoPointerManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    public IntroVideoManager manager;

    public void OnPointerDown(PointerEventData eventData) {
        // Needed here so handler on movie only happens on release.
        eventData.Use();
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (Debug.isDebugBuild) {
            Debug.Log("IntroVideoManager.OnPointerUp");
        }

        if (manager == null) {
            if (Debug.isDebugBuild) {
                Debug.Log("Intro movie manager hasn't been assigned!");
            }

            return;
        }

        manager.SkipIntroMovie();
        eventData.Use();
    }
}
