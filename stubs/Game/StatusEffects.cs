// Stand-in for the game's status effects, hits and skills.
using System.Collections.Generic;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
}

public class SEMan
{
    readonly Character m_character;
    protected List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        m_statusEffects.Add(statusEffect);
        return statusEffect;
    }

    public void ModifyFallDamage(float baseDamage, ref float damage)
    {
        foreach (var se in m_statusEffects) se.ModifyFallDamage(baseDamage, ref damage);
    }
}

public class HitData
{
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public HitType m_hitType;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes, WoodCutting, Crossbows, Jump = 100, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Ride = 110, All = 999 }

    readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out var level) ? level : 0f;
    public float GetSkillFactor(SkillType skill) => GetSkillLevel(skill) / 100f;
    public void SetSkillLevel(SkillType skill, float level) => m_levels[skill] = Mathf.Clamp(level, 0f, 100f);
}
