// Stand-in for Unity's UnityEngine.EventSystems.BaseRaycaster: raycasters register while enabled so EventSystem.RaycastAll can ask them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public virtual int sortOrderPriority => int.MinValue;

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this))
            {
                s_Raycasters.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>
        /// Empty and virtual in this stub; in Unity, Process is abstract, so every input module
        /// must implement it.
        /// </summary>
        public virtual void Process()
        {
        }
    }
}
