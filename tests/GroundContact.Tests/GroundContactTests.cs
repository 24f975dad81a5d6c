/*
 * Checks how a character's landing is handled: each test builds a character already touching
 * ground after falling from a given peak, runs one ground-contact update and asserts the health,
 * landing callbacks and ground fields that result. The Falling helper puts the contact point at
 * height 0, so the peak equals the drop, and every landing point passes through m_landings, which
 * the tests in one instance share. Health starts at 100, as the gliding and small-hop cases show.
 */
using System.Collections.Generic;
using Jewelcrafting.GemEffects.Glider;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GroundContactTests
{
    class HalfFallDamage : StatusEffect
    {
        /// <summary>
        /// Halves the base damage, so a 12 drop is expected to cost 25 instead of 50.
        /// </summary>
        public override void ModifyFallDamage(float baseDamage, ref float damage) => damage = baseDamage / 2f;
    }

    readonly List<Vector3> m_landings = new List<Vector3>();

    T Falling<T>(float peak, int groundLayer = 11) where T : Character
    {
        // The collider takes the ground's layer; 11 is the default, and 9 is passed to match a
        // creature's own layer.
        var ground = new GameObject("ground", typeof(Collider)) { layer = groundLayer };
        var character = new GameObject(typeof(T).Name, typeof(T)).GetComponent<T>();
        character.m_maxAirAltitude = peak;
        character.m_groundContact = true;
        character.m_lowestContactCollider = ground.GetComponent<Collider>();
        character.m_groundContactPoint = new Vector3(1, 0, 2);
        character.m_groundContactNormal = Vector3.up;
        // Set nonzero so that a landing can be seen resetting it to 0.
        character.m_lastGroundTouch = 3f;
        character.m_onLand = m_landings.Add;
        return character;
    }

    [Fact]
    public void PlayerLandingTakesFallDamageAndResetsThePeak()
    {
        var player = Falling<Player>(12f);
        GroundContactUpdater.UpdateGroundContact(player, 0.02f);

        Assert.Equal(50f, player.GetHealth());
        Assert.Equal(new[] { new Vector3(1, 0, 2) }, m_landings);
        Assert.Equal(new Vector3(1, 0, 2), player.m_lastGroundPoint);
        Assert.NotNull(player.m_lastGroundCollider);
        Assert.False(player.m_groundContact);
        Assert.Equal(0f, player.m_maxAirAltitude);
        Assert.Equal(0f, player.m_lastGroundTouch);

        var high = Falling<Player>(24f);
        // From 150 health a 24 drop is expected to leave 50, a loss of 100, against 50 for a 12
        // drop.
        high.m_health = 150f;
        GroundContactUpdater.UpdateGroundContact(high, 0.02f);
        Assert.Equal(50f, high.GetHealth());
    }

    [Fact]
    public void StatusEffectsReduceAndGlidingPreventsDamage()
    {
        var player = Falling<Player>(12f);
        player.m_seman.AddStatusEffect(ScriptableObject.CreateInstance<HalfFallDamage>());
        GroundContactUpdater.UpdateGroundContact(player, 0.02f);
        Assert.Equal(75f, player.GetHealth());
        // Cleared so the glider case can assert that no landing was recorded at all.
        m_landings.Clear();

        var glider = Falling<Player>(30f);
        // A gliding player is expected to take no damage and report no landing, even from 30.
        DisableFallDamage.SetGliding(glider, true);
        GroundContactUpdater.UpdateGroundContact(glider, 0.02f);
        Assert.Equal(100f, glider.GetHealth());
        Assert.Empty(m_landings);
    }

    [Fact]
    public void NoContactSmallDropsAndDropsUnderTheThreshold()
    {
        var floating = Falling<Player>(12f);
        // Without contact nothing is recorded, and the peak is kept for a later landing.
        floating.m_groundContact = false;
        GroundContactUpdater.UpdateGroundContact(floating, 0.02f);
        Assert.Null(floating.m_lastGroundCollider);
        Assert.Equal(12f, floating.m_maxAirAltitude);

        var step = Falling<Player>(0.5f);
        GroundContactUpdater.UpdateGroundContact(step, 0.02f);
        Assert.Empty(m_landings);

        // 0.5 is expected to be too small to count as a landing; 3.9 counts as one but deals no
        // damage.
        var hop = Falling<Player>(3.9f);
        GroundContactUpdater.UpdateGroundContact(hop, 0.02f);
        Assert.Single(m_landings);
        Assert.Equal(100f, hop.GetHealth());
    }

    [Fact]
    public void CreatureOnItsOwnLayerDropsThatGroundAndLandsOnWater()
    {
        var boar = Falling<Character>(10f, groundLayer: 9);
        boar.gameObject.layer = 9;
        // A Rigidbody is added so the test can check that m_lastGroundBody also stays null.
        boar.m_lowestContactCollider.gameObject.AddComponent<Rigidbody>();
        boar.m_liquidLevel = 0.5f;
        GroundContactUpdater.UpdateGroundContact(boar, 0.02f);

        Assert.Null(boar.m_lastGroundCollider);
        Assert.Null(boar.m_lastGroundBody);
        // The landing point is lifted from the ground's height 0 to the liquid level 0.5.
        Assert.Equal(new[] { new Vector3(1, 0.5f, 2) }, m_landings);
        Assert.Equal(100f, boar.GetHealth());
    }

    [Fact]
    public void TestModeRecordsTheCollisionLayer()
    {
        Terminal.m_showTests = true;
        var player = Falling<Player>(1f);
        Player.m_localPlayer = player;
        GroundContactUpdater.UpdateGroundContact(player, 0.02f);
        // Test mode is switched off before the assert, so a failing assert cannot leave it on for
        // other tests.
        Terminal.m_showTests = false;
        Assert.Equal("terrain", Terminal.m_testList["Player.CollisionLayer"]);
    }
}
