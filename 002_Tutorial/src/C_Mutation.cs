/*
 * Builds the controller that configures and upgrades one mutation model of type TMutationModel.
 * For each closed type, the static constructor reflects over public instance properties declared
 * below M_Mutation. It splits them into scalar values and ICList-typed lists, and pairs each
 * scalar with a list whose name nearly matches. It keeps that list's Item getter so later upgrades
 * can read one entry per level. An instance makes itself the model's controller and gives a new
 * model its icon, simple flag, level and cost. Upgrade spends gold, raises the level, unlocks
 * neighbors and passes the new level to the virtual UpgradeInternal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MEC;

public class C_Mutation<TMutationModel> : IC_Mutation where TMutationModel : M_Mutation {
    /// <summary>
    /// These static collections belong to each constructed generic type, so every TMutationModel
    /// gets its own property lists.
    /// </summary>
    protected static List<KeyValuePair<string, PropertyInfo>> properties = new List<KeyValuePair<string, PropertyInfo>>();
    /// <summary>
    /// Keyed by the scalar property's name; the value is the paired list property that holds one
    /// entry per level.
    /// </summary>
    protected static Dictionary<string, PropertyInfo> pluralProperties = new Dictionary<string, PropertyInfo>();
    protected static Dictionary<string, MethodInfo> indexers = new Dictionary<string, MethodInfo>();
    
    protected M_Session session;
    protected TMutationModel model;

    static C_Mutation() {
        Type mutationModelType = typeof(TMutationModel);
        Type baseMutationModelType = typeof(M_Mutation);
        PropertyInfo[] propertyInfos = mutationModelType.GetProperties(
            BindingFlags.Public | BindingFlags.Instance);
        List<KeyValuePair<string, PropertyInfo>> pluralPropertyInfos = ListPool<KeyValuePair<string, PropertyInfo>>.Claim();
        Dictionary<string, MethodInfo> pluralIndexers = DictionaryPool<string, MethodInfo>.Claim();

        for (int i = 0; i < propertyInfos.Length; i++) {
            PropertyInfo propertyInfo = propertyInfos[i];
            // Properties declared on M_Mutation itself are skipped; only those added by subclasses
            // are copied per level.
            if (propertyInfo.DeclaringType != baseMutationModelType && baseMutationModelType.IsAssignableFrom(propertyInfo.DeclaringType)) {
                if (typeof(ICList).IsAssignableFrom((propertyInfo.PropertyType))) {
                    pluralPropertyInfos.Add(new KeyValuePair<string, PropertyInfo>(propertyInfo.Name, propertyInfo));
                    // Keeps the getter of the list type's Item indexer, so the value for a level
                    // can be read by invoking it with an index.
                    pluralIndexers.Add(propertyInfo.Name, propertyInfo.PropertyType.GetProperty("Item").GetGetMethod());
                } else {
                    properties.Add(new KeyValuePair<string, PropertyInfo>(propertyInfo.Name, propertyInfo));
                }
            }
        }

        for (int j = 0; j < properties.Count; j++) {
            string singular = properties[j].Key;
            for (int k = 0; k < pluralPropertyInfos.Count; k++) {
                string plural = pluralPropertyInfos[k].Key;
                // A list pairs with a scalar when it is at most two characters longer and starts
                // with the scalar's name minus its last letter. For example, a scalar "energy" (6)
                // matches a list "energies" (8): the difference is 2 and it starts with "energ".
                // The first match wins.
                if (plural.Length - singular.Length <= 2 && plural.StartsWith(singular.Substring(0, singular.Length - 1))) {
                    pluralProperties[singular] = pluralPropertyInfos[k].Value;
                    indexers[singular] = pluralIndexers[plural];
                    break;
                }
            }
        }
        // The pooled temporary collections go back to their pools; only matched pairs stay in the
        // static dictionaries.
        ListPool<KeyValuePair<string, PropertyInfo>>.Release(pluralPropertyInfos);
        DictionaryPool<string, MethodInfo>.Release(pluralIndexers);
    }

    public static void CreateTooltip(TMutationModel _model) {
        new C_MutationTooltip<TMutationModel>(_model);
    }

    public C_Mutation(TMutationModel _model, bool fromSave, Newtonsoft.Json.Linq.JObject parameters) {
        session = Global.Root.session;

        this.model = _model;
        this.model.controller = this;

        if (!fromSave) {
            if (this.model.icon == null) {
                this.model.icon = GetIconName();
            }
            // A model with no costs is simple and fixed at level 1; otherwise its cost starts at
            // the first entry of costs.
            this.model.simple = this.model.costs.Count == 0;
            if (this.model.simple) {
                this.model.level = 1;
            } else {
                this.model.cost = this.model.costs[0];
            }
            if (parameters != null) {
                // Parameters are applied after the defaults so they can override them, including a
                // starting level.
                Model.Populate(this.model, parameters);
            }

            // A starting level above zero is not kept as is. The level is reset to 0 and the same
            // number of free upgrades is replayed later, so each step runs UpgradeInternal and
            // neighbor unlocking. For a level of 3, three free upgrades bring it back to 3.
            if (!this.model.simple && this.model.level > 0) {
                int level = this.model.level;
                this.model.level = 0;
                MECUtils.Delay(() => {
                    for (int i = 0; i < level; i++) {
                        this.Upgrade(true);
                    }
                    this.model.Commit();
                });
                
            }
            this.model.tooltip = new M_MutationTooltip {dirty = true};
        }

        CreateTooltip(this.model);
    }
    
    /// <summary>
    /// Does nothing when there are no costs. A paid upgrade needs the level to be below costs.Count
    /// and enough gold. With costs [10, 20] and level 0, the first upgrade charges 10 and sets cost
    /// to 20. The second charges 20 and sets cost to 0. A third is refused.
    /// </summary>
    public void Upgrade(bool free = false) {
        if (this.model.costs == null || this.model.costs.Count == 0) return;

        if (!free) {
            if (this.model.costs.Count <= this.model.level || session.gold < this.model.cost) {
                return;
            }
        }

        this.model.level++;

        if (!free) {
            session.Set(M_Session._gold, session.gold - this.model.cost);
        }
        
        // Reaching level 1 makes every non-null neighbor available; null neighbor slots are
        // skipped.
        if (this.model.level == 1) {
            for (int i = 0; i < this.model.neighbors.Count; i++) {
                this.model.neighbors[i]?.Set(M_Mutation._available, true);
            }
        }
        // The next cost is the entry at the new level, or 0 once the levels run out.
        if (this.model.costs.Count > this.model.level) {
            this.model.cost = this.model.costs[this.model.level];
        } else {
            this.model.cost = 0;
        }

        // Subclasses receive the level after it and the cost have been updated.
        UpgradeInternal(this.model.level);

        // If it's not from KotH and the team belongs to the player
        if (session.mode != GameMode.KingOfTheHill && this.model.team.identity == Team.Ally) {
            Services.SoundFX.PlayOneShot("coins");
        }
    }

    protected virtual void UpgradeInternal(int level) {
        
    }

    protected virtual bool IsApplicable(M_Unit unit) {
        // A mutation whose class is Class.Empty applies to every unit.
        return this.model.classValue == Class.Empty || unit.classValue == this.model.classValue;
    }
    
    protected string GetIconName() {
        return GetIconName(this.model);
    }

    /// <summary>
    /// With a subType, the icon is read from Meta.Mutations[name][subType]. Otherwise "Icon" is
    /// tried first, then "Default.Icon".
    /// </summary>
    public static string GetIconName(TMutationModel model) {
        Newtonsoft.Json.Linq.JToken mutationJson = Loader.data["Meta"]["Mutations"];
        return model.subType != null
            ? mutationJson[model.name][model.subType].Value<string>("Icon")
            : mutationJson[model.name].Get<string>("Icon") ?? mutationJson[model.name].Get<string>("Default.Icon");
    }
}
