/*
 * Copies game-wide settings into a new M_GameData: the experience-per-level table, the Rooms
 * instant-transition flag and raw Rooms data, and the win and loss dialog names.
 */
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
	public static class GameData
	{
		public static void Load()
		{
			M_GameData data = Global.Root.data.game = new M_GameData();

			data.experienceForLevels = (JArray) Loader.data["Game"]["ExperienceForLevels"];
			data.instantTransitions = Loader.data["Rooms"].Value<bool>("InstantTransitions");
			data.winDialog = Loader.data["Game"].Get<string>("WinDialog");
			data.lossDialog = Loader.data["Game"].Get<string>("LossDialog");
            data.roomsData = Loader.data["Rooms"];
        }
    }
}
