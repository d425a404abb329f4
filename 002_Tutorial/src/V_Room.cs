/*
 * Builds and runs the scene view of one room from its M_Room model. Awake reads cell counts and
 * tile size from the Tiled map, derives grid and world sizes, and collects the hallway objects and
 * hides them. Init must then be called with the model; it links model and view and sets up every
 * room feature in sequence. Afterwards the door, hallway, teleport and placement methods turn
 * layout cells into world positions, using the top-left corner of walkableBounds and tileSize.
 * Both hallway dictionaries are claimed from a pool when the object is created and are released in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SuperTiled2Unity;
using UnityEngine;

public class V_Room : MonoBehaviour {
	[SerializeField] Transform referenceRoomTransform;

	[SerializeField] DirectionV_DoorDictionary doorPrefabs;
	[SerializeField] CornerV_TeleportCornerDictionary teleportCornerPrefabs;
	Dictionary<Corner, V_TeleportCorner> teleportCorners;
	
	/// <summary>
	/// Only directions that have a matching child object get an entry, so readers use TryGetValue.
	/// </summary>
	[NonSerialized] public Dictionary<Direction, GameObject> hallways = DictionaryPool<Direction, GameObject>.Claim(4);
	[NonSerialized] public Dictionary<Direction, GameObject> hallwayWalls = DictionaryPool<Direction, GameObject>.Claim(4); // Walls before tileSize 6->10
	
	public Vector3 cameraOffset;
	public Biom biom;
	
	[SerializeField] V_Pipes pipesPrefab;
	[SerializeField] V_Shrine shrinePrefab;

	[NonSerialized] public int cellWidth;
	[NonSerialized] public int cellHeight;
	
	[NonSerialized] public int gridWidth;
	[NonSerialized] public int gridHeight;
	
	[NonSerialized] public int tileSize;
	[NonSerialized] public float width; // bounds.width
	[NonSerialized] public float height; // bounds.height
	[NonSerialized] public Bounds bounds;
	[NonSerialized] public Bounds walkableBounds;
	
	V_UnitLayout unitLayout;
	SuperMap map;
	Grid grid;
	Transform markers;
	
	[NonSerialized] public V_Pipes pipes;
	[NonSerialized] public V_Shrine shrine;
	[NonSerialized] public V_Quest quest;

	M_Session session;
	M_Room model;

	static readonly Dictionary<string, int> zones = new() { 
		{ "e1", 0 }, { "e2" , 1 }, { "e3", 2 }, { "e4", 3 }, { "e5", 4 }
	};

	void Awake() {
		MBUtils.ComponentsInChildren(this, out map, out grid, out unitLayout, out quest);
		markers = grid.transform.Find("Markers");
		markers.gameObject.SetActive(true);
		
		cellWidth = map.m_Width;
		cellHeight = map.m_Height;
		
		tileSize = map.m_TileWidth;
		
		// Grid cells per map cell are tileSize / 6, using integer division: tileSize 12 with
		// cellWidth 10 gives 20, and tileSize 10 gives 10 / 6 = 1, so gridWidth equals cellWidth.
		gridWidth = cellWidth * (tileSize / 6);
		gridHeight = cellHeight * (tileSize / 6);
		
		// World size in units: cellWidth 10 with tileSize 12 gives 120.
		width = cellWidth * tileSize; // tech debt: handle hallways correctly
		height = cellHeight * tileSize;
		
		InitHallways();
	}

	/// <summary>
	/// Each object found is stored and deactivated, so hallways stay hidden until ShowHallway. A
	/// missing object simply leaves no entry.
	/// </summary>
	void InitHallways() { // Requires gameObjects named 'hallway-<gridDirection>' and 'hallway-<gridDirection>-Walls'
		EnumUtils.ForEach<Direction>(dir => {
			var hallway = grid.transform.Find($"hallway-{dir}")?.gameObject;
			if (hallway != null) {
				hallways[dir] = hallway;
				hallway.SetActive(false);
			}
			
			var hallwayWall = grid.transform.Find($"hallway-{dir}-Walls")?.gameObject;
			if (hallwayWall != null) {
				hallwayWalls[dir] = hallwayWall;
				hallwayWall.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Order matters: InitBounds sets walkableBounds before the layout and teleport corners use it,
	/// and InitLayoutView places unitLayout before pipes and shrine are offset from it.
	/// </summary>
	public void Init(M_Room _model) {
		session = Global.Root.session;
		model = _model;
		model.view = this;
		model.instantiated = true;
		InitDoors();
		InitFragments();
		InitBounds();
		InitLayoutView();
		InitTeleportCorners();
		InitPipes();
		InitShrine();
		InitCorpses();
		MBUtils.Ref(quest)?.Init(session.rooms.quest, model);
	}

	/// <summary>
	/// For each direction, looks for a door under "Doors" by either name and switches the with-door
	/// or without-door tile group depending on whether the model has a neighbour there. withoutDoor
	/// and withDoor are dereferenced without a check, so both groups must exist under the grid.
	/// </summary>
	void InitDoors() {
		Transform withDoor = grid.transform.Find("with-door");
		Transform withoutDoor = grid.transform.Find("without-door");
		
		EnumUtils.ForEach<Direction>(dir => {
			var v_door = transform.Find($"Doors/{dir}")?.GetComponent<V_Door>()
			              ?? transform.Find($"Doors/Door-{dir}")?.GetComponent<V_Door>();
			var withoutDoorObj = withoutDoor.Find(dir.ToLowerCaseString())?.gameObject;
			var withDoorObj = withDoor.Find(dir.ToLowerCaseString())?.gameObject;
			model.neighbors.TryGetValue(dir, out var neighbour);
			MBUtils.Ref(withDoorObj)?.SetActive(neighbour != null);
			MBUtils.Ref(withoutDoorObj)?.SetActive(neighbour == null);
			
			// Remove invalid doors
			if (neighbour == null) {
				if (v_door != null) Destroy(v_door.gameObject);
				return;
			}
			
			// Instantiate doors
			if (v_door == null) v_door = Instantiate(doorPrefabs[dir], transform.Find("Doors"));
			// With a reference room set, the door copies the local position of the same-named door
			// there and otherwise keeps its own position.
			if (referenceRoomTransform != null) {
				v_door.transform.localPosition =
					referenceRoomTransform.Find($"Doors/{dir}")?.localPosition ??
					referenceRoomTransform.Find($"Doors/Door-{dir}")?.localPosition ??
					v_door.transform.localPosition;
			}
			v_door.Init(model.doors[dir], model, withDoorObj, withoutDoorObj);
			// This back-link lets OpenDoor, CloseDoor and GetMinTimeToDoor reach the door view
			// through the model.
			model.doors[dir].view = v_door;
		});
	}

	void InitTeleportCorners() {
		// Only portal rooms create corners, and teleportCorners stays null otherwise. That is why
		// the other teleport methods return early on the same flag.
		if (!model.type.Has(RoomType.Portal)) return;
		teleportCorners = DictionaryPool<Corner, V_TeleportCorner>.Claim(4);
		EnumUtils.ForEach<Corner>(corner => {
			V_TeleportCorner teleportCorner = Instantiate(teleportCornerPrefabs[corner], transform);
			teleportCorners[corner] = teleportCorner;
			switch (corner) {
				case Corner.TopLeft:
					teleportCorner.transform.position = new Vector3(walkableBounds.min.x, walkableBounds.max.y, 0f);
					break;
				case Corner.TopRight:
					teleportCorner.transform.position = new Vector3(walkableBounds.max.x, walkableBounds.max.y, 0f);
					break;
				case Corner.BottomLeft:
					// The bottom corners sit 8 tiles below the walkable top edge, not at
					// walkableBounds.min.y. With tileSize 12 that is 96 units down.
					teleportCorner.transform.position = new Vector3(walkableBounds.min.x, walkableBounds.max.y - tileSize * 8, 0f);
					break;
				case Corner.BottomRight:
					teleportCorner.transform.position = new Vector3(walkableBounds.max.x, walkableBounds.max.y - tileSize * 8, 0f);
					break;
			}
		});
	}

	void InitBounds() {
		// The transform position is the map's top-left, so the centre moves right by half the
		// width and down by half the height. Position (0,0) with size 120×96 gives a centre of
		// (60,-48).
		bounds = new Bounds(transform.position + Vector3.right * width / 2f + Vector3.down * height / 2f, new Vector3(width, height, 1f));
		var walkableArea = markers.Find("WalkableArea");
		var collider = walkableArea.GetComponent<BoxCollider2D>();
		// The centre is the marker's world position plus the collider offset, and the size is the
		// collider size. The marker's scale is not applied.
		walkableBounds = new Bounds(walkableArea.position + (Vector3)collider.offset, new Vector3(collider.size.x, collider.size.y, 1f));
		markers.gameObject.SetActive(false);
	}

	void InitPipes() { // tech debt: initing wrapping pipes
		// The position is relative to unitLayout, with layout y flipped because rows count
		// downward, then shifted half a tile lower. pipesPosition (2,3) with tileSize 12 adds (24,
		// -42, -1).
		if (model.type.Has(RoomType.Boss) && session.mode != GameMode.Prologue) {
			pipes = Instantiate(pipesPrefab, transform);
			pipes.transform.localPosition = unitLayout.transform.localPosition + new Vector3(
				model.roomLayout.pipesPosition.x * tileSize,
				(-model.roomLayout.pipesPosition.y) * tileSize - tileSize / 2f,
				-1f);
			pipes.Init(model);
		}
	}
	
	void InitShrine() {
		// Uses the same placement formula as the pipes, applied to shrinePosition.
		if (model.type.Has(RoomType.Shrine) && session.mode != GameMode.Prologue) {
			shrine = Instantiate(shrinePrefab, transform);
			shrine.transform.localPosition = unitLayout.transform.localPosition + new Vector3(
				model.roomLayout.shrinePosition.x * tileSize,
				(-model.roomLayout.shrinePosition.y) * tileSize - tileSize / 2f,
				-1f);
			shrine.Init(model);
		}
	}
	
	void InitCorpses() {
		var corpses = model.corpses;
		for (var i = 0; i < corpses.Count; i++) model.controller.InstantiateCorpse(corpses[i]);
	}

	public void InitLayoutView() {
		// This corner is the layout origin: cells count rightward in x and downward in y from
		// here.
		float x = walkableBounds.min.x, y = walkableBounds.max.y;
		unitLayout.transform.position = new Vector3(x, y, 0f);
		unitLayout.Init(model);
	}

	/// <summary>
	/// Each SuperCustomProperties under the grid whose "randomize" property is true gets exactly
	/// one active child.
	/// </summary>
	void InitFragments() { // Activate random childs of elements marked as 'randomize == true'
		foreach (var scp in grid.GetComponentsInChildren<SuperCustomProperties>()) {
			if (scp.TryGetCustomProperty("randomize", out var p) && p.GetValueAsBool()) RandomizeChildren(scp.transform);
		}
	}
	
	/// <summary>
	/// Every child is deactivated first. The chosen child's name is stored under the parent's path
	/// in model.randomizedFragments, so rebuilding the view for the same model restores that
	/// variant instead of picking again.
	/// </summary>
	void RandomizeChildren(Transform parent) {
		var variants = ListPool<Transform>.Claim(8);
		foreach (Transform child in parent) {
			variants.Add(child);
			child.gameObject.SetActive(false);
		}
		
		string path = GetPath(parent);
		
		if (model.randomizedFragments.TryGetValue(path, out var name)) {
			// The path ends in "/", so it joins directly with the name, for example "ground/" +
			// "v2" gives "ground/v2".
			grid.transform.Find(path + name).gameObject.SetActive(true);
		} else {
			if (path == "ground/" && model.type.HasAny(RoomType.Boss | RoomType.Treasure)) { // No ground/v3 in boss or treasure rooms
				for (var i = variants.Count - 1; i >= 0; i--) {
					if (variants[i].name == "v3") variants.RemoveAt(i);
				}
			}
			var transform = Global.rnd.Element(variants);
			transform.gameObject.SetActive(true);
			model.randomizedFragments[path] = transform.name;
		}
		
		ListPool<Transform>.Release(variants);
	}
	
	/// <summary>
	/// Walks up from t to the grid, building a path that ends in a slash. A child "ground" of the
	/// grid gives "ground/", and the grid itself gives "".
	/// </summary>
	string GetPath(Transform t) {
		string path = "";
		while (t != grid.transform) {
			path = t.name + "/" + path;
			t = t.parent;
		}
		return path;
	}

	public void CreateQuest(M_Quest quest, GameObject prefab) {
		var questView = Instantiate(prefab, transform).GetComponent<V_Quest>();
		// Centres the quest in the room at z -2, while pipes and shrine use z -1.
		questView.transform.localPosition = new Vector3(width / 2, -height / 2, -2f);
		questView.Init(quest, model);
		questView.Launch(true, true).Forget();
	}

	/// <summary>
	/// Each occupied entry maps a top-left cell to a size in cells, and its mark is centred on that
	/// square. Cell (1,2) with size 2 and tileSize 12 lands at (x0+24, y0-36).
	/// </summary>
	public void ShowLayout(M_RoomLayout layout) {
		var zones = layout.zones;
		
		// Clear previous layout
		FindObjectOfType<V_LayoutMarks>().Clear();
		
		// Instantiate new layout
		var x0 = walkableBounds.min.x;
		var y0 = walkableBounds.max.y;
		foreach (var zone in zones.Keys) {
			foreach (var pair in zones[zone].occupied) {
				var pos = pair.Key;
				var sz = pair.Value;
				FindObjectOfType<V_LayoutMarks>().Show(new Vector2(x0 + (pos.x + sz * 0.5f) * tileSize, y0 - (pos.y + sz * 0.5f) * tileSize), sz);
			}
		}
	}

	public void PositionUnit(Vector2Int cell, V_Unit view) {
		// tech debt: Hotfix!
		var x0 = walkableBounds.min.x;
		var y0 = walkableBounds.max.y;
		var sz = view.model.cellSize;
		// Float halving centres odd-sized units mid-cell: cell (0,0) with size 1 and tileSize 12
		// gives (x0+6, y0-6).
		var pos = new Vector3(x0 + (cell.x + sz / 2f) * tileSize, y0 - (cell.y + sz / 2f) * tileSize, 0);
		view.tr.position = pos;
	}

	/// <summary>
	/// A direction without hallway objects is skipped.
	/// </summary>
	void ShowHallway(Direction dir) {
		hallways.TryGetValue(dir, out var hallway);
		hallway?.SetActive(true);
		
		hallwayWalls.TryGetValue(dir, out var hallwayWall);
		hallwayWall?.SetActive(true);
	}
	
	public void HideHallway(Direction dir) {
		hallways.TryGetValue(dir, out var hallway);
		hallway?.SetActive(false);
		
		hallwayWalls.TryGetValue(dir, out var hallwayWall);
		hallwayWall?.SetActive(false);
	}

	/// <summary>
	/// Divides the smallest distance from any unit to the door by speed. With no units the result
	/// is positive infinity.
	/// </summary>
	public float GetMinTimeToDoor(Direction dir, IList<M_Unit> units, float speed) {
		var v_Door = model.doors[dir].view;
		
		var dist = float.PositiveInfinity;
		for (var i = 0; i < units.Count; i++) {
			var newDist = v_Door.GetDistance(units[i].view.tr.position);
			if (newDist < dist) dist = newDist;
		}
		return dist / speed;
	}
	
	/// <summary>
	/// Shows the hallway and, unless told otherwise, opens the neighbour's facing door. That call
	/// passes openReverse false so it does not open this door again, and passes infinite
	/// minTimeToDoor so its wait loop ends at once.
	/// </summary>
	public async UniTask OpenDoor(Direction dir, float minTimeToDoor, bool openReverse = true) {
		ShowHallway(dir);
		
		if (openReverse) model.neighbors[dir].view.OpenDoor(dir.Reverse(), float.PositiveInfinity, false).Forget();
		M_Door door = model.doors[dir];
		var timeToOpen = door.view.Open();
		// Waits frame by frame until the door reports open or the remaining open time falls to
		// minTimeToDoor. An open time of 1.0 with minTimeToDoor 0.3 returns after about 0.7 s. The
		// wait stops early if the model is disposed.
		while (!door.view.isOpen && timeToOpen > minTimeToDoor) {
			timeToOpen -= Time.deltaTime;
			await UniTask.Yield(PlayerLoopTiming.Update);
			if (model.disposed) return;
		}
	}

	public async UniTask CloseDoor(Direction dir) {
		// With no door in this direction, only the hallway is hidden.
		model.doors.TryGetValue(dir, out var door);
		if (door != null) {
			door.view.Close();
			door.view.Block();
			while (!door.view.isClosed) {
				await UniTask.Yield(PlayerLoopTiming.Update);
				// If the model is disposed during the wait, the method returns without hiding the
				// hallway.
				if (model.disposed) return;
			}
		}
		HideHallway(dir);
	}

	public void ActivateTeleportCorners(bool value) {
		if (!model.type.Has(RoomType.Portal)) return;
		EnumUtils.ForEach<Corner>(corner => teleportCorners[corner].Activate(value));
	}
	
	public async UniTask BeforeTeleport() {
		if (!model.type.Has(RoomType.Portal)) return;
		EnumUtils.ForEach<Corner>(corner => teleportCorners[corner].BeforeTeleport());
		// Callers that await this get a fixed 400 ms pause after the corners start; AfterTeleport
		// adds 100 ms.
		await UniTask.Delay(400);
	}

	public async UniTask AfterTeleport() {
		if (!model.type.Has(RoomType.Portal)) return;
		EnumUtils.ForEach<Corner>(corner => teleportCorners[corner].AfterTeleport());
		await UniTask.Delay(100);
	}

	public void MoveUnitsTo(V_Room room) {
		model.unitLayout.controller.MoveUnitsToLayoutPositions();
	}

	public void Activate() {
		gameObject.SetActive(true);
	}
	
	public void Deactivate() {
		gameObject.SetActive(false);
	}

	public void DoDestroy() {
		// Clears the flag that Init set before destroying the object.
		model.instantiated = false;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Returns both pooled dictionaries, so nothing may use them after this object is destroyed.
	/// </summary>
	void OnDestroy() {
		DictionaryPool<Direction, GameObject>.Release(hallways);
		DictionaryPool<Direction, GameObject>.Release(hallwayWalls);
	}
}
