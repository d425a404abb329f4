using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;
using static TestRun;

// The selected unit's panel on the HUD (Assets/Prefabs/UI/UnitPanel.json) through the host's setup:
// a click on a unit shows its stats, its skills (class skill, active and passive skills, item) and
// its statuses; the C key (unit-info) moves the keyboard into the panel, Backspace out of it.
public class UnitPanelTests
{
    static Transform panel => GameObject.Find("UI/HUD/Unit Panel(Clone)").transform;

    static string TextOf(string path) => panel.Find(path).GetComponent<TextMeshProUGUI>().text;

    // The texts of the shown slots under the skill bar's list.
    static string[] SlotNames(string list) => panel.Find("Skills/" + list).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

    // A mouse click on the unit's cell of the room's layout, as MouseInput reads it.
    static void ClickOn(M_Unit unit)
    {
        var layout = Global.Root.session.rooms.current.unitLayout;
        Mouse.current.MoveTo(MainCamera.Instance.camera.WorldToScreenPoint(layout.view.CellToWorldCoords(layout.controller.GetCellByUnit(unit))));
        UnityPlayer.Frame();
        Mouse.current.Press(MouseButton.Left);
        UnityPlayer.Frame();
        Mouse.current.Release(MouseButton.Left);
        UnityPlayer.RunFrames(2);
        Assert.Same(unit, Global.Root.session.player.selected);
    }

    [Fact]
    public void ShowsTheSelectedUnitsStatsSkillsAndStatuses()
    {
        Assert.True(GameHost.StartNewGame());
        var session = Global.Root.session;
        var shooter = session.team.units.Single(u => u.classValue == Class.Shooter);
        var warrior = session.team.units.Single(u => u.classValue == Class.Warrior);
        // The team's Vampirism mutation for its warriors (as a mutation shop sells it): a passive skill.
        session.team.mutations.controller.AddSimpleMutation(JObject.FromObject(new { Name = "Vampirism", Class = "Warrior", Percent = 15 }));

        foreach (var (unit, item, passive) in new[] { (shooter, "Bow", new string[0]), (warrior, "Sword", new[] { "Vampirism" }) })
        {
            ClickOn(unit);
            Assert.Equal(BaseServices.Language.Get(unit.name), TextOf("Stats/Name"));
            Assert.Equal(unit.classValue.ToString(), TextOf("Stats/Class"));
            Assert.Equal($"{Mathf.Round(unit.health)}/{Mathf.Round(unit.totalMaxHealth)}", TextOf("Stats/Health"));
            Assert.Equal(Mathf.Round(unit.damage).ToString(), TextOf("Stats/Damage"));
            Assert.Equal(Mathf.Round(unit.range).ToString(), TextOf("Stats/Range"));
            // The class skill's title, the shown skill slots and the item.
            Assert.StartsWith(BaseServices.Language.Get("ClassSkills." + (unit == shooter ? "ASAura" : "CriticalStrike") + ".Name"), TextOf("Skills/ClassSkill/Name"));
            Assert.Empty(SlotNames("ActiveSkills"));
            Assert.Equal(passive, SlotNames("PassiveSkills"));
            Assert.Equal(item, TextOf("Skills/Item/Name"));
            // A shown icon for each active status that is not hidden.
            var icons = unit.statuses.Where(s => s.active && !s.hidden).Select(s => s.icon + "_0");
            Assert.Equal(icons, panel.Find("Statuses").GetComponentsInChildren<V_Status>().Select(v => v.GetComponent<Image>().sprite.name));
        }
        Assert.NotEmpty(panel.Find("Statuses").GetComponentsInChildren<V_Status>());

        // The unit-info key takes the keyboard into the panel; Backspace goes back.
        Tap(Key.C);
        Assert.Equal("Unit Info", Global.Root.uiState);
        Tap(Key.Backspace);
        Assert.Equal(RootNavigator.STATES.DEFAULT_STATE, Global.Root.uiState);
    }

    // The mouse over the panel's class skill, a passive skill and a status shows each one's tooltip.
    [Fact]
    public void ShowsTheTooltipsOfTheSkillsAndStatusesOnHover()
    {
        var session = NewGame();
        var warrior = session.team.units.Single(u => u.classValue == Class.Warrior);
        session.team.mutations.controller.AddSimpleMutation(JObject.FromObject(new { Name = "Vampirism", Class = "Warrior", Percent = 15 }));
        ClickOn(warrior);
        Hover(panel.Find("Skills/ClassSkill"), out var texts);
        Assert.Equal("Critical strike (level 1)", texts[0]);
        Hover(panel.Find("Skills/PassiveSkills/PassiveSkill(Clone)"), out texts);
        Assert.Equal(new[] { "Vampirism", "Heals for 15% of physical damage dealt." }, texts);
        Hover(panel.Find("Statuses").GetComponentInChildren<V_Status>().transform, out texts);
        Assert.Equal(new[] { "15 Attack speed" }, texts);
    }

    // The loading screen (the first scene's LoadScreen): shown with its text while the game loads,
    // hidden two frames after; the main menu's New Game loads again.
    [Fact]
    public void LoadScreenShowsWhileLoading()
    {
        StartToMainMenu();
        var screen = GameObject.Find("LoadScreen");
        Assert.Equal("Loading...", screen.GetComponentInChildren<TextMeshProUGUI>(true).text);
        Assert.True(UnityPlayer.RunUntil(() => !screen.activeSelf, 10));
        GameHost.NewGame();
        Assert.True(UnityPlayer.RunUntil(() => screen.activeSelf, 60));
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && !screen.activeSelf, 1200));
    }
}
