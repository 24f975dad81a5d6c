// Stand-in for the game's creatures and players: health, ground and air state, status effects,
// skills, inventory and equipment, kept as plain state that the host and the game's callers change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    protected float m_currentHealth = -1f;
    protected ZNetView m_nview;
    protected bool m_dead;
    protected int m_level = 1;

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
        m_nview = GetComponent<ZNetView>();
    }

    protected virtual void Update()
    {
        m_seman.Update(Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetHoverName() => Localization.instance.Localize(m_name);

    public virtual bool IsPlayer() => false;
    public bool InLiquid() => m_liquidLevel > transform.position.y;
    public float GetLiquidLevel() => m_liquidLevel;
    public SEMan GetSEMan() => m_seman;
    public bool IsDead() => m_dead;
    public int GetLevel() => m_level;
    public void SetLevel(int level) => m_level = level;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxHealth() => m_health;
    public float GetHealth() => m_currentHealth < 0f ? GetMaxHealth() : m_currentHealth;
    public void SetHealth(float health) => m_currentHealth = Mathf.Clamp(health, 0f, GetMaxHealth());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // This stub applies the hit at once on this instance, unlike the game, which sends it by
        // RPC to the owner of the network object.
        RPC_Damage(ZNet.GetUID(), hit);
    }

    /// <summary>The hit as it arrives: status effects see it, resistances apply, health goes down.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (m_dead) return;
        m_seman.OnDamaged(hit, hit.GetAttacker());
        var mods = new HitData.DamageModifiers();
        m_seman.ModifyDamageMods(ref mods);
        hit.m_damage.ApplyResistance(mods);
        SetHealth(GetHealth() - hit.GetTotalDamage());
        if (GetHealth() <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        m_dead = true;
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    public void ResetGroundContact()
    {
        m_lowestContactCollider = null;
        m_groundContact = false;
        m_groundContactNormal = Vector3.zero;
        m_groundContactPoint = Vector3.zero;
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory;
    protected ItemDrop.ItemData m_rightItem;
    GameObject m_rightItemInstance;
    /// <summary>Whether the humanoid is swinging an attack; the host sets it.</summary>
    public bool m_attacking;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;
    public bool InAttack() => m_attacking;

    /// <summary>Uses an item as the inventory does: equippable items are equipped or unequipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item) || !item.IsEquipable()) return;
        if (item.m_equipped) UnequipItem(item);
        else EquipItem(item);
    }

    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_equipped) return false;
        if (item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.OneHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeapon
            or ItemDrop.ItemData.ItemType.Torch or ItemDrop.ItemData.ItemType.Tool)
        {
            // A weapon or tool takes the right hand, where its prefab is shown.
            UnequipItem(m_rightItem);
            m_rightItem = item;
            var vis = GetComponent<VisEquipment>();
            if (vis != null && item.m_dropPrefab != null)
                m_rightItemInstance = vis.AttachItem(item.m_dropPrefab.name.GetStableHashCode(), item.m_variant, vis.m_rightHand);
        }
        item.m_equipped = true;
        if (item.m_shared.m_equipStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null || !item.m_equipped) return;
        item.m_equipped = false;
        if (item == m_rightItem)
        {
            m_rightItem = null;
            if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        }
        if (item.m_shared.m_equipStatusEffect != null) m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect.NameHash());
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();
    static long s_nextPlayerID = 1000;

    protected Skills m_skills;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_maxStamina = 100f;
    public string m_emote = "";
    long m_playerID;

    protected override void Awake()
    {
        base.Awake();
        m_playerID = ++s_nextPlayerID;
        s_players.Add(this);
        m_skills = GetComponent<Skills>();
        if (m_skills == null) m_skills = gameObject.AddComponent<Skills>();
    }

    /// <summary>The local player's data goes to the profile when it dies or leaves the world.</summary>
    void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer != (object)this) return;
        Game.instance?.GetPlayerProfile().SavePlayerData(this);
        m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => s_players.Where(p => p).ToList();
    public override bool IsPlayer() => true;
    public Skills GetSkills() => m_skills;
    public long GetPlayerID() => m_playerID;
    public Collider GetLastGroundCollider() => m_lastGroundCollider;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxStamina() => m_maxStamina;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        // This stub returns only the base values, unlike the game, which also adds the health,
        // stamina and eitr of each food eaten.
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
    }

    /// <summary>The armour of the armour pieces worn (helmet, chest, legs, shoulder): each one's armour and its per-level gain.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBodyArmor() =>
        m_inventory.GetEquippedItems().Where(i => i.m_shared.m_itemType is ItemDrop.ItemData.ItemType.Helmet or ItemDrop.ItemData.ItemType.Chest
            or ItemDrop.ItemData.ItemType.Legs or ItemDrop.ItemData.ItemType.Shoulder)
        .Sum(i => i.m_shared.m_armor + Math.Max(0, i.m_quality - 1) * i.m_shared.m_armorPerLevel);

    /// <summary>Tells the player something; the message HUD keeps it.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.instance?.ShowMessage(type, msg, amount, icon);
    }

    public void StartEmote(string emote) => m_emote = emote;
    public bool IsTeleportable() => m_inventory.IsTeleportable();

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_emote = "";
    }
}

public static class Terminal
{
    public static bool m_showTests;
    public static Dictionary<string, string> m_testList = new Dictionary<string, string>();
}
