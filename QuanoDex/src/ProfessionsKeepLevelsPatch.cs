/*
 * Hooks the end of Skills.Awake to take over the selection buttons of the profession panel of
 * another mod, reaching all of that mod's types, fields and methods through reflection. After
 * Awake, the postfix walks the panel-element dictionary, takes each element's Select button and
 * replaces its listeners with a handler that toggles that profession in the active set. Selecting
 * first copies any stored inactive level back into the matching skill and removes that stored
 * entry. Unselecting checks the config switch and cooldown, then writes the change time into the
 * player's custom data. Reflection handles are resolved once and cached in static fields shared by
 * all methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuanoDex
{
    /// <summary>
    /// Keeps profession levels after switching professions.
    ///
    /// Replaces the click handling of the profession selection buttons.
    /// When a profession is selected again, its stored inactive level is restored
    /// into the Skills system (never lowering the current level).
    /// </summary>
    [HarmonyPatch(typeof(Skills), "Awake")]
    [HarmonyAfter("org.bepinex.plugins.professions")]
    public static class ProfessionsKeepLevelsPatch
    {
        /// <summary>
        /// Resolved by name in PrepareReflection; they stay null until that succeeds.
        /// </summary>
        private static Type _professionsType;
        private static Type _helperType;
        private static Type _skillElementType;

        private static FieldInfo _professionPanelElementsField;
        private static FieldInfo _allowUnselectField;
        private static FieldInfo _professionChangeCooldownField;
        private static FieldInfo _serverTimeField;

        private static MethodInfo _updateSelectPanelSelectionsMethod;
        private static MethodInfo _fromProfessionMethod;

        private static MethodInfo _getActiveProfessionsMethod;
        private static MethodInfo _storeActiveProfessionsMethod;
        private static MethodInfo _getInactiveProfessionsMethod;
        private static MethodInfo _storeInactiveProfessionsMethod;
        private static MethodInfo _getHumanFriendlyTimeMethod;

        /// <summary>
        /// Set only when every handle below was found; while false, each PrepareReflection call
        /// repeats the lookups.
        /// </summary>
        private static bool _reflectionReady;

        /// <summary>
        /// Instance IDs of buttons already rewired; it is never cleared, so a button is rewired at
        /// most once per ID.
        /// </summary>
        private static readonly HashSet<int> PatchedButtons = new HashSet<int>();

        /// <summary>
        /// Runs after every Skills.Awake. It returns quietly when reflection is not ready or the
        /// panel dictionary is null or empty, and it logs exceptions instead of rethrowing them, so
        /// Awake's caller is unaffected.
        /// </summary>
        private static void Postfix()
        {
            try
            {
                if (!PrepareReflection())
                {
                    return;
                }

                if (!(_professionPanelElementsField?.GetValue(null) is IDictionary panelElements) || panelElements.Count == 0)
                {
                    return;
                }

                foreach (DictionaryEntry entry in panelElements)
                {
                    // Declared inside the loop, so each listener closure captures its own
                    // profession key.
                    var professionObj = entry.Key;
                    // The explicit null check uses Unity's overloaded equality, which also rejects
                    // destroyed objects that the type pattern still accepts.
                    if (!(entry.Value is GameObject go) || go == null)
                    {
                        continue;
                    }

                    var skillElementComp = go.GetComponent(_skillElementType);
                    if (skillElementComp == null)
                    {
                        continue;
                    }

                    // A missing field or a value that is not a Button gives null and the element
                    // is skipped.
                    var selectField = AccessTools.Field(_skillElementType, "Select");
                    var button = selectField?.GetValue(skillElementComp) as Button;
                    if (button == null)
                    {
                        continue;
                    }

                    // Avoid double patching when new UI elements appear/disappear or the panel changes at runtime.
                    int btnId = button.GetInstanceID();
                    // HashSet.Add returns false for an ID already present, so buttons seen on an
                    // earlier Awake are left as they are.
                    if (!PatchedButtons.Add(btnId))
                    {
                        continue;
                    }

                    // Replace the original profession click handling.
                    button.onClick.RemoveAllListeners();
                    // RemoveAllListeners clears only listeners added at runtime; persistent
                    // listeners set up in the editor are not removed by it.
                    button.onClick.AddListener(() => OnProfessionButtonClicked(professionObj));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[QuanoDex] Failed to rewire Professions buttons: {ex}");
            }
        }

        /// <summary>
        /// Returns the cached result when ready; otherwise looks up the three types, then the four
        /// fields and seven methods, and reports true only when all eleven handles were found.
        /// </summary>
        private static bool PrepareReflection()
        {
            if (_reflectionReady)
            {
                return true;
            }

            _professionsType = AccessTools.TypeByName("Professions.Professions");
            _helperType = AccessTools.TypeByName("Professions.Helper");
            _skillElementType = AccessTools.TypeByName("Skill_Element");

            // Returning here leaves _reflectionReady false, so a later call can succeed once these
            // types can be found.
            if (_professionsType == null || _helperType == null || _skillElementType == null)
            {
                return false;
            }

            _professionPanelElementsField = AccessTools.Field(_professionsType, "professionPanelElements");
            _allowUnselectField = AccessTools.Field(_professionsType, "allowUnselect");
            _professionChangeCooldownField = AccessTools.Field(_professionsType, "professionChangeCooldown");
            _serverTimeField = AccessTools.Field(_professionsType, "serverTime");

            _updateSelectPanelSelectionsMethod = AccessTools.Method(_professionsType, "UpdateSelectPanelSelections");
            _fromProfessionMethod = AccessTools.Method(_professionsType, "fromProfession");

            _getActiveProfessionsMethod = AccessTools.Method(_helperType, "getActiveProfessions");
            _storeActiveProfessionsMethod = AccessTools.Method(_helperType, "storeActiveProfessions");
            _getInactiveProfessionsMethod = AccessTools.Method(_helperType, "getInactiveProfessions");
            _storeInactiveProfessionsMethod = AccessTools.Method(_helperType, "storeInactiveProfessions");
            _getHumanFriendlyTimeMethod = AccessTools.Method(_helperType, "getHumanFriendlyTime");

            _reflectionReady =
                _professionPanelElementsField != null &&
                _allowUnselectField != null &&
                _professionChangeCooldownField != null &&
                _serverTimeField != null &&
                _updateSelectPanelSelectionsMethod != null &&
                _fromProfessionMethod != null &&
                _getActiveProfessionsMethod != null &&
                _storeActiveProfessionsMethod != null &&
                _getInactiveProfessionsMethod != null &&
                _storeInactiveProfessionsMethod != null &&
                _getHumanFriendlyTimeMethod != null;

            return _reflectionReady;
        }

        /// <summary>
        /// Invoked from the rewired button listener. Contains, Add and Remove are looked up by name
        /// on the runtime type of the active collection, so any collection exposing those names
        /// works. After either path it refreshes the panel; any exception is logged.
        /// </summary>
        private static void OnProfessionButtonClicked(object professionObj)
        {
            try
            {
                if (!PrepareReflection() || Player.m_localPlayer == null)
                {
                    return;
                }

                var activeProfessionsObj = _getActiveProfessionsMethod.Invoke(null, null);
                if (activeProfessionsObj == null)
                {
                    return;
                }

                var activeType = activeProfessionsObj.GetType();
                var containsMethod = activeType.GetMethod("Contains");
                var addMethod = activeType.GetMethod("Add");
                var removeMethod = activeType.GetMethod("Remove");

                // When no Contains method is found, isActive is false and the click takes the
                // select path.
                bool isActive = containsMethod != null && (bool)containsMethod.Invoke(activeProfessionsObj, new[] { professionObj });

                if (isActive)
                {
                    // Unselect path: keep Professions logic.
                    if (!CanUnselectNow())
                    {
                        return;
                    }

                    // Remove is skipped when absent, but the set is still stored and the change
                    // time still written.
                    removeMethod?.Invoke(activeProfessionsObj, new[] { professionObj });
                    _storeActiveProfessionsMethod.Invoke(null, new[] { activeProfessionsObj });

                    // Stored as a Unix-seconds string under the same key CanUnselectNow parses;
                    // only the unselect path writes it, so selecting does not start a cooldown.
                    Player.m_localPlayer.m_customData["Professions LastProfessionChange"] = GetServerUnixTime().ToString();
                }
                else
                {
                    // Select path: restore old level before the profession is selected.
                    RestoreOldInactiveLevelIfNeeded(professionObj);

                    // Continue with upstream select logic.
                    addMethod?.Invoke(activeProfessionsObj, new[] { professionObj });
                    _storeActiveProfessionsMethod.Invoke(null, new[] { activeProfessionsObj });
                }

                // Update panel UI.
                _updateSelectPanelSelectionsMethod.Invoke(null, null);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[QuanoDex] Error in profession click override: {ex}");
            }
        }

        /// <summary>
        /// Reads the Value property of two config objects. Unselecting is refused unless the allow
        /// setting prints as "On" in any case; it is allowed when the cooldown is zero or less, or
        /// the stored timestamp is missing or unparsable. Example: a cooldown of 2 hours is 7200 s;
        /// if the last change was 1000 s ago, remaining is 6200, the player sees the formatted wait
        /// and false is returned.
        /// </summary>
        private static bool CanUnselectNow()
        {
            var allowUnselectConfig = _allowUnselectField.GetValue(null);
            var cooldownConfig = _professionChangeCooldownField.GetValue(null);
            object allowUnselectValueObj = allowUnselectConfig?.GetType().GetProperty("Value")?.GetValue(allowUnselectConfig);
            object cooldownValueObj = cooldownConfig?.GetType().GetProperty("Value")?.GetValue(cooldownConfig);

            bool allowUnselectIsOn = string.Equals(allowUnselectValueObj?.ToString(), "On", StringComparison.OrdinalIgnoreCase);
            // A missing value counts as no cooldown; a value Convert.ToSingle cannot handle throws
            // and is caught by the caller.
            float cooldownHours = cooldownValueObj != null ? Convert.ToSingle(cooldownValueObj) : 0f;

            if (!allowUnselectIsOn)
            {
                return false;
            }

            if (cooldownHours <= 0f)
            {
                return true;
            }

            if (!Player.m_localPlayer.m_customData.TryGetValue("Professions LastProfessionChange", out var lastChangeText))
            {
                return true;
            }

            if (!int.TryParse(lastChangeText, out int lastChange))
            {
                return true;
            }

            int now = GetServerUnixTime();
            int elapsed = now - lastChange;
            // The cast truncates, so 0.5 hours gives 1800 seconds and fractions of a second are
            // dropped.
            int cooldown = (int)(cooldownHours * 3600f);
            int remaining = cooldown - elapsed;

            if (remaining > 0)
            {
                var formattedTime = _getHumanFriendlyTimeMethod.Invoke(null, new object[] { remaining });
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "You can change your profession in " + formattedTime + ".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// DateTimeOffset takes its offset from the DateTime's Kind: Utc gives zero, Local or
        /// Unspecified gives the local offset.
        /// </summary>
        private static int GetServerUnixTime()
        {
            var value = (DateTime)_serverTimeField.GetValue(null);
            return (int)new DateTimeOffset(value).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Returns whatever Skills.GetSkill yields for the type, reached through the player's
        /// private m_skills; null when the player or that field is null or the result is not a
        /// Skill.
        /// </summary>
        private static Skills.Skill GetOrCreateSkill(Player player, Skills.SkillType skillType)
        {
            if (player == null)
            {
                return null;
            }

            // m_skills is private; use Traverse as a simple reflection helper.
            object skillsObj = Traverse.Create(player).Field("m_skills").GetValue();
            if (skillsObj == null)
            {
                return null;
            }

            object skillObj = Traverse.Create(skillsObj).Method("GetSkill", new object[] { skillType }).GetValue();
            return skillObj as Skills.Skill;
        }

        /// <summary>
        /// Called on the select path before the profession is added. Only a positive stored level
        /// is applied, and the skill keeps the higher value: current 12 with stored 30 becomes 30,
        /// current 40 with stored 30 stays 40.
        /// </summary>
        private static void RestoreOldInactiveLevelIfNeeded(object professionObj)
        {
            try
            {
                var inactiveSetObj = _getInactiveProfessionsMethod.Invoke(null, null);
                var inactiveSetDict = inactiveSetObj as IDictionary;
                if (inactiveSetDict == null)
                {
                    return;
                }

                if (!inactiveSetDict.Contains(professionObj))
                {
                    // No stored level for this profession.
                    return;
                }

                // A null stored value counts as 0, so nothing is restored and the entry is kept.
                float storedInactiveLevel = 0f;
                object valueObj = inactiveSetDict[professionObj];
                if (valueObj != null)
                {
                    storedInactiveLevel = Convert.ToSingle(valueObj);
                }

                // Returning here keeps zero or negative entries in the inactive set instead of
                // removing them.
                if (storedInactiveLevel <= 0f)
                {
                    return;
                }

                // Convert Profession -> Skills.SkillType using the profession mod's helper.
                var skillTypeObj = _fromProfessionMethod.Invoke(null, new[] { professionObj });
                if (skillTypeObj == null)
                {
                    return;
                }

                Skills.SkillType skillType = (Skills.SkillType)skillTypeObj;
                var skill = GetOrCreateSkill(Player.m_localPlayer, skillType);
                // When no skill is found, the level is not applied but the entry below is still
                // removed.
                if (skill != null)
                {
                    // Restore saved level (do not lower below current).
                    skill.m_level = Mathf.Max(skill.m_level, storedInactiveLevel);
                }

                // Consume stored inactive level after restore.
                inactiveSetDict.Remove(professionObj);
                // Persisting the trimmed dictionary makes each stored level usable only once.
                _storeInactiveProfessionsMethod.Invoke(null, new[] { inactiveSetObj });
            }
            catch (Exception ex)
            {
                // Logged as a warning and swallowed, so the caller still adds the profession.
                Debug.LogWarning($"[QuanoDex] Failed to restore old inactive profession level: {ex}");
            }
        }
    }
}
