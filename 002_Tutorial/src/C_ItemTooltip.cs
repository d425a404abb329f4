/// <summary>
/// Fills an item tooltip's parameters from the item's name, quality and stat bonuses. It drives
/// nine sub-texts, a warning and eight bonus lines, through the base class's index-paired sub-key
/// and sub-property arrays. Stats are read once at construction, and only the cantBeGiven flag is
/// subscribed to and can change afterwards.
/// </summary>
public class C_ItemTooltip : C_Tooltip<M_Item>
{
    private static readonly string[] subKeys = new[] {
        "Items.Warning",
        "Items.Bonus.Damage",
        "Items.Bonus.Range",
        "Items.Bonus.Armor",
        "Items.Bonus.AS",
        "Items.Bonus.Health",
        "Items.Bonus.Resistance",
        "Items.Bonus.Mana",
        "Items.Bonus.Speed"
    };
    /// <summary>
    /// Must stay index-aligned with subKeys, since LocalBuild writes the text for subKeys[i] into
    /// subProps[i]; for example, "Items.Bonus.AS" pairs with _attackSpeedText.
    /// </summary>
    private static readonly ReactiveStringProperty[] subProps = new[] {
        M_ItemTooltip._warningText,
        M_ItemTooltip._damageText,
        M_ItemTooltip._rangeText,
        M_ItemTooltip._armorText,
        M_ItemTooltip._attackSpeedText,
        M_ItemTooltip._healthText,
        M_ItemTooltip._resistanceText,
        M_ItemTooltip._manaText,
        M_ItemTooltip._speedText
    };

    public C_ItemTooltip(M_Item _model) : base("Items.Description", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_ItemTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_Item _model)
    {
        _model.Get(M_Item._cantBeGiven).Subscribe(value =>
        {
            model.parameters["cantBeGiven"] = value;
            Build();
        });
    }

    protected override void InitParameters(M_Item item)
    {
        model.parameters["name"] = item.name;
        model.parameters["quality"] = item.quality;
        // Set once here, then overwritten by the cantBeGiven subscription whenever the flag
        // changes.
        model.parameters["cantBeGiven"] = item.cantBeGiven;

        var damage = item.damage;
        var damagePerLevel = item.damagePerLevel;
        // A stat pair is added only when its base value is non-zero, and the per-level value is
        // added only with it. For example, damage 0 with damagePerLevel 2 adds neither key, and
        // missing keys are simply absent from the dictionary.
        if (damage != 0)
        {
            model.parameters["damage"] = damage;
            model.parameters["damagePerLevel"] = damagePerLevel;
        }

        var range = item.range;
        var rangePerLevel = item.rangePerLevel;
        if (range != 0)
        {
            model.parameters["range"] = range;
            model.parameters["rangePerLevel"] = rangePerLevel;
        }

        var armor = item.armor;
        var armorPerLevel = item.armorPerLevel;
        if (armor != 0)
        {
            model.parameters["armor"] = armor;
            model.parameters["armorPerLevel"] = armorPerLevel;
        }

        var health = item.health;
        var healthPerLevel = item.healthPerLevel;
        if (health != 0)
        {
            model.parameters["health"] = health;
            model.parameters["healthPerLevel"] = healthPerLevel;
        }

        var mana = item.mana;
        var manaPerLevel = item.manaPerLevel;
        if (mana != 0)
        {
            model.parameters["mana"] = mana;
            model.parameters["manaPerLevel"] = manaPerLevel;
        }

        var attackSpeed = item.attackSpeed;
        var attackSpeedPerLevel = item.attackSpeedPerLevel;
        if (attackSpeed != 0)
        {
            // Attack speed and resistance use the short keys "as"/"asPerLevel" and
            // "res"/"resPerLevel", which the localized text has to match.
            model.parameters["as"] = attackSpeed;
            model.parameters["asPerLevel"] = attackSpeedPerLevel;
        }

        var resistance = item.resistance;
        var resistancePerLevel = item.resistancePerLevel;
        if (resistance != 0)
        {
            model.parameters["res"] = resistance;
            model.parameters["resPerLevel"] = resistancePerLevel;
        }

        var speed = item.speed;
        // Speed has no per-level counterpart.
        if (speed != 0)
            model.parameters["speed"] = speed;
    }
}
