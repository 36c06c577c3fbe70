// Stand-in for UnityEngine.EventSystems.EventSystem. There is no raycasting and no input module: the host says which UI
// object a pointer goes down on with EventSystem.PointerDown(target, pointerId, position), moves it with PointerDrag and
// lifts it with PointerUp, and the handlers of that object (or the nearest parent that handles the event) are called the
// way Unity's pointer input module calls them: pointer down/up, click when it is lifted over the object it pressed,
// initialize-potential-drag, begin-drag past the drag threshold, drag, end-drag, drop, enter/exit.
// IsPointerOverGameObject(pointerId) is true while that pointer is held down over an object; pointerId -1 is the left
// mouse button (the no-argument overload), -2 the right, -3 the middle, and a touch uses its fingerId.
// EventSystem.current is the first enabled EventSystem component, or a plain one made on first use when there is none.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static List<EventSystem> systems = new List<EventSystem>();
        static EventSystem fallback;
        static Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
        static Dictionary<int, PointerEventData> lastPointers = new Dictionary<int, PointerEventData>();

        static EventSystem()
        {
            Engine.ResetHooks += delegate
            {
                systems.Clear();
                fallback = null;
                pointers.Clear();
                lastPointers.Clear();
            };
        }

        public GameObject m_FirstSelected;
        public bool m_sendNavigationEvents = true;
        public int m_DragThreshold = 10;

        [System.NonSerialized] GameObject selected;
        [System.NonSerialized] bool selecting;

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                if (systems.Count > 0) return systems[0];
                if (fallback == null) fallback = new EventSystem();
                return fallback;
            }
            set
            {
                if (value == null) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        // Pixels a pointer has to move from where it pressed before a drag begins.
        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get { return selecting; } }
        public bool isFocused { get { return true; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (selected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            if (selected != this.selected)
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
            }
            selecting = false;
        }

        // The left mouse button (pointer -1).
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData data;
            return pointers.TryGetValue(pointerId, out data) && data.pointerEnter != null;
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + selected + "\n" + pointers.Count + " pointer(s) down";
        }

        // ---- host

        // Host: the PointerEventData of a pointer held down now (null if it is up).
        public static PointerEventData GetPointer(int pointerId)
        {
            PointerEventData data;
            return pointers.TryGetValue(pointerId, out data) ? data : null;
        }

        // Host: pointerId goes down at position over target (a UI object). Returns the event data the handlers saw.
        public static PointerEventData PointerDown(GameObject target, int pointerId, Vector2 position)
        {
            if (pointers.ContainsKey(pointerId)) PointerUp(pointerId, pointers[pointerId].position);
            EventSystem system = current;
            PointerEventData data = new PointerEventData(system);
            data.pointerId = pointerId;
            data.button = pointerId == -2 ? PointerEventData.InputButton.Right : pointerId == -3 ? PointerEventData.InputButton.Middle : PointerEventData.InputButton.Left;
            data.position = position;
            data.pressPosition = position;
            data.delta = Vector2.zero;
            data.eligibleForClick = true;
            data.useDragThreshold = true;
            data.dragging = false;
            pointers[pointerId] = data;

            Enter(data, target);

            // pressing an object that can't be selected clears the selection
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != system.selected) system.SetSelectedGameObject(null, data);

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);

            float now = Time.unscaledTime;
            PointerEventData last;
            if (lastPointers.TryGetValue(pointerId, out last) && pressed != null && pressed == last.lastPress && now - last.clickTime < 0.3f)
                data.clickCount = last.clickCount + 1;
            else data.clickCount = 1;
            data.clickTime = now;
            data.pointerPress = pressed;
            data.rawPointerPress = target;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            return data;
        }

        // Host: the held pointer moves to position; a drag begins once it is pixelDragThreshold from where it pressed.
        public static PointerEventData PointerDrag(int pointerId, Vector2 position)
        {
            PointerEventData data;
            if (!pointers.TryGetValue(pointerId, out data)) return null;
            data.Reset();
            data.delta = position - data.position;
            data.position = position;
            if (data.pointerDrag == null) return data;
            if (!data.dragging)
            {
                float threshold = data.eventSystem != null ? data.eventSystem.pixelDragThreshold : 10f;
                if (!data.useDragThreshold || (data.pressPosition - position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
            return data;
        }

        // Host: the same, with the object under the pointer named (it isn't used: the pointer stays over what it pressed).
        public static PointerEventData PointerDrag(GameObject target, int pointerId, Vector2 position)
        {
            return PointerDrag(pointerId, position);
        }

        // Host: the pointer is lifted over the object it went down on.
        public static PointerEventData PointerUp(int pointerId, Vector2 position)
        {
            PointerEventData data;
            if (!pointers.TryGetValue(pointerId, out data)) return null;
            return PointerUp(data.rawPointerPress != null ? data.rawPointerPress : data.pointerEnter, pointerId, position);
        }

        // Host: the pointer is lifted at position over releasedOver (null: over nothing). A click goes to the pressed
        // object when it is also the click handler of releasedOver.
        public static PointerEventData PointerUp(GameObject releasedOver, int pointerId, Vector2 position)
        {
            PointerEventData data;
            if (!pointers.TryGetValue(pointerId, out data)) return null;
            data.Reset();
            data.delta = position - data.position;
            data.position = position;

            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(releasedOver);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            else if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.ExecuteHierarchy(releasedOver, data, ExecuteEvents.dropHandler);

            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;

            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;

            Exit(data);
            pointers.Remove(pointerId);
            lastPointers[pointerId] = data;
            return data;
        }

        // Host: a press and release of the left mouse button on target, at position zero.
        public static PointerEventData Click(GameObject target)
        {
            PointerDown(target, -1, Vector2.zero);
            return PointerUp(target, -1, Vector2.zero);
        }

        static void Enter(PointerEventData data, GameObject target)
        {
            data.pointerEnter = target;
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                data.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }

        static void Exit(PointerEventData data)
        {
            foreach (GameObject go in data.hovered.ToArray())
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            data.hovered.Clear();
            data.pointerEnter = null;
        }
    }
}
