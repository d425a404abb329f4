using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The class panel of the top bar: one group per class, a child named after the class, whose text
/// shows how many units of that class the team has. The panel hides while the class numbers are
/// hidden in the settings.
/// </summary>
public class V_UnitGroups : MonoBehaviour, IRootLoaded, ISessionStart, ISessionEnd
{
    #region Editor Properties
    [SerializeField] private GameObject panel;
    #endregion

    private readonly Dictionary<Class, GameObject> groups = new Dictionary<Class, GameObject>();
    private readonly Dictionary<Class, TMP_Text> counts = new Dictionary<Class, TMP_Text>();
    private M_Team team;
    private SubscriptionToken countSub;

    private void Awake()
    {
        foreach (Transform child in transform)
        {
            if (!Enum.TryParse<Class>(child.name, true, out var classValue))
                continue;
            groups[classValue] = child.gameObject;
            var count = child.GetComponentInChildren<TMP_Text>(true);
            if (count != null)
                counts[classValue] = count;
        }
    }

    public GameObject GetGroup(Class classValue)
    {
        groups.TryGetValue(classValue, out var group);
        return group;
    }

    public void OnRootLoaded(M_Root root)
    {
        root.settings.Get<bool>(M_Settings._hideClassNumbers).Subscribe(OnHide);
        OnHide(root.settings.hideClassNumbers);
    }

    public void OnSessionStart(M_Session session)
    {
        team = session.team;
        countSub.Unsubscribe();
        countSub = team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToCount(_ => Count());
        Count();
    }

    public void OnSessionEnd(M_Session session)
    {
        countSub.Unsubscribe();
        team = null;
    }

    private void OnHide(bool hide)
    {
        if (panel != null)
            panel.SetActive(!hide);
    }

    private void Count()
    {
        foreach (var pair in counts)
        {
            var n = 0;
            var units = team.units;
            for (var i = 0; i < units.Count; i++)
                if (units[i].classValue == pair.Key)
                    n++;
            pair.Value.text = n.ToString();
        }
    }
}
