/*
 * Pools health-bar views for units and keeps separate stacks of idle bars for small units and for
 * units with cellSize above 1. OnRootLoaded registers the instance in Services, stores the
 * settings and subscribes to them. Create reads those settings, so it must run after OnRootLoaded.
 * Update moves every active bar each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class V_HealthBars : MonoBehaviour, IRootLoaded, ISessionStart
{
    public GameObject smallPrefab;
    public GameObject bigPrefab;
    public Transform container;
	
	Stack<V_HealthBar> smallBarStack  = new Stack<V_HealthBar>();
    Stack<V_HealthBar> bigBarStack  = new Stack<V_HealthBar>();
    HashSet<V_HealthBar> allBars  = new HashSet<V_HealthBar>();
    List<V_HealthBar> activeBars  = new List<V_HealthBar>();  


    bool enable = true;

    M_Settings settings;

    bool alwaysShow;
    bool shown;    
    /// <summary>
    /// The container is active only while enable is true and shown differs from alwaysShow, so with
    /// alwaysShow set, Show hides the bars and Hide shows them.
    /// </summary>
    public void Show()
    {        
        shown = true;
        this.container.gameObject.SetActive(enable && !alwaysShow);
    }

    public void Hide()
    {        
        shown = false;
        this.container.gameObject.SetActive(enable && alwaysShow);
    }

    /// <summary>
    /// Reapplies the last Show or Hide call so the new flag takes effect at once.
    /// </summary>
    public void Enable(bool value)
    {
        enable = value;
        if (shown) Show();
        else Hide();
    }
  
    public void OnRootLoaded(M_Root root)
    {
        Services.HealthBars = this;

        settings = root.settings;
        // Each change of this setting also calls Hide, which resets shown to false.
        settings.Get(M_Settings._hpBars).Subscribe(value => { alwaysShow = value; Hide(); });
        settings.Get(M_Settings._showLevels).Subscribe(value => 
        {
            if (root.session != null)
            {
                foreach (var item in allBars)
                {
                    // Levels appear only in the Dungeon stage and only while the setting is on.
                    item.ShowLevel(root.session.stage == SessionStage.Dungeon && value);
                }
            }
        });
        alwaysShow = settings.hpBars;
        Hide();      
    }

    public void OnSessionStart(M_Session _session)
    {     
        _session.Get(M_Session._stage).Subscribe(s =>
        {
            foreach (var item in allBars)
            {
                item.ShowLevel(s == SessionStage.Dungeon && settings.showLevels);
            }
        }); 
    }

    public V_HealthBar Create(V_Unit view, M_Unit model)
    {
        V_HealthBar bar;

        // A unit with cellSize 2 takes a big bar, and one with cellSize 1 takes a small bar.
        bool big = model.cellSize > 1;
        if (!big && smallBarStack.Count > 0)
        {
            bar = smallBarStack.Pop();
        }
        else
        if (big && bigBarStack.Count > 0)
        {
            bar = bigBarStack.Pop();
        }
        else
        {
            if (big)
            bar = GameObject.Instantiate(bigPrefab, container).GetComponent<V_HealthBar>();
            else
            bar = GameObject.Instantiate(smallPrefab, container).GetComponent<V_HealthBar>();
            // Pooled bars are already in allBars, so level updates also reach idle bars.
            allBars.Add(bar);
        }

        bar.Init(view, model, this);
        bar.ShowLevel(Global.Root.session.stage == SessionStage.Dungeon && settings.showLevels);
        activeBars.Add(bar);
        return bar;
    }
    /// <summary>
    /// The caller's big flag picks the stack, so it should match the size Create used.
    /// </summary>
    public void Release(V_HealthBar bar, bool big)
    {
        if (big)  bigBarStack.Push(bar);
        else smallBarStack.Push(bar);        
        activeBars.Remove(bar);
    }

    private void Update() 
    {        
        // Iterating from the end means that a bar removed from activeBars during its Move call
        // does not shift the indexes still to be visited.
        for (var i = activeBars.Count - 1;  i >=0;  i--)         
        {
            activeBars[i].Move(false);
        }    
    }
}
