/*
 * Root UI navigator that owns the generated InputActions, binds each action to navigation,
 * commands or gameplay callbacks, and drives a NodeCanvas state machine through Command. Awake
 * registers it as Services.Navigator, builds the InputActionWrapper set and leaves only the Common
 * map switched on; ActivateMaps later turns the other action maps on and off. Command exposes the
 * requested command in currentCommand while the FSM updates, then records the resulting state in
 * currentState and in M_Root._uiState. Update ticks only the wrappers that need per-frame work
 * (key repeat or a minimum hold). OnRootLoaded starts the FSM.
 */
using NodeCanvas.StateMachines;
using NodeCanvas.Framework;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;

public class RootNavigator : Navigator, IRootLoaded
{
    /// <summary>
    /// Lists only the wrappers that need Update ticks; the other wrappers stay alive through the
    /// event subscriptions made in their constructors.
    /// </summary>
    List<InputActionWrapper> wrappers = new List<InputActionWrapper>();

    public Navigator itemShopNavigator;
    public Navigator foodShopNavigator;
    public Navigator mutationShopNavigator;

    [System.NonSerialized]
    public Navigator navigatorToSet = null;

    public Navigable menu;
    public Navigable fight;
    public Navigable speedUp;
    public Navigable speedDown;
    public Navigable pause;
    public Navigable resume;

    public StringNavigatorDictionary navDictionary;

    [System.NonSerialized]
    public string currentState = "Default";

    public static class COMMANDS
    {
        public const string BACK = "back";
        public const string FORCE_DEFAULT = "force-default";
        public const string DIALOG = "dialog";
        public const string LANGUAGE = "language";
        public const string MINIMAP = "minimap";
        public const string UNIT_LAYOUT = "unit-layout";
        public const string UNIT_INFO = "unit-info";
        public const string TOP_PANEL = "top-panel";
        public const string ITEM_PANEL = "item-panel";
        public const string SHOP = "shop";
        public const string GAME_MENU = "game-menu";
        public const string MAIN_MENU = "main-menu";
        public const string SAVE_LOAD = "save-load";
        public const string SETTINGS = "settings";
        public const string MUTATIONS = "mutations";
        public const string GIVE_ITEM = "give-item";
        public const string KOTH = "koth";
    }

    public static class STATES
    {
        public const string DEFAULT_STATE = "Default";
        public const string MINIMAP_STATE = "Minimap";
        public const string TOP_PANEL_STATE = "Top Panel";
        public const string GIVE_ITEM_STATE = "Give Item";
        public const string SHOP_STATE = "Shop";
        public const string MUTATIONS_STATE = "Mutations";
        public const string DIALOG_STATE = "Dialog";
        public const string MAIN_MENU = "Main Menu";
    }

    private InputActions inputActions;
    /// <summary>
    /// Names of the action maps last enabled by ActivateMaps; null until the first call.
    /// </summary>
    private List<string> activeMaps;

    [System.NonSerialized]
    public string lastCommand;

    [System.NonSerialized]
    public string currentCommand;

    [System.NonSerialized]
    public FSMOwner fsm;

    private void Awake()
    {
        // Wrappers read Services.Navigator.currentState at press start and end, so this
        // registration has to be in place before any bound action fires.
        Services.Navigator = this;
        fsm = GetComponent<FSMOwner>();
        inputActions = new InputActions();

        new InputActionWrapper(inputActions.Common.Menu, menu.Press, menu.Release, menu.Interact);
        // Hold-to-show binding: pressing opens the minimap, and releasing goes BACK only if the
        // state is still Minimap.
        new InputActionWrapper(inputActions.Common.ToggleMinimap, () =>
        {
            Command(COMMANDS.MINIMAP);
        }, null, () =>
        {
            Command(COMMANDS.BACK, STATES.MINIMAP_STATE);
        });

        // Directional navigation repeats: one step on press, the next after 0.5 s, then one every
        // 0.15 s while held.
        wrappers.Add(new InputActionWrapper(inputActions.Navigation.NavigateUp, OnNavigateUp, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.Navigation.NavigateDown, OnNavigateDown, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.Navigation.NavigateLeft, OnNavigateLeft, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.Navigation.NavigateRight, OnNavigateRight, 0.15f, 0.5f) { affectDevice = true });

        // The controller is looked up once; the lambdas below read the current room's layout view
        // anew on each firing.
        CV_UnitLayout layoutController = (CV_UnitLayout)Services.ControllerPool.LookForController(typeof(V_UnitLayout));
        wrappers.Add(new InputActionWrapper(inputActions.LayoutNavigation.Up, () =>
        {
            layoutController.MoveCursor(Global.Root.session.rooms.current.unitLayout.view, Direction.Up);
        }, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.LayoutNavigation.Down, () =>
        {
            layoutController.MoveCursor(Global.Root.session.rooms.current.unitLayout.view, Direction.Down);
        }, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.LayoutNavigation.Left, () =>
        {
            layoutController.MoveCursor(Global.Root.session.rooms.current.unitLayout.view, Direction.Left);
        }, 0.15f, 0.5f) { affectDevice = true });
        wrappers.Add(new InputActionWrapper(inputActions.LayoutNavigation.Right, () =>
        {
            layoutController.MoveCursor(Global.Root.session.rooms.current.unitLayout.view, Direction.Right);
        }, 0.15f, 0.5f) { affectDevice = true });
        new InputActionWrapper(inputActions.LayoutExtras.MultiSelect, () =>
        {
            layoutController.ToggleMultiSelect(Global.Root.session.rooms.current.unitLayout.view);
        });

        // Press runs on start; at completion Release runs first and then Interact.
        new InputActionWrapper(inputActions.Navigation.Interact, Press, Release, Interact) { affectDevice = true };
        // The two Cancel wrappers split at 0.4 s. A shorter press runs Cancel and a longer one
        // forces Default. The long one is in wrappers, so a gamepad hold triggers as soon as it
        // reaches 0.4 s; a keyboard hold is judged at release.
        new InputActionWrapper(inputActions.Navigation.Cancel, PressCancel, ReleaseCancel, Cancel) { affectDevice = true }.SetMaxDuration(0.4f);
        wrappers.Add(new InputActionWrapper(inputActions.Navigation.Cancel, () => { Command(COMMANDS.FORCE_DEFAULT); }) { affectDevice = true }.SetMinDuration(0.4f));
        new InputActionWrapper(inputActions.Navigation.Help, OnHelp);

        new InputActionWrapper(inputActions.Default.EnterShopMode, OnEnterShopMode) { affectDevice = true};
        new InputActionWrapper(inputActions.Default.EnterUnitLayout, () =>
        {
            Command(COMMANDS.UNIT_LAYOUT);
        } ) { affectDevice = true };
        new InputActionWrapper(inputActions.Default.EnterItemPanel, () =>
        {
            if (Global.Root.session.items.items.Count > 0)
            {
                Command(COMMANDS.ITEM_PANEL);
            }
        }) { affectDevice = true };
        new InputActionWrapper(inputActions.Default.UnitInfo, () =>
        {
            Command(COMMANDS.UNIT_INFO);
        }) { affectDevice = true };
        new InputActionWrapper(inputActions.Default.TopPanel, () =>
        {
            Command(COMMANDS.TOP_PANEL);
        } )  { affectDevice = true };
        new InputActionWrapper(inputActions.Default.StartFight, fight.Press, fight.Release, fight.Interact);
        // Both speed wrappers share Default.Speed, a 0.4 s minimum hold and a 0.1 s right-motor
        // rumble on gamepads.
        wrappers.Add(new InputActionWrapper(inputActions.Default.Speed, speedUp.Interact).SetMinDuration(0.4f).SetRumble(0, 1, 0.1f));
        wrappers.Add(new InputActionWrapper(inputActions.Default.Speed, speedDown.Interact).SetMinDuration(0.4f).SetRumble(0, 1, 0.1f));
        // Pause and resume share Default.Pause and react only to presses shorter than 0.4 s.
        new InputActionWrapper(inputActions.Default.Pause, pause.Interact).SetMaxDuration(0.4f);
        new InputActionWrapper(inputActions.Default.Pause, resume.Interact).SetMaxDuration(0.4f);
        // Another hold binding: start shows the health bars and sets _flash; completion hides them
        // and clears it.
        new InputActionWrapper(inputActions.Default.ToggleHealthBars, () =>
        {
            Services.HealthBars?.Show();
            Global.Root?.settings?.Set(M_Settings._flash, true);
            if (Global.Root?.settings == null)
            {
                Debug.LogError($"Settings are null in ALT callback. {Global.Root}, {Global.Root?.settings}");
            }
        }, null, () =>
        {
            Services.HealthBars?.Hide();
            Global.Root?.settings?.Set(M_Settings._flash, false);
        });
        new InputActionWrapper(inputActions.Default.DoorUp, () =>
        {
            OnDoor(Direction.Up);
        });
        new InputActionWrapper(inputActions.Default.DoorDown, () =>
        {
            OnDoor(Direction.Down);
        });
        new InputActionWrapper(inputActions.Default.DoorLeft, () =>
        {
            OnDoor(Direction.Left);
        });
        new InputActionWrapper(inputActions.Default.DoorRight, () =>
        {
            OnDoor(Direction.Right);
        });

        // Bound directly rather than through a wrapper. Rays are cast from the selected unit along
        // the stick direction, then rotated by -5/+5, -10/+10 and so on up to 30 through
        // MathUtils.RotateBy, and the first ray that hits a V_Unit selects it. The i = 0 pass
        // casts the same ray twice.
        inputActions.DigitalNavigation.Navigate.performed += (context) =>
        {
            Vector3 position = Global.Root.session.player.selected.view.tr.position;
            Vector2 vec2 = context.ReadValue<Vector2>();
            for (int i = 0; i <= 30; i += 5)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    Vector2 dir = MathUtils.RotateBy(vec2, i * sign);
                    RaycastHit2D raycastHit2D = Physics2D.Raycast(position, dir, Mathf.Infinity, V_Unit.defaultWithUnitsMask);
                    if (raycastHit2D.collider != null)
                    {
                        var unit = raycastHit2D.collider.GetComponent<V_Unit>();
                        if (unit != null)
                        {
                            Services.Player?.Select(unit.model);
                            return;
                        }
                    }
                }
            }
        };

        new InputActionWrapper(inputActions.DialogChoices.One, () => { Services.Dialogs.Choose(0, true); });
        new InputActionWrapper(inputActions.DialogChoices.Two, () => { Services.Dialogs.Choose(1, true); });
        new InputActionWrapper(inputActions.DialogChoices.Three, () => { Services.Dialogs.Choose(2, true); });
        new InputActionWrapper(inputActions.DialogChoices.Four, () => { Services.Dialogs.Choose(3, true); });
        new InputActionWrapper(inputActions.DialogChoices.Five, () => { Services.Dialogs.Choose(4, true); });
        new InputActionWrapper(inputActions.DialogChoices.Six, () => { Services.Dialogs.Choose(5, true); });

        // Runs after all wrappers, because each wrapper constructor enables its own action. These
        // calls switch the listed maps back off until ActivateMaps turns them on; the Default map
        // is not touched here.
        inputActions.Common.Enable();
        inputActions.Navigation.Disable();
        inputActions.LayoutExtras.Disable();
        inputActions.LayoutNavigation.Disable();
        inputActions.DigitalNavigation.Disable();
        inputActions.DialogChoices.Disable();

        DevHotkeys();

        ((C_Variable<SessionStage>)BaseServices.Variables.GetVariable("session.stage")).Subscribe((stage) =>
        {
            if (fsm.isRunning)
            {
                fsm.UpdateBehaviour();
            }
        });
    }

    public void OnRootLoaded(M_Root root)
    {
        fsm.StartBehaviour();
    }

    /// <summary>
    /// Leaves the current navigable, restarts the FSM, then republishes Default as the UI state.
    /// </summary>
    public void Reset()
    {
        NavigateFrom();
        fsm.RestartBehaviour();
        currentState = "Default";
        Global.Root.Set(M_Root._uiState, currentState);
        lastCommand = null;
    }


    public void SetCurrent(string nav)
    {
        SetCurrent(navDictionary[nav]);
    }

    /// <summary>
    /// Only a navigator whose CanNavigateTo is true gets NavigateTo, but currentNavigable is
    /// replaced in every case, even with null.
    /// </summary>
    public void SetCurrent(Navigator navigable)
    {
        if (navigable != null && navigable.CanNavigateTo())
        {
            navigable.NavigateTo(this);
        }
        currentNavigable = navigable;
    }

    /// <summary>
    /// Issues the command only when currentState equals the given name, for example BACK from
    /// Minimap and nothing in other states.
    /// </summary>
    public void Command(string command, string currentState)
    {
        if (this.currentState == currentState)
        {
            Command(command);
        }
    }

    public void Command(string command)
    {
        currentCommand = command;
        // GetCurrentState(true) is compared before and after one FSM update to tell whether the
        // command caused a transition.
        IState prevState = fsm.GetCurrentState(true);
        if (fsm.isRunning)
        {
            fsm.UpdateBehaviour();
        }
        currentCommand = null;
        IState state = fsm.GetCurrentState(true);
        // Without a transition, nothing is recorded.
        if (prevState != state)
        {
            currentState = state.name;
            Global.Root.Set(M_Root._uiState, currentState);
            if (command != COMMANDS.BACK)
            {
                lastCommand = command;
            } else
            {
                // If BACK leaves this navigator unable to navigate and the state is not Default,
                // BACK is issued again. This repeats until navigation is possible, the Default
                // state is reached, or a BACK changes nothing.
                if (!CanNavigateTo() && currentState != STATES.DEFAULT_STATE)
                {
                    Command(COMMANDS.BACK);
                }
            }
        }
    }

    /// <summary>
    /// Diffs the old and new lists so that maps present in both are left alone. For example, going
    /// from [Navigation, Default] to [Navigation, DialogChoices] disables Default, enables
    /// DialogChoices and leaves Navigation untouched. A null list disables every previously active
    /// map.
    /// </summary>
    public void ActivateMaps(List<string> names)
    {
        if (activeMaps != null)
        {
            for (int i = 0; i < activeMaps.Count; i++)
            {
                if (names == null || !names.Contains(activeMaps[i]))
                {
                    inputActions.asset.FindActionMap(activeMaps[i]).Disable();
                }
            }
        }
        if (names != null)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (activeMaps == null || !activeMaps.Contains(names[i]))
                {
                    inputActions.asset.FindActionMap(names[i]).Enable();
                }
            }
        }
        // The caller's list object itself is kept, not copied, and is the baseline for the next
        // diff.
        activeMaps = names;
    }

    private void OnNavigateUp()
    {
        Navigate(Direction.Up);
    }

    private void OnNavigateDown()
    {
        Navigate(Direction.Down);
    }

    private void OnNavigateLeft()
    {
        Navigate(Direction.Left);
    }

    private void OnNavigateRight()
    {
        Navigate(Direction.Right);
    }

    private void OnDoor(Direction dir)
    {
        // Door shortcuts do nothing without a current room.
        if (Global.Root.session?.rooms?.current == null)
        {
            return;
        }
        if (Global.Root.session.rooms.current.doors.TryGetValue(dir, out var door))
        {
            // Reuses the door's mouse click handler and passes the shared MouseInput.state.
            door.view.GetComponentInChildren<DoorHover>().OnLeftClick(MouseInput.state);
        }
    }

    private void OnHelp()
    {
        Help(true);
    }

    private void OnEnterShopMode()
    {
        // Candidates are checked in this order: item shop, food shop, mutation shop. Only when
        // none is active does the room's shrine or boss pipes serve as the target.
        if (itemShopNavigator.gameObject.activeSelf)
        {
            navigatorToSet = itemShopNavigator;
        } else if (foodShopNavigator.gameObject.activeSelf)
        {
            navigatorToSet = foodShopNavigator;
        } else if (mutationShopNavigator.gameObject.activeSelf)
        {
            navigatorToSet = mutationShopNavigator;
        } else
        {
            M_Room room = Global.Root.session.rooms.current;
            if (room.type.Has(RoomType.Shrine) && room.view.shrine.gameObject.activeSelf)
            {
                navigatorToSet = room.view.shrine.GetComponent<Navigator>();
            } else if (room.type.Has(RoomType.Boss) && room.view.pipes.Ref() != null && room.view.pipes.gameObject.activeSelf)
            {
                navigatorToSet = room.view.pipes.GetComponent<Navigator>();
            }
        }
        if (navigatorToSet != null && navigatorToSet.CanNavigateTo())
        {
            Command(COMMANDS.SHOP);
        }
        // Cleared whether or not the command ran, so the target does not carry over to a later
        // command.
        navigatorToSet = null;
    }

    void Update()
    {
        // Without a live session the wrappers are not ticked, so repeats and hold triggers pause.
        if (Global.Root.session == null || Global.Root.session.disposed)
        {
            return;
        }
        for (int i = 0; i < wrappers.Count; i++)
        {
            wrappers[i].Update();
        }
    }

    private void DevHotkeys()
    {
        inputActions.DevHotkeys.Disable();
    }

    /// <summary>
    /// Switches off Common and DevHotkeys; EnableAll turns back on only Common.
    /// </summary>
    public void DisableAll()
    {
        inputActions.DevHotkeys.Disable();
        inputActions.Common.Disable();
    }

    public void EnableAll()
    {
        inputActions.Common.Enable();
    }
}
