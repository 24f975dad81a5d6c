/*
 * Uses a hearthstone from the local player's inventory, steps frames through Host (0.1 s each),
 * and then reads what came of it. It checks the cast text, sound, effect and position, the HUD's
 * last message, and the cooldown status effect. The cooldown itself is a Unix time in seconds kept
 * in the player's custom data. One key holds that cooldown for both stones. The constructor fixes
 * the home point and clears any custom spawn. Dispose lets any channel end before it wipes that
 * key, status effects, items and position.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HearthstoneTests : IDisposable
{
    const string Cooldown = "Zaltevo.Pdf.CooldownUntilUtc";
    readonly Player m_player;
    readonly PlayerProfile m_profile;

    public HearthstoneTests()
    {
        Host.Start();
        m_player = Host.Player;
        m_profile = Game.instance.GetPlayerProfile();
        m_profile.SetHomePoint(new Vector3(100f, 0f, 50f));
        m_profile.ClearCustomSpawnPoint();
    }

    public void Dispose()
    {
        // 120 frames (12 s) let a channel still running finish or cancel first, so it cannot
        // teleport or set a cooldown during the next test.
        Host.Frames(120);
        Input.SetKey(KeyCode.W, false);
        var player = Host.Player;
        player.m_customData.Remove(Cooldown);
        foreach (var se in player.GetSEMan().GetStatusEffects().ToList()) player.GetSEMan().RemoveStatusEffect(se.NameHash());
        foreach (var item in player.GetInventory().GetAllItems().ToList()) player.GetInventory().RemoveItem(item);
        player.transform.position = Vector3.zero;
    }

    ItemDrop.ItemData Use(string stone)
    {
        // Reuses a stack already held, else adds one, so repeated uses act on the same item.
        var item = m_player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == stone)
            ?? m_player.GetInventory().AddItem(stone, 1, 1, 0, 0L, "");
        m_player.UseItem(m_player.GetInventory(), item, true);
        return item;
    }

    string LastMessage => MessageHud.instance.m_messages.Last();

    [Fact]
    public void SimpleStoneChannelsTeleportsHomeAndGoesOnCooldown()
    {
        Use("PdfSimple");
        Host.Frames(1);
        var bar = Hud.instance.GetComponentInParent<Canvas>().transform.Find("ZaltevoPdfCastText");
        Assert.StartsWith("Canalisation de la Pierre de Foyer...", bar.GetComponent<Text>().text);
        Assert.True(m_player.GetComponent<AudioSource>().isPlaying);
        Assert.NotNull(m_player.transform.Find("vfx_pdf_cast(Clone)"));
        Assert.Equal("sit", m_player.m_emote);

        // 100 frames are 10 s of game time, enough for the simple stone's channel to end.
        Host.Frames(100);
        Assert.Equal(new Vector3(100f, 0f, 50f), m_player.transform.position);
        Assert.Equal("La Pierre de Foyer vous ramène chez vous.", LastMessage);
        Assert.False(bar.gameObject.activeSelf);
        Assert.Null(m_player.GetComponent<AudioSource>());
        Assert.Equal(0, m_player.GetInventory().CountItems("PdfSimple"));
        var unlock = long.Parse(m_player.m_customData[Cooldown]);
        // A one-hour cooldown, with two seconds allowed for time passing during the test.
        Assert.InRange(unlock - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 3598, 3600);
        Assert.Equal(3600f, m_player.GetSEMan().GetStatusEffect("SE_ZaltevoPdfSimpleCooldown".GetStableHashCode()).m_ttl, 0);

        // The shared key makes the Zaltevo stone refuse with about 60 minutes left; the pattern
        // accepts 60m 0s or 59m 50s to 59m 59s.
        Use("PdfZaltevo");
        Assert.Matches(@"^Pierre de Foyer en rechargement : (59m 5\ds|60m 0s)$", LastMessage);
    }

    [Fact]
    public void ZaltevoStoneStaysAndMovingOrDyingCancels()
    {
        // A custom spawn point wins over the home point, as the final teleport shows.
        m_profile.SetCustomSpawnPoint(new Vector3(-5f, 1f, -5f));
        Use("PdfZaltevo");
        Host.Frames(20);
        // Holding W for a single frame cancels the channel, and no cooldown is written.
        Input.SetKey(KeyCode.W, true);
        Host.Frames(1);
        Input.SetKey(KeyCode.W, false);
        Assert.Equal("Canalisation interrompue.", LastMessage);
        Assert.False(m_player.m_customData.ContainsKey(Cooldown));

        Use("PdfZaltevo");
        Host.Frames(5);
        m_player.transform.position = new Vector3(1f, 0f, 0f);
        Host.Frames(1);
        Assert.Equal("Canalisation interrompue.", LastMessage);
        m_player.transform.position = Vector3.zero;

        Use("PdfZaltevo");
        Host.Frames(105);
        Assert.Equal(new Vector3(-5f, 1f, -5f), m_player.transform.position);
        // Unlike the simple stone this one is kept, and its cooldown is 1800 s.
        Assert.Equal(1, m_player.GetInventory().CountItems("PdfZaltevo"));
        Assert.InRange(long.Parse(m_player.m_customData[Cooldown]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1798, 1800);
    }

    [Fact]
    public void RefusalsTellThePlayerWhy()
    {
        Use("PdfSimple");
        Use("PdfSimple");
        Assert.Equal("La Pierre de Foyer est déjà en cours d'utilisation.", LastMessage);
        // Lets the first channel complete; the cooldown it leaves is removed so each later refusal
        // is checked on its own.
        Host.Frames(120);

        m_player.m_customData.Remove(Cooldown);
        var combat = ScriptableObject.CreateInstance<StatusEffect>();
        combat.name = "SE_Combat";
        m_player.GetSEMan().AddStatusEffect(combat);
        Use("PdfZaltevo");
        Assert.Equal("Impossible d'utiliser la Pierre de Foyer en combat.", LastMessage);
        m_player.GetSEMan().RemoveStatusEffect(combat.NameHash());

        m_player.GetInventory().AddItem("Stone", 1, 1, 0, 0L, "").m_shared.m_teleportable = false;
        Use("PdfZaltevo");
        // The Stone prefab's flag is restored before the assert, so a failing assert cannot leave
        // later tests blocked.
        Host.Item("Stone").GetComponent<ItemDrop>().m_itemData.m_shared.m_teleportable = true;
        Assert.Equal("Une force empêche la Pierre de Foyer de fonctionner.", LastMessage);

        // A home point at the origin, with no custom spawn, counts as none; the refusal comes only
        // when the channel ends, and no cooldown is set.
        m_profile.SetHomePoint(Vector3.zero);
        Use("PdfZaltevo");
        Host.Frames(105);
        Assert.Equal("Aucun point de retour trouvé.", LastMessage);
        Assert.False(m_player.m_customData.ContainsKey(Cooldown));
    }

    [Fact]
    public void DyingStopsTheChannelAndCostsNothing()
    {
        var other = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Player")).GetComponent<Player>();
        var stone = other.GetInventory().AddItem("PdfSimple", 1, 1, 0, 0L, "");
        Assert.Equal(0, m_player.GetInventory().CountItems("PdfSimple"));
        other.UseItem(other.GetInventory(), stone, true);
        Host.Frames(10);
        var hit = new HitData();
        hit.m_damage.m_damage = 1000f;
        other.Damage(hit);
        Host.Frames(1);
        // The dead player's object is gone, yet its stone stack is still 1: dying consumes
        // nothing.
        Assert.False(other);
        Assert.Equal(1, stone.m_stack);

        Use("PdfZaltevo");
        // The local player can still start a channel, so the other player's death set no cooldown
        // here.
        Assert.Equal("Canalisation de la Pierre de Foyer...", LastMessage);
    }

    [Fact]
    public void CooldownEffectComesBackAfterRespawning()
    {
        // A cooldown 125 s ahead and the stone type are saved before respawning; the effect
        // returns only some frames after spawning, none after 3 and one after 13.
        m_player.m_customData[Cooldown] = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 125).ToString();
        m_player.m_customData["Zaltevo.Pdf.Type"] = "Simple";
        var player = Host.Respawn();
        Host.Frames(3);
        Assert.Empty(player.GetSEMan().GetStatusEffects());
        Host.Frames(10);
        var se = player.GetSEMan().GetStatusEffects().Single();
        Assert.Equal("SE_ZaltevoPdfSimpleCooldown", se.name);
        Assert.InRange(se.m_ttl, 123f, 125f);
        Assert.StartsWith("Recharge restante : 2m ", se.m_tooltip);
    }
}
