// Stand-in for the game's status effects, hits and skills.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    protected float m_time;
    protected Character m_character;

    public int NameHash() => name.GetStableHashCode();

    public StatusEffect Clone()
    {
        var clone = Instantiate(this);
        clone.name = name;
        return clone;
    }

    public virtual void Setup(Character character) => m_character = character;
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public void ResetTime() => m_time = 0f;

    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyEitrRegen(ref float regen) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { }
    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit) { }
    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level) { }
    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void OnDamaged(HitData hit, Character attacker) { }
}

public class SEMan
{
    protected Character m_character;
    protected List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    /// <summary>Adds a copy of the effect, or restarts the one already there.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        // itemLevel and skillLevel are ignored in this stub; the game passes them to the effect to
        // set its level.
        var existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        var added = statusEffect.Clone();
        added.Setup(m_character);
        m_statusEffects.Add(added);
        return added;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var se = ObjectDB.instance?.GetStatusEffect(nameHash);
        return se == null ? null : AddStatusEffect(se, resetTime, itemLevel, skillLevel);
    }

    /// <summary>
    /// quiet is ignored in this stub; the game uses it to hold back the effect's stop message and
    /// effects.
    /// </summary>
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(se => se.NameHash() == nameHash);

    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToList()) se.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => se.IsDone());
    }

    public void ModifyFallDamage(float baseDamage, ref float damage) { foreach (var se in m_statusEffects) se.ModifyFallDamage(baseDamage, ref damage); }
    public void ModifyHealthRegen(ref float regenMultiplier) { foreach (var se in m_statusEffects) se.ModifyHealthRegen(ref regenMultiplier); }
    public void ModifyStaminaRegen(ref float staminaRegen) { foreach (var se in m_statusEffects) se.ModifyStaminaRegen(ref staminaRegen); }
    public void ModifyEitrRegen(ref float regen) { foreach (var se in m_statusEffects) se.ModifyEitrRegen(ref regen); }
    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { foreach (var se in m_statusEffects) se.ModifyAttack(skill, ref hitData); }
    public void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { foreach (var se in m_statusEffects) se.ModifySpeed(baseSpeed, ref speed, character, dir); }
    public void ModifyMaxCarryWeight(float baseLimit, ref float limit) { foreach (var se in m_statusEffects) se.ModifyMaxCarryWeight(baseLimit, ref limit); }
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { foreach (var se in m_statusEffects) se.ModifySkillLevel(skill, ref level); }
    public void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { foreach (var se in m_statusEffects) se.ModifyDamageMods(ref modifiers); }
    public void OnDamaged(HitData hit, Character attacker) { foreach (var se in m_statusEffects.ToList()) se.OnDamaged(hit, attacker); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (var se in m_statusEffects) se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (var se in m_statusEffects) se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse); }
}

public class HitData
{
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean }

    [Flags]
    public enum DamageType { Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128, Poison = 256, Spirit = 512 }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Apply(List<DamageModPair> modifiers)
        {
            foreach (var pair in modifiers)
            {
                switch (pair.m_type)
                {
                    case DamageType.Blunt: m_blunt = pair.m_modifier; break;
                    case DamageType.Slash: m_slash = pair.m_modifier; break;
                    case DamageType.Pierce: m_pierce = pair.m_modifier; break;
                    case DamageType.Chop: m_chop = pair.m_modifier; break;
                    case DamageType.Pickaxe: m_pickaxe = pair.m_modifier; break;
                    case DamageType.Fire: m_fire = pair.m_modifier; break;
                    case DamageType.Frost: m_frost = pair.m_modifier; break;
                    case DamageType.Lightning: m_lightning = pair.m_modifier; break;
                    case DamageType.Poison: m_poison = pair.m_modifier; break;
                    case DamageType.Spirit: m_spirit = pair.m_modifier; break;
                }
            }
        }
    }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        static float Factor(DamageModifier m) => m switch
        {
            DamageModifier.Resistant => 0.5f, DamageModifier.VeryResistant => 0.25f, DamageModifier.SlightlyResistant => 0.75f,
            DamageModifier.Weak => 1.5f, DamageModifier.VeryWeak => 2f, DamageModifier.SlightlyWeak => 1.25f,
            DamageModifier.Immune => 0f, DamageModifier.Ignore => 0f, _ => 1f,
        };

        public void ApplyResistance(DamageModifiers mods)
        {
            m_blunt *= Factor(mods.m_blunt); m_slash *= Factor(mods.m_slash); m_pierce *= Factor(mods.m_pierce);
            m_chop *= Factor(mods.m_chop); m_pickaxe *= Factor(mods.m_pickaxe); m_fire *= Factor(mods.m_fire);
            m_frost *= Factor(mods.m_frost); m_lightning *= Factor(mods.m_lightning); m_poison *= Factor(mods.m_poison); m_spirit *= Factor(mods.m_spirit);
        }
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public HitType m_hitType;
    public Skills.SkillType m_skill;
    public ZDOID m_attacker = ZDOID.None;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);
    public void SetAttacker(Character attacker) => m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    public Character GetAttacker() => ZNetScene.instance?.FindInstance(m_attacker)?.GetComponent<Character>();
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes, WoodCutting, Crossbows, Jump = 100, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Ride = 110, All = 999 }

    public class Skill
    {
        public SkillType m_type;
        public float m_level;
    }

    readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    Player m_player;

    private void Awake()
    {
        m_player = GetComponent<Player>();
    }

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out var skill)) m_skillData[skillType] = skill = new Skill { m_type = skillType };
        return skill;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        var level = m_skillData.TryGetValue(skillType, out var skill) ? skill.m_level : 0f;
        m_player?.GetSEMan()?.ModifySkillLevel(skillType, ref level);
        return level;
    }

    public float GetSkillFactor(SkillType skillType) => Mathf.Clamp01(GetSkillLevel(skillType) / 100f);
}
