/*
 * Keeps a pooled strip of status views for the currently selected unit. Selecting a unit releases
 * every shown view, draws the unit's statuses, and redraws whenever a status is inserted. Views
 * come from a stack of released instances or from a new prefab copy. The dictionary maps each
 * shown status to its view so redraws reuse it, and the list holds views in display order and
 * drives a wrap-around navigation ring. Preload fills the static icon tables that V_Status reads.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

public class V_Statuses : MonoBehaviour
{
    #region Editor Properties
    [SerializeField] private GameObject statusPrefab;
    #endregion

    private readonly Stack<V_Status> stack = new Stack<V_Status>();
    private readonly List<V_Status> list = new List<V_Status>();
    private readonly Dictionary<M_Status, V_Status> dict = new Dictionary<M_Status, V_Status>();
    private Navigator navigator;
    private M_Unit unit;
    private SubscriptionToken insertedSubscription;
    private ListObservable<M_Status>.InsertedDelegate insertedDelegate;

    private async UniTaskVoid Preload()
    {
        var images = await MultiAssetContainer<Sprite>.Get("Icons/Statuses", AssetPackType.Folder).LoadAsync();
        // Checked after the await, so only the first instance to finish loading builds the tables.
        if (V_Status.iconNames != null)
            return;
        V_Status.iconNames = new Dictionary<string, string>();
        V_Status.timerNames = new Dictionary<string, string>();
        for (var i = 0; i < images.Count; i++)
        {
            if (images[i].name.Length < 2)
                continue;
            // Each sprite name is split: the key drops the last two characters and the timer key
            // is the last one. A name like poison_2 gives key poison and timer key 2.
            var key = images[i].name.Substring(0, images[i].name.Length - 2);
            var timerKey = images[i].name.Substring(images[i].name.Length - 1);
            V_Status.iconNames[key] = images[i].name;
            V_Status.timerNames[key] = timerKey;
        }
    }

    private void Awake()
    {
        Preload().Forget();
        navigator = GetComponent<Navigator>();
        insertedDelegate = OnInserted;
    }

    private void Start()
    {
        BaseServices.Variables.GetVariable<M_Unit>("session.player.selected").Subscribe(OnSelected);
    }

    private void OnSelected(M_Unit unit)
    {
        this.unit = unit;
        insertedSubscription.Unsubscribe();
        ReleaseAll();
        if (unit == null)
            return;
        ShowStatuses();
        insertedSubscription = unit.Get<CList<M_Status>>(M_Unit._statuses).Cast<ListObservable<M_Status>>().SubscribeToInserted(insertedDelegate);
        if (Global.Root.gameTime.stopped)
            MBUtils.SyncTransforms();
    }

    private void OnInserted(M_Status a)
    {
        ShowStatuses();
    }

    private void ShowStatuses()
    {
        if (unit == null || unit.disposed)
            return;
        // Only the list is cleared; the dictionary keeps existing views, so statuses still present
        // are reused without a second Init.
        list.Clear();
        var statuses = unit.statuses;
        for(var i = 0; i < statuses.Count; i++)
            ShowStatus(statuses[i]);
        SetupNavigables();
    }

    private void ShowStatus(M_Status status, M_CombinedStatus combined = null)
    {
        // A hidden status gets no view, but its children are still visited; each child is timed by
        // the combined parent passed down.
        if (!status.hidden)
        {
            if (!dict.TryGetValue(status, out var view))
            {
                view = stack.Count > 0 ? stack.Pop() : CreateNew();
                view.Init(status, combined ?? status);
                dict[status] = view;
            }
            // Moving each view to the last sibling makes the hierarchy order follow this pass's
            // list order.
            view.transform.SetAsLastSibling();
            list.Add(view);
        }
        if (status is M_CombinedStatus combinedStatus)
        {
            for (var i = 0; i < combinedStatus.children.Count; i++)
                ShowStatus(combinedStatus.children[i], combinedStatus);
        }
    }

    private V_Status CreateNew()
    {
        var view = Instantiate(statusPrefab, transform).GetComponent<V_Status>();
        view.Setup(this);
        return view;
    }

    public void Release(V_Status view, M_Status model)
    {
        // Views not currently shown are ignored, so releasing the same view twice cannot push it
        // onto the stack twice.
        if (!list.Contains(view))
            return;
        list.Remove(view);
        dict.Remove(model);
        stack.Push(view);
    }

    private void ReleaseAll()
    {
        // Walks backwards so RemoveAt never shifts an entry not yet visited.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            list[i].Clear();
            stack.Push(list[i]);    
            list.RemoveAt(i);
        }
        dict.Clear();
    }

    private void SetupNavigables()
    {
        for (var i = 0; i < list.Count; i++)
        {
            var current = list[i].GetComponent<Navigable>();
            // The first view links left to the last one, closing a ring. With three views, view 0
            // links left to view 2 and view 2 right to view 0; a single view links to itself.
            var left = (i == 0 ? list[list.Count - 1] : list[i - 1]).GetComponent<Navigable>();
            current.left = left;
            left.right = current;
        }
        if(list.Count > 0)
            navigator.SetDefault(list[0].GetComponent<Navigable>(), true);
    }
}
