using UnityEngine;

/// <summary>
/// In start, will check the screen size and resize to fit the screen
/// this is to be used with an orthographic camera, recommended to have
/// several background images at different depths with the object
/// and using this to resize the background to take up the entire viewport
/// </summary>
public class ResizeToFullscreen : MonoBehaviour
{
 public Camera ortographicCamera;
 private int screenWidth;
 private int screenHeight;
 public int videoWidth = 1280;
 public int videoHeight = 800;
 public bool letterBox = true;

 // when the object is created, size the object correctly to fallow the screen
 void Start ()
 {
  Resize();
 }

 // if we don't start now "fallow" the size of the screen 
 // (for example if the user changes the size, or if there are two screens etc.)
 void Update()
 {
  // Resizes whenever the window width or height changes.
  if(screenWidth != Screen.width)
          Resize();
  if(screenHeight != Screen.height)
          Resize();
 }

  public void Resize()
 {
  // keep track of screen size for resizing
  // so we know if we need to "fallow" with a resize update
  screenWidth     = Screen.width;
  screenHeight     = Screen.height;

  // the ratio of the physical screen
  float screenRatio = (float)screenWidth/(float)screenHeight;
  // the ratio of the mp4s we are to play back (production is)
  float videoRatio = (float)videoWidth / (float)videoHeight;

  // how big the square should be (so we can scale the object accordingly
  float objScaleX = 1f;
  float objScaleY = 1f;

  // we need to resize this object to fallow the screen
  // the screen can be in two configurations, with higher 
  // vertical resolution (screen is tall) and the camera
  // should match to height in this case; OR the screen
  // can be "wider" than the video, where we need to match
  // to the width of the screen and set up the height to be 
  // correct
  // for example:

  //  <---First Config has a screenRatio less than "videoRatio" (0.75f), 1:1
  // |     +---------------------------------------+
  // |     |XXXXXXXXXXXI-----------------I         |
  // |.75:1| XXXX      |I      video     I-        |
  // |     | XXX       I-                I |        |
  // |     +---------------------------------------+
  //        .75 units width, and 1 unit tall
  // will scale to 1x1 size
  
  //  <--Second Config has a larger screenRatio, 1.33:1
  // |     +---------------------------------------+
  // |     |XXXXXXXXXXXXXI--------------I----------+
  // |     |XXXXXXXXXXXXXI-    video     I          |
  // | 1:1 | will see the I--------------I          |
  // |     | above content above and below          |
  // |     +---------------------------------------+
  //         screenRatio / videoRatio (but actually just screenRatio)
  // will scale geometry to 1x.75 ratio

    if(letterBox)
    {
        // Base size fills the camera height with the video's aspect; e.g. orthographicSize 5 and
        // 1280x800 gives 16 x 10.
        objScaleX = ortographicCamera.orthographicSize * 2f * videoRatio;
        objScaleY = ortographicCamera.orthographicSize * 2f;
        // Letterbox: on a narrower screen both axes shrink by screenRatio / videoRatio, so the
        // whole image stays visible.
        if (screenRatio < videoRatio) {
            float xRatio = screenRatio / videoRatio;
            objScaleX *= xRatio;
            objScaleY *= xRatio;
        }
    }
    else
    {
        objScaleX = ortographicCamera.orthographicSize * 2f * videoRatio;
        objScaleY = ortographicCamera.orthographicSize * 2f;
        // Fill: on a wider screen both axes grow by screenRatio / videoRatio, so the image covers
        // the width and crops top and bottom.
        if (screenRatio > videoRatio) {
            float xRatio = screenRatio / videoRatio;
            objScaleX *= xRatio;
            objScaleY *= xRatio;
        }
    }

    // set the object's size in our world space
    this.transform.localScale = new Vector3(objScaleX, objScaleY, 1);
 }
}
