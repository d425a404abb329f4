/*
 * Builds and runs the dungeon's room map. The first constructor fills the map either from a fixed
 * grid of room names or from a random level generator; it then links neighbours and doors, gives
 * each room a power and gold budget, and assigns a quest and enemy packs. The second constructor
 * rebuilds room controllers from a save, and one of the two Init overloads then places the current
 * room. Move, InstantMove and TeleportTo change rooms. Move, CloseDoorsAfterMove and
 * WaitForUnitsToReachTargets share model.queue (the rooms on the path being walked) and the
 * blockMove and delayMove flags.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

using static Cysharp.Threading.Tasks.UniTask;
using static Global;

public partial class C_Rooms
{
    M_Session session;

    M_Rooms model;
    /// <summary>
    /// Set while the rooms are built to the room flagged RoomType.Start; the fresh-map Init uses it
    /// as the first current room, so one room must carry that flag.
    /// </summary>
    M_Room start;

    /// <summary>
    /// Set while Move waits on delayMove and during its door and walk sequence; a Move call that
    /// finds it set returns at once, so only one walk is being started at a time.
    /// </summary>
    bool blockMove = false;
    /// <summary>
    /// Raised by CloseDoorsAfterMove while doors close behind the party; Move waits a frame at a
    /// time until it drops.
    /// </summary>
    bool delayMove = false;

    /// <summary>
    /// Constructor for a fresh map. The model gets this controller and the scene's V_Rooms view
    /// before any room is built; the "Generate" flag in roomsData picks the data source. A quest
    /// controller is made only if building left a quest on the model, which CreateQuest does on the
    /// generated path.
    /// </summary>
    public C_Rooms(M_Rooms _model, int level, string style)
    {
        session = Root.session;
        model = _model;
        model.controller = this;
        model.view = UnityEngine.Object.FindObjectOfType<V_Rooms>();
        model.view.Init(session);
        var data = (JObject)session.data.game.roomsData;
        if (data.Value<bool>("Generate"))
        {
            FromGeneratedData(data, level, style);
        }
        else
        {
            FromFixedData(data);
        }

        if (model.quest != null)
        {
            new C_Quest(model.quest, false);
        }
    }

    /// <summary>
    /// "Matrix" holds rows of room names: row index i becomes position.y and column j becomes
    /// position.x, so y grows downward. "Shops.Matrix" must have the same shape. The width comes
    /// from row 0, so every row needs at least that many cells.
    /// </summary>
    void FromFixedData(JObject data)
    {
        var matrix = (JArray)data["Matrix"];
        var shopMatrix = (JArray)data["Shops"]["Matrix"];
        var startName = SerializationUtils.Get<string>(data, "Start", null);
        var bossName = SerializationUtils.Get<string>(data, "Boss", null);
        var portals = data["Portals"].ToObject<List<string>>();
        RoomState defaultState = data.Value<bool>("Explored") ? RoomState.Explored : RoomState.Unexplored;

        int height = matrix.Count;
        int width = ((JArray)matrix[0]).Count;
        model.size = new Vector2Int(width, height);
        var generatedRooms = new M_Room[height, width];
        for (int i = 0; i < height; i++)
        {
            var row = (JArray)matrix[i];
            for (int j = 0; j < width; j++)
            {
                // A blank or whitespace-only cell means no room; its grid slot stays null, so
                // nothing links to it.
                var name = row[j].Value<string>().Trim();
                if (name == "")
                {
                    continue;
                }
                // This local shadows the field of the same name, which is why the map itself is
                // reached through this.model below.
                var model = new M_Room
                {
                    name = name,
                    position = new Vector2Int(j, i),
                    state = defaultState,
                };
                var shopType = shopMatrix[i][j].Value<string>();
                // "i" adds the item shop flag and "f" the food shop flag; any other value leaves
                // the room without a shop.
                switch (shopType)
                {
                    case "i":
                    model.type |= RoomType.ItemShop;
                    break;

                    case "f":
                    model.type |= RoomType.FoodShop;
                    break;
                }
                if (name == startName)
                {
                    model.type |= RoomType.Start;
                    start = model;
                }
                if (name == bossName)
                {
                    model.type |= RoomType.Boss;
                }
                if (portals.Contains(name))
                {
                    model.type |= RoomType.Portal;
                }
                // Every fixed room gets its controller with the food shop level data from the
                // fixed data, not from a level template.
                new C_Room(model, data["Shops"]["Food"]["LevelData"]);
                generatedRooms[i, j] = model;
                this.model.rooms.Add(name, model);
                // Cells are visited left to right and top to bottom, so only the left and upper
                // cells already exist; linking those both ways joins each adjacent pair exactly
                // once. For example, cell (row 1, col 2) links to (1,1) and (0,2). Each side gets
                // its own M_Door owned by its own room.
                if (j > 0 && generatedRooms[i, j - 1] != null)
                {
                    model.neighbors[Direction.Left] = generatedRooms[i, j - 1];
                    model.doors[Direction.Left] = new M_Door { room = model };
                    generatedRooms[i, j - 1].neighbors[Direction.Right] = model;
                    generatedRooms[i, j - 1].doors[Direction.Right] = new M_Door { room = generatedRooms[i, j - 1] };
                }
                if (i > 0 && generatedRooms[i - 1, j] != null)
                {
                    model.neighbors[Direction.Up] = generatedRooms[i - 1, j];
                    model.doors[Direction.Up] = new M_Door { room = model };
                    generatedRooms[i - 1, j].neighbors[Direction.Down] = model;
                    generatedRooms[i - 1, j].doors[Direction.Down] = new M_Door { room = generatedRooms[i - 1, j] };
                }
            }
        }
        // On fixed maps, packs are found by room name, with no power budget.
        ChoosePacks(false, null);
    }

    void FromGeneratedData(JObject data, int level, string style)
    {
        // The level number indexes the level templates directly, so it must be a valid index.
        var levelData = session.data.levels.templates[level];
        var generator = Generate(levelData);
        // The generator's borders are inclusive, hence the +1; for example, leftBorder -2 and
        // rightBorder 3 give a width of 6.
        model.size = new Vector2Int(
            generator.rightBorder - generator.leftBorder + 1,
            generator.topBorder - generator.bottomBorder + 1
        );
        RoomState defaultState = data.Value<bool>("Explored") ? RoomState.Explored : RoomState.Unexplored;
        for (int i = 0; i < generator.rooms.Count; i++)
        {
            var node = generator.rooms[i];
            var model2 = new M_Room
            {
                name = $"{ level }-{ node.name }",
                type = node.type,
                position = new Vector2Int(
                    node.pos.x - generator.leftBorder,
                    generator.topBorder - node.pos.y
                ),
                state = defaultState,
            };
            new C_Room(model2, levelData);
            this.model.rooms.Add(model2.name, model2);
            if (model2.type.Has(RoomType.Start))
            {
                start = model2;
            }
        }

        // Linking runs as a second pass because a neighbour can only be looked up once all rooms
        // are in the dictionary. Only this room's door is made here; the opposite door comes from
        // the neighbour's own entry, if it lists this room.
        for (int i = 0; i < generator.rooms.Count; i++)
        {
            var node = generator.rooms[i];
            var model = this.model.rooms[$"{level}-{node.name}"];
            for (int j = 0; j < node.nCount; j++)
            {
                model.neighbors[node.neighborDirections[j]] = this.model.rooms[$"{level}-{node.neighbors[j].name}"];
                model.doors[node.neighborDirections[j]] = new M_Door { room = model };
            }
        }

        // ChoosePacks reads the expectedPower values set by CalculatePower and the quest set by
        // CreateQuest, so both must run first; the generator is disposed only after everything has
        // been read from it.
        CreateQuest(levelData, generator.parameters);
        CalculatePower(levelData, generator.parameters);
        
        ChoosePacks(true, style);
        generator.Dispose();
    }

    LevelGenerator Generate(JToken levelData)
    {
        GenerationParams gp = new GenerationParams();
        // The room count is drawn inclusively between MinRooms and MaxRooms, and the other limits
        // derive from it by integer division. With num = 20: maxSquares 3, maxSquaresAtOnce 2,
        // minFinishDistance 5, portalsCount 3.
        gp.num = rnd.NextInclusive(levelData.Value<int>("MinRooms"), levelData.Value<int>("MaxRooms"));
        gp.maxSquares = gp.num / 10 + 1;
        gp.maxSquaresAtOnce = gp.num >= 15 ? 2 : 1;
        gp.minFinishDistance = gp.num / 6 + 2;
        gp.foodShopCount = levelData.Value<int>("FoodShops");
        gp.itemShopCount = levelData.Value<int>("ItemShops");
        gp.shrinesCount = levelData.Value<int>("Shrines");
        gp.rerollShrinesCount = levelData.Value<int>("RerollShrines");
        gp.portalsCount = gp.num / 7 + 1;
        gp.minPortalDistance = 3;
        if (SerializationUtils.Get<JObject>(levelData, "Quest", null) != null)
        {
            gp.questRoomDoors = levelData["Quest"]["Doors"].ToObject<List<Direction>>();
            gp.questCount = 1;
            // A quest adds two rooms to the count; CalculatePower removes questCount * 2 from the
            // ordinary rooms to match.
            gp.num += 2;
        }

        LevelGenerator generator = null;
        // Attempts repeat with the same parameters until Generate reports success; each failed
        // generator is disposed before the next one is made.
        while (true)
        {
            generator = new LevelGenerator(gp);
            var success = generator.Generate();
            if (success)
            {
                break;
            }
            generator.Dispose();
        }

        return generator;
    }

    /// <summary>
    /// Splits a total power budget of PowerPerRoom * (num - 1) across rooms in proportion to
    /// per-type weights. totalMult is the sum of weights over every counted room. For example, with
    /// num 10, PowerPerRoom 10, all weights 1 and no shops, shrines or quest: totalMult = 1 + 8 =
    /// 9, expectedPower = 90, and the scaled powerPerRoom = 10 / 9 * 9 = 10.
    /// </summary>
    void CalculatePower(JToken levelData, GenerationParams parameters)
    {
        var bossMult = levelData.Value<float>("BossMult");
        var itemsMult = levelData.Value<float>("ItemsMult");
        var foodMult = levelData.Value<float>("FoodMult");
        var defaultMult = levelData.Value<float>("DefaultMult");
        var treasureMult = levelData.Value<float>("TreasureMult");
        var totalMult = bossMult +
            treasureMult * (parameters.shrinesCount + parameters.rerollShrinesCount) +
            itemsMult * parameters.itemShopCount +
            foodMult * parameters.foodShopCount +
            defaultMult * (
                parameters.num - 2 - parameters.foodShopCount - parameters.itemShopCount -
                parameters.shrinesCount - parameters.rerollShrinesCount - parameters.questCount * 2
            );
        var powerPerRoom = levelData.Value<float>("PowerPerRoom");
        model.expectedPower = powerPerRoom * (parameters.num - 1);
        powerPerRoom = powerPerRoom / totalMult * (parameters.num - 1);
        var goldPerRoom = levelData.Value<float>("GoldPerRoom");
        // Gold is scaled the same way as power, but no map total is stored for it.
        goldPerRoom = goldPerRoom * (parameters.num - 1) / totalMult;
        foreach (var pair in model.rooms)
        {
            var room = pair.Value;
            room.expectedPower = 0;
            var type = room.type;
            // The first matching flag in this chain decides the room's share, so a room with
            // several flags is priced by the earliest one; quest rooms get nothing, and quest
            // extra rooms get gold but no enemies.
            if (type.Has(RoomType.Quest))
            {
                room.expectedPower = 0;
                room.goldReward = 0;
            }
            else if (type.Has(RoomType.QuestExtra))
            {
                room.expectedPower = 0;
                room.goldReward = goldPerRoom * defaultMult;
            }
            else if (type.Has(RoomType.Start))
            {
                room.expectedPower = powerPerRoom * itemsMult;
                room.goldReward = 0;
            }
            else if (type.Has(RoomType.Boss))
            {
                room.expectedPower = powerPerRoom * bossMult;
                room.goldReward = goldPerRoom * bossMult;
            }
            else if (type.Has(RoomType.ItemShop))
            {
                room.expectedPower = powerPerRoom * itemsMult;
                room.goldReward = goldPerRoom * itemsMult;
            }
            else if (type.Has(RoomType.FoodShop))
            {
                room.expectedPower = powerPerRoom * foodMult;
                room.goldReward = goldPerRoom * foodMult;
            }
            else if (type.Has(RoomType.Treasure))
            {
                room.expectedPower = powerPerRoom * treasureMult;
                room.goldReward = goldPerRoom * treasureMult;
            }
            else
            {
                room.expectedPower = powerPerRoom * defaultMult;
                room.goldReward = goldPerRoom * defaultMult;
            }
        }
    }

    void ChoosePacks(bool generate, string style)
    {
        // Fixed maps look up a pack by room name. A room with no entry reuses the previous room's
        // pack in the rooms dictionary's enumeration order, and rooms before the first found pack
        // get no layout.
        if (!generate)
        {
            M_EnemyPack lastPack = null;
            foreach (var model in model.rooms.Values)
            {
                M_EnemyPack pack;
                session.data.enemyPacks.packsByRoom.TryGetValue(model.name, out pack);
                if (pack == null)
                {
                    if (lastPack == null)
                    {
                        continue;
                    }
                    pack = lastPack;
                }
                var (layout, _) = pack.Create(0, 0, false, null);
                model.controller.InitLayout(layout);
                lastPack = pack;
            }
            return;
        }

        // Каждую комнату с полезным содержимым наполняем пачкой врагов
        float enemyPower = 0;
        foreach (var room in model.rooms.Values)
        {
            // Only rooms with a positive budget get a pack; quest rooms have zero power and are
            // handled by the branches below.
            if (room.expectedPower > 0)
            {
                float minPower = room.expectedPower * 0.85f;
                // The target range is ±15% around the budget; for example, 100 gives 85 to 115.
                float maxPower = room.expectedPower * 1.15f;

                // Only the Boss, ItemShop, FoodShop and Treasure bits select the pack table, so
                // start and ordinary rooms share the table keyed by the empty mask.
                RoomType type = room.type & (RoomType.Boss | RoomType.ItemShop | RoomType.FoodShop | RoomType.Treasure);
                if (!session.data.enemyPacks.packsByType.ContainsKey(style))
                {
                    Debug.LogError($"There are no packs for style {style}");
                }
                if (!session.data.enemyPacks.packsByType[style].ContainsKey(type))
                {
                    Debug.LogError($"There are no packs of type {type} for style {style}");
                }
                var possiblePacks = session.data.enemyPacks.packsByType[style][type];
                // Отбираем пачки, которые попадают в ограничения
                var poolWithinLimits = new List<M_EnemyPack>();
                for (int i = 0; i < possiblePacks.Count; i++)
                {
                    var pack = possiblePacks[i];
                    // A pack is kept when its own power range overlaps the target range at all.
                    if (pack.minPower > maxPower || pack.maxPower < minPower) { continue; }
                    poolWithinLimits.Add(pack);
                }

                M_EnemyPack selectedPack;
                if (poolWithinLimits.Count == 0)
                {
                    // With no overlap, the pack with the smallest gap to the range wins, and ties
                    // go to the earlier pack. Against 85 to 115, a pack of 120 to 150 has gap 5
                    // and a pack of 40 to 70 has gap 15.
                    float minDistance = float.PositiveInfinity;
                    int minDistanceIndex = -1;
                    for (int i = 0; i < possiblePacks.Count; i++)
                    {
                        var pack = possiblePacks[i];
                        float distance;
                        if (pack.minPower > maxPower) { distance = pack.minPower - maxPower; }
                        else { distance = minPower - pack.maxPower; }
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceIndex = i;
                        }
                    }

                    selectedPack = possiblePacks[minDistanceIndex];
                }
                else
                {
                    selectedPack = rnd.Element(poolWithinLimits);
                }

                // Start rooms pass an extra argument to Create, and their power is left out of the
                // enemyPower sum.
                var (layout, actualPower) = selectedPack.Create(minPower, maxPower, true, room.type.Has(RoomType.Start) ? "1" : null);
                if (!room.type.Has(RoomType.Start))
                {
                    enemyPower += actualPower;
                }
                room.controller.InitLayout(layout);
            }
            else if (room.type.Has(RoomType.Quest))
            {
                // The quest room uses a fixed layout named by the quest rather than a generated
                // pack.
                room.controller.InitLayout(session.data.roomLayouts.layouts[model.quest.layout]);
            } else if (room.type.Has(RoomType.QuestExtra))
            {
                // The extra room uses the quest's own pack, with no power limits and the quest's
                // extra layout.
                var (layout, _) = model.quest.extraRoomEnemyPack.Create(0, 0, false, model.quest.extraLayout);
                room.controller.InitLayout(layout);
            }
        }
    }

    /// <summary>
    /// Builds the quest only when generation placed one. If several rooms carried the Quest flag,
    /// the last one enumerated would become model.room.
    /// </summary>
    public void CreateQuest(JToken levelData, GenerationParams @params)
    {
        if (@params.questCount == 0)
        {
            return;
        }

        var model = new M_Quest();
        foreach (var room in this.model.rooms.Values)
        {
            if (room.type.Has(RoomType.Quest))
            {
                model.room = room;
                room.questType = EnumUtils.ToEnum<Quest>(levelData["Quest"].Value<string>("Name"));
            } else if (room.type.Has(RoomType.QuestExtra))
            {
                model.extraRoom = room;
                // Locked until the quest is accepted: its doors stay hidden (V_Door) till then.
                room.state = RoomState.Locked;
            }
        }
        // Fields are filled from the level's "Quest" object after the rooms are found, so the
        // populated data sits alongside room and extraRoom.
        Model.Populate(model, levelData["Quest"]);
        model.extraRoomEnemyPack = DataLoaders.EnemyPacks.Create(levelData["Quest"]["ExtraRoomPacks"]);
        this.model.quest = model;

        // Each outcome is a JSON array of events, giving a jagged array that keeps JSON order:
        // events[outcome][step].
        var outcomes = levelData["Quest"].Value<JArray>("outcomes");
        model.events = new Dialogs.Events.M_Event[outcomes.Count][];
        for (int i = 0; i < outcomes.Count; i++)
        {
            var outcome = (JArray)outcomes[i];
            model.events[i] = new Dialogs.Events.M_Event[outcome.Count];
            for (int j = 0; j < outcome.Count; j++)
            {
                model.events[i][j] = DataLoaders.Dialogs.CreateEvent((JObject)outcome[j]);
            }
        }
    }

    /// <summary>
    /// Constructor for a loaded save. The rooms are already in the model, so only controllers are
    /// rebuilt, and start is not set; the Init(bool) overload is the one that fits this path.
    /// </summary>
    public C_Rooms(M_Rooms _model, bool fromSave)
    {
        session = Root.session;
        model = _model;
        model.controller = this;
        model.view = UnityEngine.Object.FindObjectOfType<V_Rooms>();
        model.view.Init(session);
        foreach (var room in model.rooms)
        {
            new C_Room(room.Value, true);
        }
        if (session.itemShop != null)
        {
            new C_ItemShop(session.itemShop, true);
        }
        if (model.quest != null)
        {
            new C_Quest(model.quest, true);
        }
    }

    /// <summary>
    /// The start room is placed at the world origin, and the camera snaps to it after pathfinding
    /// is set up. On generated maps, or when "FightInFirst" is off, the start room counts as won at
    /// once; otherwise its layout is shown unless "HideLayout" is set. Because model.current
    /// already equals start, SetCurrent skips Leave.
    /// </summary>
    public async UniTask Init()
    {
        var data = (JObject)session.data.game.roomsData;
        var current = model.current = start;
        model.view.CreateRoom(current, Vector2.zero);
        await model.view.SetAstarFinal();
        model.view.MoveCamera(current, true).Forget();
        current.view.Activate();
        if (SerializationUtils.Get(data, "Generate", false) || !SerializationUtils.Get(data, "FightInFirst", false))
        {
            current.controller.AfterFight(win: true);
        }
        else
        {
            if (SerializationUtils.Get(data, "HideLayout", false) == false)
            {
                current.controller.ShowLayout();
            }
        }
        SetCurrent(current);
    }

    /// <summary>
    /// If the save was made mid-walk, the party is placed in the last room of the queue, and food
    /// is charged for that move as Move would have charged it.
    /// </summary>
    public async UniTask Init(bool fromSave)
    {
        var current = model.current;
        if (session.stage == SessionStage.Move && model.queue[model.queue.Count - 1] != current)
        {
            current = model.queue[model.queue.Count - 1];
            Services.Food.Move();
        }
        // A room view is created at its saved pos only if it was not already instantiated; the
        // queue is cleared after SetCurrent, so the restored state starts with no pending path.
        if (!current.instantiated)
        {
            model.view.CreateRoom(current, current.pos);
        }
        await model.view.SetAstarFinal();
        model.view.MoveCamera(current, true).Forget();
        current.view.Activate();
        SetCurrent(current);
        model.queue.Clear();
        current.controller.AfterMoveInto();
    }

    /// <summary>
    /// Room views are destroyed before the model is disposed; rooms that never got a view are
    /// skipped.
    /// </summary>
    public void Dispose()
    {
        foreach (var roomModel in model.rooms.Values)
        {
            roomModel.view?.DoDestroy();
        }
        model.Dispose();
    }

    /// <summary>
    /// Leave runs only on a real change. When prev equals room, the next two lines still leave it
    /// Current.
    /// </summary>
    public void SetCurrent(M_Room room)
    {
        M_Room prev = model.current;
        if (prev != room)
        {
            prev?.controller.Leave();
        }

        model.current = room;
        prev.state = RoomState.Explored;
        room.state = RoomState.Current;
        // Neighbours still Unexplored have their state set again through Set; neighbours in any
        // other state are skipped. Quest extra rooms are skipped so they keep the Locked state
        // from CreateQuest.
        foreach (var pair in room.neighbors)
        {
            var neighbor = pair.Value;
            if (neighbor.type.Has(RoomType.QuestExtra))
            {
                continue;
            }
            if (neighbor.state != RoomState.Unexplored)
            {
                continue;
            }
            neighbor.Set(M_Room._state, RoomState.Unexplored);
        }
        room.view.ActivateTeleportCorners(room.controller.CanBeTeleportedFrom());

        model.Commit();
        // The keys of the default state go to the new room's layout, as a return to that state gives it.
        Services.Navigator.Command("force-default", "Default");
    }

    /// <summary>
    /// Moves the party to next without walking: the stage is Move during the animation and Dungeon
    /// afterwards.
    /// </summary>
    public async UniTask TeleportTo(M_Room next)
    {
        session.triggers.Set(M_SessionTriggers._beforeMove, true);
        var current = model.current;
        if (!next.instantiated)
        {
            var pos = current.view.transform.position;
            // The new view is offset from the current one by the grid difference times the room
            // size; grid y grows downward, so world y subtracts. With width 20, height 10, the
            // current room at world (0,0) and grid (1,1), and next at grid (2,0), the new room
            // goes to (20,10).
            var newPos = new Vector3(
                pos.x + current.view.width * (next.position.x - current.position.x),
                pos.y - current.view.height * (next.position.y - current.position.y)
            );
            model.view.CreateRoom(next, newPos);
        }
        session.Set(M_Session._stage, SessionStage.Move);
        SetCurrent(next);
        model.view.SetAstarFinal().Forget();
        next.view.Activate();

        // The layout is copied before the teleport animations, so units have target positions in
        // next when they are moved there.
        next.controller.CopyLayout(current);

        await current.view.BeforeTeleport();
        await next.unitLayout.controller.TeleportUnitsToLayoutPosition(true);
        model.view.MoveCamera(next, true).Forget();
        current.view.Deactivate();
        await next.view.AfterTeleport();
        await next.unitLayout.controller.FinishTeleport();
        session.Set(M_Session._stage, SessionStage.Dungeon);
        next.controller.AfterMoveInto();
    }
    
    /// <summary>
    /// Opens the door views on both sides of the step; either door may be absent and is then
    /// skipped.
    /// </summary>
    public void UnblockWay(M_Room current, M_Room next, Direction dir)
    {
        M_Door door;
        current.doors.TryGetValue(dir, out door);
        if (door != null)
        {
            door.view.Unblock();
        }
        next.doors.TryGetValue(dir.Reverse(), out door);
        if (door != null)
        {
            door.view.Unblock();
        }
    }

    /// <summary>
    /// A walk is refused when the current room's fightResult is 0, when there is no door in that
    /// direction, when the door is shut, or when food runs out. The food case also raises the
    /// warning trigger.
    /// </summary>
    public async UniTaskVoid Move(Direction dir)
    {
        if (blockMove)
        {
            return;
        }
        while (delayMove)
        {
            blockMove = true;
            await Yield(PlayerLoopTiming.Update);
            if (model.disposed)
            {
                blockMove = false;
                return;
            }
        }

        var current = model.current;
        if (current.fightResult == 0 || !current.doors.ContainsKey(dir) || !current.controller.IsDoorOpen(dir))
        {
            blockMove = false;
            return;
        }
        if (!Services.Food.CanMove())
        {
            Root.triggers.Set(M_RootTriggers._foodWarning, true);
            blockMove = false;
            return;
        }
        var next = current.controller.GetNeighbor(dir);
        if (model.current == next)
        {
            blockMove = false;
            return;
        }

        session.triggers.Set(M_SessionTriggers._beforeMove, true);
        // Outside the Move stage the path restarts from the current room; during a walk still in
        // progress, steps chain on. After A to B, a move from B to C while the stage is still Move
        // gives the queue [A, B, C].
        if (session.stage != SessionStage.Move)
        {
            model.queue.Clear();
            model.queue.Add(current);
        }
        model.queue.Add(next);

        if (!next.instantiated)
        {
            model.view.CreateRoom(current, next, dir);
        }
        next.view.Activate();

        UnblockWay(current, next, dir);

        // The path search is started here and awaited later, so it runs while the door opens.
        var astar = model.view.SetAstarBetween(model.queue);
        session.Set(M_Session._stage, SessionStage.Move);

        if (Services.Options.noFightsAtAll)
        {
            next.controller.AfterFight(win: true);
        }

        blockMove = true;
        // The door-opening time comes from how soon the team's units can reach that door.
        float duration = current.view.GetMinTimeToDoor(dir, session.team.units, 150f);
        await current.view.OpenDoor(dir, duration, true);
        if (model.disposed)
        {
            blockMove = false;
            return;
        }
        await Services.Player.WaitForUnitUpgrades();
        if (model.disposed)
        {
            blockMove = false;
            return;
        }
        await astar;
        if (model.disposed)
        {
            blockMove = false;
            return;
        }
        Services.Player.BeforeMove();

        next.controller.CopyLayout(current);
        next.unitLayout.controller.MoveUnitsToLayoutPositions();
        await current.controller.WaitForFirstUnitToLeaveRoom();
        if (model.disposed)
        {
            blockMove = false;
            return;
        }
        // Food is charged once the first unit has left the old room, and the room becomes current
        // only when the camera reaches it.
        Services.Food.Move();
        await model.view.MoveCamera(next, false);
        if (model.disposed)
        {
            return;
        }
        SetCurrent(next);
        // Clearing the flag here lets another Move chain on before the units settle; door closing
        // and arrival finish in the background.
        blockMove = false;
        if (model.disposed)
        {
            return;
        }
        CloseDoorsAfterMove(current, next, dir).Forget();
        WaitForUnitsToReachTargets(next).Forget();
    }

    /// <summary>
    /// Waits for the units to enter next, then pops prev off the head of the queue. Doors close
    /// only if the path no longer holds prev: a queue [A, B, C] loses A and closes the A–B doors,
    /// while [A, B, A] keeps A, so those doors stay open.
    /// </summary>
    async UniTaskVoid CloseDoorsAfterMove(M_Room prev, M_Room next, Direction dir)
    {
        await next.controller.WaitForUnitsToReachRoom(prev);
        await UniTask.Delay(500); // Даём юнитам побыть в комнате чуть дольше
        if (model.disposed)
        {
            return;
        }
        if (session.disposed)
        {
            return;
        }
        if (model.queue[0] == prev)
        {
            model.queue.RemoveAt(0);
        }
        if (!model.queue.Contains(prev))
        {
            // Move is held back until both doors finish closing and prev is deactivated.
            delayMove = true;
            await UniTask.WhenAll(
                prev.view.CloseDoor(dir),
                next.view.CloseDoor(dir.Reverse())
            );
            if (model.disposed)
            {
                return;
            }
            // If next's fight is still unresolved, its door back toward prev is recorded as
            // Closed.
            if (next.fightResult == 0)
            {
                next.doors[dir.Reverse()].Set(M_Door._state, DoorState.Closed);
            }
            prev.view.Deactivate();
            delayMove = false;
        }
    }

    /// <summary>
    /// Ends the walk only if room is still current and is the last room of any pending queue;
    /// otherwise a later chained step will finish the walk.
    /// </summary>
    async UniTaskVoid WaitForUnitsToReachTargets(M_Room room)
    {
        await Services.Player.WaitForUnitsToReachTargets();
        if (model.disposed)
        {
            return;
        }
        if (model.current != room)
        {
            return;
        }
        if (model.queue.Count > 0 && room != model.queue[model.queue.Count - 1])
        {
            return;
        }
        Services.Player.AfterMove();
        session.Set(M_Session._stage, SessionStage.Dungeon);
        model.current.controller.AfterMoveInto();
    }

    /// <summary>
    /// Checks Down, Up and Right in turn; any other case, including a room that is not a neighbour,
    /// yields Left.
    /// </summary>
    Direction GetRelativeDirection(M_Room prev, M_Room next)
    {
        if (prev.neighbors.ContainsKey(Direction.Down) && prev.neighbors[Direction.Down] == next)
        {
            return Direction.Down;
        }
        if (prev.neighbors.ContainsKey(Direction.Up) && prev.neighbors[Direction.Up] == next)
        {
            return Direction.Up;
        }
        if (prev.neighbors.ContainsKey(Direction.Right) && prev.neighbors[Direction.Right] == next)
        {
            return Direction.Right;
        }
        return Direction.Left;
    }

    /// <summary>
    /// Applies the same checks as Move but no blockMove, queue or food warning, then teleports.
    /// Food is charged after arrival. The stage is set to Move and straight back to Dungeon, so
    /// both values are applied again after TeleportTo has already ended at Dungeon.
    /// </summary>
    public async UniTaskVoid InstantMove(Direction dir)
    {
        var current = model.current;
        if (current.fightResult == 0)
        {
            return;
        }
        if (!current.doors.ContainsKey(dir))
        {
            return;
        }
        if (!current.controller.IsDoorOpen(dir))
        {
            return;
        }
        if (!Services.Food.CanMove())
        {
            return;
        }
        var next = current.controller.GetNeighbor(dir);
        if (model.current == next)
        {
            return;
        }
        session.triggers.Set(M_SessionTriggers._beforeMove, true);

        await TeleportTo(next);
        session.player.controller.StopAllUnits();
        session.Set(M_Session._stage, SessionStage.Move);
        session.Set(M_Session._stage, SessionStage.Dungeon);
        Services.Food.Move();
        Services.Navigator.fsm.UpdateBehaviour();
    }

    /// <summary>
    /// Appends to lst without clearing it. Rooms whose shop is missing, closed, or holds another
    /// item type are skipped by the cast; a null predicate takes every item.
    /// </summary>
    public void PopulateFromShops<TShopItem>(List<TShopItem> lst, Predicate<TShopItem> predicate = null)
    where TShopItem : Model
    {
        foreach (var room in model.rooms.Values)
        {
            var shop = room.shop as M_Shop<TShopItem>;
            if (shop == null || !shop.open)
            {
                continue;
            }
            if (predicate == null)
            {
                lst.AddRange(shop.items);
            }
            else
            {
                for (int i = 0; i < shop.items.Count; i++)
                {
                    if (predicate(shop.items[i]))
                    {
                        lst.Add(shop.items[i]);
                    }
                }
            }
        }
    }
}
