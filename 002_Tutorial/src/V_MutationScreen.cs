/*
 * Builds a grid of upgradable mutation cells and per-class columns of simple mutations. Start
 * clears placeholder children and loads class icons asynchronously, then creates a column group
 * for Class.Empty and each player class. Session start sizes the grid, links navigation and
 * subscribes to simple-mutation inserts. Init needs both the groups and a session, so whichever of
 * InitGroups and OnSessionStart finishes second runs it. Session end removes the simple items and
 * the overflow columns.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Linq;
using System;

public class V_MutationScreen : V_UIScreen, ISessionStart, ISessionEnd
{
    public V_Mutation upgradableCellPrefab;
    public GameObject groupPrefab;
    public GameObject simpleMutationPrefab;

    public Transform tMutationGrid;
    public Transform tGroupCountainer;

    /// <summary>
    /// When true, columns with no simple mutation stay inactive until an insert activates them.
    /// </summary>
    public bool hideEmptyGroups;
    /// <summary>
    /// Simple mutations per column before another column of the same class is added; it also sets
    /// each column's minimum height.
    /// </summary>
    public int maxItemsInColumn;

    private M_Mutations mutationsModel;
    private bool initialized;

    private List<V_Mutation> upgradableItems = new List<V_Mutation>();
    /// <summary>
    /// Columns per class in creation order; the last one receives new inserts, and index 0 keeps
    /// the class icon.
    /// </summary>
    private Dictionary<Class, List<Transform>> groups = new Dictionary<Class, List<Transform>>();
    /// <summary>
    /// Instantiated simple mutation views keyed by model; also used to ignore repeated inserts.
    /// </summary>
    private Dictionary<M_Mutation, Transform> simpleItems = new Dictionary<M_Mutation, Transform>();
    private MultiAssetContainer<Sprite> container;

    private void Start()
    {
        foreach (Transform t in tMutationGrid)
        {
            Destroy(t.gameObject);
        }

        foreach (Transform t in tGroupCountainer)
        {
            Destroy(t.gameObject);
        }

        InitGroups().Forget();
    }

    public void OnSessionStart(M_Session session)
    {
        mutationsModel = session.team.mutations;

        CreateUpgradableItems(mutationsModel.width * mutationsModel.height);
        SetupNavigables(mutationsModel.upgradableMutations, mutationsModel.width, mutationsModel.height);

        mutationsModel.Get<CList<M_Mutation>>(M_Mutations._simpleMutations).Cast<ListObservable<M_Mutation>>().SubscribeToInserted(OnInserted);

        // If groups are still loading, InitGroups calls Init once it finishes and a session
        // exists.
        if (!initialized)
            return;

        Init();
    }

    public void OnSessionEnd(M_Session _session)
    {
        foreach (Transform t in simpleItems.Values)
        {
            Destroy(t.gameObject);
        }

        simpleItems.Clear();

        foreach (var pair in groups)
        {
            for (int i = pair.Value.Count - 1; i >= 0; --i)
            {
                // The first column of each class is kept and shown or hidden per hideEmptyGroups;
                // later columns are destroyed.
                if (i == 0)
                    pair.Value[i].parent.gameObject.SetActive(!hideEmptyGroups);
                else
                {
                    Destroy(pair.Value[i].parent.gameObject);

                    pair.Value.RemoveAt(i);
                }
            }
        }
    }

    private void Init()
    {
        var list = mutationsModel.simpleMutations;

        for (int i = 0; i < list.Count; ++i)
        {
            OnInserted(list[i]);
        }

        var classSkills = Global.Root.session.team.classSkills;

        for (int i = 0; i < classSkills.Count; ++i)
        {
            var classSkill = classSkills[i];
            var key = classSkill.classValue;

            if (!Const.PlayerClassValues.Contains(key))
                continue;

            // The tooltip goes on the icon element of the class's first column.
            groups[key][0].parent.Find("mutation-class").GetComponent<Tooltip>().Attach(classSkills[i].classModel.tooltip);
        }
    }

    private void CreateUpgradableItems(int quantity)
    {
        // Only grows the pool; existing cells are reused, and every cell is bound to the model
        // list by position.
        for (int i = upgradableItems.Count; quantity > i; i++)
        {
            var item = Instantiate(upgradableCellPrefab, tMutationGrid);

            item.SetReactiveIds(i);

            upgradableItems.Add(item);
        }

        for (int i = 0; i < upgradableItems.Count; i++)
        {
            upgradableItems[i].Init(mutationsModel.upgradableMutations[i], i);
        }
    }

    private void SetupNavigables(CList<M_Mutation> mutations, int width, int height)
    {
        for (int i = 0; i < width * height; i++)
        {
            // Each non-null slot links to the nearest non-null slot in every direction, wrapping
            // within its row or column; null slots get no links.
            if (mutations[i] == null)
                continue;

            var nav = upgradableItems[i].GetComponent<Navigable>();

            // Left
            int[] indices = new int[width - 1];
            int a = i - 1;
            int c = 0;

            // First slot of this row, e.g. 4 for i 5 when width is 4.
            int line = i / width * width;

            if (a < line)
                a += width;

            // Walks left through the row with wraparound: width 4, i 5 gives 4, 7, 6. Scanning
            // this list from the front finds left, and from the back finds right.
            while (a != i)
            {
                indices[c++] = a;

                a = --a;

                if (a < line)
                    a += width;
            }

            for (int j = 0; j < indices.Length; j++)
            {
                if (mutations[indices[j]] != null)
                {
                    var n = upgradableItems[indices[j]].GetComponent<Navigable>();

                    nav.left = n;
                    break;
                }
            }

            // Right
            for (int j = indices.Length - 1; j >= 0; j--)
            {
                if (mutations[indices[j]] != null)
                {
                    var n = upgradableItems[indices[j]].GetComponent<Navigable>();

                    nav.right = n;
                    break;
                }
            }

            // Up
            indices = new int[height - 1];
            a = i - width;
            c = 0;

            if (a < 0)
                a += (width * height);

            // Same walk by whole rows over the grid: width 4, height 3, i 5 gives 1, then 9. Front
            // first gives up, back first gives down.
            while (a != i)
            {
                indices[c++] = a;

                a = a - width;

                if (a < 0)
                    a += (width * height);
            }

            for (int j = 0; j < indices.Length; j++)
            {
                if (mutations[indices[j]] != null)
                {
                    var n = upgradableItems[indices[j]].GetComponent<Navigable>();

                    nav.up = n;
                    break;
                }
            }

            // Down
            for (int j = indices.Length - 1; j >= 0; j--)
            {
                if (mutations[indices[j]] != null)
                {
                    var n = upgradableItems[indices[j]].GetComponent<Navigable>();

                    nav.down = n;
                    break;
                }
            }
        }

        for (int i = 0; i < width * height; i++)
        {
            // The first non-null slot in index order becomes the navigator default.
            if (mutations[i] != null)
            {
                GetComponent<Navigator>().SetDefault(upgradableItems[i].GetComponent<Navigable>());
                break;
            }
        }
    }

    private async UniTaskVoid InitGroups()
    {
        container = MultiAssetContainer<Sprite>.Get("Icons/Classes");

        // Groups need the loaded icon sprites, so they are created only after the load.
        await container.LoadAsync();

        CreateGroup(Class.Empty);

        for (int i = 0; i < Const.PlayerClassValues.Count; i++)
        {
            CreateGroup(Const.PlayerClassValues[i]);
        }

        initialized = true;

        if (Global.Root != null && Global.Root.session != null)
            Init();
    }

    private void CreateGroup(Class classValue)
    {
        // Mutation group
        Transform pGroup = Instantiate(groupPrefab, tGroupCountainer).transform;

        if (!groups.TryGetValue(classValue, out var _groups))
        {
            _groups = ListPool<Transform>.Claim(8);

            groups[classValue] = _groups;
        }

        var t = pGroup.Find("mutations");

        // Stores the inner "mutations" transform, whose parent is the group object used for order,
        // visibility and icon. An overflow column is then placed right after the previous column
        // of its class.
        _groups.Add(t);

        // Order
        if (_groups.Count > 1)
            pGroup.SetSiblingIndex(_groups[_groups.Count - 2].parent.GetSiblingIndex() + 1);

        // Visibility
        t.parent.gameObject.SetActive(!hideEmptyGroups);

        // Class icon
        var icon = container.Find(classValue.ToLowerCaseString());
        var tClass = pGroup.Find("mutation-class");

        tClass.GetComponent<Image>().sprite = icon;

        // Only a player class's first column shows its icon; Class.Empty and overflow columns make
        // it transparent.
        if (classValue == Class.Empty || _groups.Count > 1)
            tClass.GetComponent<Image>().color = Color.clear;

        // Layout
        var grid = t.GetComponent<VerticalLayoutGroup>();

        // Room for maxItemsInColumn rows of 24 units: 5 items, spacing 2 and padding 4 top and
        // bottom give 120 + 8 + 8 = 136.
        t.GetComponent<LayoutElement>().minHeight = 24 * maxItemsInColumn +
            grid.spacing * (maxItemsInColumn - 1) +
            grid.padding.top + grid.padding.bottom;
    }

    private void OnInserted(M_Mutation mutation)
    {
        if (simpleItems.ContainsKey(mutation))
            return;

        var classValue = mutation.classValue;

        // Any non-player class goes to the Class.Empty group.
        classValue = Const.PlayerClassValues.Contains(classValue) ? classValue : Class.Empty;

        var _container = groups[classValue];

        var parent = _container[_container.Count - 1];

        // When the last column is full, a new column is added for the class and the item goes
        // there.
        if (parent.childCount >= maxItemsInColumn)
        {
            CreateGroup(classValue);

            parent = _container[_container.Count - 1];
        }

        var pMutation = Instantiate(simpleMutationPrefab, parent).GetComponent<Transform>();

        pMutation.GetComponentInChildren<V_Mutation>().Init(mutation, 0);

        // Reactive ids follow the mutation's position in the model list, unlike the fixed 0 passed
        // to Init.
        var index = mutationsModel.simpleMutations.IndexOf(mutation);

        pMutation.SetReactiveIds(index);

        simpleItems.Add(mutation, pMutation);

        // Shows the column even when hideEmptyGroups hid it.
        parent.parent.gameObject.SetActive(true);
    }

    protected override void OnAfterEnabled()
    {
        MBUtils.SyncTransforms();
    }
}
