// Stand-in for the game's creatures and players: health, ground and air state, status effects
// and skills, kept as plain state that the host and the game's callers change.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    protected float m_currentHealth = -1f;

    public bool m_groundContact;
    public Collider m_lowestContactCollider;
    public Vector3 m_groundContactNormal;
    public Vector3 m_groundContactPoint;
    public Collider m_lastGroundCollider;
    public Vector3 m_lastGroundNormal;
    public Vector3 m_lastGroundPoint;
    public Rigidbody m_lastGroundBody;
    public float m_maxAirAltitude;
    public float m_lastGroundTouch;
    public Action<Vector3> m_onLand;
    public SEMan m_seman;
    /// <summary>The water surface's height where the character stands; far below when there is none.</summary>
    public float m_liquidLevel = -10000f;

    protected virtual void Awake()
    {
        m_seman = new SEMan(this);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public virtual string GetHoverName() => Localization.instance.Localize(m_name);

    public virtual bool IsPlayer() => false;
    public bool InLiquid() => m_liquidLevel > transform.position.y;
    public float GetLiquidLevel() => m_liquidLevel;

    public float GetMaxHealth() => m_health;
    public float GetHealth() => m_currentHealth < 0f ? m_health : m_currentHealth;
    public void SetHealth(float health) => m_currentHealth = Mathf.Clamp(health, 0f, GetMaxHealth());

    public void Damage(HitData hit)
    {
        SetHealth(GetHealth() - hit.GetTotalDamage());
    }

    public void ResetGroundContact()
    {
        m_lowestContactCollider = null;
        m_groundContact = false;
        m_groundContactNormal = Vector3.zero;
        m_groundContactPoint = Vector3.zero;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    protected Skills m_skills = new Skills();

    public override bool IsPlayer() => true;
    public Skills GetSkills() => m_skills;
    public Collider GetLastGroundCollider() => m_lastGroundCollider;
}

public static class Terminal
{
    public static bool m_showTests;
    public static Dictionary<string, string> m_testList = new Dictionary<string, string>();
}
