// Stand-in for UnityEngine.Canvas and CanvasGroup: the values a UI root and a UI group hold. Nothing is rendered;
// Selectable.IsInteractable honours CanvasGroup.interactable.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode renderModeValue = RenderMode.ScreenSpaceOverlay;
        Camera camera;
        float planeDistanceValue = 100f;
        int sortingOrderValue;
        string sortingLayerNameValue = "Default";
        bool overrideSortingValue;
        bool pixelPerfectValue;
        float scaleFactorValue = 1f;
        float referencePixelsPerUnitValue = 100f;
        int targetDisplayValue;

        public RenderMode renderMode { get { return renderModeValue; } set { renderModeValue = value; } }
        public Camera worldCamera { get { return camera; } set { camera = value; } }
        public float planeDistance { get { return planeDistanceValue; } set { planeDistanceValue = value; } }
        public int sortingOrder { get { return sortingOrderValue; } set { sortingOrderValue = value; } }
        public string sortingLayerName { get { return sortingLayerNameValue; } set { sortingLayerNameValue = value; } }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get { return overrideSortingValue; } set { overrideSortingValue = value; } }
        public bool pixelPerfect { get { return pixelPerfectValue; } set { pixelPerfectValue = value; } }
        public float scaleFactor { get { return scaleFactorValue; } set { scaleFactorValue = value; } }
        public float referencePixelsPerUnit { get { return referencePixelsPerUnitValue; } set { referencePixelsPerUnitValue = value; } }
        public int targetDisplay { get { return targetDisplayValue; } set { targetDisplayValue = value; } }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public Rect pixelRect
        {
            // Always the whole screen, even for a canvas drawn by a camera, where Unity uses that
            // camera's pixel rect.
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        /// <summary>
        /// Empty here since no layout or meshes exist, where Unity rebuilds every canvas that needs
        /// it.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;
        bool interactableValue = true;
        bool blocksRaycastsValue = true;
        bool ignoreParentGroupsValue;

        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get { return interactableValue; } set { interactableValue = value; } }
        public bool blocksRaycasts { get { return blocksRaycastsValue; } set { blocksRaycastsValue = value; } }
        public bool ignoreParentGroups { get { return ignoreParentGroupsValue; } set { ignoreParentGroupsValue = value; } }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycastsValue;
        }
    }
}
