/*
 * Models one unit. Almost every value is a pair: a static descriptor (ReactiveProperty,
 * ReactiveStringProperty, EnumProperty, ModelProperty or ModelPropertyList) shared by all units,
 * and an instance property that calls the descriptor's Get or Set with this unit. Boolean checks
 * such as dead, cantMove and canAct are computed from the Traits flags on each read. Plain fields
 * carry pathing and timing state, and the view and controller references are kept out of JSON.
 * When Newtonsoft serializes a live unit, OnSerializingMethod first stores a converted copy of its
 * view in the session proxies and saves its behaviour-tree blackboard as a string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using Pathfinding;
using UnityEngine;

public class M_Unit : Model
{
	/// <summary>
	/// One static descriptor serves every unit, so each accessor passes this, which is how the
	/// descriptor tells units apart. A new property needs both halves: the static field and an
	/// instance wrapper calling Get(this) and Set(this, value).
	/// </summary>
	public static ReactiveStringProperty _name = new();
	public string name
	{
		get => _name.Get(this);
		set => _name.Set(this, value);
	}
	
	public static ReactiveStringProperty _surname = new();
	public string surname
	{
		get => _surname.Get(this);
		set => _surname.Set(this, value);
	}
	
	public static ReactiveProperty<bool> _gender = new();
	public bool gender
	{
		get => _gender.Get(this);
		set => _gender.Set(this, value);
	}

	public static ReactiveStringProperty _prefabName = new();
	public string prefabName
	{
		get => _prefabName.Get(this);
		set => _prefabName.Set(this, value);
	}

	public static ReactiveStringProperty _palette = new();
	public string palette
	{
		get => _palette.Get(this);
		set => _palette.Set(this, value);
	}

	public static ReactiveStringProperty _avatar = new();
	public string avatar
	{
		get => _avatar.Get(this);
		set => _avatar.Set(this, value);
	}

	public static ReactiveProperty<int> _cellSize = new();
	public int cellSize
	{
		get => _cellSize.Get(this);
		set => _cellSize.Set(this, value);
	}

	public static ReactiveProperty<float> _pixelSize = new();
	public float pixelSize
	{
		get => _pixelSize.Get(this);
		set => _pixelSize.Set(this, value);
	}

	
	public static ReactiveProperty<int> _level = new();
	public int level
	{
		get => _level.Get(this);
		set => _level.Set(this, value);
	}
	
	public static ReactiveProperty<float> _health = new();
	public float health
	{
		get => _health.Get(this);
		set => _health.Set(this, value);
	}

	public static ReactiveProperty<float> _maxHealth = new();
	public float maxHealth
	{
		get => _maxHealth.Get(this);
		set => _maxHealth.Set(this, value);
	}

	public static ReactiveProperty<float> _healthBonus = new();
	public float healthBonus
	{
		get => _healthBonus.Get(this);
		set => _healthBonus.Set(this, value);
	}

	public static ReactiveProperty<float> _healthMult = new();
	public float healthMult
	{
		get => _healthMult.Get(this);
		set => _healthMult.Set(this, value);
	}

	public static ReactiveProperty<float> _totalMaxHealth = new();
	public float totalMaxHealth
	{
		get => _totalMaxHealth.Get(this);
		set => _totalMaxHealth.Set(this, value);
	}

	public static ReactiveProperty<float> _mana = new();
	public float mana
	{
		get => _mana.Get(this);
		set => _mana.Set(this, value);
	}

	public static ReactiveProperty<float> _maxMana = new();
	public float maxMana
	{
		get => _maxMana.Get(this);
		set => _maxMana.Set(this, value);
	}

	public static ReactiveProperty<float> _manaBonus = new();
	public float manaBonus
	{
		get => _manaBonus.Get(this);
		set => _manaBonus.Set(this, value);
	}

	public static ReactiveProperty<float> _manaMult = new();
	public float manaMult
	{
		get => _manaMult.Get(this);
		set => _manaMult.Set(this, value);
	}

	public static ReactiveProperty<float> _totalMaxMana = new();
	public float totalMaxMana
	{
		get => _totalMaxMana.Get(this);
		set => _totalMaxMana.Set(this, value);
	}

	public static ReactiveProperty<float> _damage = new();
	public float damage
	{
		get => _damage.Get(this);
		set => _damage.Set(this, value);
	}

	public static ReactiveProperty<float> _bonusDamage = new();
	public float bonusDamage
	{
		get => _bonusDamage.Get(this);
		set => _bonusDamage.Set(this, value);
	}

	public static ReactiveProperty<float> _damageMult = new();
	public float damageMult
	{
		get => _damageMult.Get(this);
		set => _damageMult.Set(this, value);
	}

	public static ReactiveProperty<float> _attackSpeed = new();
	public float attackSpeed
	{
		get => _attackSpeed.Get(this);
		set => _attackSpeed.Set(this, value);
	}

	public static ReactiveProperty<float> _asMult = new();
	public float asMult
	{
		get => _asMult.Get(this);
		set => _asMult.Set(this, value);
	}

	public static ReactiveProperty<float> _attackPeriod = new();
	public float attackPeriod
	{
		get => _attackPeriod.Get(this);
		set => _attackPeriod.Set(this, value);
	}

	public static ReactiveProperty<float> _baseRange = new();
	public float baseRange
	{
		get => _baseRange.Get(this);
		set => _baseRange.Set(this, value);
	}

	public static ReactiveProperty<float> _range = new();
	public float range
	{
		get => _range.Get(this);
		set => _range.Set(this, value);
	}

	public static ReactiveProperty<float> _armor = new();
	public float armor
	{
		get => _armor.Get(this);
		set => _armor.Set(this, value);
	}

	public static ReactiveProperty<float> _bonusArmor = new();
	public float bonusArmor
	{
		get => _bonusArmor.Get(this);
		set => _bonusArmor.Set(this, value);
	}

	public static ReactiveProperty<float> _armorMult = new();
	public float armorMult
	{
		get => _armorMult.Get(this);
		set => _armorMult.Set(this, value);
	}

	public static ReactiveProperty<float> _resistance = new();
	public float resistance
	{
		get => _resistance.Get(this);
		set => _resistance.Set(this, value);
	}

	public static ReactiveProperty<float> _speed = new();
	public float speed
	{
		get => _speed.Get(this);
		set => _speed.Set(this, value);
	}

	public static ReactiveProperty<float> _bonusSpeed = new();
	public float bonusSpeed
	{
		get => _bonusSpeed.Get(this);
		set => _bonusSpeed.Set(this, value);
	}

	public static ReactiveProperty<float> _experience = new();
	public float experience
	{
		get => _experience.Get(this);
		set => _experience.Set(this, value);
	}

	public static ReactiveProperty<float> _maxExperience = new();
	public float maxExperience
	{
		get => _maxExperience.Get(this);
		set => _maxExperience.Set(this, value);
	}

	public static ReactiveProperty<float> _goldReward = new();
	public float goldReward
	{
		get => _goldReward.Get(this);
		set => _goldReward.Set(this, value);
	}

	public static ReactiveProperty<float> _expReward = new();
	public float expReward
	{
		get => _expReward.Get(this);
		set => _expReward.Set(this, value);
	}

	public static ReactiveProperty<Class> _classValue = new();
	public Class classValue
	{
		get => _classValue.Get(this);
		set => _classValue.Set(this, value);
	}

	/// <summary>
	/// Holds another model rather than a plain value; item, statuses, actions and passiveSkills are
	/// declared without link, unlike the linked ones below.
	/// </summary>
	public static ModelProperty<M_Item> _item = new();
	public M_Item item
	{
		get => _item.Get(this);
		set => _item.Set(this, value);
	}

	/// <summary>
	/// A Team value kept apart from the M_Team model in team below; nothing in this class keeps the
	/// two in step.
	/// </summary>
	public static ReactiveProperty<Team> _teamIdentity = new();
	public Team teamIdentity
	{
		get => _teamIdentity.Get(this);
		set => _teamIdentity.Set(this, value);
	}
	
	public static ReactiveProperty<bool> _isPlayerClass = new();
	public bool isPlayerClass
	{
		get => _isPlayerClass.Get(this);
		set => _isPlayerClass.Set(this, value);
	}
	
	public static ReactiveProperty<bool> _canHaveItem = new();
	public bool canHaveItem
	{
		get => _canHaveItem.Get(this);
		set => _canHaveItem.Set(this, value);
	}
	
	public static ReactiveProperty<bool> _hasClass = new();
	public bool hasClass
	{
		get => _hasClass.Get(this);
		set => _hasClass.Set(this, value);
	}
	
	/// <summary>
	/// A flags value read by the boolean shortcuts below; they are recomputed on each read and
	/// never cached.
	/// </summary>
	public static EnumProperty<Traits> _traits = new();
	public Traits traits
	{
		get => _traits.Get(this);
		set => _traits.Set(this, value);
	}
	
	/// <summary>
	/// Each of these six checks exactly one flag.
	/// </summary>
	public bool dead => traits.Has(Traits.Dead);
	public bool corpse => traits.Has(Traits.Corpse);
	public bool usable => traits.Has(Traits.Usable);
	public bool hidden => traits.Has(Traits.Hidden);
	public bool invulnerable => traits.Has(Traits.Invulnerable);
	public bool disabled => traits.Has(Traits.Disabled);
	
	/// <summary>
	/// True if any of six flags is set, including Spawning and Stunned; Invulnerable does not stop
	/// movement.
	/// </summary>
	public bool cantMove => traits.HasAny(Traits.Dead | Traits.Hidden | Traits.Disabled | Traits.CantMove | Traits.Spawning | Traits.Stunned);
	
	
	/// <summary>
	/// Disabled, Stunned or Spawning units stay attackable; only Dead, Hidden or Invulnerable block
	/// it.
	/// </summary>
	public bool canBeAttacked => !traits.HasAny(Traits.Dead | Traits.Hidden | Traits.Invulnerable);
	/// <summary>
	/// Matches !cantMove except for the CantMove flag: a unit with only CantMove set can still act
	/// but not move.
	/// </summary>
	public bool canAct => !traits.HasAny(Traits.Dead | Traits.Hidden | Traits.Disabled | Traits.Spawning | Traits.Stunned);

	public static EnumProperty<Attributes> _attributes = new();
	public Attributes attributes
	{
		get => _attributes.Get(this);
		set => _attributes.Set(this, value);
	}

	public static ReactiveProperty<bool> _busy = new();
	public bool busy
	{
		get => _busy.Get(this);
		set => _busy.Set(this, value);
	}

	/// <summary>
	/// link = true is set on team, csGroup, activeSkills, classSkill, defaultAttack and classModel.
	/// </summary>
	public static ModelProperty<M_Team> _team = new() { link = true };
	public M_Team team
	{
		get => _team.Get(this);
		set => _team.Set(this, value);
	}

	public static ModelPropertyList<M_Status> _statuses = new ();
	public CList<M_Status> statuses
	{
		get => _statuses.Get(this);
		set => _statuses.Set(this, value);
	}

	public static ModelProperty<M_CSGroup> _csGroup = new() { link = true };
	public M_CSGroup csGroup
	{
		get => _csGroup.Get(this);
		set => _csGroup.Set(this, value);
	}

	public static ModelPropertyList<M_Action> _actions = new();

	public CList<M_Action> actions
	{
		get => _actions.Get(this);
		set => _actions.Set(this, value);
	}

	public static ModelPropertyList<M_ActiveSkill> _activeSkills = new() { link = true };
	public CList<M_ActiveSkill> activeSkills
	{
		get => _activeSkills.Get(this);
		set => _activeSkills.Set(this, value);
	}

	public static ModelPropertyList<M_PassiveSkill> _passiveSkills = new();
	public CList<M_PassiveSkill> passiveSkills
	{
		get => _passiveSkills.Get(this);
		set => _passiveSkills.Set(this, value);
	}

	public static ModelProperty<M_CSkill> _classSkill = new() { link = true };
	public M_CSkill classSkill
	{
		get => _classSkill.Get(this);
		set => _classSkill.Set(this, value);
	}

	public static ModelProperty<M_Action> _defaultAttack = new() { link = true };
	public M_Action defaultAttack
	{
		get => _defaultAttack.Get(this);
		set => _defaultAttack.Set(this, value);
	}

	/// <summary>
	/// Not written to JSON, so after loading, view and both controllers are null until assigned
	/// again.
	/// </summary>
	[JsonIgnore]
	public V_Unit view;
	[JsonIgnore]
	public C_Unit fightController;
	[JsonIgnore]
	public C_UnitDungeon dungeonController;
	
	public int ID = 0;
	public bool isRunning;
	/// <summary>
	/// Nullable, so having no target is distinct from targeting the origin.
	/// </summary>
	public Vector3? target;
	public M_Knockback knockback;

	/// <summary>
	/// Unlike the pathing flags below, which are plain fields, this one goes through a reactive
	/// descriptor.
	/// </summary>
	public static ReactiveProperty<float> _nextSearchTime = new();
	public float nextSearchTime
	{
		get => _nextSearchTime.Get(this);
		set => _nextSearchTime.Set(this, value);
	}

	public float animEndTime;
	/// <summary>
	/// Ignored by JSON and so reloads as false, while tick, hasNewPath, hasValidPath, searching and
	/// the other flags here are saved.
	/// </summary>
	[JsonIgnore]
	public bool isAwaiting;
	public bool tick;
	public bool hasNewPath;
	public bool hasValidPath;
	public bool searching;
	public bool toBeSacrificed;
	public bool questUnit;

	public static ReactiveProperty<bool> _isUpgrading = new();
	public bool isUpgrading
	{
		get => _isUpgrading.Get(this);
		set => _isUpgrading.Set(this, value);
	}
	
	public static ModelProperty<M_Class> _classModel = new() { link = true };
	public M_Class classModel
	{
		get => _classModel.Get(this);
		set => _classModel.Set(this, value);
	}

	/// <summary>
	/// Excluded from JSON, so it is null on a loaded unit until filled again.
	/// </summary>
	[JsonIgnore]
	public List<int> skillIds;
	public ABPath path;
	/// <summary>
	/// Filled by OnSerializingMethod just before the unit is written, so the fresh string is what
	/// gets saved.
	/// </summary>
	public string serializedBlackboard;
	/// <summary>
	/// Excluded from JSON, like skillIds.
	/// </summary>
	[JsonIgnore]
	public FloatPropertyModifier<M_Unit> healthModifier;
	
	/// <summary>
	/// Newtonsoft calls this before writing the unit's members. Disposed units and corpses skip it,
	/// leaving any earlier serializedBlackboard as it was. With a null view it logs the unit's
	/// class, level, item, team, traits, name and the last serializer trace message, then returns
	/// with no proxy recorded and the blackboard string not refreshed; the unit itself is still
	/// written.
	/// </summary>
	[OnSerializing]
	void OnSerializingMethod(StreamingContext context)
	{
		if (!disposed && !corpse)
		{
			if (view == null)
			{
				Debug.LogError($"A unit's view is null during save: {classValue}, {level}, {item?.name}, {teamIdentity}, {traits}, {name}" +
				               $"\nSerializer path: {CustomTraceWriter.lastMessage}");
				return;
			}
			// Records a converted snapshot of the view, produced by MBConverter.ConvertMB, in the
			// session's proxies under this unit.
			Global.Root.session.proxies.Add(this, MBConverter.ConvertMB(view, true, savePlayable: true));
			
			// Every child of the node tagged "FightSelector" is expected to be a SubTree: for any
			// other node the as cast gives null and reading currentInstance throws. Only subtrees
			// with a live instance are read. The loop runs before the blackboard is serialized so
			// that what TryReadMappedVariables reads back is already in place.
			foreach (var child in view.tree.behaviour.GetNodeWithTag<Selector>("FightSelector").GetChildNodes())
			{
				if((child as SubTree).currentInstance != null)
				{
					(child as SubTree).TryReadMappedVariables();
				}
			}

			// Serializes the tree's blackboard to a string and keeps it in serializedBlackboard.
			var blackboard = view.tree.blackboard;
			serializedBlackboard = blackboard.Serialize(null);
		}
	}
}
