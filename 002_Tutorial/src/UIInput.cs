/*
 * Singleton whose public methods act as UI button handlers for fights, game speed, shops, menus,
 * settings and mutations, mostly by calling services or issuing RootNavigator commands. It also
 * hides its canvas while loading or while the main menu screen is active. Both M_Root._isLoading
 * and a DSL expression feed OnLoad, which sets M_Root._disableUI, and OnDisableUI mirrors that
 * flag onto the canvas.
 */
using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;

public class UIInput : MonoBehaviour {
	private Canvas canvas;
	private bool loading;
	public static UIInput Instance { get; private set; }

	void Awake()
	{
		Instance = this;
		Global.Root.Get<bool>(M_Root._isLoading).Subscribe(OnLoad);
		Global.Root.Get<bool>(M_Root._disableUI).Subscribe(OnDisableUI);

		canvas = GetComponentInChildren<Canvas>();
		// Starts hidden until the _disableUI subscription reports false.
		canvas.enabled = false;

		var dsl = new DSLEvaluator<bool>("{isLoading || uiScreens[mainmenu].active}", BaseServices.Variables);
		dsl.Subscribe(OnLoad);
		// Evaluated once at startup so the expression gets an initial value.
		dsl.Evaluate();
	}

	private void OnLoad(bool loading)
	{
		this.loading = loading;
		if (loading) {
			Global.Root.Set(M_Root._disableUI, true);
		}
		else {
			// Re-enabling waits through MECUtils.Delay (2, Update segment) and is skipped if
			// loading was reported again in the meantime.
			MECUtils.Delay(() => {
				if (this.loading) return;
				Global.Root.Set(M_Root._disableUI, false);
			}, 2, Segment.Update, null);
		}
	}

	private void OnDisableUI(bool value)
	{
		canvas.enabled = !value;
	}
	
	public void StartFight()
	{
		if (Global.Root.session == null) {
            return;
		}
		// While KOTH units are still being placed, the button launches the KOTH first fight
		// instead of a normal fight; either task is started with Forget and not awaited.
		if (Global.Root.session.kothStage == KOTHStage.PlacingUnits) {
			Services.KingOfTheHill.FirstFight().Forget();
		} else {
			Services.Session.StartFight().Forget();
		}
	}

	public void SpeedUp()
	{
		Services.GameTime.SpeedUp();
	}

	public void SlowDown()
	{
		Services.GameTime.SlowDown();
	}

	public void Pause()
	{
		Services.GameTime.Pause();
	}

	public void Resume()
	{
		Services.GameTime.Resume();
	}

	public void Reroll()
	{
		Global.Root.session?.rooms.current.shop.controller.Roll();
	}

	public void UpgradeItemShop()
	{
		Global.Root.session?.rooms.current.shop.controller.Upgrade();
	}
	
	public void Restart()
	{
		if (Global.Root.session == null) {
			return;
		}
		// A KOTH session restarts in kingOfTheHill.lastMode rather than in KOTH itself.
		Loader.Restart(Global.Root.session.mode != GameMode.KingOfTheHill ? Global.Root.session.mode : Global.Root.kingOfTheHill.lastMode);
	}
	
	public void NewGame()
	{
		Loader.NewGame();
	}
	
	public void MainMenu()
	{
		Services.Navigator.Command(RootNavigator.COMMANDS.MAIN_MENU);
	}

	public void Menu()
	{
		// Opening the game menu first backs out of Minimap if that is the state. When the menu is
		// already active and enabled, the same button continues.
		if (!Global.Root.uiScreens["gamemenu"].active)
		{
			Services.Navigator.Command(RootNavigator.COMMANDS.BACK, RootNavigator.STATES.MINIMAP_STATE);
			Services.Navigator.Command(RootNavigator.COMMANDS.GAME_MENU);
		} else if (Global.Root.uiScreens["gamemenu"].enabled)
		{
			Continue();
		}
	}

	public void Continue()
	{
		// Without an active session this loads a game through Loader.LoadGame(null) instead of
		// going back.
		if (Global.Root.hasActiveSession)
		{
			Services.Navigator.Command(RootNavigator.COMMANDS.BACK);
		} else
		{
			Loader.LoadGame(null);
		}
	}

	public void Settings()
	{
		Services.Navigator.Command(RootNavigator.COMMANDS.SETTINGS);
	}

	public void ApplySettings()
	{
		Global.Root.settings.Set(M_Settings._applySettings, true);
		Services.Navigator.Command(RootNavigator.COMMANDS.BACK);
	}

	public void CancelSettings()
	{
		Global.Root.settings.Set(M_Settings._discardSettings, true);
		Services.Navigator.Command(RootNavigator.COMMANDS.BACK);
	}

	public void Mutations()
	{
		// Opens the screen when inactive and goes back when it is active and enabled; if it is
		// active but disabled, nothing happens.
		if (!Global.Root.uiScreens["mutations"].active)
		{
			Services.Navigator.Command(RootNavigator.COMMANDS.MUTATIONS);
		}
		else if (Global.Root.uiScreens["mutations"].enabled)
		{
			Services.Navigator.Command(RootNavigator.COMMANDS.BACK);
		}
	}
	
	public void Quit()
	{
		Application.Quit();
	}

	public void Feed()
	{
		Services.Food.Feed();
		if (Services.Navigator.currentState == RootNavigator.STATES.TOP_PANEL_STATE)
		{
			Services.Navigator.Command(RootNavigator.COMMANDS.BACK);
		}
	}

	public void UpdgradeMutation(int index)
	{
		Services.Session.UpgradeMutation(index);		
	}

	public void OpenHelp()
	{
		Services.UIScreens.Toggle("help");
	}

	public void ToggleClassPanel()
	{
		Services.Settings.Set(M_Settings._hideClassNumbers, !Global.Root.settings.hideClassNumbers);
		// When class numbers are toggled in the top panel from keyboard or gamepad, focus moves
		// left if they became hidden and right if shown, one Update segment later.
		if (Services.Navigator.currentState == RootNavigator.STATES.TOP_PANEL_STATE
			&& MouseInput.state.device != Device.Mouse)
		{
			MECUtils.Delay(() =>
			{
				if (Global.Root.settings.hideClassNumbers)
				{
					Services.Navigator.Navigate(Direction.Left);
				} else
				{
					Services.Navigator.Navigate(Direction.Right);
				}
			}, Segment.Update, null);
		}
	}

	public void OpenUrl(string url) {
		Application.OpenURL(url);
	}
}
