// Stand-ins for the other mods that the ground-contact routine calls: Jewelcrafting's glider and
// ImpactfulSkills' fall-damage rules.
using System.Collections.Generic;

namespace Jewelcrafting.GemEffects.Glider
{
    public static class DisableFallDamage
    {
        static readonly HashSet<Character> s_gliding = new HashSet<Character>();

        /// <summary>Host: the character opens or closes its glider.</summary>
        public static void SetGliding(Character character, bool gliding)
        {
            if (gliding) s_gliding.Add(character); else s_gliding.Remove(character);
        }

        /// <summary>While gliding, the peak follows the character's height, so landing costs nothing.</summary>
        public static void Prefix(Character __instance, ref float maxAirAltitude)
        {
            if (s_gliding.Contains(__instance)) maxAirAltitude = __instance.transform.position.y;
        }
    }
}

namespace ImpactfulSkills.patches.Jumping
{
    public static class FallDamagePatch
    {
        static float JumpFactor(Character character) => (character as Player)?.GetSkills().GetSkillFactor(Skills.SkillType.Jump) ?? 0f;

        /// <summary>The plain 4 units at jump skill 0, up to 8 at skill 100.</summary>
        public static float ModifyMinFallHeightForDamageBySkill(Character character) => 4f + 4f * JumpFactor(character);

        /// <summary>The damage unchanged at jump skill 0, halved at skill 100.</summary>
        public static float ModifyFallDamageBySkill(float damage, Character character) => damage * (1f - 0.5f * JumpFactor(character));
    }
}
