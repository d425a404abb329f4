/*
 * Sets up shared game state in static fields that the rest of the program reads. The constructor
 * copies the screen size, configures 2D physics, builds the root model `Root` and registers it
 * with `Model` and `BaseServices.Variables`. `Init` must run after it, because it reads
 * `Root.settings`. The `Timing` property lazily supplies one MEC coroutine runner that outlives
 * scene loads.
 */
using System.Globalization;
using MEC;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;
using UnityEngine;

public class Global
{
    static MEC.Timing timing;
    public static MEC.Timing Timing
    {
        get
        {
            // The Unity object comparison also catches a runner whose GameObject was destroyed. In
            // that case a controller is found or made again.
            if ((timing == null) || timing.gameObject == false)
            {
                GameObject globalTimingController = GameObject.Find("Global Timing Controller");
                if (globalTimingController == null)
                {
                    globalTimingController = new GameObject();
                    globalTimingController.name = "Global Timing Controller";
                    // Without this, a scene load would destroy the controller and every coroutine
                    // on it.
                    GameObject.DontDestroyOnLoad(globalTimingController);
                }

                timing = globalTimingController.GetComponent<MEC.Timing>() ?? globalTimingController.AddComponent<MEC.Timing>();
            }

            return timing;
        }
        set
        {
            timing = value;
        }
    }
    
    public static M_Root Root = null;
    public static RND rnd;

    public static bool isFirstLaunch = false;

    public static bool quitting = false;

    public static int Width;
    public static int Height;
    
    public Global()
    {
        Width = Const.Width;
        Height = Const.Height;
        
        Physics2D.queriesStartInColliders = false;
        
        // The discard keeps this read only for its side effect.
        _ = Timing.Instance;
        
        EnsureTypes();
        
        rnd = new RND();
		
        // `Root` must exist before the next two lines, which both take it.
        Root = new M_Root()
        {
            triggers = new M_RootTriggers(), 
            isLoading = true
        };
        
        Model.__root = Root;
        
        BaseServices.Variables = new Variables(Root, typeof(M_Root));
    }
    
    public void Init()
    {
        new C_Settings();

        // if first launch, disable firstLaunch setting
        isFirstLaunch = Root.settings.firstLaunch;
        Services.Settings.Set(M_Settings._firstLaunch, false);

        new C_Language(Root.settings);
    }
    
    private void EnsureTypes()
	{
		// AOT
		AotHelper.EnsureList<int>();
		AotHelper.EnsureList<float>();
		AotHelper.EnsureList<Vector2Int>();
		AotHelper.EnsureDictionary<Vector2Int, int>();
		AotHelper.EnsureDictionary<Vector2Int, JToken>();
		AotHelper.EnsureDictionary<M_Unit, Vector2Int>();
		
		if (Root != null)
		{
			new C_Variable<Class>();
			new DSLEnum<Class>();
			new C_Variable<Team>();
			new DSLEnum<Team>();
			new C_Variable<SessionStage>();
			new DSLEnum<SessionStage>();
			new C_Variable<GameMode>();
			new DSLEnum<GameMode>();

			new ChineseLunisolarCalendar();
			new HebrewCalendar();
			new HijriCalendar();
			new JapaneseCalendar();
			new JapaneseLunisolarCalendar();
			new KoreanCalendar();
			new KoreanLunisolarCalendar();
			new PersianCalendar();
			new TaiwanCalendar();
			new TaiwanLunisolarCalendar();
			new ThaiBuddhistCalendar();
			new UmAlQuraCalendar();
		}
    }
}
