/*
 * Sets up the root model at startup, registering itself in Services and creating visuals, game
 * time, King of the Hill and UI screen controllers. LoadData adopts given data as is, or creates
 * new data and runs each loader. Publish notifies every IRootLoaded subscriber, records whether a
 * savegame exists, marks the root initialized and commits it.
 */
using DataLoaders;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class RootLoader
{
	private M_Root root;
	public List<ISessionStart> sessionSubs = new List<ISessionStart>();

	public RootLoader()
	{
		Services.RootLoader = this;
		root = Global.Root;
		root.version = new Version(Application.version);

		root.visuals = new M_Visuals();
		new Log();

		root.gameTime = new M_GameTime();
		new C_GameTime(root.gameTime);

		root.kingOfTheHill = new M_KingOfTheHill();
		new C_KingOfTheHill(root.kingOfTheHill);

		new C_UIScreens(root);
	}

	public M_Data LoadData(M_Data data = null)
	{
		// Data passed in is used as is, and the loaders are skipped.
		root.data = data ?? new M_Data();
		if (data == null)
		{
			DataLoaders.Dialogs.Load();
			GameData.Load();
			UnitData.Load();
			ItemData.Load();
			ItemShopData.Load();
			ClassSkillData.Load();
			SkillData.Load();
			MutationsData.Load();
			LevelData.Load();
			RoomLayouts.Load();
			// Runs last because it reads the units and items loaded above.
			EnemyPacks.Load(root.data.units, root.data.items);
		}
        return root.data;
	}

	public void Publish()
	{
		Loader.ApplyToAll<IRootLoaded>(sub => sub.OnRootLoaded(root));
		root.savegameIsAvailable = Savegame.IsSavegameAvailable();
		root.initialized = true;
		root.Commit();
	}
}
