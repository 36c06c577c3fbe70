/*
 * Scrolls and zooms a minimap. Each frame the player's displacement from its starting position is
 * multiplied by the current zoom, divided by scale, and used to offset objectsRoot from its
 * starting local position. When adjustZoomWithSpeed is on, the zoom eases between zoomStoppedValue
 * and zoomMaxSpeedValue according to joystick input. ShowMinimap toggles the overlay image and
 * every child object together.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class MinimapController : MonoBehaviour {
    public abstract bool ShowMinimap { get; set; }
}

public class TerrainMinimapController : MinimapController {
    public float scale = 500.0f;
    public float radius = 500;
    public RawImage overlayImage;
    public GameObject objectsRoot;

    private Vector3 startObjectsPosition;
    private TerrainMinimapFollowObject[] objects;

    public Transform player;
    private Vector3 startPlayerPosition;

    public DPadJoystick dPadJoystick;

    public bool adjustZoomWithSpeed = true;

    public float zoomStoppedValue = 2;
    public float zoomMaxSpeedValue = 1;
    public SmoothApproachedValueWithDampen zoomCurrentValue;

    private float zoomedRadius;

    void Start() {
        this.startPlayerPosition = this.player.position;
        this.startObjectsPosition = this.objectsRoot.transform.localPosition;
        this.objects = FindObjectsOfType<TerrainMinimapFollowObject>();

        // Starting at zoomStoppedValue matches the zoom used while the player stands still; with
        // the defaults the radius becomes 500 / 2 = 250.
        this.zoomCurrentValue.currentValue = this.zoomStoppedValue;
        this.zoomedRadius = this.radius / this.zoomCurrentValue.currentValue;
    }

    public override bool ShowMinimap {
        get {
            return this.overlayImage.gameObject.activeSelf;
        }
        set {
            // Children are switched only when the value actually changes, keeping overlay and
            // children in step.
            if(value != this.overlayImage.gameObject.activeSelf) {
                this.overlayImage.gameObject.SetActive(value);

                var numberOfChildren = this.transform.childCount;
                for(var a = 0; a < numberOfChildren; a++) {
                    this.transform.GetChild(a).gameObject.SetActive(value);
                }
            }
        }
    }

    public void UpdateZoom(float zoom) {
        if(this.objectsRoot == null) {
            if(Debug.isDebugBuild) {
                Debug.Log("The objects root wasn't initialized!");
            }
            return;
        }

        var newZoomScale = new Vector3(zoom, zoom, zoom);
        this.zoomedRadius = this.radius / zoom;
        this.objectsRoot.transform.localScale = newZoomScale;
    }

    void Update() {
        if(this.adjustZoomWithSpeed) {
            var magnitude = this.dPadJoystick.currentValue.magnitude;
            // Full stick deflection targets zoomMaxSpeedValue and none targets zoomStoppedValue;
            // magnitude 0.5 with the defaults gives 1.5.
            var r = Mathf.Lerp(this.zoomStoppedValue, this.zoomMaxSpeedValue, magnitude);
            this.zoomCurrentValue.Update(r, Time.deltaTime);
            this.UpdateZoom(this.zoomCurrentValue.currentValue);
        }

        var movement = this.startPlayerPosition - this.player.position;
        // Example: moving 100 units along +x at zoom 2 gives movement.x = -200, so objectsRoot
        // shifts by -200 / 500 = -0.4 in x.
        movement *= this.zoomCurrentValue.currentValue;

        var x = this.startObjectsPosition.x + movement.x / this.scale;
        var z = this.startObjectsPosition.z + movement.z / this.scale;
        var newLocalPosition = new Vector3(x, this.startObjectsPosition.y, z);
        this.objectsRoot.transform.localPosition = newLocalPosition;
    }
}
