// Stand-in for Unity's UnityEngine.UI layout components (LayoutElement, the layout groups, LayoutRebuilder): keep
// their settings. No sizes are measured: in its LateUpdate a layout group only places its active children one
// after another from its top left by their own sizes, so that each has its own place for the mouse's hit test.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        // A child's place from the group's top left (padding aside); next: where the following child goes.
        protected abstract Vector2 Offset(RectTransform child, int index, ref Vector2 next);

        protected virtual void LateUpdate()
        {
            var area = ((RectTransform)transform).rect;
            var next = Vector2.zero;
            int index = 0;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform rect) || !child.gameObject.activeSelf || child.GetComponent<LayoutElement>()?.ignoreLayout == true)
                {
                    continue;
                }
                var at = Offset(rect, index++, ref next);
                var size = rect.sizeDelta;
                rect.localPosition = new Vector3(area.xMin + padding.left + at.x + size.x * rect.pivot.x, area.yMax - padding.top - at.y - size.y * (1 - rect.pivot.y), rect.localPosition.z);
            }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector2 Offset(RectTransform child, int index, ref Vector2 next)
        {
            var at = next;
            next.x += child.sizeDelta.x + spacing;
            return at;
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector2 Offset(RectTransform child, int index, ref Vector2 next)
        {
            var at = next;
            next.y += child.sizeDelta.y + spacing;
            return at;
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = value; }

        // Cells of cellSize in rows (of constraintCount columns when that is fixed).
        protected override Vector2 Offset(RectTransform child, int index, ref Vector2 next)
        {
            // With Flexible or FixedRowCount every child lands in one row here, whereas Unity
            // wraps Flexible cells by the group's width and fixes the row count for FixedRowCount.
            int columns = constraint == Constraint.FixedColumnCount ? constraintCount : int.MaxValue;
            child.sizeDelta = cellSize;
            return new Vector2(index % columns * (cellSize.x + spacing.x), index / columns * (cellSize.y + spacing.y));
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which recomputes the layout under the given transform
        /// at once; here children move only at the groups' next LateUpdate.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
