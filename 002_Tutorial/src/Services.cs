/*
 * Static registry of the game's shared controllers, views and pools. A single Services object is
 * kept in Instance. Every static property except ControllerPool reads or writes a private field of
 * that object. Instance must therefore be assigned before any property is used. A getter returns
 * null until something has set that service. Services register themselves through the setters;
 * Options.Awake, for example, stores itself through Services.Options.
 */
using UnityEngine;

public class Services : BaseServices
{
    /// <summary>
    /// The service fields belong to this object, not to the class, so assigning a new Instance
    /// replaces every registered service at once.
    /// </summary>
    public static Services Instance;

    /// <summary>
    /// Set by Options.Awake. Reading it before that returns null unless other code has set it.
    /// </summary>
    private Options options;

    public static Options Options
    {
        get
        {
            return Instance.options;
        }
        set
        {
            Instance.options = value;
        }
    }

    private RootLoader rootLoader;
    public static RootLoader RootLoader
    {
        get
        {
            return Instance.rootLoader;
        }
        set
        {
            Instance.rootLoader = value;
        }
    }

    private C_UIScreens uiScreens;
    public static C_UIScreens UIScreens
    {
        get
        {
            return Instance.uiScreens;
        }
        set
        {
            Instance.uiScreens = value;
        }
    }

    private C_Settings settings;
    public static C_Settings Settings
    {
        get
        {
            return Instance.settings;
        }
        set
        {
            Instance.settings = value;
        }
    }

    private C_Dialogs dialogs;
    public static C_Dialogs Dialogs
    {
        get
        {
            return Instance.dialogs;
        }
        set
        {
            Instance.dialogs = value;
        }
    }

    private SessionLoader sessionLoader;
    public static SessionLoader SessionLoader
    {
        get
        {
            return Instance.sessionLoader;
        }
        set
        {
            Instance.sessionLoader = value;
        }
    }

    private V_LayoutMarks layoutMarks;
    public static V_LayoutMarks LayoutMarks
    {
        get
        {
            return Instance.layoutMarks;
        }
        set
        {
            Instance.layoutMarks = value;
        }
    }

    private C_GameTime gameTime;
    public static C_GameTime GameTime
    {
        get
        {
            return Instance.gameTime;
        }
        set
        {
            Instance.gameTime = value;
        }
    }

    /// <summary>
    /// Holds the controller only. C_LeaderBoard writes the enemy entry to the model at
    /// Global.Root.kingOfTheHill, not through this property.
    /// </summary>
    private C_KingOfTheHill kingOfTheHill;
    public static C_KingOfTheHill KingOfTheHill
    {
        get
        {
            return Instance.kingOfTheHill;
        }
        set
        {
            Instance.kingOfTheHill = value;
        }
    }

    /// <summary>
    /// C_Session is a controller type. The session that Savegame exports is the separate M_Session
    /// model.
    /// </summary>
    private C_Session session;
    public static C_Session Session
    {
        get
        {
            return Instance.session;
        }
        set
        {
            Instance.session = value;
        }
    }

    private C_Levels levels;
    public static C_Levels Levels
    {
        get
        {
            return Instance.levels;
        }
        set
        {
            Instance.levels = value;
        }
    }

    private C_Rooms rooms;
    public static C_Rooms Rooms
    {
        get
        {
            return Instance.rooms;
        }
        set
        {
            Instance.rooms = value;
        }
    }

    /// <summary>
    /// The property is named Faction but holds a C_Team.
    /// </summary>
    private C_Team faction;
    public static C_Team Faction
    {
        get
        {
            return Instance.faction;
        }
        set
        {
            Instance.faction = value;
        }
    }

    private C_Player player;
    public static C_Player Player
    {
        get
        {
            return Instance.player;
        }
        set
        {
            Instance.player = value;
        }
    }

    private C_Items items;
    public static C_Items Items
    {
        get
        {
            return Instance.items;
        }
        set
        {
            Instance.items = value;
        }
    }

    private C_Mutations mutations;
    public static C_Mutations Mutations
    {
        get
        {
            return Instance.mutations;
        }
        set
        {
            Instance.mutations = value;
        }
    }

    private C_Food food;
    public static C_Food Food
    {
        get
        {
            return Instance.food;
        }
        set
        {
            Instance.food = value;
        }
    }

    private V_HealthBars healthBars;
    public static V_HealthBars HealthBars
    {
        get
        {
            return Instance.healthBars;
        }
        set
        {
            Instance.healthBars = value;
        }
    }

    /// <summary>
    /// Pools are registered and read like any other service, so a pool is null until its owner
    /// assigns it.
    /// </summary>
    private UnitPool unitPool;
    public static UnitPool UnitPool
    {
        get
        {
            return Instance.unitPool;
        }
        set
        {
            Instance.unitPool = value;
        }
    }

    private SimpleEffectPool simpleEffectPool;
    public static SimpleEffectPool SimpleEffectPool
    {
        get
        {
            return Instance.simpleEffectPool;
        }
        set
        {
            Instance.simpleEffectPool = value;
        }
    }

    private PrefabEffectPool prefabEffectPool;
    public static PrefabEffectPool PrefabEffectPool
    {
        get
        {
            return Instance.prefabEffectPool;
        }
        set
        {
            Instance.prefabEffectPool = value;
        }
    }

    /// <summary>
    /// Unlike the others, this property has no setter and no field here. It forwards to the static
    /// ControllerPool.Instance, and global:: is needed because the property has the same name as
    /// the type.
    /// </summary>
    public static ControllerPool ControllerPool
    {
        get
        {
            return global::ControllerPool.Instance;
        }
    }

    private V_Music musicFX;
    public static V_Music MusicFX
    {
        get
        {
            return Instance.musicFX;
        }
        set
        {
            Instance.musicFX = value;
        }
    }

    private V_SoundFX soundFX;
    public static V_SoundFX SoundFX
    {
        get
        {
            return Instance.soundFX;
        }
        set
        {
            Instance.soundFX = value;
        }
    }

    private RootNavigator navigator;
    public static RootNavigator Navigator
    {
        get
        {
            return Instance.navigator;
        }
        set
        {
            Instance.navigator = value;
        }
    }

    private V_Minimap minimap;
    public static V_Minimap Minimap
    {
        get
        {
            return Instance.minimap;
        }
        set
        {
            Instance.minimap = value;
        }
    }

}
