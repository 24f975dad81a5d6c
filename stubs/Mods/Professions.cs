// Stand-in for the Professions mod: a panel element per profession whose Select button picks or drops
// it; the active and inactive professions are kept in the local player's custom data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

public class Skill_Element : MonoBehaviour
{
    public Button Select;
    public bool m_selected;
}

namespace Professions
{
    public enum Profession { Blacksmithing, Building, Cooking, Farming, Lumberjacking, Mining, Ranching, Sailing, Alchemy, Jewelcrafting, Exploration }
    public enum Toggle { Off, On }

    [BepInPlugin("org.bepinex.plugins.professions", "Professions", "1.0.0")]
    public class Professions : BaseUnityPlugin
    {
        public static readonly Dictionary<Profession, GameObject> professionPanelElements = new Dictionary<Profession, GameObject>();
        public static ConfigEntry<Toggle> allowUnselect;
        public static ConfigEntry<int> professionChangeCooldown;
        public static DateTime serverTime = DateTime.UtcNow;

        void Awake()
        {
            allowUnselect = Config.Bind("General", "Allow Unselect", Toggle.On, "Whether a profession can be dropped");
            professionChangeCooldown = Config.Bind("General", "Profession Change Cooldown", 1, "Hours between two changes");
            var panel = new GameObject("ProfessionsPanel");
            DontDestroyOnLoad(panel);
            foreach (Profession profession in Enum.GetValues(typeof(Profession)))
            {
                var element = new GameObject(profession.ToString(), typeof(Skill_Element));
                element.transform.SetParent(panel.transform, false);
                var button = new GameObject("Select", typeof(Button)).GetComponent<Button>();
                button.transform.SetParent(element.transform, false);
                element.GetComponent<Skill_Element>().Select = button;
                button.onClick.AddListener(() => Pick(profession));
                professionPanelElements[profession] = element;
            }
        }

        void Update() => serverTime = DateTime.UtcNow;

        /// <summary>The mod's own click: picks or drops the profession; a dropped one starts again from nothing.</summary>
        static void Pick(Profession profession)
        {
            var active = Helper.getActiveProfessions();
            if (!active.Remove(profession)) active.Add(profession);
            else Player.m_localPlayer.GetSkills().GetSkill(fromProfession(profession)).m_level = 0f;
            Helper.storeActiveProfessions(active);
            UpdateSelectPanelSelections();
        }

        public static void UpdateSelectPanelSelections()
        {
            var active = Helper.getActiveProfessions();
            foreach (var pair in professionPanelElements) pair.Value.GetComponent<Skill_Element>().m_selected = active.Contains(pair.Key);
        }

        public static Skills.SkillType fromProfession(Profession profession) => profession switch
        {
            Profession.Mining => Skills.SkillType.Pickaxes,
            Profession.Lumberjacking => Skills.SkillType.WoodCutting,
            Profession.Cooking => Skills.SkillType.Cooking,
            Profession.Farming => Skills.SkillType.Farming,
            Profession.Sailing => Skills.SkillType.Swim,
            _ => Skills.SkillType.Crafting,
        };
    }

    public static class Helper
    {
        const string c_active = "Professions Active", c_inactive = "Professions Inactive";
        static Dictionary<string, string> Data => Player.m_localPlayer.m_customData;

        public static List<Profession> getActiveProfessions() =>
            Data.TryGetValue(c_active, out var text) && text.Length > 0 ? text.Split(',').Select(Enum.Parse<Profession>).ToList() : new List<Profession>();

        public static void storeActiveProfessions(List<Profession> professions) => Data[c_active] = string.Join(",", professions);

        public static Dictionary<Profession, float> getInactiveProfessions() =>
            Data.TryGetValue(c_inactive, out var text) && text.Length > 0
                ? text.Split(',').Select(e => e.Split(':')).ToDictionary(e => Enum.Parse<Profession>(e[0]), e => float.Parse(e[1], CultureInfo.InvariantCulture))
                : new Dictionary<Profession, float>();

        public static void storeInactiveProfessions(Dictionary<Profession, float> professions) =>
            Data[c_inactive] = string.Join(",", professions.Select(p => p.Key + ":" + p.Value.ToString(CultureInfo.InvariantCulture)));

        public static string getHumanFriendlyTime(int seconds)
        {
            var span = TimeSpan.FromSeconds(seconds);
            return span.TotalHours >= 1 ? $"{(int)span.TotalHours} hours {span.Minutes} minutes" : span.TotalMinutes >= 1 ? $"{span.Minutes} minutes {span.Seconds} seconds" : $"{span.Seconds} seconds";
        }
    }
}
