/*
 * Builds unit models and views from session class data or from an item, adds controllers and
 * class-skill objects, wires reactive recalculation of derived stats, and fills or raises a unit's
 * stats from per-level JSON templates. A unit goes through CreateUnitModel, then CreateUnitView,
 * which needs the model, then PopulateUnitModel, which needs the view for the pathfinder radius.
 * CreateSubscriptions writes to unit.view.pathfinder, so the view must be reachable from the model
 * before any speed value changes. LevelUp depends on those subscriptions: it commits new maximums
 * and reads the recomputed totals back.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class CS_Units {
    public static M_Unit CreateUnitModel(Class classValue) {
        // Looks up the class entry twice, for "Prefab" and "Palette".
        string prefabName = Global.Root.session.data.units.classData[classValue]["Prefab"].Value<string>();
        M_Unit model = CreateUnitModel();
        model.classValue = classValue;
        model.prefabName = prefabName;
        model.palette = Global.Root.session.data.units.classData[classValue]["Palette"].Value<string>();

        return model;
    }

    /// <summary>
    /// Unlike the class overload, this one leaves palette unset and takes the prefab name from the
    /// item.
    /// </summary>
    public static M_Unit CreateUnitModel(M_Item item) {
        M_Unit model = CreateUnitModel();
        model.classValue = item.classValue;
        model.prefabName = item.unitPrefabName;

        return model;
    }

    /// <summary>
    /// Both public overloads go through this helper, so every model is constructed in one place.
    /// </summary>
    static M_Unit CreateUnitModel() {
        M_Unit model = new M_Unit(); // M_Unit created here, in CreateUnitModel

        return model;
    }

    public static async UniTask<V_Unit> CreateUnitView(Class classValue, M_Unit model) {
        return await CreateUnitView(Global.Root.session.data.units.classData[classValue]["Prefab"].Value<string>(), model);
    }

    public static async UniTask<V_Unit> CreateUnitView(M_Item item, M_Unit model) {
        return await CreateUnitView(item.unitPrefabName, model);
    }

    /// <summary>
    /// Loads the prefab from "Units/{prefabName}", then claims a pooled instance keyed by the same
    /// name and bound to the model.
    /// </summary>
    static async UniTask<V_Unit> CreateUnitView(string prefabName, M_Unit model) {
        GameObject unitPrefab = await AssetContainer<GameObject>.Get($"Units/{prefabName}").LoadAsync();

        return await Services.UnitPool.Claim(prefabName, unitPrefab, model); // V_Unit created here, in CreateUnitView
    }

    /// <summary>
    /// TryGetValue leaves data null for an unknown class, and data?. turns that into a null skill
    /// name. Either case yields a plain M_BaseCSGroup. A "Skill" of "Foo" instead creates
    /// M_FooCSGroup by reflection and stores "Foo" as its name.
    /// </summary>
    public static M_BaseCSGroup CreateClassSkill(Class classValue) {
        Global.Root.session.data.units.classData.TryGetValue(classValue, out JToken data);
        string skillName = data?.Get<string>("Skill", null);

        if (string.IsNullOrEmpty(skillName))
            return new M_BaseCSGroup { classValue = classValue };

        M_CSGroup csGroup =  Activator.CreateInstance(Type.GetType($"M_{skillName}CSGroup")) as M_CSGroup;
        csGroup.name = skillName;
        csGroup.classValue = classValue;

        return csGroup;
    }

    /// <summary>
    /// Pairs with CreateClassSkill: the name stored there selects the C_{name}CSGroup type. The
    /// controller instance is not kept here.
    /// </summary>
    public static void CreateClassSkillController(M_BaseCSGroup classSkill) {
        if (classSkill is M_CSGroup)
            Activator.CreateInstance(Type.GetType($"C_{classSkill.name}CSGroup"), classSkill);
        else
            new C_BaseCSGroup(classSkill);
    }

    /// <summary>
    /// Same as the one-argument overload, but also passes fromSave to the controller's constructor.
    /// </summary>
    public static void CreateClassSkillController(M_BaseCSGroup classSkill, bool fromSave) {
        if (classSkill is M_CSGroup)
            Activator.CreateInstance(Type.GetType($"C_{classSkill.name}CSGroup"), classSkill, fromSave);
        else
            new C_BaseCSGroup(classSkill, fromSave);
    }

    /// <summary>
    /// Both controllers get the same model and view; neither instance is stored here.
    /// </summary>
    public static void CreateControllers(M_Unit unit, V_Unit view) { // We have V_Unit here
        new C_UnitDungeon(unit, view);
        new C_Unit(unit, view);
    }

    /// <summary>
    /// Each handler recomputes a derived value from the new value plus the current values of the
    /// other inputs. Example: attackSpeed 2 and asMult 1.25 give attackPeriod 1 / 2.5 = 0.4.
    /// </summary>
    public static void CreateSubscriptions(M_Unit unit) {
        unit.Get(M_Unit._attackSpeed).Subscribe(value => 
                unit.Set(M_Unit._attackPeriod, 1f / (value * unit.asMult)));
        unit.Get(M_Unit._asMult).Subscribe(value =>
                unit.Set(M_Unit._attackPeriod, 1f / (unit.attackSpeed * value)));

        // Pathfinder speed is speed plus bonusSpeed, for example 3 + 0.5 = 3.5.
        unit.Get(M_Unit._speed).Subscribe(value => 
                unit.view.pathfinder.speed = value + unit.bonusSpeed);
        unit.Get(M_Unit._bonusSpeed).Subscribe(value =>
                unit.view.pathfinder.speed = unit.speed + value);

        // totalMaxHealth = (maxHealth + healthBonus) * healthMult, for example (100 + 20) * 1.5 =
        // 180.
        unit.Get(M_Unit._maxHealth).Subscribe(value =>
                unit.Set(M_Unit._totalMaxHealth, (value + unit.healthBonus) * unit.healthMult));
        unit.Get(M_Unit._healthBonus).Subscribe(value =>
                unit.Set(M_Unit._totalMaxHealth, (unit.maxHealth + value) * unit.healthMult));
        unit.Get(M_Unit._healthMult).Subscribe(value =>
                unit.Set(M_Unit._totalMaxHealth, (unit.maxHealth + unit.healthBonus) * value));
        // Only lowers current health when the total drops below it. A higher total never raises
        // health.
        unit.Get(M_Unit._totalMaxHealth).Subscribe(value =>{
            if (value < unit.health) {
                unit.Set(M_Unit._health, value);
            }
        });

        // Mana uses the same formula as health, but nothing clamps current mana to a lower total.
        unit.Get(M_Unit._maxMana).Subscribe(value =>
                unit.Set(M_Unit._totalMaxMana, (value + unit.manaBonus) * unit.manaMult));
        unit.Get(M_Unit._manaBonus).Subscribe(value =>
                unit.Set(M_Unit._totalMaxMana, (unit.maxMana + value) * unit.manaMult));
        unit.Get(M_Unit._manaMult).Subscribe(value =>
                unit.Set(M_Unit._totalMaxMana, (unit.maxMana + unit.manaBonus) * value));
        // When the Dead trait turns on, every status not yet disposed has its controller dispose
        // it. Iterating backwards keeps the indices valid if disposing removes entries from the
        // list.
        unit.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Dead, (dead) => {
            if (dead) {
                CList<M_Status> statuses = unit.statuses;

                for (int i = statuses.Count - 1; i >= 0; i--) {
                    M_Status status = statuses[i];

                    if (!status.disposed)
                        status.CallController((controller, model) => controller.Dispose(model));
                }
            }
        });
    }

    /// <summary>
    /// Player classes take numeric stats from the Novice template at this level, but avatar,
    /// attributes, size and skills come from their own class template. A non-null name, surname or
    /// gender replaces the generated one. Health above zero replaces the full health; the default
    /// of -1 keeps it.
    /// </summary>
    public static M_Unit PopulateUnitModel(M_Unit unit, int level, M_Item item, V_Unit view, string name = null, string surname = null, bool? gender = null, float health = -1) {
        M_Data data = Global.Root.session.data;
        JToken levelTemplate = data.units.templates[unit.classValue][level];
        JToken valueSource = levelTemplate;

        if (Const.PlayerClassValues.Contains(unit.classValue))
             valueSource = data.units.templates[Class.Novice][level];

        // With an item, avatar and attributes come from the item rather than the template's "meta"
        // block.
        if (item != null) {
            unit.item = item;
            unit.avatar = item.avatar;
            unit.attributes = item.attributes;
        } else {
            unit.avatar = levelTemplate["meta"].Get<string>("Avatar", null);
            unit.attributes = levelTemplate["meta"].Value<string>("Attrs").ToEnum<Attributes>();
        }

        unit.baseRange = valueSource.Get("Range", 0f);
        unit.level = level;
        unit.armor = valueSource.Get("Armor", 0f);
        unit.attackSpeed = valueSource.Get("AttackSpeed", 0f);
        // An attack speed of zero gives a float period of infinity.
        unit.attackPeriod = 1 / unit.attackSpeed;
        // Health, max health and total max health all start equal. The multipliers are reset to 1
        // on the following lines.
        unit.health = unit.maxHealth = unit.totalMaxHealth = valueSource.Get("Health", 0f);
        unit.mana = unit.maxMana = unit.totalMaxMana = valueSource.Get("Mana", 0f);
        unit.damage = valueSource.Get("Damage", 0f);
        unit.damageMult = unit.armorMult = unit.asMult = unit.healthMult = unit.manaMult = 1;
        unit.pixelSize = view.pathfinder.radius;
        // A positive item cell size overrides the template size.
        unit.cellSize = levelTemplate["meta"].Get("Size", 0);

        if (item != null && item.cellSize > 0)
            unit.cellSize = item.cellSize;

        unit.speed = valueSource.Get("Speed", 0f);

        // Resistance is given in percent, so 25 becomes 0.25. A null entry leaves the previous
        // value.
        if (valueSource["Resistance"].Type != JTokenType.Null)
            unit.resistance = valueSource.Get("Resistance", 0f) / 100;

        if (valueSource["GoldReward"].Type != JTokenType.Null) {
            unit.goldReward = valueSource.Get("GoldReward", 0f);
        }

        // The item's rewards are added on top of the template rewards.
        if (item != null)
            unit.goldReward += item.goldReward;

        if (valueSource["ExpReward"].Type != JTokenType.Null) {
            unit.expReward = valueSource.Get("ExpReward", 0f);
        }

        if (item != null)
            unit.expReward += item.expReward;

        if (item != null)
            CS_Item.ApplyBonus(unit, item, level);

        // Range is derived after ApplyBonus, from baseRange as it stands then. A baseRange of 0
        // gives 8; a baseRange of 3 gives 48.
        unit.range = unit.baseRange == 0 ? 8 : unit.baseRange * 16;
        // Without a gender argument, a random draw below 0.5 gives true.
        unit.gender = gender ?? Global.rnd.Value() < 0.5f;

        // Allies draw from the male or female name list by gender. Enemies get the key
        // "EnemyName.{class}".
        if (name != null)
            unit.name = name;
        else if (unit.teamIdentity == Team.Ally)
            unit.name = Global.rnd.Element(unit.gender ? data.units.maleNames : data.units.femaleNames);
        else unit.name = $"EnemyName.{unit.classValue}";

        // A random surname from the class list is assigned only when an item is present; otherwise
        // it stays null.
        if (surname != null)
            unit.surname = surname;
        else
            unit.surname = item != null ? Global.rnd.Element(data.units.surnames[unit.classValue]) : null;


        // Levels 1 to 4 read the threshold at index level - 1, so level 2 reads
        // experienceForLevels[1]. Higher levels keep the previous maxExperience.
        if (level < 5)
            unit.maxExperience = data.game.experienceForLevels[level - 1].Value<float>();

        // Checks keys "Skill1" and "Skill2". The list is created only when one exists, so skillIds
        // can stay null.
        for (int i = 1; i <= 2; i++) {
            string skillKey = $"Skill{i}";
            
            if (levelTemplate[skillKey] != null && levelTemplate[skillKey].Type != JTokenType.Null) {
                if (unit.skillIds == null)
                    unit.skillIds = new();

                unit.skillIds.Add(levelTemplate.Get(skillKey, 0));
            }
        }

        unit.isPlayerClass = Const.PlayerClassValues.Contains(unit.classValue);
        // hasClass requires an allied player class. canHaveItem also admits enemies spawned with
        // an item.
        unit.hasClass = unit.isPlayerClass && unit.teamIdentity == Team.Ally;
        unit.canHaveItem = unit.hasClass || (unit.teamIdentity == Team.Enemy && item != null);

        // Applied last, so it overrides the full health set from the template.
        if (health > 0)
            unit.health = health;


        return unit;
    }

    public static void LevelUp(M_Unit unit) {
        // Below level 4, the threshold is subtracted so any excess experience carries over.
        if (unit.level < 4)
            unit.experience -= unit.maxExperience;

        // The item bonus is removed for the old level before the increment and reapplied for the
        // new level further down.
        CS_Item.RemoveBonus(unit, unit.item, unit.level);
        int newLevel = ++unit.level;
        M_Effect effect = M_Effect.Get();
        effect.unit = unit;

        Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/lvlup");
        // The level-up effect's view receives the new level number.
        effect.view.SetInt("level", newLevel);

        if (newLevel < 5)
            unit.maxExperience = Global.Root.session.data.game.experienceForLevels[newLevel - 1].Value<float>();

        // Non-player classes only gain the level number, the effect and the threshold; their stats
        // stay unchanged but for the item's bonus, reapplied for the new level.
        if (!Const.PlayerClassValues.Contains(unit.classValue)) {
            CS_Item.ApplyBonus(unit, unit.item, newLevel);
            return;
        }

        JToken levelTemplate = Global.Root.session.data.units.templates[unit.classValue][newLevel];
        JToken valueSource = levelTemplate;

        if (Const.PlayerClassValues.Contains(unit.classValue))
             valueSource = Global.Root.session.data.units.templates[Class.Novice][newLevel];

        unit.baseRange = valueSource.Get("Range", 0f);
        unit.damage = valueSource.Get("Damage", 0f);
        unit.armor = valueSource.Get("Armor", 0f);
        unit.attackSpeed = valueSource.Get("AttackSpeed", 0f);
        float ratio;
        // Keeps the health ratio across the change. Example: 50/100 with a new total of 150 gives
        // 75. Committing _maxHealth first lets its subscription recompute totalMaxHealth before
        // that value is read.
        ratio = unit.health / unit.totalMaxHealth;
        unit.maxHealth = valueSource.Get("Health", 0f);
        unit.Commit(M_Unit._maxHealth);
        unit.health = unit.totalMaxHealth * ratio;
        // Mana keeps its ratio the same way health does.
        ratio = unit.mana / unit.totalMaxMana;
        unit.maxMana = valueSource.Get("Mana", 0f);
        unit.Commit(M_Unit._maxMana);
        unit.mana = unit.totalMaxMana * ratio;
        unit.speed = valueSource.Get("Speed", 0f);

        if (valueSource["Resistance"].Type != JTokenType.Null)
            unit.resistance = valueSource.Get("Resistance", 0f) / 100;

        // The bonus is applied before range is derived, as in PopulateUnitModel.
        CS_Item.ApplyBonus(unit, unit.item, newLevel);

        unit.range = unit.baseRange == 0 ? 8 : unit.baseRange * 16;

        if (valueSource["GoldReward"].Type != JTokenType.Null) {
            unit.goldReward = valueSource.Get("GoldReward", 0f);
        }

        if (valueSource["ExpReward"].Type != JTokenType.Null) {
            unit.expReward = valueSource.Get("ExpReward", 0f);
        }
    }
}
