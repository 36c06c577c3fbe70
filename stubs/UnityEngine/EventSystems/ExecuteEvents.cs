// Stand-in for UnityEngine.EventSystems.ExecuteEvents: calls a handler interface on every active and enabled component
// of a GameObject that implements it, or on the nearest such GameObject up the hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            T result = data as T;
            if (result == null) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return result;
        }

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = delegate (IPointerEnterHandler h, BaseEventData d) { h.OnPointerEnter(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = delegate (IPointerExitHandler h, BaseEventData d) { h.OnPointerExit(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = delegate (IPointerDownHandler h, BaseEventData d) { h.OnPointerDown(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = delegate (IPointerUpHandler h, BaseEventData d) { h.OnPointerUp(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = delegate (IPointerClickHandler h, BaseEventData d) { h.OnPointerClick(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = delegate (IInitializePotentialDragHandler h, BaseEventData d) { h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = delegate (IBeginDragHandler h, BaseEventData d) { h.OnBeginDrag(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IDragHandler> dragHandler = delegate (IDragHandler h, BaseEventData d) { h.OnDrag(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IEndDragHandler> endDragHandler = delegate (IEndDragHandler h, BaseEventData d) { h.OnEndDrag(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IDropHandler> dropHandler = delegate (IDropHandler h, BaseEventData d) { h.OnDrop(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<IScrollHandler> scrollHandler = delegate (IScrollHandler h, BaseEventData d) { h.OnScroll(ValidateEventData<PointerEventData>(d)); };
        public static readonly EventFunction<ISelectHandler> selectHandler = delegate (ISelectHandler h, BaseEventData d) { h.OnSelect(d); };
        public static readonly EventFunction<IDeselectHandler> deselectHandler = delegate (IDeselectHandler h, BaseEventData d) { h.OnDeselect(d); };
        public static readonly EventFunction<ISubmitHandler> submitHandler = delegate (ISubmitHandler h, BaseEventData d) { h.OnSubmit(d); };
        public static readonly EventFunction<ICancelHandler> cancelHandler = delegate (ICancelHandler h, BaseEventData d) { h.OnCancel(d); };

        static bool ShouldSendTo(Component c)
        {
            if (c == null) return false;
            Behaviour b = c as Behaviour;
            return b == null || b.isActiveAndEnabled;
        }

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            List<T> result = new List<T>();
            if (go == null || !go.activeInHierarchy) return result;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T && ShouldSendTo(c)) result.Add((T)(object)c);
            return result;
        }

        // Calls the handler on each of target's components that implements T; true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Executes on the nearest object from root upwards that handles T, and returns it (null if none).
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return Handlers<T>(go).Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
