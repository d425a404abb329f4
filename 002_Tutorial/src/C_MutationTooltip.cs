/*
 * Builds mutation tooltips by reflection. Once per closed T, the static constructor collects T's
 * own scalar properties, pairs each with a list property of nearly the same name, and caches that
 * list's indexer and a "next" key. OnNewLevel writes each scalar's value and, before the last
 * level, the list entry at the current level as the next value. Level changes of non-simple
 * mutations rerun it and rebuild.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

public static class TooltipUtils
{
    /// <summary>
    /// Maps an index to a reusable object[] { index } for MethodInfo.Invoke, so repeated indexer
    /// calls with the same index share one argument array across all tooltips.
    /// </summary>
    public static Dictionary<int, object[]> indexerParams = new Dictionary<int, object[]>();
}

public class C_MutationTooltip<T> : C_Tooltip<T> where T : M_Mutation
{
    private static readonly string[] subKeys = new[] { "Mutations.Description" };
    private static readonly ReactiveStringProperty[] subProps = new[] { M_MutationTooltip._description };

    static List<KeyValuePair<string, PropertyInfo>> properties;
    static Dictionary<string, PropertyInfo> pluralProperties;
    static Dictionary<string, MethodInfo> indexers;
    static Dictionary<string, string> nextStrings;

    static C_MutationTooltip()
    {
        properties = new List<KeyValuePair<string, PropertyInfo>>();
        pluralProperties = new Dictionary<string, PropertyInfo>();
        indexers = new Dictionary<string, MethodInfo>();
        nextStrings = new Dictionary<string, string>();

        var modelType = typeof(T);
        var staticType = typeof(M_Mutation);
        var modelProperties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        var plurals = ListPool<KeyValuePair<string, PropertyInfo>>.Claim(8);
        var plurIndex = DictionaryPool<string, MethodInfo>.Claim(4);
        for (var i = 0; i < modelProperties.Length; ++i)
        {
            var p = modelProperties[i];
            if (p.DeclaringType == staticType || !staticType.IsAssignableFrom(p.DeclaringType))
                continue;

            // Assume a plural property means property returns ICList
            if (typeof(ICList).IsAssignableFrom(p.PropertyType))
            {
                plurals.Add(new KeyValuePair<string, PropertyInfo>(p.Name, p));
                // C# indexers compile to a property named "Item", so this fetches the list's
                // indexer getter for later Invoke calls.
                plurIndex.Add(p.Name, p.PropertyType.GetProperty("Item").GetGetMethod());
            }
            else
                properties.Add(new KeyValuePair<string, PropertyInfo>(p.Name, p));
        }

        for (var i = 0; i < properties.Count; ++i)
        {
            var p = properties[i].Key;
            for (var j = 0; j < plurals.Count; ++j)
            {
                var k = plurals[j].Key;
                // To pair a scalar with a list, drop the scalar's last character and require the
                // list name to start with the rest and be at most two characters longer than the
                // scalar. For example, "damage" gives "damag", which matches "damages" but not
                // "damageBonuses", and the first match wins.
                var basePlural = p.Substring(0, p.Length - 1);
                if (k.Length - p.Length <= 2 && k.StartsWith(basePlural))
                {
                    pluralProperties[p] = plurals[j].Value;
                    indexers[p] = plurIndex[k];
                    break;
                }
            }
            // Built for every scalar, paired or not, so "damage" becomes "nextDamage".
            nextStrings[p] = "next" + char.ToUpperInvariant(p[0]) + p.Substring(1);
        }

        ListPool<KeyValuePair<string, PropertyInfo>>.Release(plurals);
        DictionaryPool<string, MethodInfo>.Release(plurIndex);
    }

    public C_MutationTooltip(T _model) : base("Mutations.Title", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_MutationTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(T _model)
    {
        if (_model.simple)
            return;

        _model.Get(M_Mutation._level).Subscribe(level =>
        {
            model.parameters["level"] = level;
            // The level counts as last once it reaches the number of costs, so with three costs,
            // level 3 is last.
            var isLast = _model.level >= _model.costs.Count;
            model.parameters["last"] = isLast;
            OnNewLevel(_model, isLast);
            Build();
        });
    }

    protected override void InitParameters(T _model)
    {
        model.parameters["name"] = _model.name;
        model.parameters["subType"] = _model.subType;
        model.parameters["simple"] = _model.simple;
        model.parameters["level"] = _model.level;
        var isLast = _model.level >= _model.costs.Count;
        model.parameters["last"] = _model.level >= _model.costs.Count;
        model.parameters["class"] = _model.classValue;
        ((M_MutationTooltip)model).classValue = _model.classValue;
        OnNewLevel(_model, isLast);
    }

    protected virtual void OnNewLevel(T _model, bool last)
    {
        for (var i = 0; i < properties.Count; ++i)
        {
            var key = properties[i].Key;
            var hasIndexer = indexers.TryGetValue(key, out var indexer);
            // Unpaired scalars, and any level above 0, use the property's own value. At level 0 a
            // paired scalar instead shows list entry 0, and it is left unset when costs is null.
            if (!hasIndexer || _model.level > 0)
                model.parameters[key] = properties[i].Value.GetValue(_model);
            else if (_model.level == 0 && _model.costs != null)
            {
                if (!TooltipUtils.indexerParams.TryGetValue(0, out var keys))
                {
                    keys = new object[] { 0 };
                    TooltipUtils.indexerParams.Add(0, keys);
                }
                model.parameters[key] = indexer.Invoke(pluralProperties[key].GetValue(_model), keys);
            }

            // indexer stays null when the scalar has no paired list, so only paired scalars get a
            // next value, and none is set on the last level.
            if (last || indexer == null)
                continue;

            if (!TooltipUtils.indexerParams.TryGetValue(_model.level, out var indexerParam))
            {
                indexerParam = new object[] { _model.level };
                TooltipUtils.indexerParams.Add(_model.level, indexerParam);
            }
            // With damages [10, 20, 30] at level 1, nextDamage is damages[1] = 20.
            model.parameters[nextStrings[key]] = indexer.Invoke(pluralProperties[key].GetValue(_model), indexerParam);
        }
    }
}
