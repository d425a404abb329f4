// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current system, the selected object and RaycastAll
// over the enabled raycasters; each frame the current system's input module processes the pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                m_EventSystems.Remove(value);
                m_EventSystems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A re-entrant call made while a selection change is under way is ignored silently
            // here; Unity logs an error for it.
            if (m_SelectionGuard || selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // Results come from every enabled raycaster, the topmost first (higher sorting order, then
        // greater depth, then nearer).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (raycaster != null && raycaster.IsActive())
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            // Unity's comparer also weighs each raycaster's camera, sortOrderPriority and sorting
            // layer before these keys; this one ignores them.
            raycastResults.Sort((a, b) =>
            {
                if (a.sortingOrder != b.sortingOrder)
                {
                    return b.sortingOrder.CompareTo(a.sortingOrder);
                }
                if (a.depth != b.depth)
                {
                    return b.depth.CompareTo(a.depth);
                }
                return a.distance.CompareTo(b.distance);
            });
        }

        protected virtual void Update()
        {
            if (current == this)
            {
                // Only the first BaseInputModule on this object gets Process here; Unity updates
                // all its modules and processes the one it picks as current.
                GetComponent<BaseInputModule>()?.Process();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
