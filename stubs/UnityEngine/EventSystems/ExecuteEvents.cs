// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents: delivers an event to the handlers on a GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            // A mismatched type gives null here, so the handler receives null; Unity's
            // ValidateEventData throws an ArgumentException instead.
            return data as T;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (handler, data) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (handler, data) => handler.OnPointerExit(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (handler, data) => handler.OnPointerDown(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (handler, data) => handler.OnPointerUp(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));

        public static EventFunction<ISelectHandler> selectHandler { get; } =
            (handler, data) => handler.OnSelect(data);

        public static EventFunction<IDeselectHandler> deselectHandler { get; } =
            (handler, data) => handler.OnDeselect(data);

        // Calls functor on each component of target implementing T (Behaviours only while active
        // and enabled); true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                // An exception from a handler propagates here and skips the remaining handlers;
                // Unity's Execute logs it and goes on to the next one.
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }

        // Walks up from root and executes on the first object with a handler; returns that object.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetHandlers<T>(go).Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return result;
            }
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    result.Add(handler);
                }
            }
            return result;
        }
    }
}
