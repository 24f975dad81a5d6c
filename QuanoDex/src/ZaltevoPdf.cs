/*
 * Adds a reusable or consumable homing stone: using either of two stone prefabs starts a
 * ten-second channel, then teleports the local player to their custom spawn point or home point. A
 * Harmony prefix on Humanoid.UseItem sends stone uses to TryUse. TryUse checks the shared casting
 * flag, the stored cooldown and blocking status effects, then starts the CastAndTeleport
 * coroutine. That coroutine drives a text cast bar, a looping sound and a VFX instance, and
 * cancels on death or movement; on success it writes an unlock time into the player's custom data,
 * shows a cooldown status effect and consumes only the simple stone. A spawn postfix reads the
 * stored time back to restore the status effect, and InitStatusEffects must load the bundle assets
 * before any cast.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuanoDex
{
    
    
       public static class ZaltevoPdf
    {
        /// <summary>
        /// Stones are recognised by the exact name of their drop prefab, compared against these two
        /// strings in IsPdf, IsSimple and IsZaltevo.
        /// </summary>
        private const string PdfSimplePrefab = "PdfSimple";
        private const string PdfZaltevoPrefab = "PdfZaltevo";

        /// <summary>
        /// Key in Player.m_customData that holds the unlock moment as Unix seconds in UTC, stored
        /// as text; SetCooldown writes it, and GetCooldownRemainingSeconds reads it both before a
        /// use and after each local spawn.
        /// </summary>
        private const string CooldownKey = "Zaltevo.Pdf.CooldownUntilUtc";

        /// <summary>
        /// Cooldown lengths in seconds: 3600 for the simple stone and 1800 for the Zaltevo stone.
        /// SetCooldown turns them into an unlock time.
        /// </summary>
        private const float PdfSimpleCooldownSeconds = 3600f;   // 1h
        private const float PdfZaltevoCooldownSeconds = 1800f;  // 30 min

        /// <summary>
        /// Channel length in seconds; CastAndTeleport adds Time.deltaTime until it reaches this
        /// value, and the cast bar shows the time left.
        /// </summary>
        private const float CastDuration = 10f;
        /// <summary>
        /// Static, so only one cast can run at a time in this process. Every exit path of
        /// CastAndTeleport must set it back to false, or the stone stays refused with the "already
        /// in use" message; the local player's next spawn clears it too.
        /// </summary>
        private static bool _isCasting = false;
        /// <summary>
        /// A single HUD text that shows the countdown. Its GameObject is built on first use and
        /// afterwards only switched on and off, so Show and Hide can be called any number of times.
        /// </summary>
        private static class PdfCastBar
        {
            private static GameObject _root;
            private static Text _text;

            private static readonly Color Gold =
                new Color(1f, 0.78f, 0.35f, 1f);

            public static void Show()
            {
                // Reuse path: switch the existing text back on and reset it to the full duration
                // instead of building a second object.
                if (_root != null)
                {
                    _root.SetActive(true);
                    SetProgress(0f, CastDuration);
                    return;
                }

                // If the HUD or its canvas does not exist yet, nothing is built and _root stays
                // null. Later SetProgress calls then do nothing, so the cast still runs without a
                // visible countdown.
                Canvas hudCanvas = Hud.instance?.m_rootObject?.GetComponentInParent<Canvas>();
                if (hudCanvas == null)
                    return;

                _root = new GameObject("ZaltevoPdfCastText");
                _root.transform.SetParent(hudCanvas.transform, false);

                RectTransform rootRect = _root.AddComponent<RectTransform>();
                // Anchored to the bottom centre of the HUD canvas, raised 145 units, in a 520 by
                // 40 box.
                rootRect.anchorMin = new Vector2(0.5f, 0f);
                rootRect.anchorMax = new Vector2(0.5f, 0f);
                rootRect.pivot = new Vector2(0.5f, 0.5f);
                rootRect.anchoredPosition = new Vector2(0f, 145f);
                rootRect.sizeDelta = new Vector2(520f, 40f);

                _text = _root.AddComponent<Text>();
                _text.alignment = TextAnchor.MiddleCenter;
                _text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                _text.fontSize = 22;
                _text.fontStyle = FontStyle.Bold;
                _text.color = Gold;

                Outline outline = _root.AddComponent<Outline>();
                outline.effectColor = Color.black;
                outline.effectDistance = new Vector2(1.8f, -1.8f);

                SetProgress(0f, CastDuration);
            }

            /// <summary>
            /// Writes only the remaining time, with one decimal; for example 7.34 becomes 7.3s.
            /// </summary>
            public static void SetProgress(float progress, float remaining)
            {
                if (_root == null || _text == null)
                    return;

                _text.text =
                    $"Canalisation de la Pierre de Foyer... {remaining:0.0}s";
            }

            public static void Hide()
            {
                if (_root != null)
                    _root.SetActive(false);
            }
        }


        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
        private static class Humanoid_UseItem_PdfPatch
        {
            /// <summary>
            /// Returning false skips the game's own UseItem for stones, so a stone is handled only
            /// through TryUse. Non-stone items and non-player humanoids return true and take the
            /// normal path.
            /// </summary>
            private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
            {
                if (__instance == null || item == null)
                    return true;

                if (!ZaltevoPdf.IsPdf(item))
                    return true;

                if (!(__instance is Player player))
                    return true;

                ZaltevoPdf.TryUse(player, inventory, item);
                return false; // EMPÊCHE le double Use()
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        private static class Player_OnSpawned_PdfCooldownPatch
        {
            /// <summary>
            /// Only the local player's spawn matters here: the cooldown lives in that player's
            /// custom data, and the casting flag is shared by the whole process.
            /// </summary>
            private static void Postfix(Player __instance)
            {
                if (__instance == null || __instance != Player.m_localPlayer)
                    return;

                // A cast whose player left stopped with it, so a new spawn frees the stone.
                _isCasting = false;
                __instance.StartCoroutine(ReapplyCooldownAfterSpawn(__instance));
            }
        }

        /// <summary>
        /// Returns an empty string when the item or its drop prefab is missing, which matches
        /// neither stone name.
        /// </summary>
        private static string GetPrefabName(ItemDrop.ItemData item)
        {
            return item?.m_dropPrefab != null ? item.m_dropPrefab.name : "";
        }

        public static bool IsPdf(ItemDrop.ItemData item)
{
    string prefab = GetPrefabName(item);
    return prefab == PdfSimplePrefab || prefab == PdfZaltevoPrefab;
}

        private static bool IsSimple(ItemDrop.ItemData item)
        {
            return GetPrefabName(item) == PdfSimplePrefab;
        }

        private static bool IsZaltevo(ItemDrop.ItemData item)
        {
            return GetPrefabName(item) == PdfZaltevoPrefab;
        }

        private static float GetCooldownSeconds(ItemDrop.ItemData item)
        {
            // Any stone that is not the Zaltevo variant gets the simple, one-hour cooldown.
            return IsZaltevo(item)
                ? PdfZaltevoCooldownSeconds
                : PdfSimpleCooldownSeconds;
        }

        /// <summary>
        /// Only the simple stone is used up. The Zaltevo stone is reusable.
        /// </summary>
        private static bool ShouldConsume(ItemDrop.ItemData item)
        {
            return IsSimple(item);
        }

    

        

    



        private static Sprite _pdfSimpleIcon;
        private static Sprite _pdfZaltevoIcon;

        private static StatusEffect _pdfSimpleCooldownSe;
        private static StatusEffect _pdfZaltevoCooldownSe;

        private const string PdfSimpleCooldownSeName = "SE_ZaltevoPdfSimpleCooldown";
        private const string PdfZaltevoCooldownSeName = "SE_ZaltevoPdfZaltevoCooldown";

        private static AudioClip _castAudioClip;

        public class SE_ZaltevoPdfCooldown : StatusEffect
        {
        }

        /// <summary>
        /// Returns false only for a null player, a null item or a non-stone item. Every refusal
        /// below still returns true, and the reason is shown to the player as a message.
        /// </summary>
        public static bool TryUse(Player player, Inventory sourceInventory, ItemDrop.ItemData item)
        {
            if (player == null || item == null || !IsPdf(item))
                return false;

            // A null inventory falls back to the player's own inventory, which CastAndTeleport
            // later uses to consume the simple stone.
            if (sourceInventory == null)
                sourceInventory = player.GetInventory();

            if (_isCasting)
            {
                player.Message(MessageHud.MessageType.Center, "La Pierre de Foyer est déjà en cours d'utilisation.");
                return true;
            }

            double remaining = GetCooldownRemainingSeconds(player);

            if (remaining > 0)
            {
                player.Message(MessageHud.MessageType.Center, "Pierre de Foyer en rechargement : " + FormatTime(remaining));
                return true;
            }

            // Checked before the cast as well as after it, so a player who is already blocked is
            // refused without channelling for ten seconds.
            if (!CanTeleport(player, true))
                return true;

            // The coroutine runs on the player component, so it stops if that player object is
            // destroyed.
            player.StartCoroutine(CastAndTeleport(player, sourceInventory, item));
            return true;
        }

        private static IEnumerator CastAndTeleport(Player player, Inventory sourceInventory, ItemDrop.ItemData item)
        {
            // Set first so that a second use during the channel is refused by TryUse. Each early
            // exit below repeats the same cleanup of flag, bar, sound and VFX.
            _isCasting = true;

            AudioSource castAudio = StartCastSound(player);
            GameObject castVfx = StartCastVfx(player);
            player.StartEmote("sit");

            // Position at the start of the cast. Drifting more than 0.75 units from it counts as
            // movement even without key presses, for example when the player is pushed.
            Vector3 startPosition = player.transform.position;

            player.Message(MessageHud.MessageType.Center, "Canalisation de la Pierre de Foyer...");

            float timer = 0f;
            PdfCastBar.Show();

            while (timer < CastDuration)
            {
                // Death or a destroyed player cancels the cast without the interruption message.
                if (player == null || player.IsDead())
                {
                    _isCasting = false;
                    PdfCastBar.Hide();
                    StopCastSound(castAudio);
                    StopCastVfx(castVfx);
                    yield break;
                }

                // Movement cancels the channel: IsTryingToMove reads raw keys, and the distance
                // check catches any displacement the keys miss.
                if (IsTryingToMove() || Vector3.Distance(startPosition, player.transform.position) > 0.75f)
                {
                    player.Message(MessageHud.MessageType.Center, "Canalisation interrompue.");
                    _isCasting = false;
                    PdfCastBar.Hide();
                    StopCastSound(castAudio);
                    StopCastVfx(castVfx);
                    yield break;
                }

                // Values are read before the timer advances, so the first frame shows 10.0s. The
                // loop ends on the first frame where the summed deltas reach 10.
                float remaining = CastDuration - timer;
                float progress = timer / CastDuration;

                PdfCastBar.SetProgress(progress, remaining);

                timer += Time.deltaTime;
                yield return null;
            }
            PdfCastBar.Hide();

            // Checked again after the channel, because combat or a no-teleport effect may have
            // started during the ten seconds.
            if (!CanTeleport(player, true))
            {
                _isCasting = false;
                PdfCastBar.Hide();
                StopCastSound(castAudio);
                StopCastVfx(castVfx);
                yield break;
            }

            if (!TryGetBedSpawnPoint(player, out Vector3 spawnPoint))
            {
                player.Message(MessageHud.MessageType.Center, "Aucun point de retour trouvé.");
                _isCasting = false;
                PdfCastBar.Hide();
                StopCastSound(castAudio);
                StopCastVfx(castVfx);
                yield break;
            }

            // The cooldown is set only after the teleport is issued. Every cancelled or failed
            // cast above returns before this point, so it leaves no cooldown.
            player.TeleportTo(spawnPoint, player.transform.rotation, true);

            // SetCooldown must run before ApplyCooldownStatusEffect, which reads back the stone
            // type that SetCooldown writes into the custom data.
            float cooldown = GetCooldownSeconds(item);
            SetCooldown(player, cooldown, item);
            ApplyCooldownStatusEffect(player, cooldown);

            if (ShouldConsume(item))
            {
                // Tries the inventory the item was used from first, then the player's own. If both
                // fail, only a warning is logged; the teleport and cooldown are not undone.
                bool removed = sourceInventory != null && sourceInventory.RemoveItem(item, 1);

                if (!removed)
                {
                    removed = player.GetInventory().RemoveItem(item, 1);
                }

                if (!removed)
                {
                    Jotunn.Logger.LogWarning(
                        "[ZaltevoPdf] Impossible de consommer " + GetPrefabName(item) +
                        ". Inventaire source invalide ou item introuvable.");
                }
            }

            player.Message(MessageHud.MessageType.Center, "La Pierre de Foyer vous ramène chez vous.");

            StopCastSound(castAudio);
            StopCastVfx(castVfx);
            _isCasting = false;
        }

        /// <summary>
        /// Checks fixed keyboard keys directly, so rebound movement controls or a gamepad are not
        /// seen here and rely on the distance check.
        /// </summary>
        private static bool IsTryingToMove()
        {
            return Input.GetKey(KeyCode.W) ||
                   Input.GetKey(KeyCode.A) ||
                   Input.GetKey(KeyCode.S) ||
                   Input.GetKey(KeyCode.D) ||
                   Input.GetKey(KeyCode.Space) ||
                   Input.GetKey(KeyCode.LeftControl);
        }




        /// <summary>
        /// Builds a new status effect instance on each call rather than reusing the registered
        /// templates. Its time to live is the given duration: for example 1800 right after a
        /// Zaltevo cast, or the leftover time after a respawn.
        /// </summary>
        private static void ApplyCooldownStatusEffect(Player player, double durationSeconds)
        {
            if (player == null)
                return;

            SEMan seMan = player.GetSEMan();
            if (seMan == null)
                return;

            // Both cooldown effects are removed first, so at most one stone cooldown is shown, for
            // whichever variant was used last.
            seMan.RemoveStatusEffect(PdfSimpleCooldownSeName.GetStableHashCode(), false);
            seMan.RemoveStatusEffect(PdfZaltevoCooldownSeName.GetStableHashCode(), false);

            // The variant comes from the type stored by SetCooldown; a missing or different value
            // shows the simple stone's name and icon.
            bool zaltevo = player.m_customData.TryGetValue("Zaltevo.Pdf.Type", out string type) && type == "Zaltevo";

            var se = ScriptableObject.CreateInstance<SE_ZaltevoPdfCooldown>();
            se.name = zaltevo ? PdfZaltevoCooldownSeName : PdfSimpleCooldownSeName;
            se.m_name = zaltevo ? "Pierre de Foyer Zaltevo" : "Pierre de Foyer";
            se.m_tooltip = "Recharge restante : " + FormatTime(durationSeconds);
            se.m_icon = zaltevo ? _pdfZaltevoIcon : _pdfSimpleIcon;
            se.m_ttl = (float)durationSeconds;

            Jotunn.Logger.LogInfo(
                $"[ZaltevoPdf] Adding SE {se.name}, icon={se.m_icon != null}, ttl={se.m_ttl}");

            seMan.AddStatusEffect(se, true);
        }
        /// <summary>
        /// Checks the game's own teleport permission first, then the named combat and no-teleport
        /// effects. showMessage only controls whether the reason is shown, and every caller here
        /// passes true.
        /// </summary>
        private static bool CanTeleport(Player player, bool showMessage)
        {
            if (!player.IsTeleportable())
            {
                if (showMessage)
                    player.Message(MessageHud.MessageType.Center, "Une force empêche la Pierre de Foyer de fonctionner.");

                return false;
            }

            if (HasBlockedStatusEffect(player))
            {
                if (showMessage)
                    player.Message(MessageHud.MessageType.Center, "Impossible d'utiliser la Pierre de Foyer en combat.");

                return false;
            }

            return true;
        }

        private static bool HasBlockedStatusEffect(Player player)
        {
            SEMan seMan = player.GetSEMan();
            if (seMan == null)
                return false;

            // Effects are looked up by the stable hash of their names, so any of these five
            // effects active on the player blocks the stone.
            return seMan.HaveStatusEffect("SE_PvpModes_Bounty".GetStableHashCode()) ||
                   seMan.HaveStatusEffect("SE_Combat".GetStableHashCode()) ||
                   seMan.HaveStatusEffect("SE_PvP".GetStableHashCode()) ||
                   seMan.HaveStatusEffect("PvpTweaks_SE_Combat".GetStableHashCode()) ||
                   seMan.HaveStatusEffect("PvpTweaks_SE_NoTeleport".GetStableHashCode());
        }

        /// <summary>
        /// Returns false when there is no profile, or when there is neither a custom spawn point
        /// nor a non-zero home point. A home point exactly at the world origin is treated as unset.
        /// </summary>
        private static bool TryGetBedSpawnPoint(Player player, out Vector3 point)
        {
            point = Vector3.zero;

            PlayerProfile profile = Game.instance?.GetPlayerProfile();
            if (profile == null)
                return false;

            // Si le joueur a un point de spawn personnalisé, il est prioritaire
            if (profile.HaveCustomSpawnPoint())
            {
                point = profile.GetCustomSpawnPoint();
                return true;
            }

            // Sinon, on utilise le lit
            point = profile.GetHomePoint();
            return point != Vector3.zero;
        }

        private static void SetCooldown(Player player, float seconds, ItemDrop.ItemData item)
        {
            // Stores an absolute UTC time rather than a countdown, so the remaining time is
            // measured against the wall clock, not against play time. For example, a simple-stone
            // use at Unix second 1000 stores 4600.
            long unlockTimeUtc = DateTimeOffset.UtcNow
                .AddSeconds(seconds)
                .ToUnixTimeSeconds();

            player.m_customData[CooldownKey] = unlockTimeUtc.ToString();
            // The variant is stored next to the time, so the status effect shown later, including
            // after a respawn, matches the stone that was used.
            player.m_customData["Zaltevo.Pdf.Type"] = IsZaltevo(item) ? "Zaltevo" : "Simple";
        }

        /// <summary>
        /// Returns 0 when the key is absent or cannot be parsed, and deletes an expired entry.
        /// Example: an unlock time of 4600 at now 4540 gives 60 seconds.
        /// </summary>
        private static double GetCooldownRemainingSeconds(Player player)
        {
            if (!player.m_customData.TryGetValue(CooldownKey, out string value))
                return 0;

            if (!long.TryParse(value, out long unlockTimeUtc))
                return 0;

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            double remaining = unlockTimeUtc - now;

            if (remaining <= 0)
            {
                player.m_customData.Remove(CooldownKey);
                return 0;
            }

            return remaining;
        }

        /// <summary>
        /// Shows whole minutes, then the leftover seconds, dropping fractions: 90 gives 1m 30s,
        /// 3600 gives 60m 0s, and 45.9 gives 45s.
        /// </summary>
        private static string FormatTime(double seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);

            if (span.TotalMinutes >= 1)
                return $"{(int)span.TotalMinutes}m {span.Seconds}s";

            return $"{span.Seconds}s";
        }
        /// <summary>
        /// Must run with the asset bundle before any cast, because the icons, cast VFX prefab and
        /// sound clip are read from these fields. Missing assets stay null; they only produce log
        /// lines, and effects then have no icon, sound or VFX.
        /// </summary>
        public static void InitStatusEffects(AssetBundle bundle)
{
    _pdfSimpleIcon =
    bundle.LoadAsset<Sprite>("assets/pdf/pdfsimpleicon.png");

_pdfZaltevoIcon =
    bundle.LoadAsset<Sprite>("assets/pdf/pdfzaltevoicon.png");
    _castVfxPrefab =
    bundle.LoadAsset<GameObject>("assets/pdf/vfx_pdf_cast.prefab");
    Jotunn.Logger.LogInfo(
    $"PDF VFX loaded = {_castVfxPrefab != null}");

    _pdfSimpleCooldownSe = CreateCooldownSe(
        PdfSimpleCooldownSeName,
        "Pierre de Foyer en recharge",
        "Votre Pierre de Foyer simple se recharge.",
        _pdfSimpleIcon,
        PdfSimpleCooldownSeconds);

    _pdfZaltevoCooldownSe = CreateCooldownSe(
        PdfZaltevoCooldownSeName,
        "Pierre de Foyer Zaltevo en recharge",
        "Votre Pierre de Foyer Zaltevo se recharge.",
        _pdfZaltevoIcon,
        PdfZaltevoCooldownSeconds);
        _castAudioClip = bundle.LoadAsset<AudioClip>("assets/pdf/pdf_cast_loop.mp3");

Jotunn.Logger.LogInfo(
    $"PDF SFX loaded = {_castAudioClip != null}");
    // Registers both templates with Jotunn's item manager under the same names whose hashes
    // ApplyCooldownStatusEffect removes.
    ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(_pdfSimpleCooldownSe, false));
    ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(_pdfZaltevoCooldownSe, false));
}
/// <summary>
/// Fills the fields shared by both cooldown templates; the name is the value that status-effect
/// hashes are computed from.
/// </summary>
private static StatusEffect CreateCooldownSe(
    string name,
    string displayName,
    string tooltip,
    Sprite icon,
    float duration)
{
    var se = ScriptableObject.CreateInstance<SE_ZaltevoPdfCooldown>();

    se.name = name;
    se.m_name = displayName;
    se.m_tooltip = tooltip;
    se.m_icon = icon;
    se.m_ttl = duration;

    return se;
}
/// <summary>
/// Waits one frame and then one second after spawn before re-adding the effect. The remaining time
/// is computed only then, so the shown time starts from the current moment.
/// </summary>
private static IEnumerator ReapplyCooldownAfterSpawn(Player player)
{
    yield return null;
    yield return new WaitForSeconds(1f);

    double remaining = GetCooldownRemainingSeconds(player);

    if (remaining <= 0)
        yield break;

    ApplyCooldownStatusEffect(player, remaining);
}



private static GameObject _castVfxPrefab;

/// <summary>
/// Returns null when no prefab was loaded, which StopCastVfx accepts. The instance is raised 0.05
/// units above the player's feet and parented with its world position kept, so it follows the
/// player.
/// </summary>
private static GameObject StartCastVfx(Player player)
{
    
    if (_castVfxPrefab == null)
    {
        Jotunn.Logger.LogWarning("[ZaltevoPdf] Cast VFX prefab is null");
        return null;
    }

    GameObject vfx = UnityEngine.Object.Instantiate(_castVfxPrefab);
    vfx.transform.position = player.transform.position + new Vector3(0f, 0.05f, 0f);
    vfx.transform.rotation = Quaternion.identity;
    vfx.transform.SetParent(player.transform, true);
    Jotunn.Logger.LogInfo(
        $"[ZaltevoPdf] Cast VFX spawned at {vfx.transform.position}");
    return vfx;
}

private static void StopCastVfx(GameObject vfx)
{
    if (vfx != null)
        UnityEngine.Object.Destroy(vfx);
}

/// <summary>
/// Adds a temporary looping AudioSource to the player object, with spatialBlend 0 so the volume
/// does not depend on distance; StopCastSound stops and removes that same component.
/// </summary>
private static AudioSource StartCastSound(Player player)
{
    if (_castAudioClip == null)
    {
        Jotunn.Logger.LogWarning("[ZaltevoPdf] Cast SFX clip is null");
        return null;
    }

    var source = player.gameObject.AddComponent<AudioSource>();

    source.clip = _castAudioClip;
    source.loop = true;
    source.playOnAwake = false;
    source.spatialBlend = 0f;
    source.volume = 1f;
    source.Play();

    Jotunn.Logger.LogInfo("[ZaltevoPdf] Cast SFX started");

    return source;
}

private static void StopCastSound(AudioSource source)
{
    if (source == null)
        return;

    source.Stop();
    UnityEngine.Object.Destroy(source);
}

    }
    }
