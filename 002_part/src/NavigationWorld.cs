/*
 * On Start, clears the navigation scene and registers as an obstacle every MonoBehaviour that
 * implements INavigationBounds.
 */
using UnityEngine;

public class NavigationWorld : MonoBehaviour
{
    INavigationScene navigationScene = new Simple2dNavigationScene();
    public INavigationScene NavigationScene
    { get { return navigationScene; } }

    public bool draw;
    public bool projectOnWorld;

    void BuildScene()
    {
        navigationScene.Reset();
        // FindObjectsOfTypeAll also returns inactive objects, not only active scene ones.
        MonoBehaviour[] all = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
        for (int i = 0; i < all.Length; i++)
        {
            var bounds = all[i] as INavigationBounds;
            if (bounds != null)
            {
                navigationScene.AddObstacle(bounds);
            }
        }
    }
    void Start()
    {
        BuildScene();
    }
}
