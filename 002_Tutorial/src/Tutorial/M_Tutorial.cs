/*
 * Serializable tutorial state. M_Tutorial holds one M_Tip per TutorialKey, the active tip, a stack
 * of tips and a set of reactive block and hide flags; M_Tip and its subclasses hold each tip's own
 * state. Properties are read and written through static ModelProperty and ReactiveProperty
 * descriptors given the model instance, so views such as V_Tip can watch a value through
 * model.Get(descriptor). Controllers and views are runtime links marked JsonIgnore, so they stay
 * out of JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Tutorial {
    public class M_Tutorial : Model {
        [JsonIgnore]
        public C_Tutorial controller;

        /// <summary>
        /// V_Tip.OnSessionStart looks tips up by key here, and a key with no entry leaves that view
        /// unbound.
        /// </summary>
        public static ModelPropertyDictionary<TutorialKey, M_Tip> _tips = new ModelPropertyDictionary<TutorialKey, M_Tip>();
        public Dictionary<TutorialKey, M_Tip> tips {
            get => _tips.Get(this);
            set => _tips.Set(this, value);
        }

        public static ModelProperty<M_Tip> _activeTip = new ModelProperty<M_Tip>() { link = true };
        public M_Tip activeTip {
            get => _activeTip.Get(this);
            set => _activeTip.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockFight = new ReactiveProperty<bool>();
        public bool blockFight {
            get => _blockFight.Get(this); 
            set => _blockFight.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockShop = new ReactiveProperty<bool>();
        public bool blockShop {
            get => _blockShop.Get(this);
            set => _blockShop.Set(this, value);
        }

        public static ReactiveProperty<bool> _hideShop = new ReactiveProperty<bool>();
        public bool hideShop {
            get => _hideShop.Get(this);
            set => _hideShop.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockShopHuman = new ReactiveProperty<bool>();
        public bool blockShopHuman {
            get => _blockShopHuman.Get(this);
            set => _blockShopHuman.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockFood = new ReactiveProperty<bool>();
        public bool blockFood {
            get => _blockFood.Get(this);
            set => _blockFood.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockFoodTooltip = new ReactiveProperty<bool>();
        public bool blockFoodTooltip {
            get => _blockFoodTooltip.Get(this);
            set => _blockFoodTooltip.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockMutations = new ReactiveProperty<bool>();
        public bool blockMutations {
            get => _blockMutations.Get(this);
            set => _blockMutations.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockPortal = new ReactiveProperty<bool>();
        public bool blockPortal {
            get => _blockPortal.Get(this);
            set => _blockPortal.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockUnitMovement = new ReactiveProperty<bool>();
        public bool blockUnitMovement {
            get => _blockUnitMovement.Get(this);
            set => _blockUnitMovement.Set(this, value);
        }

        public static ReactiveProperty<bool> _blockStashScroll = new ReactiveProperty<bool>();
        public bool blockStashScroll {
            get => _blockStashScroll.Get(this);
            set => _blockStashScroll.Set(this, value);
        }

        [JsonConverter(typeof(StackConverter<M_Tip>))]
        public Stack<M_Tip> stack = new Stack<M_Tip>();
    }

    public class M_Tip : Model {
        /// <summary>
        /// Both are set at runtime: V_Tip assigns view when a session starts and calls
        /// controller.GetText and controller.Close.
        /// </summary>
        [JsonIgnore]
        public C_Tip controller;
        [JsonIgnore]
        public V_Tip view;

        /// <summary>
        /// V_Tip watches this flag, showing the tip when it turns true and hiding it when it turns
        /// false. Finished tips are not bound to a view at session start.
        /// </summary>
        public static ReactiveProperty<bool> _active = new ReactiveProperty<bool>();
        public bool active {
            get => _active.Get(this);
            set => _active.Set(this, value);
        }

        public static ReactiveProperty<bool> _finished = new ReactiveProperty<bool>();
        public bool finished {
            get => _finished.Get(this);
            set => _finished.Set(this, value);
        }

        /// <summary>
        /// A plain, non-reactive field that tips use as a saved stage counter. C_Layout1 uses 0 and
        /// 1; C_MutationScreen uses 0, 1 and 2.
        /// </summary>
        public int progress;
    }

    public class M_Win : M_Tip {
        public static ReactiveProperty<int> _unitCount = new ReactiveProperty<int>();
        public int unitCount {
            get => _unitCount.Get(this);
            set => _unitCount.Set(this, value);
        }
    }

    public class M_Layout : M_Tip {
        /// <summary>
        /// Counts fights started since the last unit move; C_Layout1 increments it and resets it.
        /// </summary>
        public int fightCount;
    }

    //------------------------------------------------------------------------------ ClassSkills Tips

    public class M_BuyItemForClassSkill : M_Tip {
        public M_Item item;
    }

    public class M_GiveItemForClassSkill : M_Tip {
        /// <summary>
        /// V_GiveItemForClassSkillTip scrolls to this item's view and pins a marker to it.
        /// </summary>
        public M_Item item;
    }

    public class M_ClassSkillInfo : M_Tip {
        /// <summary>
        /// V_ClassSkillInfoTip uses this class to align the tip horizontally with that class's unit
        /// group.
        /// </summary>
        public Class classValue;
        public M_CSGroup csGroup;
    }
}
