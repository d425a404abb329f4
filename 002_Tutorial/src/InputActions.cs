/*
 * Builds the whole input setup in code: the constructor creates an empty InputActionAsset, adds
 * eight action maps to it and hands each to a wrapper whose constructor adds that map's actions
 * and keyboard bindings. The shared MapActions base keeps the map and offers a plain one-binding
 * Button helper, while actions with an interaction or a composite are added on the map directly.
 * Every action is added while its map is still disabled, since the Input System refuses to change
 * an enabled map. Nothing here enables a map, so no action fires until a caller calls Enable on
 * its wrapper.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, in the shape Unity generates from the input-actions asset: the asset
/// with its action maps, and one wrapper per map giving its actions by name and enabling or
/// disabling the whole map. Each action has one default keyboard binding: arrows move the focus,
/// WASD the unit-layout cursor, the numpad picks a unit by direction, 1-6 answer dialogs.
/// </summary>
public class InputActions
{
    /// <summary>
    /// Created at runtime rather than loaded from a project asset, so it holds exactly the maps and
    /// actions the wrappers add.
    /// </summary>
    public InputActionAsset asset { get; }

    public CommonActions Common { get; }
    public NavigationActions Navigation { get; }
    public LayoutNavigationActions LayoutNavigation { get; }
    public LayoutExtrasActions LayoutExtras { get; }
    public DefaultActions Default { get; }
    public DigitalNavigationActions DigitalNavigation { get; }
    public DialogChoicesActions DialogChoices { get; }
    public DevHotkeysActions DevHotkeys { get; }

    public InputActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "InputActions";

        Common = new CommonActions(asset.AddActionMap("Common"));
        Navigation = new NavigationActions(asset.AddActionMap("Navigation"));
        LayoutNavigation = new LayoutNavigationActions(asset.AddActionMap("LayoutNavigation"));
        LayoutExtras = new LayoutExtrasActions(asset.AddActionMap("LayoutExtras"));
        Default = new DefaultActions(asset.AddActionMap("Default"));
        DigitalNavigation = new DigitalNavigationActions(asset.AddActionMap("DigitalNavigation"));
        DialogChoices = new DialogChoicesActions(asset.AddActionMap("DialogChoices"));
        DevHotkeys = new DevHotkeysActions(asset.AddActionMap("DevHotkeys"));
    }

    /// <summary>
    /// Base of the per-map wrappers: it owns the map reference, and each subclass adds its actions
    /// in its own constructor, before the map can be enabled.
    /// </summary>
    public abstract class MapActions
    {
        protected readonly InputActionMap map;

        protected MapActions(InputActionMap map)
        {
            this.map = map;
        }

        /// <summary>
        /// A Button action with one binding and no interaction, so it is performed once per press;
        /// an action that needs an interaction or several bindings is added on the map directly
        /// instead.
        /// </summary>
        protected InputAction Button(string name, string binding)
        {
            return map.AddAction(name, InputActionType.Button, binding);
        }

        /// <summary>
        /// These switch every action of the map at once; while a map is disabled its actions report
        /// no input, which is how a whole group of keys is turned off together.
        /// </summary>
        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }

    public class CommonActions : MapActions
    {
        public InputAction Menu { get; }
        public InputAction ToggleMinimap { get; }

        public CommonActions(InputActionMap map) : base(map)
        {
            Menu = Button("Menu", "<Keyboard>/escape");
            // Held: the minimap shows while the key is down (opened on the press, closed on the release).
            ToggleMinimap = map.AddAction("ToggleMinimap", InputActionType.Button, "<Keyboard>/tab", "Press(behavior=1)");
        }
    }

    /// <summary>
    /// Focus movement on the arrow keys, plus enter to interact, backspace to cancel and h for
    /// help; none of these keys is used by the WASD layout map, so both maps can be enabled at once
    /// without one key firing two actions.
    /// </summary>
    public class NavigationActions : MapActions
    {
        public InputAction NavigateUp { get; }
        public InputAction NavigateDown { get; }
        public InputAction NavigateLeft { get; }
        public InputAction NavigateRight { get; }
        public InputAction Interact { get; }
        public InputAction Cancel { get; }
        public InputAction Help { get; }

        public NavigationActions(InputActionMap map) : base(map)
        {
            NavigateUp = Button("NavigateUp", "<Keyboard>/upArrow");
            NavigateDown = Button("NavigateDown", "<Keyboard>/downArrow");
            NavigateLeft = Button("NavigateLeft", "<Keyboard>/leftArrow");
            NavigateRight = Button("NavigateRight", "<Keyboard>/rightArrow");
            Interact = Button("Interact", "<Keyboard>/enter");
            // Performed on the release, so its duration tells a tap (cancel) from a 0.4 s hold (force-default).
            Cancel = map.AddAction("Cancel", InputActionType.Button, "<Keyboard>/backspace", "Press(behavior=1)");
            Help = Button("Help", "<Keyboard>/h");
        }
    }

    /// <summary>
    /// A separate map for the unit-layout cursor, so it can be switched on and off apart from
    /// arrow-key focus navigation.
    /// </summary>
    public class LayoutNavigationActions : MapActions
    {
        public InputAction Up { get; }
        public InputAction Down { get; }
        public InputAction Left { get; }
        public InputAction Right { get; }

        public LayoutNavigationActions(InputActionMap map) : base(map)
        {
            Up = Button("Up", "<Keyboard>/w");
            Down = Button("Down", "<Keyboard>/s");
            Left = Button("Left", "<Keyboard>/a");
            Right = Button("Right", "<Keyboard>/d");
        }
    }

    /// <summary>
    /// Left shift sits alone in its own map, so multi-select can be enabled or disabled apart from
    /// the cursor keys.
    /// </summary>
    public class LayoutExtrasActions : MapActions
    {
        public InputAction MultiSelect { get; }

        public LayoutExtrasActions(InputActionMap map) : base(map)
        {
            MultiSelect = Button("MultiSelect", "<Keyboard>/leftShift");
        }
    }

    /// <summary>
    /// Single-key hotkeys, each on its own key; all are plain presses except Speed, which waits for
    /// a hold.
    /// </summary>
    public class DefaultActions : MapActions
    {
        public InputAction EnterShopMode { get; }
        public InputAction EnterUnitLayout { get; }
        public InputAction EnterItemPanel { get; }
        public InputAction UnitInfo { get; }
        public InputAction TopPanel { get; }
        public InputAction StartFight { get; }
        public InputAction Speed { get; }
        public InputAction Pause { get; }
        public InputAction ToggleHealthBars { get; }
        public InputAction DoorUp { get; }
        public InputAction DoorDown { get; }
        public InputAction DoorLeft { get; }
        public InputAction DoorRight { get; }

        public DefaultActions(InputActionMap map) : base(map)
        {
            EnterShopMode = Button("EnterShopMode", "<Keyboard>/b");
            EnterUnitLayout = Button("EnterUnitLayout", "<Keyboard>/u");
            EnterItemPanel = Button("EnterItemPanel", "<Keyboard>/e");
            UnitInfo = Button("UnitInfo", "<Keyboard>/c");
            TopPanel = Button("TopPanel", "<Keyboard>/t");
            StartFight = Button("StartFight", "<Keyboard>/f");
            // Performed once held for 0.4 s.
            Speed = map.AddAction("Speed", InputActionType.Button, "<Keyboard>/equals", "Hold(duration=0.4)");
            Pause = Button("Pause", "<Keyboard>/space");
            // Held: health bars show while alt is down.
            ToggleHealthBars = Button("ToggleHealthBars", "<Keyboard>/leftAlt");
            // IJKL form a third direction cluster, beside WASD for the cursor and the arrows for
            // focus.
            DoorUp = Button("DoorUp", "<Keyboard>/i");
            DoorDown = Button("DoorDown", "<Keyboard>/k");
            DoorLeft = Button("DoorLeft", "<Keyboard>/j");
            DoorRight = Button("DoorRight", "<Keyboard>/l");
        }
    }

    public class DigitalNavigationActions : MapActions
    {
        /// <summary>
        /// A direction (Vector2) from the selected unit towards the unit to select.
        /// </summary>
        public InputAction Navigate { get; }

        public DigitalNavigationActions(InputActionMap map) : base(map)
        {
            // A Value action, so it reports the composite's current vector rather than a press.
            // The 2DVector composite defaults to normalized digital input: numpad8 alone gives (0,
            // 1), numpad8 with numpad6 gives about (0.71, 0.71), and numpad4 with numpad6 cancel
            // to 0 on x.
            Navigate = map.AddAction("Navigate", InputActionType.Value, expectedControlLayout: "Vector2");
            Navigate.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/numpad8")
                .With("Down", "<Keyboard>/numpad2")
                .With("Left", "<Keyboard>/numpad4")
                .With("Right", "<Keyboard>/numpad6");
        }
    }

    /// <summary>
    /// The answer keys are on the top digit row, which stays apart from the numpad keys
    /// DigitalNavigation reads.
    /// </summary>
    public class DialogChoicesActions : MapActions
    {
        public InputAction One { get; }
        public InputAction Two { get; }
        public InputAction Three { get; }
        public InputAction Four { get; }
        public InputAction Five { get; }
        public InputAction Six { get; }

        public DialogChoicesActions(InputActionMap map) : base(map)
        {
            One = Button("One", "<Keyboard>/1");
            Two = Button("Two", "<Keyboard>/2");
            Three = Button("Three", "<Keyboard>/3");
            Four = Button("Four", "<Keyboard>/4");
            Five = Button("Five", "<Keyboard>/5");
            Six = Button("Six", "<Keyboard>/6");
        }
    }

    /// <summary>
    /// Developer shortcuts: the map exists (the navigator turns it off) but holds no action here.
    /// </summary>
    public class DevHotkeysActions : MapActions
    {
        /// <summary>
        /// An empty map still enables and disables like the others, so callers can treat all eight
        /// wrappers alike.
        /// </summary>
        public DevHotkeysActions(InputActionMap map) : base(map)
        {
        }
    }
}
