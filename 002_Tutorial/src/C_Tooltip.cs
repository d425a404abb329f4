/*
 * Renders a tooltip model's parameter dictionary into localized text and batches the rebuilds.
 * Init attaches the controller to the model, hooks language changes and disposal, runs the
 * subclass's subscriptions, and fills or restores the parameters. Build queues the tooltip, and a
 * single deferred pass per closed T renders every queued tooltip after the frame's late update and
 * marks each model dirty.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

public abstract class C_Tooltip
{
    /// <summary>
    /// The ignored string parameter lets Build be passed directly as the language-change callback.
    /// </summary>
    public abstract void Build(string _ = null);
}

public abstract class C_Tooltip<T> : C_Tooltip
{
    /// <summary>
    /// Because these fields are static in a generic class, the queue and the building flag exist
    /// once per closed T and are shared by all tooltips of that model type.
    /// </summary>
    private static Queue<C_Tooltip<T>> queue = new Queue<C_Tooltip<T>>();

    private string key;
    private string[] subKeys;
    private ReactiveStringProperty[] subProps;
    protected M_Tooltip model;
    private static bool building;
    private bool localBuilding;

    public C_Tooltip(string _key, string[] _subKeys = null, ReactiveStringProperty[] _subProps = null)
    {
        key = _key;
        subKeys = _subKeys;
        subProps = _subProps;
    }

    protected void Init(T _model)
    {
        model.controller = this;
        BaseServices.Language.Subscribe(Build);
        model.OnDispose += OnDispose;
        CreateSubscriptions(_model);

        // An existing dictionary is kept and InitParameters is skipped for it; only the
        // string-held enum values below are converted back.
        if (model.parameters == null)
        {
            model.parameters = DictionaryPool<string, object>.Claim(4);
            InitParameters(_model);
        }
        else
        {
            if (model.parameters.TryGetValue("class", out object rawClass) && rawClass is string srClass)
                model.parameters["class"] = EnumUtils.ToEnum<Class>(srClass);

            if (model.parameters.TryGetValue("stat", out object rawStat) && rawStat is string srStat)
                model.parameters["stat"] = EnumUtils.ToEnum<Stat>(srStat);

            if (model.parameters.TryGetValue("skillType", out object rawSkillType) && rawSkillType is string srSkillType)
                model.parameters["skillType"] = EnumUtils.ToEnum<SkillType>(srSkillType);
        }

        Build();
    }

    protected abstract void CreateSubscriptions(T _model);
    protected abstract void InitParameters(T _model);

    private void OnDispose()
    {
        BaseServices.Language.Unsubscribe(Build);
        if (model.parameters != null)
            DictionaryPool.Release<string, object>(model.parameters);
        model.parameters = null;
        model.OnDispose -= OnDispose;
    }

    public override void Build(string _ = null)
    {
        // localBuilding keeps a tooltip from being queued twice, and building keeps a second pass
        // from starting.
        if (localBuilding) return;
        localBuilding = true;
        queue.Enqueue(this);
        if (building) return;
        building = true;
        _Build().Forget();
    }

    private static async UniTaskVoid _Build()
    {
        await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);

        // Only tooltips queued before the pass resumes are handled here, and clearing
        // localBuilding after each lets that tooltip be queued again.
        var toRebuild = queue.Count;
        for (var i = 0; i < toRebuild; i++)
        {
            var toolTip = queue.Dequeue();
            toolTip.LocalBuild();
            toolTip.localBuilding = false;
        }

        building = false;
    }

    private void LocalBuild()
    {
        if (model.disposed)
            return;
        if (key != null)
        {
            bool isRaw;
            M_Tooltip._text.Set(model, TextUtils.HandleText(BaseServices.Language.Get(key), out isRaw, model.parameters));
        }
        if (subKeys != null)
            for (var i = subKeys.Length - 1; i >= 0; --i)
            {
                bool isRaw;
                var text = TextUtils.HandleText(BaseServices.Language.Get(subKeys[i]), out isRaw, model.parameters);
                // subProps must be index-paired with subKeys and at least as long. A sub-text is
                // stored only when isRaw is true, and null otherwise.
                subProps[i].Set(model, isRaw ? text : null);
            }
        model.Set(M_Tooltip._dirty, true);
    }
}
