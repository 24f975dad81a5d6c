/*
 * Builds characters that are already touching ground after a fall. Each one passes once through
 * GroundContactUpdater.UpdateGroundContact with a 0.02 step, and its health, remembered ground
 * collider and recorded peak are printed afterwards. The four cases vary the fall height, the
 * ground's layer and body, the water depth and gliding.
 */
using System;
using Jewelcrafting.GemEffects.Glider;
using UnityEngine;

static class GroundContactExample
{
    /// <summary>
    /// Sets up the moment of touchdown: the peak altitude is the start height, and the contact
    /// flag, lowest collider, point and upward normal all describe the ground object just made.
    /// m_onLand prints any landing that is reported. The name only labels the objects and the
    /// landing line, so callers set m_name themselves.
    /// </summary>
    static T Land<T>(string name, float from, Vector3 at, int groundLayer = 11) where T : Character
    {
        var ground = new GameObject(name + " ground", typeof(Collider)) { layer = groundLayer };
        var character = new GameObject(name, typeof(T)).GetComponent<T>();
        character.transform.position = at;
        character.m_maxAirAltitude = from;
        character.m_groundContact = true;
        character.m_lowestContactCollider = ground.GetComponent<Collider>();
        character.m_groundContactPoint = at;
        character.m_groundContactNormal = Vector3.up;
        character.m_onLand = point => Console.WriteLine($"  {name} lands at {point}");
        return character;
    }

    /// <summary>
    /// The collider is tested with Unity's object truthiness, so an unset or destroyed collider
    /// prints none.
    /// </summary>
    static void Report(Character c) => Console.WriteLine($"  {c.m_name}: health {c.GetHealth()}/{c.GetMaxHealth()}, ground {(c.m_lastGroundCollider ? c.m_lastGroundCollider.name : "none")}, peak {c.m_maxAirAltitude}");

    public static void Run()
    {
        foreach (var height in new[] { 12f, 24f })
        {
            Console.WriteLine($"a player falls {height} units:");
            var player = Land<Player>("player", height, Vector3.zero);
            player.m_name = "player";
            GroundContactUpdater.UpdateGroundContact(player, 0.02f);
            Report(player);
        }

        Console.WriteLine("a boar lands on a body of its own layer:");
        var boar = Land<Character>("boar", 3f, Vector3.zero, groundLayer: 9);
        boar.m_name = "boar";
        // The boar and its ground share layer 9, and the ground also gets a Rigidbody, so this
        // case lands on a body in the character's own layer.
        boar.gameObject.layer = 9;
        boar.m_lowestContactCollider.gameObject.AddComponent<Rigidbody>();
        GroundContactUpdater.UpdateGroundContact(boar, 0.02f);
        Report(boar);

        Console.WriteLine("a player drops 6 units into water 1.5 deep:");
        var swimmer = Land<Player>("swimmer", 4f, new Vector3(5, -2, 5));
        swimmer.m_name = "swimmer";
        // The swimmer stands at y −2 with a peak of 4, a drop of 6. The liquid surface at −0.5
        // puts it 1.5 under water (−0.5 − (−2)).
        swimmer.m_liquidLevel = -0.5f;
        GroundContactUpdater.UpdateGroundContact(swimmer, 0.02f);
        Report(swimmer);

        Console.WriteLine("a gliding player comes down from 30 units:");
        var glider = Land<Player>("glider", 30f, Vector3.zero);
        glider.m_name = "glider";
        // Gliding is switched on before the update, so the contact step sees a gliding player.
        DisableFallDamage.SetGliding(glider, true);
        GroundContactUpdater.UpdateGroundContact(glider, 0.02f);
        Report(glider);
    }
}
