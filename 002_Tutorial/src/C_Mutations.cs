/*
 * Runs one team's mutations: a grid of width*height upgradable slots plus a list of simple
 * mutations. For a new game it builds the grid models from the "Mutations" JSON and links each to
 * its up, right and down neighbors. It then creates a "C_<name>Mutation" controller for each model
 * and adds the "SimpleMutations" entries. It also keeps a treasure pool for the current level,
 * which is rebuilt when rooms change. This pool maps each (name, subType) pair to its template and
 * to the classes not yet taken. Held simple mutations and shop items are removed from it.
 * TryGetTreasureParameters draws from the pool, ReserveMutation and UnreserveMutation take classes
 * out or put them back, and pooled collections are released when the model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_Mutations {
    private M_Mutations model;
    private M_Team team;
    private M_Session session;
    /// <summary>
    /// Maps each treasure template of the level to the classes still free for it; Class.Empty in a
    /// list stands for all classes.
    /// </summary>
    private Dictionary<JObject, List<Class>> _availableMutations = DictionaryPool<JObject, List<Class>>.Claim();
    /// <summary>
    /// Looks up a treasure template by the mutation's (name, subType) pair.
    /// </summary>
    private Dictionary<(string, string), JObject> _mutationsMap = DictionaryPool<(string, string), JObject>.Claim();

    public C_Mutations(M_Mutations _model, M_Team _team, JToken json, bool fromSave) {
        model = _model;
        model.OnDispose += OnDispose;
        model.controller = this;
        team = _team;
        session = Global.Root.session;

        // Only the ally team's instance is registered as the shared Services.Mutations.
        if (team.identity == Team.Ally) {
            Services.Mutations = this;
        }

        if (!fromSave) {
            model.width = json.Value<int>("Width");
            model.height = json.Value<int>("Height");

            // The grid starts as all nulls so CreateModels can store models at index y * width +
            // x.
            for (int i = 0; i < model.width * model.height; i++) {
                model.upgradableMutations.Add(null);
            }
        
            CreateModels(json);
        }

        // Controllers are created for new and saved games alike; only a new game builds the models
        // first.
        CreateControllers(fromSave);
        
        if (!fromSave) {
            CreateSimpleMutations(json);
        } else {
            OnLevelChange(session.rooms);
        }
        if (session.mode != GameMode.KingOfTheHill) {
            // Outside King of the Hill, each change to the session's rooms rebuilds the treasure
            // pool.
            session.Get(M_Session._rooms).Subscribe(OnLevelChange);
        }
    }
    
    /// <summary>
    /// Each class list is released before the dictionary that holds it.
    /// </summary>
    protected virtual void OnDispose() {
        foreach (KeyValuePair<JObject,List<Class>> kvp in _availableMutations) {
            ListPool.Release(kvp.Value);
        }
        DictionaryPool<JObject, List<Class>>.Release(_availableMutations);
        DictionaryPool<(string, string), JObject>.Release(_mutationsMap);
    }

    private void OnLevelChange(M_Rooms _rooms) {
        // A null rooms value or a disposed model leaves the pool unchanged.
        if (_rooms == null || model.disposed) return;

        foreach (KeyValuePair<JObject,List<Class>> kvp in _availableMutations) {
            ListPool.Release(kvp.Value);
        }
        _availableMutations.Clear();
        _mutationsMap.Clear();

        // Treasures are looked up per level at index currentLevel - 1, so level 2 reads entry 1. A
        // null entry leaves the pool empty.
        int[] treasures = session.levels.treasures[session.levels.currentLevel - 1];
        if (treasures == null) return;
        for (int i = 0; i < treasures.Length; i++) {
            if (session.data.mutations.templates.TryGetValue(treasures[i], out JObject parameters)) {
                string name = parameters.GetOneOf<string>(null, "Name", "name");
                string subType = parameters.GetOneOf<string>(null, "SubType", "subType");
                // A StatBonus with no SubType uses its Stat value instead. That value is written
                // back into the template so later lookups by (name, subType) agree.
                if (name == "StatBonus" && subType == null) {
                    parameters["SubType"] = subType = parameters.GetOneOf<string>(null, "Stat", "stat");
                }
                // Dictionary.Add throws on a repeated key, so each (name, subType) pair may appear
                // only once in a level's treasure list.
                _mutationsMap.Add((name, subType), parameters);
                List<Class> classes = ListPool<Class>.Claim();
                _availableMutations.Add(parameters, classes);
                // A template with no class key counts as "all", which becomes Class.Empty.
                ExtractClasses(parameters.GetOneOf("all", "class", "Class"), classes);
            }
        }

        // Classes already held as simple mutations, and those already offered in shops, are
        // removed from the pool.
        for (int i = 0; i < model.simpleMutations.Count; i++) {
            ReserveMutation(model.simpleMutations[i]);
        }

        List<M_Mutation> shopItems = ListPool<M_Mutation>.Claim();

        _rooms.controller.PopulateFromShops(shopItems);
        for (int i = 0; i < shopItems.Count; i++) {
            M_Mutation mutation = shopItems[i];
            if (mutation.name != null) {
                ReserveMutation(mutation);
            }
        }

        ListPool<M_Mutation>.Release(shopItems);
    }

    /// <summary>
    /// "random" (checked first, case-insensitive) adds every upgraded class value. A comma list
    /// such as "x, y" adds each trimmed name. "all" adds Class.Empty, and any other string is
    /// parsed as one class.
    /// </summary>
    private void ExtractClasses(string classString, ICollection<Class> classes) {
        if (string.Compare(classString, "random", StringComparison.OrdinalIgnoreCase) == 0) {
            for (int j = 0; j < Const.UpgradedClassValues.Count; j++) {
                classes.Add(Const.UpgradedClassValues[j]);
            }
        } else if (classString.Contains(",")) {
            string[] classNames = classString.Split(',');
            for (int j = 0; j < classNames.Length; j++) {
                classes.Add(EnumUtils.ToEnum<Class>(classNames[j].Trim()));
            }
        } else if (string.Compare(classString, "all", StringComparison.OrdinalIgnoreCase) == 0) {
            classes.Add(Class.Empty);
        } else {
            classes.Add(EnumUtils.ToEnum<Class>(classString));
        }
    }

    public bool ReserveMutation(M_Mutation mutation) {
        return ReserveMutation(mutation.name, mutation.subType, mutation.classValue);
    }

    /// <summary>
    /// Returns false when no template matches. Otherwise it removes one occurrence of the class and
    /// reports whether it was present.
    /// </summary>
    private bool ReserveMutation(string name, string subType, Class @class) {
        if (!_mutationsMap.TryGetValue((name, subType), out JObject treasureJson)) {
            return false;
        }
        return _availableMutations[treasureJson].Remove(@class);
    }

    public bool UnreserveMutation(M_Mutation mutation) {
        // Unnamed or already bought mutations are never returned to the pool, and a class already
        // in the list is not added twice.
        if (mutation?.name == null || mutation.bought) return false;
        if (!_mutationsMap.TryGetValue((mutation.name, mutation.subType), out JObject treasureJson)) {
            return false;
        }
        List<Class> classes = _availableMutations[treasureJson];
        if (classes.Contains(mutation.classValue)) return false;
        classes.Add(mutation.classValue);
        return true;
    }

    /// <summary>
    /// Returns a random treasure from possible treasures on this level.
    /// </summary>
    public bool TryGetTreasureParameters(out JObject parameters) {
        // Only templates with at least one free class are candidates. A template is picked
        // uniformly, then one of its free classes.
        List<JObject> possible = ListPool<JObject>.Claim();

        foreach (KeyValuePair<JObject,List<Class>> kvp in _availableMutations) {
            if (kvp.Value.Count == 0) continue;
            possible.Add(kvp.Key);
        }

        if (possible.Count == 0) {
            parameters = null;
            Debug.LogError("No more treasures on level");
            return false;
        }
        
        int index = Global.rnd.Next(possible.Count);
        JObject treasureJson = possible[index];
        List<Class> availableClasses = _availableMutations[treasureJson];
        Class @class;
        if (availableClasses.Count == 1) {
            @class = availableClasses[0];
        } else {
            @class = Global.rnd.Element(availableClasses);
        }
        // The template is deep-cloned so it stays untouched. The chosen class goes under lowercase
        // "class" and "Class" is dropped. Picking does not remove the class from the pool;
        // ReserveMutation does that.
        parameters = (JObject) treasureJson.DeepClone();
        parameters["class"] = EnumUtils.ToString(@class);
        parameters.Remove("Class");

        ListPool<JObject>.Release(possible);

        // Returns true if there are still unselected mutations
        return true;
    }

    /// <summary>
    /// Resolves an "id" to its template and always replaces parameters with a clone, even when
    /// false is returned. It then picks a random class that no held simple mutation with the same
    /// name and subType already uses.
    /// </summary>
    public bool TryGetUniqueMutation(ref JObject parameters) {
        if (parameters.ContainsKey("id")) {
            parameters = session.data.mutations.templates[parameters.Value<int>("id")];
        }
        parameters = (JObject) parameters.DeepClone();
        string name = parameters.GetOneOf<string>(null, "name", "Name");
        string subType = parameters.GetOneOf<string>(null, "subType", "SubType");
        // The StatBonus fallback here only affects matching; unlike OnLevelChange, it does not
        // write SubType into parameters.
        if (name == "StatBonus" && subType == null) {
            subType = parameters.GetOneOf<string>(null, "Stat", "stat");
        }

        List<Class> dirtyClasses = ListPool<Class>.Claim();
        for (int i = 0; i < model.simpleMutations.Count; i++) {
            M_Mutation mutation = model.simpleMutations[i];
            if (mutation.name == name && mutation.subType == subType) {
                dirtyClasses.Add(mutation.classValue);
            }
        }

        HashSet<Class> freshClasses = HashSetPool<Class>.Claim();
        ExtractClasses(parameters.GetOneOf<string>(null, "class", "Class"), freshClasses);
        // Removing the classes already held leaves only fresh ones; if none are left, the result
        // is false.
        freshClasses.ExceptWith(dirtyClasses);
        ListPool<Class>.Release(dirtyClasses);

        if (freshClasses.Count == 0) {
            HashSetPool<Class>.Release(freshClasses);
            return false;
        }
        
        Class @class = Global.rnd.Element(freshClasses);
        parameters["class"] = EnumUtils.ToString(@class);
        parameters.Remove("Class");
        
        HashSetPool<Class>.Release(freshClasses);

        return true;
    }

    /// <summary>
    /// Marks every unbought shop item with the same name, subType and class as bought, then takes
    /// that class out of the pool.
    /// </summary>
    public void ReserveUnrelatedMutation(M_Mutation unrelatedMutation) {
        List<M_Mutation> shopItems = ListPool<M_Mutation>.Claim();
        session.rooms.controller.PopulateFromShops(shopItems, (a) => a?.name != null && !a.bought);
        for (int i = 0; i < shopItems.Count; i++) {
            M_Mutation mutation = shopItems[i];
            if (mutation.name == unrelatedMutation.name &&
                mutation.subType == unrelatedMutation.subType &&
                mutation.classValue == unrelatedMutation.classValue
            ) {
                mutation.Set(M_Mutation._bought, true);
            }
        }
        
        ListPool<M_Mutation>.Release(shopItems);

        ReserveMutation(unrelatedMutation);
    }

    private void CreateModels(JToken json) {
        // Each key is a position string imported as an int array [x, y]; the model type is
        // resolved as "M_<name>Mutation".
        var mutationsJsons = (IDictionary<string, JToken>) json["Mutations"];

        foreach (string position in mutationsJsons.Keys) {
            int[] coordinates = Model.Import<int[]>(position);
            Vector2Int vec = new Vector2Int(coordinates[0], coordinates[1]);
            
            string name = mutationsJsons[position].GetOneOf<string>(null, "Name", "name");
            string subType = mutationsJsons[position].GetOneOf<string>(null, "SubType", "subType");
            
            M_Mutation mutation =
                Activator.CreateInstance(Type.GetType("M_" + name + "Mutation")!) as M_Mutation;

            mutation.subType = subType;
            mutation.position = vec;
            mutation.team = team;
            // Every grid mutation starts available; SetupNeighbor then marks each linked neighbor
            // unavailable, so only slots that nothing links to stay open.
            mutation.available = true;

            Model.Populate(mutation, mutationsJsons[position]);

            this.model.upgradableMutations[vec.y * model.width + vec.x] = mutation;
        }
        
        // Neighbor indices are i - width + 1 (up), i + 1 (right) and i + width + 1 (down). With
        // width 4 and i = 5, these are 2, 6 and 10, stored in slots 0, 1 and 2.
        for (int i = 0; i < model.upgradableMutations.Count; i++) {
            M_Mutation mutation = model.upgradableMutations[i];
            if (mutation != null) {
                SetupNeighbor(mutation, mutation.up, 0, i - model.width + 1, 2);
                SetupNeighbor(mutation, mutation.right, 1, i + 1, 4);
                SetupNeighbor(mutation, mutation.down, 2, i + model.width + 1, 2);
            }
        }
    }
    
    /// <summary>
    /// Always appends a slot, so every grid mutation ends up with three neighbor and rnd entries. A
    /// slot is filled only if the side flag is set and the index lies inside the grid; its rnd
    /// value is drawn from 0 to rndCount - 1.
    /// </summary>
    private void SetupNeighbor(M_Mutation m, bool neighborExists, int index, int neighborIndex, int rndCount) {
        m.neighbors.Add(null);
        m.rnds.Add(0);
        if (neighborExists && neighborIndex >= 0 && neighborIndex < model.width * model.height) {
            m.neighbors[index] = model.upgradableMutations[neighborIndex];
            m.neighbors[index].available = false;
            m.rnds[index] = Global.rnd.Next(rndCount);
        }
    }

    private void CreateControllers(bool fromSave) {
        // Grid controllers are created before simple ones, and empty grid slots are skipped.
        for (int i = 0; i < model.upgradableMutations.Count; i++) {
            if (model.upgradableMutations[i] != null) {
                CreateController(model.upgradableMutations[i], fromSave);
            }
        }
        
        for (int i = 0; i < model.simpleMutations.Count; i++) {
            CreateController(model.simpleMutations[i], fromSave);
        }
    }

    public void CreateController(M_Mutation mutation, bool fromSave, JObject parameters = null) {
        // The controller type is resolved as "C_<name>Mutation" and is built with (mutation,
        // fromSave, parameters); its constructor attaches itself to the model.
        Activator.CreateInstance(Type.GetType("C_" + mutation.name + "Mutation"), mutation, fromSave, parameters);
    }

    private void CreateSimpleMutations(JToken json) {
        JArray simpleMutationsJsons = json.Value<JArray>("SimpleMutations");
        if (simpleMutationsJsons == null || simpleMutationsJsons.Count == 0) return;

        for (int i = 0; i < simpleMutationsJsons.Count; i++) {
            JObject simpleMutationJson = (JObject)simpleMutationsJsons[i];
            
            // Entries with a positive id are replaced by a unique clone of their template. An
            // explicit "class" on the original entry is then copied into "Class". Entries without
            // an id are used as written.
            if (simpleMutationJson.Get<int>("id") > 0) {
                string @class = simpleMutationJson.Value<string>("class");
                simpleMutationJson = session.data.mutations.templates[simpleMutationJson.Value<int>("id")];
                TryGetUniqueMutation(ref simpleMutationJson);
                if (@class != null) {
                    simpleMutationJson["Class"] = @class;
                }
            }
            
            AddSimpleMutation(simpleMutationJson);
        }
    }

    /// <summary>
    /// The controller gets the parameters and applies them itself, so the model is registered only
    /// after the controller has been built.
    /// </summary>
    public M_Mutation AddSimpleMutation(JObject parameters) {
        M_Mutation mutation = CreateSimpleMutation(parameters);
        CreateController(mutation, false, parameters);
        AddSimpleMutation(mutation);
        return mutation;
    }

    public void AddSimpleMutation(M_Mutation mutation) {
        model.simpleMutations.Add(mutation);
        // Both the count and the list are committed so observers of either field see the change.
        model.simpleMutationsCount++;
        model.Commit(M_Mutations._simpleMutationsCount);
        model.Commit(M_Mutations._simpleMutations);
    }

    public M_Mutation CreateSimpleMutation(JObject parameters, bool noController = false) {
        string name = parameters.GetOneOf<string>(null, "name", "Name");
        string subType = parameters.GetOneOf<string>(null, "subType", "SubType");
        string @class = parameters.GetOneOf<string>(null, "class", "Class");
        
        M_Mutation mutation = (M_Mutation) Activator.CreateInstance(Type.GetType("M_" + name + "Mutation")!);
        mutation.name = name;
        mutation.subType = name == "StatBonus" && subType == null
            ? subType = parameters.GetOneOf<string>(null, "Stat", "stat")
            : subType;
        if (@class != null) {
            mutation.classValue = EnumUtils.ToEnum<Class>(@class);
        }

        // Without a controller nothing else applies the parameters, so they are populated here.
        if (noController) {
            Model.Populate(mutation, parameters);
        }
        CreateSimpleMutation(mutation, noController);

        return mutation;
    }

    public void CreateSimpleMutation(M_Mutation mutation, bool noController = false) {
        mutation.team = team;
        // In the no-controller case, the simple flag, level 1, the icon and the tooltip are set
        // here. These are the steps a C_Mutation constructor would otherwise do.
        if (noController) {
            mutation.simple = true;
            mutation.level = 1;
            mutation.icon ??= C_Mutation<M_Mutation>.GetIconName(mutation);
            // The generic "statbonus" icon is replaced with one computed from the bonus and stat.
            if (mutation.icon == "statbonus") {
                if (mutation is M_StatBonusMutation statBonusMutation) {
                    mutation.icon = Utils.GetStatBonusIconName(statBonusMutation.bonus, statBonusMutation.stat);
                }
            }
            CreateTooltip(mutation);
        }
    }

    public static void CreateTooltip(M_Mutation mutation) {
        // The tooltip controller is closed over the model's runtime type, not over M_Mutation.
        Activator.CreateInstance(typeof(C_MutationTooltip<>).MakeGenericType(mutation.GetType()), mutation);
    }
}
