/*
 * Turns touch, mouse or arrow/WASD key input over a rectangle into a 2D stick value and animates
 * an icon to show it. Start measures the rect's bounds once. Each Update first advances a small
 * state machine (idle, touch, mouse, keyboard) that picks up and follows one input source. It then
 * derives the value from the offset to the rect's center and eases the icon toward it. The pointer
 * handlers only mark event-system events as used; they do not start or stop tracking.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent (typeof (RectTransform))]
public class DPadJoystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public bool IsTracking {
        get {
            return trackingState != InputTrackingState.None;
        }
    }

    public RectTransform boundRectTransform;
    public RectTransform iconRectTransform;
    
    public bool allowTouch=true;
    public bool allowMouse=true;
    public int mouseButton;
    public bool allowKeyboard=true;
    
    public float width;
    public float height;

    /// <summary>
    /// Which source owns the pad; while it is not None, only the matching branch of Update reads
    /// input, so another source is ignored until this one is released.
    /// </summary>
    public InputTrackingState trackingState;
    
    public float deadZone=0.01f;
    public bool renormalizeAfterDeadZone=true;

    /// <summary>
    /// Position of the active input in the same coordinates as the rect corners; for keyboard input
    /// it is the center plus the held keys' edge offsets.
    /// </summary>
    public Vector2 currentPosition=Vector2.zero;
    public Vector2 currentIconPosition=Vector2.zero;
    /// <summary>
    /// Offset from center divided by half the width, clamped to length 1; RawValue and Value return
    /// the same numbers because transformedValue is copied from it.
    /// </summary>
    public Vector2 currentValue=Vector2.zero;
    public Vector2 transformedValue=Vector3.zero;

    public bool touchOnlyOnBegan;
    public Vector2 downPosition=Vector2.zero;
    /// <summary>
    /// Finger id of the followed touch, or -1 when none; the pointer handlers compare it with
    /// PointerEventData.pointerId.
    /// </summary>
    public int touchId=-1;
    
    private KeyCode[] keys;
    private Vector2[] keyVectors;
    
    /// <summary>
    /// Icon anchor in normalized 0..1 space; (0.5,0.5) is the center and the rest position.
    /// </summary>
    public Vector2 currentIconPos=new Vector2(0.5f,0.5f);
    public Vector2 targetIconPos=new Vector2(0.5f,0.5f);
    public Vector2 iconVel=Vector2.zero;
    /// <summary>
    /// Spring settings used only while idle: each frame the velocity gains elasticity times the
    /// remaining distance, is capped at iconMaxSpeed, moves the icon, then is scaled by
    /// iconFriction.
    /// </summary>
    public float iconFriction=0.4f;
    public float iconElasticity=0.8f;
    public float iconMaxSpeed=0.2f;

    public Vector2 RawValue {
        get {
            return currentValue;
        }
    }

    public Vector2 Value {
        get {
            return transformedValue;
        }
    }

    Vector2 up=Vector2.zero;
    Vector2 down=Vector2.zero;
    Vector2 left=Vector2.zero;
    Vector2 right=Vector2.zero;
    
    /// <summary>
    /// Seeded with extreme values so the first corner examined always replaces them.
    /// </summary>
    Vector2 minCorner=new Vector2(float.MaxValue,float.MaxValue);
    Vector2 maxCorner=new Vector2(float.MinValue,float.MinValue);
    Vector2 center = Vector2.zero;
    Vector3[] worldCorners=new Vector3[4];

    void Start()
    {
        boundRectTransform = GetComponent<RectTransform> ();
        CalculateCenterFromCorners ();

        keys=new KeyCode[] {KeyCode.LeftArrow,KeyCode.A,
                            KeyCode.RightArrow,KeyCode.D,
                            KeyCode.UpArrow,KeyCode.W,
                            KeyCode.DownArrow,KeyCode.S
        };
        // Vector2 is a struct, so these entries copy the edge offsets as they are now; building
        // them after CalculateCenterFromCorners is what makes them non-zero. Each key lines up
        // with its vector by index, e.g. index 3 (D) maps to right.
        keyVectors=new Vector2[] {left,left,
                                  right,right,
                                  up,up,
                                  down,down};
    }

    /// <summary>
    /// Takes the min and max over the four corners, then derives size, center and edge offsets. For
    /// corners spanning x 100..300 and y 50..250, width and height are 200, center is (200,150) and
    /// left is (-100,0).
    /// </summary>
    void CalculateCenterFromCorners()
    {
        boundRectTransform.GetWorldCorners (worldCorners);
        
        for (int i=0; i<worldCorners.Length; i++) {   
            if(worldCorners[i].x<minCorner.x)
            {
                minCorner.x=worldCorners[i].x;
            }
            if(worldCorners[i].x>maxCorner.x)
            {
                maxCorner.x=worldCorners[i].x;
            }
            if(worldCorners[i].y<minCorner.y)
            {
                minCorner.y=worldCorners[i].y;
            }
            if(worldCorners[i].y>maxCorner.y)
            {
                maxCorner.y=worldCorners[i].y;
            }
        }
        
        width=maxCorner.x-minCorner.x;
        height=maxCorner.y-minCorner.y;
        
        center=minCorner+new Vector2(width/2,height/2);
        up=new Vector2(0,height/2);
        down=new Vector2(0,-height/2);
        left=new Vector2(-width/2,0);
        right=new Vector2(width/2,0);
    }

    /// <summary>
    /// Inclusive test, so a point exactly on an edge counts as inside.
    /// </summary>
    bool PointInRect(Vector2 pt)
    {
        return   pt.x>=minCorner.x && pt.x<=maxCorner.x
              && pt.y>=minCorner.y && pt.y<=maxCorner.y;
    }

    bool PointInCircle(Vector2 pt)
    {
        return     pt.x>=worldCorners[0].x && pt.x<=worldCorners[2].x 
                && pt.y>=worldCorners[0].y && pt.y<=worldCorners[2].y;
    }

    bool GetKeyDownMap()
    {
        for (int i=0; i<keys.Length; i++) {
            if(Input.GetKeyDown(keys[i]))return true;
        }
        return false;
    }
    
    bool GetKeyMap()
    {
        for (int i=0; i<keys.Length; i++) {
            if(Input.GetKey(keys[i]))return true;
        }
        return false;
    }

    /// <summary>
    /// Sums the offsets of every held key and adds the center. Opposite keys cancel. Pressing both
    /// keys for one side doubles the offset: LeftArrow plus A gives center plus (-width,0), which
    /// Update later clamps to length 1.
    /// </summary>
    Vector2 GetKeyDirection()
    {
        Vector2 dir=Vector3.zero;
        for (int i=0; i<keys.Length; i++) {
            KeyCode c=keys[i];
            if(Input.GetKey(c))dir+=keyVectors[i];
        }
        dir+=center;
        return dir;
    }

    void StopTracking()
    {
        trackingState=InputTrackingState.None;
        currentPosition=center;
        currentValue=Vector2.zero;
        touchId=-1;
    }
    
    void Update ()
    {
        if(trackingState==InputTrackingState.None)
        {
            // Touch is checked first, so while any finger is down, mouse and keyboard cannot start
            // tracking that frame, even when no touch lands on the pad.
            if(allowTouch && Input.touchCount>0)
            {
                // Takes the first touch inside the bounds; with touchOnlyOnBegan, a finger that
                // went down elsewhere and slid in is skipped.
                for (int i=0; i<Input.touches.Length; i++) {
                    Touch t=Input.touches[i];
                    if(PointInRect(t.position))
                    {
                        if(touchOnlyOnBegan)
                        {
                            if(Input.GetTouch(i).phase!=TouchPhase.Began)
                            {
                                continue;
                            }
                        }
                        trackingState=InputTrackingState.Touch;
                        touchId=t.fingerId;
                        downPosition=t.position;
                        currentPosition=t.position;
                        
                        break;
                    }
                }
            }
            else if(allowMouse && Input.GetMouseButtonDown(mouseButton))
            {
                if(PointInRect(Input.mousePosition))
                {
                    trackingState=InputTrackingState.Mouse;
                    downPosition=Input.mousePosition;
                    currentPosition=Input.mousePosition;
                }
            }
            else if(allowKeyboard && GetKeyDownMap())
            {
                trackingState=InputTrackingState.Keyboard;
                currentPosition=GetKeyDirection ();
                downPosition=currentPosition;
            }
        }
        else if(trackingState==InputTrackingState.Touch)
        {
            // Tracking ends as soon as the followed finger id is missing from the touch list.
            bool hasIt=false;

            for (int i=0; i<Input.touches.Length; i++) {
                Touch t=Input.touches[i];
                if(t.fingerId==touchId)
                {
                    currentPosition=t.position;
                    hasIt=true;
                }
            }
            if(!hasIt)StopTracking();
        }
        else if(trackingState==InputTrackingState.Mouse)
        {
            if(Input.GetMouseButton(mouseButton))
            {
                currentPosition=Input.mousePosition;
            }
            else
            {
                StopTracking();
            }
            
        }
        else if(trackingState==InputTrackingState.Keyboard)
        {
            if(GetKeyMap())
            {
                currentPosition=GetKeyDirection ();
            }
            else
            {
                StopTracking ();
            }
        }
        
        
        //calculate output values
        if(trackingState==InputTrackingState.None)
        {
            currentValue=Vector2.zero;
            transformedValue=Vector2.zero;
        }
        else
        {
            Vector2 measureFrom=center;
            //only position difference matters
            Vector2 from=currentPosition-measureFrom;
            // Both axes are scaled by half the width. With width 200, a pointer 50 right and 150
            // up from center gives (0.5,1.5), length about 1.58, which is normalized to roughly
            // (0.32,0.95).
            currentValue=from/(width*0.5f);
            if(currentValue.magnitude>1)currentValue.Normalize();
            transformedValue=currentValue;
        }
        
        //smoothly track to the current position
        Vector2 icon=(currentValue/2)+new Vector2 (0.5f,0.5f);
        targetIconPos=icon;

        // After release the icon springs back and can overshoot. While tracking, it instead moves
        // a fifth of the remaining distance per frame with no velocity: going from 0.5 toward 1.0,
        // it reaches 0.6, then 0.68.
        if(trackingState==InputTrackingState.None)
        {
            
            float x=(targetIconPos.x-currentIconPos.x);
            float y=(targetIconPos.y-currentIconPos.y);
            iconVel.x+=x*iconElasticity;
            iconVel.y+=y*iconElasticity;
            iconVel=Vector2.ClampMagnitude(iconVel,iconMaxSpeed);
            currentIconPos.x+=iconVel.x;
            currentIconPos.y+=iconVel.y;
            iconVel.x=iconVel.x*iconFriction;
            iconVel.y=iconVel.y*iconFriction;
        }
        else
        {
            iconVel.Set(0,0);
            currentIconPos.x+=(targetIconPos.x-currentIconPos.x)*0.2f;
            currentIconPos.y+=(targetIconPos.y-currentIconPos.y)*0.2f;
        }

        // With both anchors and the pivot set to one normalized point and zero offset, the icon's
        // pivot sits on that point of its parent; at (1,0.5) its right edge meets the parent's
        // right edge.
        iconRectTransform.anchorMax=currentIconPos;
        iconRectTransform.anchorMin=currentIconPos;
        iconRectTransform.pivot=currentIconPos;
        iconRectTransform.anchoredPosition=Vector3.zero;
    }
    
    /// <summary>
    /// Consumes the event if it belongs to the tracked pointer or, when neither mouse nor touch is
    /// tracked, if it lands inside the bounds. In mouse tracking touchId stays -1, which is the
    /// pointerId Unity gives the left mouse button.
    /// </summary>
    public virtual void OnPointerDown (PointerEventData eventData)
    {
        if(eventData.used)return;
        
        if(trackingState==InputTrackingState.Mouse || trackingState==InputTrackingState.Touch )
        {
            if(eventData.pointerId==touchId)
            {
                eventData.Use();
            }
        }
        else
        {
            if(PointInRect(eventData.position))
            {
                eventData.Use();
            }
        }
    }
    
    /// <summary>
    /// Uses the same test as OnPointerDown, so the release of a consumed press is consumed too.
    /// </summary>
    public void OnPointerUp (PointerEventData eventData)
    {
        if(eventData.used)return;
        if(trackingState==InputTrackingState.Mouse || trackingState==InputTrackingState.Touch)
        {
            if(eventData.pointerId==touchId)
            {
                eventData.Use();
            }
        }
        else
        {
            if(PointInRect(eventData.position))
            {
                eventData.Use();
            }
        }
    }
}
