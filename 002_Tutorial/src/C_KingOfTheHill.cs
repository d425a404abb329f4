/*
 * Runs the client side of a king-of-the-hill mode. It records a JSON entry for every fight in
 * other modes, then serializes the player's team, layout and mutations and posts them
 * gzip-compressed to a remote server. The server's reply becomes the enemy team for a restarted
 * fight. The constructor registers the instance in Services and subscribes to sessions, and Init
 * or InitFromSave must run before FirstFight, NextFight or Resume. Those three store the reply in
 * the shared response field, which ProcessResponse validates and Fight later reads through
 * ModifyGameModeData. Every request goes through the retrying MakePostRequest while the model's
 * loading flag is raised.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using MEC;
using SerializableDictionary;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Business logic layer of king of the hill system.
/// </summary>
public class C_KingOfTheHill
{
	/// <summary>
	/// Server's host and port.
	/// </summary>
	static readonly string serverAddress = "https://koth.game-server.example";

	/// <summary>
	/// Inserted as the second path segment of the three king-of-the-hill endpoints; the ping
	/// request does not use it.
	/// </summary>
	private const string RELEASE = "playtest";

	/// <summary>
	/// Latest value from the session subscription, stored even when null; Init, FirstFight and the
	/// other entry points dereference it, so a session must be active when they run.
	/// </summary>
	private M_Session session;

	/// <summary>
	/// Associated model.
	/// </summary>
	private M_KingOfTheHill model;

	/// <summary>
	/// Response from server as a raw Json object.
	/// </summary>
	private JToken response;

	public C_KingOfTheHill(M_KingOfTheHill model)
	{
		this.model = model;
		// Registers itself as the shared instance so other code reaches it through
		// Services.KingOfTheHill.
		Services.KingOfTheHill = this;

		// From here on, OnNewSession receives each session published on the root model.
		Global.Root.Get<M_Session>(M_Root._session).Subscribe(OnNewSession);
	}

	/// <summary>
	/// Resets king of the hill's model on new non-koth game start.
	/// </summary>
	private void OnNewSession(M_Session session)
	{
		this.session = session;

		if (session == null)
		{
			return;
		}

		// King-of-the-hill sessions are left alone, so the place, guid and enemy survive the
		// restart that Fight triggers with GameMode.KingOfTheHill.
		if (session.mode != GameMode.KingOfTheHill)
		{
			Reset(session);

			// Fight logging is hooked only for non-koth sessions; those entries fill
			// session.gameLog, which SendTeam later uploads.
			session.Get<M_Fight>(M_Session._fight).Subscribe(OnNewFight);
		}
	}

	private void Reset(M_Session session)
	{
		model.Set(M_KingOfTheHill._loading, false);
		model.Set(M_KingOfTheHill._firstEntry, false);
		model.Set(M_KingOfTheHill._inProgress, false);
		model.Set(M_KingOfTheHill._place, 0);
		model.Set(M_KingOfTheHill._guid, null);
		model.Set(M_KingOfTheHill._enemy, null);
		model.Set(M_KingOfTheHill._prevEnemy, null);
		model.Set(M_KingOfTheHill._leaderboard, null);

		// Recorded after the clear so the model knows which mode started the current reset.
		model.Set(M_KingOfTheHill._lastMode, session.mode);
	}
	
	private void OnNewFight(M_Fight fight)
	{
		if (fight == null)
		{
			return;
		}

		M_Session session = Global.Root.session;

		JObject obj = new JObject();
		obj["team"] = BuildTeam(fight.team1.units);
		obj["enemy"] = BuildTeam(fight.team2.units);
		obj["mutations"] = PrepareMutations(session.team.mutations);
		obj["items"] = BuildItems(session.items.items);
		obj["gold"] = session.gold;
		obj["food"] = session.food.amount;
		obj["level"] = session.levels.currentLevel;
		// The Upgraded flag is masked off, so an upgraded room is logged under the same name as
		// its plain type.
		obj["roomType"] = EnumUtils.ToString(session.rooms.current.type & ~RoomType.Upgraded);
		try
		{
			// The "s" format gives local time as yyyy-MM-ddTHH:mm:ss; a failure is only logged, so
			// the entry is still written, just without a time.
			obj["time"] = DateTime.Now.ToString("s");
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		// Each fight adds one compact, single-line JSON string to the log.
		session.gameLog.Add(obj.ToString(Formatting.None));

		// Item is written only when present and Level only above 1, which keeps entries short;
		// readers must treat a missing Level as 1.
		JArray BuildTeam(IList<M_Unit> units)
		{
			JArray obj = new JArray();

			for (int i = 0; i < units.Count; i++)
			{
				M_Unit unit = units[i];
				
				JObject child = new JObject();
				child["ID"] = unit.ID;
				child["Class"] = EnumUtils.ToString(unit.classValue);
				if (unit.item != null)
					child["Item"] = unit.item.name;
				if (unit.level > 1)
					child["Level"] = unit.level;
				child["Health"] = unit.health;
				child["Mana"] = unit.mana;
				child["Damage"] = unit.damage;
				child["Armor"] = unit.armor;
				child["Experience"] = unit.experience;
				
				obj.Add(child);
			}

			return obj;
		}
		
		// Only item names are logged, in inventory order.
		JArray BuildItems(IList<M_Item> items)
		{
			JArray obj = new JArray();

			for (int i = 0; i < items.Count; i++)
			{
				obj.Add(items[i].name);
			}

			return obj;
		}
	}

	/// <summary>
	/// Initializes king of the hill after game start from title screen.
	/// </summary>
	public void Init()
	{
		// Repeated calls do nothing while a run is in progress; the flag is cleared only by Reset
		// when a non-koth session starts.
		if (model.inProgress)
		{
			return;
		}

		// The client season is derived from the session version; it is sent with fight results and
		// compared with the server's season.
		model.clientSeason = Utils.Season(session.version);

		model.Set(M_KingOfTheHill._inProgress, true);

		M_Room room = session.rooms.current;

		// copy template units to some layout position and move everything to the left
		room.controller.CloseAll();
		room.controller.CopyToStandardLayout();

		// The pipes position is copied from the current layout before the room switches to the
		// standard layouts.
		session.standardRoomLayout.pipesPosition = room.roomLayout.pipesPosition;

		room.unitLayout = session.standardUnitLayout;
		room.roomLayout = session.standardRoomLayout;
		// The view is rebuilt only after both layouts are replaced, so it reflects the new
		// positions.
		room.view.InitLayoutView();

		Services.Dialogs.StartDialog("KingOfTheHill_PlaceUnits");
	}

	/// <summary>
	/// Resumes king of the hill after game start from a save-game.
	/// </summary>
	public void InitFromSave()
	{
		// Same guard as Init, but without the layout copy, because a save already holds the
		// arranged room.
		if (model.inProgress)
		{
			return;
		}
		
		model.clientSeason = Utils.Season(session.version);

		model.Set(M_KingOfTheHill._inProgress, true);
	}

	/// <summary>
	/// Sends team to the server for the first fight.
	/// </summary>
	public async UniTaskVoid FirstFight()
	{
		// The save is written while the stage reads PlacedUnits, then the in-memory stage moves to
		// RequestedGuid. ProcessResponse later rewrites exactly that PlacedUnits text in the save,
		// so this order is required.
		if (session.kothStage < KOTHStage.PlacedUnits)
		{
			session.kothStage = KOTHStage.PlacedUnits;
			Services.SessionLoader.Save(null, force: true, instant: true);
			session.kothStage = KOTHStage.RequestedGuid;
		}
		
		// only in case of single thread access, slow internet etc.
		MECUtils.Delay(() => { Services.Navigator.Command("koth"); });

		model.Set(M_KingOfTheHill._loading, true);

		(JToken packs, JToken layout) = PrepareTeam();
		JToken mutations = PrepareMutations(Global.Root.session.team.mutations);

		try
		{
			// The session is captured before the await so that the same session can be checked for
			// disposal afterwards, even if the field has changed meanwhile.
			M_Session _session = session;
			// The payload holds the user fields, the placed team, its layout grid, mutations and
			// the fight log gathered in earlier modes.
			response = await SendTeam(_session.version, FillUserParams(Global.Root.user), packs, layout, mutations, _session.gameLog);
			
			if (_session.disposed)
			{
				return;
			}
			
			// A saved game is patched with the new guid here, and the old-season dialog is allowed
			// on a first entry.
			ProcessResponse(save: true, allowOldSeasonDialog: true);
		}
		catch
		{
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_NoConnection");
		}
		
		model.Set(M_KingOfTheHill._loading, false);
	}

	/// <summary>
	/// Sends fight result to a server and gets a next enemy.
	/// </summary>
	public async UniTaskVoid NextFight()
	{
		// only in case of single thread access, slow internet etc.
		MECUtils.Delay(() => { Services.Navigator.Command("koth"); });

		model.Set(M_KingOfTheHill._loading, true);

		try
		{
			M_Session _session = session;
			// The result is true only for SessionResult.Win; it requires model.guid and
			// model.enemy to be set by an earlier reply.
			response = await SendFightResult(model.clientSeason, model.guid, model.enemy.guid, session.result == SessionResult.Win);
			
			if (_session.disposed)
			{
				return;
			}
			
			// No save patch and no season dialog here, because the run already started in this
			// season.
			ProcessResponse(save: false, allowOldSeasonDialog: false);
		}
		catch
		{
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_NoConnection");
		}
		
		model.Set(M_KingOfTheHill._loading, false);
	}

	public async UniTaskVoid Resume()
	{
		// only in case of single thread access, slow internet etc.
		MECUtils.Delay(() => { Services.Navigator.Command("koth"); });

		model.Set(M_KingOfTheHill._loading, true);

		try
		{
			M_Session _session = session;
			// Uses the kothGuid kept in the session, which ProcessResponse wrote into the save.
			response = await ResumeFromSave(_session.version, _session.kothGuid);
			
			if (_session.disposed)
			{
				return;
			}
			
			ProcessResponse(save: false, allowOldSeasonDialog: true);
		}
		catch
		{
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_NoConnection");
		}
		
		model.Set(M_KingOfTheHill._loading, false);
	}

	/// <summary>
	/// Restarts game with enemy's data from a server.
	/// </summary>
	public void Fight()
	{
		// The callback reads the response field, so this needs a successful reply from one of the
		// three network calls.
		Loader.Restart(GameMode.KingOfTheHill, ModifyGameModeData);
	}

	private void ProcessResponse(bool save, bool allowOldSeasonDialog)
	{
		// The server season is read before the error check, so even error replies update it.
		model.serverSeason = SerializationUtils.Get<string>(response, "currentSeason", null);
		
		string error = SerializationUtils.Get<string>(response, "error", null);

		// FIRST_ENTRY is treated as the end of a run rather than a failure.
		if (error == "FIRST_ENTRY")
		{
			model.Set(M_KingOfTheHill._firstEntry, true);
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_End");
			return;
		}

		if (error != null)
		{
			// The server's message is preferred and the error code is the fallback; the exception
			// reaches the calling method's catch.
			throw new Exception(SerializationUtils.Get<string>(response, "message", null) ?? error);
		}
		
		// A non-zero place means the run is over; the place is stored and the end dialog replaces
		// any next fight.
		if (SerializationUtils.Get<int>(response, "place", 0) != 0)
		{
			model.Set(M_KingOfTheHill._place, SerializationUtils.Get<int>(response, "place", 0));
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_End");
			return;
		}

		// The team guid goes to both the model and the session, so later saves and Resume can use
		// it.
		model.guid = session.kothGuid = response["team"].Value<string>("guid");
		session.kothStage = KOTHStage.GotGuid;

		if (save)
		{
			// The last save is patched by text. For example, "kothStage":"PlacedUnits", becomes
			// "kothStage":"GotGuid","kothGuid":"<guid>",; this matches only that exact spelling
			// and spacing.
			Savegame.UpdateLastSave(null, data => data.Replace("\"kothStage\":\"PlacedUnits\",", $"\"kothStage\":\"{session.kothStage}\",\"kothGuid\":\"{session.kothGuid}\","));
		}
		
		model.Set(M_KingOfTheHill._prevEnemy, model.enemy);
		
		model.leaderboard = new M_Leaderboard();
		// The leaderboard is filled from the response list, and the enemy guid is passed in; the
		// controller itself is not kept.
		new C_LeaderBoard(model.leaderboard, (JArray)response["leaderboard"], response["enemyTeam"].Value<string>("guid"));

		// When the server season differs from the one derived from the session version, the method
		// returns before model.Commit(_leaderboard) runs.
		if (allowOldSeasonDialog && model.serverSeason != Utils.Season(session.version))
		{
			Services.Navigator.Command("back");
			Services.Dialogs.StartDialog("KingOfTheHill_OldSeason");
			return;
		}
		
		model.Commit(M_KingOfTheHill._leaderboard);
	}

	/// <summary>
	/// Modifies data for actual enemy building.
	/// </summary>
	private void ModifyGameModeData()
	{
		JObject team = Loader.data["Game"].Value<JObject>("Team");
		
		// The player's own team comes from the server's copy; DeepClone keeps Loader.data separate
		// from the stored response.
		team["UseLayout"] = true;
		team["Layout"] = response["team"]["layout"].DeepClone();
		team["Packs"] = response["team"]["units"].DeepClone();
		
		(JToken enemyTeam, JToken zonesArray) = TransformEnemyTeam(response["enemyTeam"].Value<JArray>("units"), response["enemyTeam"].Value<JArray>("layout"));

		JObject enemy = Loader.data["Game"].Value<JObject>("EnemyTeam");
		enemy["Layouts"] = zonesArray;
		enemy["Packs"] = enemyTeam;

		// The local mutation definitions are copied, with levels taken from the server data, and
		// then replace the team's mutation config.
		if (SerializationUtils.Get<JToken>(response, "team.mutations") != null)
		{
			response["team"]["mutations"]["Mutations"] = ModifyMutations((JObject)Loader.data["Mutations"]["Mutations"].DeepClone(), (JObject)response["team"]["mutations"]["Mutations"]);
			Loader.data["Mutations"] = response["team"]["mutations"];
		}

		if (SerializationUtils.Get<JToken>(response, "enemyTeam.mutations") != null)
		{
			response["enemyTeam"]["mutations"]["Mutations"] = ModifyMutations((JObject)Loader.data["Mutations"]["Mutations"].DeepClone(), (JObject)response["enemyTeam"]["mutations"]["Mutations"]);
			Loader.data["EnemyMutations"] = response["enemyTeam"]["mutations"];
		}

		// Every key of original must exist in remote. A remote value may be a bare integer or an
		// object with Level, so {"A":3} and {"A":{"Level":3}} both set A to level 3.
		JObject ModifyMutations(JObject original, JObject remote)
		{
			foreach (string key in ((IDictionary<string, JToken>)original).Keys)
			{
				int level = remote[key].Type == JTokenType.Integer ? remote[key].Value<int>() : remote[key].Value<int>("Level");
				original[key]["Level"] = level;
			}

			return original;
		}
	}

	/// <summary>
	/// Prepares team and layout data for a server.
	/// </summary>
	private static (JToken packs, JToken layout) PrepareTeam()
	{
		M_Room room = Global.Root.session.rooms.current;

		M_UnitLayout unitLayout = room.unitLayout;
		// Zones start at 1 so that 0 in the grid means an empty cell.
		int zone = 1;

		JArray packs = new JArray();

		// this is needed in order to double-check consistency and not trust client
		int[,] tempTeamLayout = new int[7, 7];
		foreach (KeyValuePair<M_Unit, Vector2Int> kp in unitLayout.unitOrigins)
		{
			M_Unit unit = kp.Key;
			// The origin is made relative to the room's top-left corner; the grid is 7x7, so every
			// covered cell must fall in 0..6.
			Vector2Int origin = kp.Value - room.roomLayout.topLeftCorner;
			
			JObject packObject = new JObject();
			packObject["Class"] = EnumUtils.ToString(unit.classValue);
			if (unit.item != null)
				packObject["Item"] = unit.item.name;
			if (unit.level > 1)
				packObject["Level"] = unit.level;
			packObject["Zone"] = zone;
			
			packs.Add(packObject);

			// Marks the unit's square footprint of cellSize by cellSize cells with its zone
			// number.
			for (int x = origin.x; x < origin.x + unit.cellSize; x++)
			{
				for (int y = origin.y; y < origin.y + unit.cellSize; y++)
				{
					tempTeamLayout[x, y] = zone;
				}
			}

			packObject["Health"] = unit.health;
			packObject["Name"] = unit.name;
			packObject["Surname"] = unit.surname;
			packObject["Gender"] = unit.gender;
			
			zone++;
		}

		// Each row becomes seven comma-separated cells with empty cells left blank; a row where
		// zone 2 covers x=1 and x=2 serializes to ",2,2,,,,".
		JArray zonesArray = new JArray();
		for (int y = 0; y < tempTeamLayout.GetLength(1); y++)
		{
			string serialized = "";
			
			for (int x = 0; x < tempTeamLayout.GetLength(0); x++)
			{
				if (tempTeamLayout[x, y] > 0) serialized += tempTeamLayout[x, y].ToString();
				
				if (x < tempTeamLayout.GetLength(0) - 1) serialized += ",";
			}
			
			zonesArray.Add(serialized);
		}

		return (packs, zonesArray);
	}

	/// <summary>
	/// Creates JSON object for server.
	/// </summary>
	private static JToken PrepareMutations(M_Mutations model) {
		// Width, Height and both mutation groups are sent together so the server can rebuild the
		// grid.
		return new JObject
		{
			["Width"] = model.width,
			["Height"] = model.height,
			["Mutations"] = PrepareUpgradableMutations(model.width, model.height, model.upgradableMutations),
			["SimpleMutations"] = PrepareSimpleMutationProperties(model.simpleMutations)
		};
	}

	/// <summary>
	/// These property names are sent whichever class declares them.
	/// </summary>
	private static readonly List<string> upgradableMutationProps = new List<string>
	{
		"name",
		"subType",
		"costs",
		"up",
		"down",
		"right",
		"level",
		"stat"
	};

	private static JToken PrepareUpgradableMutations(int width, int height, IList<M_Mutation> mutations) {
		JObject mutationArray = new JObject();
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				// Mutations are stored row-major, so with width 3 the cell x=1, y=2 is index 7,
				// keyed "[1, 2]"; null slots are skipped.
				M_Mutation mutation = mutations[y * width + x];
				if (mutation == null) continue;

				JObject mutationObject = new JObject();
				mutationArray[$"[{x}, {y}]"] = mutationObject;

				foreach (var prop in mutation.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					// A property is included when it is a list-type property declared on a
					// subclass or is named in the list above; its name gets an upper-case first
					// letter, so subType becomes SubType.
					if ((prop.DeclaringType != typeof(M_Mutation) && typeof(ICList).IsAssignableFrom(prop.PropertyType)) || upgradableMutationProps.Contains(prop.Name))
					{
						object value = prop.GetValue(mutation);
						// will not be included if value is null

						if (value != null)
						{
							mutationObject[prop.Name.Substring(0, 1).ToUpperInvariant() + prop.Name.Substring(1)] = JToken.FromObject(value);
						}
					}
					else if (prop.Name == "classValue")
					{
						// because it is an instance property
						Class value = (Class) prop.GetValue(mutation);
						// An empty class is omitted instead of being sent.
						if (value != Class.Empty)
						{
							mutationObject["Class"] = JToken.FromObject(EnumUtils.ToString(value));
						}
					}
				}
			}
		}

		return mutationArray;
	}

	/// <summary>
	/// These are sent even when declared on the base class or when enumerable.
	/// </summary>
	private static readonly List<string> simpleMutationProps = new List<string>
	{
		"id", "name", "subType", "stat"
	};

	/// <summary>
	/// Never serialized as a plain property.
	/// </summary>
	private static readonly List<string> simpleMutationRemovedProps = new List<string>
	{
		"savedData"
	};

	private static JToken PrepareSimpleMutationProperties(IList<M_Mutation> mutations) {
		// Dictionaries are borrowed from a pool and released once JToken.FromObject has built its
		// own token tree from them.
		Dictionary<string, object>[] serializedMutations = new Dictionary<string, object>[mutations.Count];
		for (int i = 0; i < mutations.Count; i++) {
			serializedMutations[i] = DictionaryPool<string, object>.Claim();
			
			M_Mutation mutation = mutations[i];
			foreach (var prop in mutation.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!simpleMutationRemovedProps.Contains(prop.Name))
				{
					// only plain properties of subclasses, with the exceptions in simpleMutationProps
					if ((!typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType) && prop.DeclaringType != typeof(M_Mutation)) || simpleMutationProps.Contains(prop.Name))
					{
						object obj = prop.GetValue(mutation);
						// Enums are sent by name, nulls are dropped and all other values are
						// passed to the JSON serializer unchanged.
						if (obj is Enum) {
							serializedMutations[i][prop.Name] = obj.ToString();
							continue;
						}

						if (obj == null) {
							continue;
						}

						serializedMutations[i][prop.Name] = obj;
						continue;
					}
				}

				// Reached only for properties not taken above; the class is stored under the
				// lowercase key "class".
				if (prop.Name == "classValue") {
					Class value = (Class) prop.GetValue(mutation);
					if (value != Class.Empty) {
						serializedMutations[i]["class"] = EnumUtils.ToString(value);
					}
				}
			}
		}

		JToken output = JToken.FromObject(serializedMutations);

		for (int i = 0; i < serializedMutations.Length; i++)
		{
			DictionaryPool<string, object>.Release(serializedMutations[i]);
		}

		return output;
	}

	/// <summary>
	/// Transforms client team to make it working on a server.
	/// </summary>
	private static (JToken packs, JToken zones) TransformEnemyTeam(JArray packs, JArray zones)
	{
		// The grid is 20 columns by 10 rows of string cells, and null cells serialize as blanks.
		string[,] tempTeam = new string[20, 10];

		// Row 0 carries the same ID that every enemy pack receives below.
		tempTeam[0, 0] = "id";
		tempTeam[1, 0] = "100000";

		//Always masks 7x7 which is max room size
		for (int x = 1; x < 8; x++)
		{
			for (int y = 2; y < 9; y++)
			{
				if (x == 1 && y == 2)
				{
					tempTeam[x,y] = "p:1";
				}
				else if (x == 7 && y == 2)
				{
					tempTeam[x,y] = "p:2";
				}
				else if (x == 1 && y == 8)
				{
					tempTeam[x,y] = "p:3";
				}
				else if (x == 7 && y == 8)
				{
					tempTeam[x,y] = "p:4";
				}
				else
				{
					tempTeam[x,y] = "p";
				}
			}
		}

		// The "s" marker sits just right of the player area's top-right corner.
		tempTeam[8, 2] = "s";

		for (int i = 0; i < packs.Count; i++)
		{
			// Each enemy pack appears exactly once, and its zone gets an "e" prefix, so zone 3
			// becomes "e3", matching the grid cells.
			packs[i]["Min"] = 1;
			packs[i]["Max"] = 1;
			packs[i]["Zone"] = $"e{packs[i]["Zone"]}";
			packs[i]["ID"] = 100000;
			packs[i]["Room"] = "r";
			// Missing Item and Level get the defaults null and 1, undoing the omissions made by
			// PrepareTeam.
			if (!((JObject)packs[i]).ContainsKey("Item"))
			{
				packs[i]["Item"] = null;
			}
			if (!((JObject)packs[i]).ContainsKey("Level"))
			{
				packs[i]["Level"] = 1;
			}
		}
		
		for (int i = 0; i < zones.Count; i++)
		{
			string[] split = zones[i].Value<string>().Split(',');
			
			for (int j = 0; j < split.Length; j++)
			{
				string z = split[j].Trim();
				if (z.Length > 0)
				{
					// The enemy layout is mirrored horizontally: column j goes to x = 18 - j (0 to
					// 18, 6 to 12), and row i goes to y = i + 2, in line with the player rows
					// 2..8.
					tempTeam[18 - j, i + 2] = "e" + z;
				}
			}
		}

		JArray zonesArray = new JArray();
		// The grid is emitted as ten strings of twenty comma-separated cells.
		for (int y = 0; y < tempTeam.GetLength(1); y++)
		{
			string serialized = "";
			
			for (int x = 0; x < tempTeam.GetLength(0); x++)
			{
				if (tempTeam[x, y] != null) serialized += tempTeam[x, y];
				
				if (x < tempTeam.GetLength(0) - 1) serialized += ",";
			}
			
			zonesArray.Add(serialized);
		}

		return (packs, zonesArray);
	}

	/// <summary>
	/// Prepares user data for a server.
	/// </summary>
	private static JObject FillUserParams(M_User user)
	{
		JObject obj = new JObject();
		
		// The nickname is trimmed; steamID is added only for Steam users.
		obj["nickname"] = user.nickname.Trim();

		if (user is M_SteamUser steamUser)
		{
			obj["steamID"] = steamUser.steamIDAsString;
		}
		
		obj["syslang"] = EnumUtils.ToString(Application.systemLanguage);

		return obj;
	}

	/// <summary>
	/// Low-level method to send team to specific server.
	/// </summary>
	private static async UniTask<JToken> SendTeam(Version version, JObject payload, JToken packs, JToken layout, JToken mutations, JToken gameLog)
	{
		// Version and season are added to the caller's payload object before the team data.
		payload["version"] = version.ToString();
		payload["season"] = Utils.Season(version);
		
		payload["units"] = packs;
		payload["layout"] = layout;
		if (mutations != null)
		{
			payload["mutations"] = mutations;
		}
		
		payload["gameLog"] = gameLog;
		
		return await MakePostRequest($"/api/{RELEASE}/king_of_the_hill", payload);
	}

	/// <summary>
	/// Low-level method to send fight result to specific server.
	/// </summary>
	private static async UniTask<JToken> SendFightResult(string season, string teamGuid, string enemyGuid, bool result)
	{
		JObject payload = new JObject();
		
		payload["season"] = season;
		payload["teamGuid"] = teamGuid;
		payload["enemyGuid"] = enemyGuid;
		payload["result"] = result;
		
		return await MakePostRequest($"/api/{RELEASE}/king_of_the_hill_continue", payload);
	}

	private static async UniTask<JToken> ResumeFromSave(Version version, string teamGuid)
	{
		JObject payload = new JObject();
		payload["version"] = version.ToString();
		payload["season"] = Utils.Season(version);
		payload["teamGuid"] = teamGuid;
		
		return await MakePostRequest($"/api/{RELEASE}/king_of_the_hill_resume", payload);
	}

	private static async UniTask<JObject> MakePostRequest(string path, JObject payload, int retryCount = 3)
	{
		// Every request carries the app version.
		payload["appVersion"] = Application.version;

		// With the default retryCount of 3 there are up to four attempts, with waits of 500, 1000
		// and 2000 ms before attempts two to four.
		int wait = 500;

		// try N times
		for (int i = 0; i <= retryCount; i++)
		{
			try
			{
				// exponential back off after the first try
				if (i > 0)
				{
					// Passing true ignores the time scale, so a paused or slowed game does not
					// stretch the backoff.
					await UniTask.Delay(wait, true, PlayerLoopTiming.Update);

					wait *= 2;
				}

				// A simulated outage goes through the same retry path as a real one.
				if (Services.Options.simulateNoConnection)
				{
					throw new Exception("NETWORK_ERROR");
				}

				UploadHandlerRaw uploader = new UploadHandlerRaw(payload.ToString(Formatting.None).GZipForServer());
				DownloadHandlerBuffer downloader = new DownloadHandlerBuffer();
				UnityWebRequest request = new UnityWebRequest(serverAddress + path, "POST", downloader, uploader);
				request.SetRequestHeader("User-Agent", "UnityPlayer/" + Application.unityVersion);
				request.SetRequestHeader("Content-Encoding", "gzip");
				request.SetRequestHeader("Accept-Encoding", "gzip");
				// Each attempt times out after 15 seconds.
				request.timeout = 15;
				
				await request.SendWebRequest();

				// Any status other than 200 counts as a failed attempt and is retried.
				if (request.isNetworkError || request.isHttpError || request.responseCode != (long) HttpStatusCode.OK)
				{
					throw new Exception($"error: {request.error}, {request.responseCode}");
				}
				
				byte[] allBytes = request.downloadHandler.data;
				string json = allBytes.UnGZipFromServer();

				// A body that is not a JSON object also throws and is retried.
				return JObject.Parse(json);
			}
			catch
			{
			}
		}

		// Reached only after every attempt has failed; callers catch this exception.
		throw new Exception("NETWORK_ERROR");
	}

	/// <summary>
	/// Returns true if the ping endpoint answers within the retries and false otherwise. The local
	/// response hides the field, so the stored reply used by Fight is left unchanged.
	/// </summary>
	public async UniTask<bool> Ping()
	{
		JObject payload = new JObject();
		payload["ping"] = true;

		try
		{
			model.Set(M_KingOfTheHill._loading, true);

			JObject response = await MakePostRequest("/api/ping", payload);
			
			model.serverSeason = SerializationUtils.Get<string>(response, "currentSeason", null);

			return true;
		}
		catch
		{
		}
		finally
		{
			// The loading flag is cleared whether the ping succeeds or fails.
			model.Set(M_KingOfTheHill._loading, false);
		}

		return false;
	}
}
