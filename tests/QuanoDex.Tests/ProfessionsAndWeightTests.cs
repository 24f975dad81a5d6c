/*
 * Clicks the profession panel's buttons for the local player and checks active and stored
 * professions, skill levels, the change cooldown and the weight panel's position. The constructor
 * clears custom data, which also drops any last-change time. It sets Pickaxes to 10 and stores
 * Mining at 30 and Cooking at 0 as inactive. Dispose turns unselecting back on.
 */
using System.Collections.Generic;
using System.Linq;
using Professions;
using UnityEngine;
using ProfessionsMod = Professions.Professions;

public class ProfessionsAndWeightTests : System.IDisposable
{
    readonly Player m_player;

    public ProfessionsAndWeightTests()
    {
        Host.Start();
        m_player = Host.Player;
        m_player.m_customData.Clear();
        m_player.GetSkills().GetSkill(Skills.SkillType.Pickaxes).m_level = 10f;
        Helper.storeInactiveProfessions(new Dictionary<Profession, float> { [Profession.Mining] = 30f, [Profession.Cooking] = 0f });
    }

    public void Dispose()
    {
        ProfessionsMod.allowUnselect.Value = Professions.Toggle.On;
        Host.Player.m_customData.Clear();
    }

    /// <summary>
    /// Invokes the button's click handler directly.
    /// </summary>
    static void Click(Profession profession) =>
        ProfessionsMod.professionPanelElements[profession].GetComponent<Skill_Element>().Select.onClick.Invoke();

    [Fact]
    public void ClickingKeepsLevelsAndHonoursTheCooldown()
    {
        Click(Profession.Mining);
        Assert.Equal(new[] { Profession.Mining }, Helper.getActiveProfessions());
        // Selecting Mining restores its stored 30 over the current 10 and removes it from the
        // stored list.
        Assert.Equal(30f, m_player.GetSkills().GetSkillLevel(Skills.SkillType.Pickaxes));
        Assert.False(Helper.getInactiveProfessions().ContainsKey(Profession.Mining));
        Assert.True(ProfessionsMod.professionPanelElements[Profession.Mining].GetComponent<Skill_Element>().m_selected);

        Click(Profession.Mining);
        Assert.Empty(Helper.getActiveProfessions());
        Assert.Equal(30f, m_player.GetSkills().GetSkillLevel(Skills.SkillType.Pickaxes));
        // Unselecting keeps the level and records the time that starts the cooldown.
        Assert.True(m_player.m_customData.ContainsKey("Professions LastProfessionChange"));

        Click(Profession.Mining);
        Click(Profession.Mining);
        Assert.Equal(new[] { Profession.Mining }, Helper.getActiveProfessions());
        // The first click reselects; the second is refused by the one-hour cooldown, and the
        // pattern allows for seconds already passed.
        Assert.Matches(@"^You can change your profession in (59 minutes \d+ seconds|1 hours 0 minutes)\.$", MessageHud.instance.m_messages.Last());
    }

    [Fact]
    public void UnselectOffAndAStoredZeroLevel()
    {
        ProfessionsMod.allowUnselect.Value = Professions.Toggle.Off;
        m_player.GetSkills().GetSkill(Skills.SkillType.Cooking).m_level = 12f;
        Click(Profession.Cooking);
        // With unselect off, the second click leaves Cooking active; the stored 0 is not applied,
        // so the level stays 12 and the entry remains.
        Click(Profession.Cooking);
        Assert.Equal(new[] { Profession.Cooking }, Helper.getActiveProfessions());
        Assert.Equal(12f, m_player.GetSkills().GetSkillLevel(Skills.SkillType.Cooking));
        Assert.Equal(0f, Helper.getInactiveProfessions()[Profession.Cooking]);
    }

    [Fact]
    public void ButtonsAreWiredOnceWhenANewPlayerSpawns()
    {
        // One click must select Mining for the new player; handlers added twice would toggle it
        // straight back off.
        Host.Respawn().GetSkills().GetSkill(Skills.SkillType.Pickaxes).m_level = 10f;
        Click(Profession.Mining);
        Assert.Equal(new[] { Profession.Mining }, Helper.getActiveProfessions());
    }

    [Fact]
    public void WeightPanelIsHeldAtX40BeforeEachRender()
    {
        var panel = InventoryGui.instance.m_weight.transform.parent.GetComponent<RectTransform>();
        panel.anchoredPosition = new Vector2(300f, 12f);
        Host.Frames(1);
        // After one frame x is pulled back to 40, while y keeps 12.
        Assert.Equal(new Vector2(40f, 12f), panel.anchoredPosition);
    }
}
