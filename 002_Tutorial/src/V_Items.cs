/*
 * Builds the session's item list, with one group per player class inside a scrollable viewport.
 * Awake starts CreateGroups, which creates the groups, loads the class icons and sets initialized.
 * OnSessionStart subscribes to the session's item list, and whichever of the two finishes last
 * calls Init, which requests the first Render. Inserts and deletes update sortedItems and request
 * a Render, which waits for the end of the frame, creates missing item views, links them into a
 * vertical navigation ring and resizes the viewport. Scrolling works through a negative top
 * padding on the viewport's layout group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

public class V_Items : MonoBehaviour, ISessionStart, ISessionEnd
{
    M_Session session;

    CList<M_Item> items;

    /// <summary>
    /// All four dictionaries are keyed by player class; CreateGroups fills groups, innerGroups and
    /// tooltips once, and every later Render reads them.
    /// </summary>
    Dictionary<Class, GameObject> groups = new Dictionary<Class, GameObject>();
    Dictionary<Class, Transform> innerGroups = new Dictionary<Class, Transform>();
    Dictionary<Class, HashSet<M_Item>> sortedItems = new Dictionary<Class, HashSet<M_Item>>();
    Dictionary<Class, Tooltip> tooltips = new Dictionary<Class, Tooltip>();

    public GameObject itemPrefab;
    public GameObject itemGroupPrefab;

    public CButton upButton;
    public CButton downButton;

    /// <summary>
    /// The viewport height is clamped between minHeight and maxHeight, and content taller than
    /// maxHeight turns on the scroll buttons.
    /// </summary>
    static readonly float maxHeight = 250;
    static readonly float minHeight = 10;

    RectTransform vpRect, rect;
    VerticalLayoutGroup vpLayoutGroup;

    /// <summary>
    /// Scroll offset from the top, kept between 0 and totalHeight - maxHeight by the scrolling
    /// methods.
    /// </summary>
    int currentOffset;

    void Awake()
    {
        var toDelete = transform.Find("ItemGroup");
        if (toDelete != null)
        {
            Destroy(toDelete.gameObject);
        }

        CreateGroups().Forget();
        rect = GetComponent<RectTransform>();
        vpRect = transform.parent.GetComponent<RectTransform>();
        vpLayoutGroup = vpRect.GetComponent<VerticalLayoutGroup>();
        upButton.transform.parent.gameObject.SetActive(false);
        downButton.transform.parent.gameObject.SetActive(false);

        // totalHeight is still 0 here, so both rects start at minHeight.
        vpRect.sizeDelta = new Vector2(vpRect.sizeDelta.x, Mathf.Min(maxHeight, Mathf.Max(totalHeight, minHeight)));
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Max(totalHeight, minHeight));
    }

    bool initialized;
    public void OnSessionStart(M_Session _session)
    {
        session = _session;
        session.items.view = this;
        Subscribe();

        // Until CreateGroups finishes there are no groups to render into, so CreateGroups calls
        // Init itself.
        if (!initialized) return;

        Init();
    }

    public void OnSessionEnd(M_Session _session)
    {
        // Destroys every item view and hides every group, then clears the model references; the
        // final Render then finds nothing and shrinks the list to minHeight.
        Const.PlayerClassValues.ForEach((classValue) =>
        {
            foreach (Transform child in innerGroups[classValue])
            {
                Destroy(child.gameObject);
            }
            groups[classValue].SetActive(false);
        });

        items = null;
        sortedItems.Clear();
        Render().Forget();
    }

    void Init()
    {
        // Skipped when a render is already pending, because that render reads sortedItems after
        // its yield and so still sees the latest items.
        if (!rendering)
        {
            Render().Forget();
        }

        Const.PlayerClassValues.ForEach((classValue) =>
        {
            var m_tooltip = session.team.controller.classSkills[classValue].classModel.tooltip;
            // Reattaches the class tooltip whenever its dirty flag emits, whatever the emitted
            // value.
            m_tooltip.Get<bool>(M_Tooltip._dirty).Subscribe((d) => tooltips[classValue].Attach(m_tooltip));
        });
    }

    void Subscribe()
    {
        items = session.items.items;

        // Listen for inserts and deletes on the live list, then replay the existing items so the
        // view matches the list at subscribe time.
        session.items.Get<CList<M_Item>>(M_Items._items).Cast<ListObservable<M_Item>>().SubscribeToInserted(ReceiveItems);
        session.items.Get<CList<M_Item>>(M_Items._items).Cast<ListObservable<M_Item>>().SubscribeToDeleted(DeletedItems);

        for (int i = 0; i < items.Count; i++)
        {
            ReceiveItems(items[i]);
        }
    }

    void ReceiveItems(M_Item item)
    {
        var classValue = item.classValue;
        // Items are kept in one HashSet per class, so receiving the same item twice adds it only
        // once, and display order follows the set rather than the list.
        sortedItems.TryGetValue(classValue, out var set);
        if (set == null)
        {
            set = new HashSet<M_Item>();
            sortedItems.Add(classValue, set);
        }
        set.Add(item);

        if (initialized && !rendering)
        {
            Render().Forget();
        }
    }

    void DeletedItems(M_Item item)
    {
        // Requires that the item was already rendered: both its view and its class set must exist.
        Destroy(item.view.gameObject);

        sortedItems[item.classValue].Remove(item);

        if (initialized && !rendering)
        {
            Render().Forget();
        }
    }

    float totalHeight = 0;
    bool rendering = false;

    async UniTaskVoid Render()
    {
        totalHeight = 0;
        // rendering stays true across the yield, so several changes within one frame share a
        // single Render.
        rendering = true;

        await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

        Navigable first = null;

        Navigable previous = null;
        Const.PlayerClassValues.ForEach((classValue) =>
        {
            sortedItems.TryGetValue(classValue, out var set);
            if (set == null || set.Count == 0)
            {
                groups[classValue].SetActive(false);
                return;
            }
            // Each visible group takes an 18-unit header plus 24 units per item; for example, 3
            // items give 18 + 72 = 90.
            var h = 18f + set.Count * 24f;
            totalHeight += h;

            foreach (var item in set)
            {
                var view = item.view;
                if (view == null)
                {
                    // Views are created lazily for items that have none, parented to the inner
                    // container of their class.
                    item.view = view = GameObject.Instantiate(itemPrefab, innerGroups[classValue], false).GetComponent<V_Item>();
                    item.view.items = this;
                    view.SetItem(item);
                }

                var navigable = view.GetComponent<Navigable>();

                // Navigables are chained in class order and then in set order: the first becomes
                // the head, and each later one links up to the previous one, which links down to
                // it.
                if (first == null)
                {
                    previous = first = navigable;
                }
                else
                {
                    navigable.first = false;
                    navigable.up = previous;
                    previous.down = navigable;
                    previous = navigable;
                }
            }

            groups[classValue].SetActive(true);
        });

        if (previous != null)
        {
            // Closes the chain into a ring, so moving down from the last item wraps to the first;
            // a single item links to itself.
            previous.down = first;
            first.up = previous;
        }

        if (first != null)
        {
            first.first = true;
            GetComponent<Navigator>().SetDefault(first);
        }

        rendering = false;

        vpRect.sizeDelta = new Vector2(vpRect.sizeDelta.x, Mathf.Min(maxHeight, Mathf.Max(totalHeight, minHeight)));
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Max(totalHeight, minHeight));

        if (session.disposed)
        {
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)vpRect.parent);
        }

        // The scroll buttons appear only when the content is taller than maxHeight; for example, a
        // total height of 300 against 250 shows them.
        upButton.transform.parent.gameObject.SetActive(totalHeight > maxHeight);
        downButton.transform.parent.gameObject.SetActive(totalHeight > maxHeight);
        if (currentOffset > 0)
        {
            // Pulls a stale offset back into range after the content shrinks: an offset of 200
            // with a total height of 300 becomes min(200, 50) = 50.
            currentOffset = (int)Mathf.Max(Mathf.Min(currentOffset, totalHeight - maxHeight), 0);
        }
        SetOffset();
    }

    async UniTaskVoid CreateGroups()
    {
        Const.PlayerClassValues.ForEach((classValue) =>
        {
            // One group per player class, hidden until Render finds items for it; the group's
            // items child holds the item views.
            var group = GameObject.Instantiate(itemGroupPrefab, transform, false);
            tooltips.Add(classValue, group.GetComponentInChildren<Tooltip>());
            group.SetActive(false);
            groups.Add(classValue, group);
            innerGroups.Add(classValue, group.transform.Find("items"));
        });

        var ac = MultiAssetContainer<Sprite>.Get("Icons/Classes");

        await ac.LoadAsync();

        Const.PlayerClassValues.ForEach((classValue) =>
        {
            // Class icons are found by the lower-case name of the class value in Icons/Classes.
            var sprite = ac.Find(classValue.ToLowerCaseString());
            var img = groups[classValue].transform.Find("item-class").GetComponent<Image>();
            img.sprite = sprite;
        });

        initialized = true;

        // If the session arrived while the icons were loading, this finishes the setup that
        // OnSessionStart skipped.
        if (session != null)
        {
            Init();
        }
    }

    public void MoveDown()
    {
        // Pages down by one viewport height, capped at the last page: with a total height of 600
        // and an offset of 300, the offset becomes min(550, 350) = 350.
        currentOffset = (int)Mathf.Min(currentOffset + maxHeight, totalHeight - maxHeight);
        SetOffset();
    }

    public void MoveUp()
    {
        // Pages up by one viewport height and stops at 0.
        currentOffset = (int)Mathf.Max(currentOffset - maxHeight, 0);
        SetOffset();
    }

    public void ScrollTo(V_Item item)
    {
        var pos = rect.InverseTransformPoint(item.transform.position);
        // Centers the item in the viewport: local y is negative below the content top, so the
        // offset is -y minus half of maxHeight, clamped to the scrollable range. For example, y =
        // -400 with a total height of 600 gives clamp(275, 0, 350) = 275.
        currentOffset = (int)Mathf.Clamp(-pos.y - maxHeight / 2f, 0, Mathf.Max(0, totalHeight - maxHeight));
        SetOffset();
        LayoutRebuilder.MarkLayoutForRebuild((RectTransform)vpRect.parent);
    }

    void SetOffset()
    {
        // A negative top padding shifts the content up by the offset, and this is how the list
        // scrolls.
        vpLayoutGroup.padding.top = -currentOffset;

        // The down button is disabled at the bottom and the up button at the top of the scroll
        // range.
        if (Mathf.Approximately(currentOffset, totalHeight - maxHeight))
        {
            downButton.ResetInteractable(InteractableBits.Scroll);
        }
        else
        {
            downButton.SetInteractable(InteractableBits.Scroll);
        }

        if (currentOffset <= 0)
        {
            upButton.ResetInteractable(InteractableBits.Scroll);
        }
        else
        {
            upButton.SetInteractable(InteractableBits.Scroll);
        }
    }
}
