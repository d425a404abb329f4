using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestRun;

// Tooltips in a new game from the host's start: a model of the session (or one made as its
// controllers make it) has its tooltip controller, the pointer hovers an object with a Tooltip,
// and the tooltip screen shows the text in the language chosen (German once, for the class).
public class TooltipTests
{
    // Hovers an object holding the tooltip until the screen shows it; returns the text of the
    // screen's panel under `panel`.
    static string Hover(M_Tooltip tooltip, string panel)
    {
        var camera = MainCamera.Instance.camera;
        // An object of the room's upper right, away from the team.
        var go = new GameObject("Hovered");
        go.transform.position = camera.ViewportToWorldPoint(new Vector3(0.9f, 0.9f, 10));
        go.AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
        go.AddComponent<Tooltip>().Attach(tooltip);
        var screen = Global.Root.uiScreens["tooltip"];
        var text = GameObject.Find("Screen tooltip").transform.Find(panel).GetComponent<TMP_Text>();
        Mouse.current.MoveTo(camera.WorldToScreenPoint(go.transform.position + new Vector3(1, 0, 0)));
        UnityPlayer.Frame();
        Mouse.current.MoveTo(camera.WorldToScreenPoint(go.transform.position));
        var shown = UnityPlayer.RunUntil(() => screen.active && text.gameObject.activeInHierarchy && text.text == tooltip.text, 120);
        Assert.True(shown, $"tooltip not shown: loading {Global.Root.isLoading}, hits {UnityEngine.Physics2D.GetRayIntersectionNonAlloc(camera.ScreenPointToRay(Mouse.current.position.ReadValue()), new RaycastHit2D[4])}, device {MouseInput.state.device}, screen {screen.active}, text '{text.text}', model '{tooltip.text}'");
        Mouse.current.MoveTo(new Vector2(1, 1));
        UnityPlayer.Frame();
        Assert.False(screen.active);
        UnityEngine.Object.Destroy(go);
        UnityPlayer.Frame();
        return text.text;
    }

    [Fact]
    public void ItemTooltip()
    {
        NewGame();
        var item = Services.Items.CreateItem("Sword");
        Assert.Equal("Sword (quality 1)", Hover(item.tooltip, "Item/Text"));
        // In German; the game is back in English after.
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "de");
        Assert.Equal("Schwert (Qualität 1)", Hover(item.tooltip, "Item/Text"));
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        UnityPlayer.Frame();   // the settings are written at the end of the frame
        var tooltip = (M_ItemTooltip)item.tooltip;
        Assert.Equal("+8 damage", tooltip.damageText);
        Assert.Equal("+20 health", tooltip.healthText);
        Assert.Null(tooltip.rangeText);
        Assert.Equal("", tooltip.warningText);
    }

    [Fact]
    public void MutationTooltip()
    {
        var session = NewGame();
        var mutation = session.team.mutations.upgradableMutations.First(m => m?.name == "Greed");
        Assert.Equal("Greed", Hover(mutation.tooltip, "Mutation/Text"));
        Assert.Equal("+10% gold.", ((M_MutationTooltip)mutation.tooltip).description);
    }

    [Fact]
    public void SkillTooltip()
    {
        NewGame();
        var skill = new M_StunSkill { name = "Stun" };
        Model.Populate(skill, Global.Root.data.skills.skills[1].parameters);
        new C_ActiveSkillTooltip<M_StunSkill>(skill);
        Assert.Equal("Stun", Hover(skill.tooltip, "Skill/Text"));
        Assert.Equal("Throws a hammer that stuns for 1.5 s. Cooldown 6 s.", ((M_SkillTooltip)skill.tooltip).description);
    }

    [Fact]
    public void ClassTooltip()
    {
        var session = NewGame();
        var group = (M_CSGroup)session.team.classSkills.First(c => c.classValue == Class.Warrior);
        Assert.Equal("Warrior", Hover(group.classModel.tooltip, "Class/Text"));
        Assert.StartsWith("Made from a Novice with a warrior item. Class skill: Critical strike (", ((M_ClassTooltip)group.classModel.tooltip).description);
        // The class's skill, on the skill panel; its warning only while items are missing.
        Assert.Equal("Critical strike (level 1)", Hover(group.tooltip, "Skill/Text"));
        Assert.Equal("", ((M_SkillTooltip)group.tooltip).warning);
    }

    [Fact]
    public void StatusTooltip()
    {
        NewGame();
        var status = new M_StunStatus { name = "Stunned" };
        new C_StatusTooltip(status);
        Assert.Equal("Stunned", Hover(status.tooltip, "Inner/Text"));
        var bonus = new M_DamageBonusStatus { name = "DamageBonus", stat = Stat.Damage, value = 5 };
        new C_StatBonusStatusTooltip(bonus);
        Assert.Equal("5 Damage", Hover(bonus.tooltip, "Inner/Text"));
    }
}
