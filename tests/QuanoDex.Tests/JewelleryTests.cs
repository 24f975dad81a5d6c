/*
 * Equips Zaltevo jewels and socketed gems on the local player, then checks what they change. Fixed
 * base values go through the player's status-effect manager and its damage, food and armour
 * methods, and the results are compared against expected multipliers. Wear equips a named jewel
 * prefab. Gear equips a bare item of a chosen type with chosen socket contents. Boar gives a
 * 1000-health target or attacker. Hit builds slash or pierce damage with an attacker, so hits from
 * creatures, on creatures and self-hits can be told apart. Dispose unequips and removes every item
 * and clears the attacking flag.
 */
using System;
using System.Linq;
using Jewelcrafting;
using PvpOverhaul.API;
using UnityEngine;

public class JewelleryTests : IDisposable
{
    readonly Player m_player;

    public JewelleryTests()
    {
        Host.Start();
        m_player = Host.Player;
    }

    public void Dispose()
    {
        foreach (var item in m_player.GetInventory().GetAllItems().ToList())
        {
            m_player.UnequipItem(item);
            m_player.GetInventory().RemoveItem(item);
        }
        m_player.m_attacking = false;
    }

    ItemDrop.ItemData Wear(string prefab, int quality = 1)
    {
        var item = m_player.GetInventory().AddItem(prefab, 1, quality, 0, 0L, "");
        m_player.EquipItem(item);
        return item;
    }

    /// <summary>An equipped piece of gear of that type with gems socketed.</summary>
    ItemDrop.ItemData Gear(ItemDrop.ItemData.ItemType type, params (string, int)[] gems)
    {
        // Built on the Stone prefab so the item has a drop prefab but none of a jewel's own stats.
        var item = new ItemDrop.ItemData { m_dropPrefab = Host.Item("Stone") };
        item.m_shared.m_itemType = type;
        m_player.GetInventory().AddItem(item);
        m_player.EquipItem(item);
        API.SetSockets(item, gems);
        return item;
    }

    static Character Boar()
    {
        var boar = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Boar")).GetComponent<Character>();
        // m_health is the maximum, so damage shows as 1000 minus what landed.
        boar.m_health = 1000f;
        return boar;
    }

    static HitData Hit(Character attacker, float slash = 0f, float pierce = 0f)
    {
        var hit = new HitData();
        hit.m_damage.m_slash = slash;
        hit.m_damage.m_pierce = pierce;
        hit.SetAttacker(attacker);
        return hit;
    }

    [Fact]
    public void EquippedJewelsChangeWhatTheirEffectsAreGiven()
    {
        Wear("JC_Ring_Zaltevo_DPS_T3");
        Wear("JC_Ring_Zaltevo_MINER_T4");
        Wear("JC_Necklace_Zaltevo_Berserker");
        Wear("JC_Ring_Zaltevo_LEVIATHAN_T5");
        Wear("JC_Necklace_Zaltevo_Mage");
        var seman = m_player.GetSEMan();

        // Each Modify call below changes its variable in place; the asserts read as ratios of
        // these base values.
        float stamina = 10f, eitr = 10f, carry = 300f, speed = 5f, attackStamina = 20f, swim = 10f, magic = 20f;
        seman.ModifyStaminaRegen(ref stamina);
        seman.ModifyEitrRegen(ref eitr);
        seman.ModifyMaxCarryWeight(300f, ref carry);
        seman.ModifySpeed(5f, ref speed, m_player, Vector3.forward);
        seman.ModifyAttackStaminaUsage(20f, ref attackStamina);
        seman.ModifySkillLevel(Skills.SkillType.Swim, ref swim);
        seman.ModifySkillLevel(Skills.SkillType.ElementalMagic, ref magic);
        var hit = new HitData();
        hit.m_damage.m_pickaxe = 10f;
        hit.m_damage.m_slash = 10f;
        seman.ModifyAttack(Skills.SkillType.Pickaxes, ref hit);

        // Stamina regen ×1.06, eitr ×1.3, carry doubled, speed ×0.9, attack stamina halved, swim
        // +25 and elemental magic +10 levels. Pickaxe damage takes a further ×1.08 beyond the
        // ×1.03 and ×1.5 that slash also gets.
        Assert.Equal(10.6f, stamina, 3);
        Assert.Equal(13f, eitr, 3);
        Assert.Equal(600f, carry);
        Assert.Equal(4.5f, speed, 3);
        Assert.Equal(10f, attackStamina, 3);
        Assert.Equal(35f, swim);
        Assert.Equal(30f, magic);
        Assert.Equal(10f * 1.03f * 1.5f * 1.08f, hit.m_damage.m_pickaxe, 3);
        Assert.Equal(10f * 1.03f * 1.5f, hit.m_damage.m_slash, 3);

        var taken = Hit(Boar(), slash: 20f);
        seman.OnDamaged(taken, null);
        // A 20 slash taken from a boar arrives as 25.
        Assert.Equal(25f, taken.m_damage.m_slash, 3);
        Assert.Equal(1.15f, SwimmingReworked.SwimAPI.GetExternalSwimSpeedMultiplier(m_player), 3);
    }

    [Fact]
    public void ResistancesOfTheElementalistAndRegenOfTheTank()
    {
        Wear("JC_Ring_Zaltevo_ELEMENTALIST");
        Wear("JC_Necklace_Zaltevo_Tank");
        Wear("JC_Ring_Zaltevo_Pvp_S1");
        var mods = new HitData.DamageModifiers();
        m_player.GetSEMan().ModifyDamageMods(ref mods);
        float health = 1f;
        m_player.GetSEMan().ModifyHealthRegen(ref health);
        Assert.Equal(HitData.DamageModifier.Resistant, mods.m_fire);
        Assert.Equal(HitData.DamageModifier.Resistant, mods.m_spirit);
        Assert.Equal(HitData.DamageModifier.Normal, mods.m_slash);
        // Two ×1.15 regen factors compound: 1 becomes 1.3225.
        Assert.Equal(1.15f * 1.15f, health, 3);
    }

    [Fact]
    public void FoodTotalsArmourAndTooltip()
    {
        m_player.m_baseHP = 200f;
        Wear("JC_Necklace_Zaltevo_Tank");
        Wear("JC_Necklace_Zaltevo_Pvp_S1");
        m_player.GetTotalFoodValue(out var hp, out var stamina, out var eitr);
        // With 200 base health the two necklaces give totals of 270 health, 100 stamina and 50
        // eitr.
        Assert.Equal(270f, hp, 3);
        Assert.Equal(100f, stamina, 3);
        Assert.Equal(50f, eitr, 3);
        // Dispose clears the first set before the second is worn.
        Dispose();

        m_player.m_baseHP = 150f;
        Wear("JC_Ring_Zaltevo_TANK_T2");
        var miner = Wear("JC_Ring_Zaltevo_MINER_T1", quality: 3);
        m_player.GetTotalFoodValue(out hp, out _, out _);
        // 157.5 is 150 × 1.05.
        Assert.Equal(157.5f, hp, 3);
        Gear(ItemDrop.ItemData.ItemType.Chest).m_shared.m_armor = 20f;
        // The chest gives 20, the tank ring 1 and the quality-3 miner ring 3, matching the Armure
        // : 3 in its tooltip.
        Assert.Equal(20f + 1f + 3f, m_player.GetBodyArmor());

        var tooltip = miner.GetTooltip();
        Assert.EndsWith("\n<color=orange>Armure : 3</color>", tooltip);
        // The armour line appears once, and an item without armour gets none.
        Assert.Single(tooltip.Split("Armure :").Skip(1));
        Assert.DoesNotContain("Armure", new ItemDrop.ItemData { m_dropPrefab = Host.Item("Stone") }.GetTooltip());
        // Dispose does not reset m_baseHP, so it is set back here.
        m_player.m_baseHP = 25f;
    }

    [Fact]
    public void JewelcraftingSlotsTakeZaltevoJewels()
    {
        var necklace = Wear("JC_Necklace_Zaltevo_DPS");
        var ring = Wear("JC_Ring_Zaltevo_ARCHER_T1");
        Assert.True(Visual.IsNeckItem(necklace));
        Assert.True(Visual.IsFingerItem(ring));
        Assert.False(Visual.IsNeckItem(ring));
        Assert.False(Visual.IsFingerItem(new ItemDrop.ItemData { m_dropPrefab = Host.Item("Stone") }));
    }

    [Fact]
    public void GemFamiliesEffectsAndFrenchTexts()
    {
        // Filtering and sorting the four names checks that all four gem families are registered,
        // whatever order API.Gems keeps.
        Assert.Equal(new[] { "Alexandrite", "Amber", "Azurite", "Malachite" }, new[] { "Malachite", "Amber", "Alexandrite", "Azurite" }.Where(API.Gems.ContainsKey).OrderBy(g => g));
        Assert.Equal(16, API.EffectTypes.Keys.Count(k => k != "Overexertion"));
        var shard = API.Gems["Amber"][0].transform.Find("attach/Custom_Color_Mesh").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("Zaltevo_Amber_Gem_Material", shard.name);
        Assert.Equal(1.5f, shard.GetColor("_EmissionColor").r, 3);
        Assert.True(shard.IsKeywordEnabled("_EMISSION"));
        // French is set only for these two lookups, and English is restored afterwards.
        Localization.instance.SetLanguage("French");
        Assert.Equal("Éclat d'ambre", Localization.instance.Localize("$jc_shattered_amber_crystal"));
        Assert.Equal("Résilience de l'azurite", Localization.instance.Localize("$jc_effect_zaltevo_azurite_resilience"));
        Localization.instance.SetLanguage("English");
    }

    [Fact]
    public void MalachiteRaisesHealthStaminaDamageAndAttackSpeed()
    {
        m_player.m_health = 100f;
        Gear(ItemDrop.ItemData.ItemType.Chest, ("Malachite", 3));
        Gear(ItemDrop.ItemData.ItemType.Helmet, ("Malachite", 3));
        Gear(ItemDrop.ItemData.ItemType.Legs, ("Malachite", 2));
        Gear(ItemDrop.ItemData.ItemType.OneHandedWeapon, ("Malachite", 3));
        // Malachite on four items (tiers 3, 3, 2, 3) lifts max health and stamina from 100 to 102.
        Assert.Equal(102f, m_player.GetMaxHealth(), 3);
        Assert.Equal(102f, m_player.GetMaxStamina(), 3);

        var boar = Boar();
        boar.Damage(Hit(m_player, slash: 100f));
        // 100 slash lands as 102, leaving 898; the boar's own maximum is unchanged.
        Assert.Equal(1000f - 102f, boar.GetHealth(), 3);
        Assert.Equal(1000f, boar.GetMaxHealth());

        // Attack speed rises only while the player is attacking: 1.0 becomes 1.015.
        Assert.Equal(1.0, AnimationSpeedManager.GetSpeed(m_player, 1.0), 3);
        m_player.m_attacking = true;
        Assert.Equal(1.015, AnimationSpeedManager.GetSpeed(m_player, 1.0), 3);
    }

    [Fact]
    public void AmberAndAlexandriteCutDamageButNotASelfHit()
    {
        m_player.m_health = 1000f;
        m_player.SetHealth(1000f);
        Gear(ItemDrop.ItemData.ItemType.Chest, ("Amber", 3), ("Alexandrite", 3));
        Gear(ItemDrop.ItemData.ItemType.Shield, ("Amber", 2));
        Gear(ItemDrop.ItemData.ItemType.OneHandedWeapon, ("Amber", 1));
        Gear(ItemDrop.ItemData.ItemType.Shoulder, ("Amber", 3));

        var hit = Hit(Boar(), pierce: 100f);
        hit.m_damage.m_lightning = 100f;
        m_player.Damage(hit);
        // 100 pierce and 100 lightning each become 98, then their sum gets ×0.985: 196 × 0.985 =
        // 193.06 lost.
        Assert.Equal(1000f - (98f + 98f) * 0.985f, m_player.GetHealth(), 2);

        m_player.SetHealth(1000f);
        m_player.Damage(Hit(m_player, pierce: 100f));
        // With the player as attacker nothing is reduced: 100 pierce costs exactly 100.
        Assert.Equal(900f, m_player.GetHealth(), 2);

        float attack = 100f, jump = 100f;
        m_player.GetSEMan().ModifyAttackStaminaUsage(100f, ref attack);
        m_player.GetSEMan().ModifyJumpStaminaUsage(100f, ref jump);
        Assert.Equal(99f, attack, 3);
        Assert.Equal(98f, jump, 3);
    }

    [Fact]
    public void AzuriteAddsResilienceAndIsPushedOnRecalc()
    {
        var ring = Wear("JC_Ring_Zaltevo_Pvp_S1");
        Assert.Equal(25f, PvpResilienceAPI.GetLocalEquippedResilience(m_player));
        Gear(ItemDrop.ItemData.ItemType.Helmet, ("Azurite", 3), ("Azurite", 1));
        // The PvP ring alone gives 25; azurite at tiers 3 and 1 adds 4, and the synced value
        // follows at once.
        Assert.Equal(29f, PvpResilienceAPI.GetLocalEquippedResilience(m_player));
        Assert.Equal(29f, PvpResilienceAPI.SyncedResilience);
    }

    [Fact]
    public void NonPlayersAreLeftAlone()
    {
        Gear(ItemDrop.ItemData.ItemType.Chest, ("Malachite", 3));
        var boar = Boar();
        // The malachite health bonus is for the player only; a boar hitting another boar deals its
        // plain 10.
        Assert.Equal(1000f, boar.GetMaxHealth());
        var other = Boar();
        other.Damage(Hit(boar, slash: 10f));
        Assert.Equal(990f, other.GetHealth(), 3);
    }

    [Theory]
    [InlineData(1, 15f)]
    [InlineData(2, 25f)]
    [InlineData(3, 45f)]
    public void OverexertionCostsAFixedRestedTime(int tier, float cost)
    {
        Gear(ItemDrop.ItemData.ItemType.Chest, ("Amber", tier));
        var rested = m_player.GetSEMan().AddStatusEffect("Rested".GetStableHashCode());
        rested.m_ttl = 600f;
        Boar().Damage(Hit(m_player, slash: 1f));
        Assert.Equal(600f - cost, rested.m_ttl, 3);

        // With ComfortTweaks off, a second hit drains nothing. It is switched back on before the
        // assert so a failure cannot leave it off.
        ComfortTweaks.ComfortTweaks.isEnabled.Value = false;
        Boar().Damage(Hit(m_player, slash: 1f));
        ComfortTweaks.ComfortTweaks.isEnabled.Value = true;
        Assert.Equal(600f - cost, rested.m_ttl, 3);
        m_player.GetSEMan().RemoveStatusEffect(rested.NameHash());
    }

    [Fact]
    public void ReaperSpearIsTurnedInTheRightHandOnly()
    {
        foreach (var name in new[] { "JC_Reaper_Spear", "SpearOther" })
        {
            var prefab = World.Prefab(name, typeof(ItemDrop));
            // Both prefabs start as two-handed weapons with a 10° yaw; only the reaper spear in
            // the right hand is turned to 180°.
            prefab.transform.localRotation = Quaternion.Euler(0f, 10f, 0f);
            prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.TwoHandedWeapon;
            ObjectDB.instance.m_items.Add(prefab);
        }
        var vis = m_player.GetComponent<VisEquipment>();
        Wear("JC_Reaper_Spear");
        var turned = vis.m_rightHand.Find("JC_Reaper_Spear(Clone)");
        Assert.Equal(180f, turned.localEulerAngles.y, 2);
        // Attached to another transform, the same spear has a 0° yaw.
        var leftSpear = vis.AttachItem("JC_Reaper_Spear".GetStableHashCode(), 0, new GameObject("LeftHand").transform);
        Assert.Equal(0f, leftSpear.transform.localEulerAngles.y, 2);

        Wear("SpearOther");
        Host.Frames(1);
        // Equipping another weapon destroys the turned spear after a frame, and the new one is not
        // turned.
        Assert.False(turned);
        Assert.Equal(0f, vis.m_rightHand.Find("SpearOther(Clone)").localEulerAngles.y, 2);
    }
}
