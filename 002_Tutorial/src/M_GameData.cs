/*
 * Carries game-wide settings: experience table, transition flag, win and loss dialogs, raw room
 * data.
 */
using Newtonsoft.Json.Linq;

public class M_GameData
{
	public JArray experienceForLevels;
	public bool instantTransitions;
	public string winDialog;
	public string lossDialog;
	public JToken roomsData;
}
