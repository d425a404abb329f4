using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map of the level's rooms, one cell per room at its grid position. Explored rooms show, and so
/// do the unexplored rooms next to them and those revealed from afar: a quest side room once its
/// quest is accepted, the boss rooms to a team with boss vision. The map is
/// maximized while the navigator is in the Minimap state; then a click on a room the party can
/// teleport to (a portal room, from a cleared portal room) teleports there.
/// </summary>
public class V_Minimap : MonoBehaviour, IRootLoaded, ISessionStart, ISessionEnd
{
    /// <summary>
    /// Follows the navigator state, so other code can tell whether the big map covers the screen.
    /// </summary>
    public static bool isMaximized;

    #region Editor Properties
    [SerializeField] private RectTransform map;
    [SerializeField] private GameObject roomPrefab;
    [SerializeField] private Vector2 cellSize = new Vector2(10f, 6f);
    [SerializeField] private float maximizedScale = 3f;
    [SerializeField] private Color currentColor = Color.white;
    [SerializeField] private Color exploredColor = new Color(0.6f, 0.6f, 0.6f);
    [SerializeField] private Color unexploredColor = new Color(0.3f, 0.3f, 0.3f);
    [SerializeField] private Color teleportColor = new Color(0.5f, 0.3f, 1f);
    #endregion

    private class Cell
    {
        public GameObject gameObject;
        public Image image;
        public Button button;
    }

    private readonly Dictionary<M_Room, Cell> cells = new Dictionary<M_Room, Cell>();
    private readonly List<SubscriptionToken> roomSubs = new List<SubscriptionToken>();
    private SubscriptionToken roomsSub;
    private SubscriptionToken mutationsSub;
    private M_Session session;
    private M_Rooms rooms;

    private void Awake()
    {
        Services.Minimap = this;
        isMaximized = false;
    }

    public void OnRootLoaded(M_Root root)
    {
        root.Get<string>(M_Root._uiState).Subscribe(OnUIState);
    }

    public void OnSessionStart(M_Session _session)
    {
        session = _session;
        roomsSub.Unsubscribe();
        // A new level brings a new rooms model.
        roomsSub = session.Get(M_Session._rooms).Subscribe(Build);
        // A mutation bought (boss vision) can reveal rooms at once.
        mutationsSub.Unsubscribe();
        mutationsSub = session.team.mutations.Get(M_Mutations._simpleMutations).Cast<ListObservable<M_Mutation>>().SubscribeToInserted(_ => Render());
        Build(session.rooms);
    }

    public void OnSessionEnd(M_Session _session)
    {
        roomsSub.Unsubscribe();
        mutationsSub.Unsubscribe();
        Build(null);
        session = null;
    }

    private void OnUIState(string state)
    {
        var maximized = state == RootNavigator.STATES.MINIMAP_STATE;
        if (maximized == isMaximized)
            return;
        isMaximized = maximized;
        map.localScale = Vector3.one * (maximized ? maximizedScale : 1f);
        // The portals tip waits for the first look at the map.
        if (maximized && session != null)
            session.triggers.showMap = true;
        Render();
    }

    private void Build(M_Rooms _rooms)
    {
        for (var i = 0; i < roomSubs.Count; i++)
            roomSubs[i].Unsubscribe();
        roomSubs.Clear();
        foreach (var cell in cells.Values)
            Destroy(cell.gameObject);
        cells.Clear();

        rooms = _rooms;
        if (rooms == null || rooms.rooms == null)
            return;

        foreach (var room in rooms.rooms.Values)
        {
            var go = Instantiate(roomPrefab, map);
            var cell = new Cell { gameObject = go, image = go.GetComponent<Image>(), button = go.GetComponent<Button>() };
            go.GetComponent<RectTransform>().anchoredPosition = CellPosition(room.position);
            if (cell.button != null)
            {
                var target = room;
                cell.button.onClick.AddListener(() => OnRoomClicked(target));
            }
            cells.Add(room, cell);

            // Any room's change can reveal or hide its neighbours, so every cell is redrawn.
            roomSubs.Add(room.Get(M_Room._state).Subscribe(_ => Render()));
            roomSubs.Add(room.Get(M_Room._fightResult).Subscribe(_ => Render()));
        }
        roomSubs.Add(rooms.Get(M_Rooms._current).Subscribe(_ => Render()));
        Render();
    }

    private void Render()
    {
        if (rooms == null)
            return;

        foreach (var pair in cells)
        {
            var room = pair.Key;
            var cell = pair.Value;
            var shown = IsShown(room);
            cell.gameObject.SetActive(shown);
            if (!shown)
                continue;

            var canTeleport = isMaximized && CanTeleport(room);
            if (cell.image != null)
                cell.image.color = room == rooms.current || room.state == RoomState.Current ? currentColor
                    : canTeleport ? teleportColor
                    : room.state == RoomState.Explored ? exploredColor
                    : unexploredColor;
            if (cell.button != null)
                cell.button.interactable = canTeleport;
        }

        // Minimized, the current room sits in the middle; maximized, the whole level does.
        var center = isMaximized || rooms.current == null
            ? CellPosition(new Vector2Int(rooms.size.x - 1, rooms.size.y - 1)) * 0.5f
            : CellPosition(rooms.current.position);
        map.anchoredPosition = -center * map.localScale.x;
    }

    // The current room or one the team has been in.
    private bool Visited(M_Room room) => room == rooms.current || room.state == RoomState.Explored || room.state == RoomState.Current;

    private bool IsShown(M_Room room)
    {
        if (Visited(room))
            return true;
        if (room.state != RoomState.Unexplored || room.neighbors == null)
            return false;
        // Revealed from afar (their state set to Unexplored, which notifies nothing for a room that
        // already was): a quest side room, Locked until its quest is accepted (C_Quest), and the boss
        // rooms of every level to a team with boss vision (C_BossVisionMutation).
        if (room.type.Has(RoomType.QuestExtra) || room.type.Has(RoomType.Boss) && HasBossVision())
            return true;
        foreach (var neighbor in room.neighbors.Values)
        {
            if (neighbor != null && Visited(neighbor))
                return true;
        }
        return false;
    }

    // As C_BossVisionMutation works: for the player's team, outside King of the Hill.
    private bool HasBossVision() => session.mode != GameMode.KingOfTheHill && session.team.mutations.simpleMutations.Any(m => m is M_BossVisionMutation);

    private bool CanTeleport(M_Room room)
    {
        return session != null && session.stage == SessionStage.Dungeon && room.controller != null && room.controller.CanBeTeleportedTo();
    }

    private void OnRoomClicked(M_Room room)
    {
        if (!isMaximized || !CanTeleport(room))
            return;
        // The map closes before the party leaves.
        Services.Navigator.Command(RootNavigator.COMMANDS.BACK, RootNavigator.STATES.MINIMAP_STATE);
        Services.Rooms.TeleportTo(room).Forget();
    }

    /// <summary>
    /// Grid y grows downward, like the rooms' placement in the world.
    /// </summary>
    private Vector2 CellPosition(Vector2Int position) => new Vector2(position.x * cellSize.x, -position.y * cellSize.y);
}
