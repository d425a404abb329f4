// Stand-in for the Input System's UnityEngine.InputSystem.UI.InputSystemUIInputModule: each frame (from
// EventSystem.Update) it raycasts the UI under Mouse.current and sends the topmost object pointer
// enter/exit, and down/up/click for the left button, to the handlers up its hierarchy.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        private readonly List<RaycastResult> results = new List<RaycastResult>();
        private PointerEventData pointer;

        public override void Process()
        {
            var mouse = Mouse.current;
            var eventSystem = GetComponent<EventSystem>();
            pointer ??= new PointerEventData(eventSystem) { button = PointerEventData.InputButton.Left };
            pointer.position = mouse.position.ReadValue();
            pointer.delta = mouse.delta.ReadValue();
            eventSystem.RaycastAll(pointer, results);
            var hit = results.Count > 0 ? results[0] : default;
            pointer.pointerCurrentRaycast = hit;
            EnterAndExit(hit.gameObject);
            if (mouse.leftButton.wasPressedThisFrame)
            {
                pointer.pressPosition = pointer.position;
                pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(hit.gameObject, pointer, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
            }
            if (mouse.leftButton.wasReleasedThisFrame && pointer.pointerPress != null)
            {
                var pressed = pointer.pointerPress;
                pointer.pointerPress = null;
                ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerUpHandler);
                if (pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject))
                {
                    ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerClickHandler);
                }
            }
        }

        // Exit for the objects the pointer left (the old target and its parents not above the new
        // one), then enter for the new target and its parents not hovered before.
        private void EnterAndExit(GameObject target)
        {
            if (target == pointer.pointerEnter)
            {
                return;
            }
            var now = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                now.Add(t.gameObject);
            }
            foreach (var go in pointer.hovered.ToArray())
            {
                if (!now.Contains(go))
                {
                    pointer.hovered.Remove(go);
                    ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerExitHandler);
                }
            }
            pointer.pointerEnter = target;
            foreach (var go in now)
            {
                if (!pointer.hovered.Contains(go))
                {
                    pointer.hovered.Add(go);
                    ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerEnterHandler);
                }
            }
        }
    }
}
