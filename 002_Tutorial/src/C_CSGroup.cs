/*
 * Base controller for a class-skill group. It loads per-level parameters from the session
 * templates and works out which level the current human count unlocks. When that level changes, it
 * calls the subclass's Deactivate and Activate. Subclasses read their parameter lists in Init,
 * which runs inside this constructor, so those lists are ready before the subclass constructor
 * body runs.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

public abstract class C_CSGroup<TModel> : C_BaseCSGroup<TModel> where TModel : M_CSGroup
{
    protected string typeName;

    /// <summary>
    /// Each template entry for model.name is one level, in order. Param1 to Param5 are appended
    /// only when present and non-null, so a param list can be shorter than humansRequired.
    /// </summary>
    public C_CSGroup(TModel _model) : base(_model)
    {
        model = _model;
        typeName = model.GetType().ToString();
        model.level = -1;

        foreach (JObject json in Global.Root.session.data.classSkills.templates[model.name])
        {
            model.humansRequired.Add(json.Get<int>("HumansRequired"));

            if (json.ContainsKey("Param1") && json["Param1"].Type != JTokenType.Null) model.param1.Add(json.Get<float>("Param1"));
            if (json.ContainsKey("Param2") && json["Param2"].Type != JTokenType.Null) model.param2.Add(json.Get<float>("Param2"));
            if (json.ContainsKey("Param3") && json["Param3"].Type != JTokenType.Null) model.param3.Add(json.Get<float>("Param3"));
            if (json.ContainsKey("Param4") && json["Param4"].Type != JTokenType.Null) model.param4.Add(json.Get<float>("Param4"));
            if (json.ContainsKey("Param5") && json["Param5"].Type != JTokenType.Null) model.param5.Add(json.Get<float>("Param5"));
        }

        Init();
        model.OnDispose += OnDispose;
    }

    /// <summary>
    /// Restore path: templates are not reloaded and level is not reset, so the model's lists and
    /// level must already hold their saved values.
    /// </summary>
    public C_CSGroup(TModel _model, bool fromSave) : base(_model, fromSave)
    {
        model = _model;
        Init();
        model.OnDispose += OnDispose;
    }

    protected virtual void Init()
    {

    }

    protected virtual void OnDispose()
    {

    }

    /// <summary>
    /// Level is the highest index whose threshold the count meets. With thresholds [3,5,8], old 4
    /// gives level 0 and count 6 gives level 1, so Deactivate runs and then Activate at level 1.
    /// Count 2 gives -1, so only Deactivate runs and active becomes false.
    /// </summary>
    protected override void OnHumanCountChanged(int count, int old)
    {
        int level = -1, newLevel = -1;
        for (int i = 0; i < model.humansRequired.Count; i++)
        {
            if (old >= model.humansRequired[i]) level = i;
            if (count >= model.humansRequired[i]) newLevel = i;
        }

        if (level == newLevel) return;

        if (level > -1) Deactivate();
        model.level = newLevel;
        model.active = newLevel > -1;
        if (newLevel > -1) Activate();
    }

    protected abstract void Deactivate();
    protected abstract void Activate();

    /// <summary>
    /// Orders units by the x+y of their transform position, ascending.
    /// </summary>
    public static Comparison<M_Unit> positionComparison = (M_Unit h1, M_Unit h2) =>
    {
        Vector3 pos1 = h1.view.tr.position;
        Vector3 pos2 = h2.view.tr.position;
        float center1 = pos1.x + pos1.y, center2 = pos2.x + pos2.y;
        if (center1 > center2) return 1;
        else if (center1 < center2) return -1;
        else return 0;
    };

    /// <summary>
    /// distanceComparison reads this reference point, so set it before sorting. Being static in a
    /// generic class, there is one copy per TModel.
    /// </summary>
    public static Vector3 refPos;
    public static Comparison<M_Unit> distanceComparison = (M_Unit h1, M_Unit h2) =>
    {
        float distance1 = Vector3.SqrMagnitude(refPos - h1.view.tr.position);
        float distance2 = Vector3.SqrMagnitude(refPos - h2.view.tr.position);
        if (distance1 > distance2) return 1;
        else if (distance1 < distance2) return -1;
        else return 0;
    };
}
