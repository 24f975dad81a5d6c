/*
 * Coordinates altar raids over the game's routed RPC layer. A client asks the server for an
 * altar's trial list, the server replies with display data, the client removes the offering and
 * asks for a start, and the server checks everything again, locks the altar through a ZDO flag and
 * runs a RaidSession. Server state lives in two static dictionaries: one keyed by altar ZDOID and
 * one keyed by a string that mob-death RPCs use to find their session. Harmony patches register
 * the handlers when a Game starts, reset state on network shutdown and forward raid-tagged deaths.
 * The UI and start packages begin with ProtocolVersion, and their handlers drop any other version.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace QuanoDex.RaidSystem
{
    public static class RaidManager
    {
        /// <summary>
        /// Written first in each UI and start package built here. A receiver with a different value
        /// logs the packet and drops it, so raise this whenever the field layout changes.
        /// </summary>
        private const int ProtocolVersion = 1;
        /// <summary>
        /// Routed RPCs are matched by name, so these strings must be the same on every peer that
        /// runs this code.
        /// </summary>
        private const string StartRaidRpc = "ZaltevoRaids_StartRaid";
        private const string RequestUiRpc = "ZaltevoRaids_RequestUi";
        private const string ReceiveUiRpc = "ZaltevoRaids_ReceiveUi";
        private const string MessageRpc = "ZaltevoRaids_Message";
        private const string PlayMusicRpc = "ZaltevoRaids_PlayMusic";
        private const string StopMusicRpc = "ZaltevoRaids_StopMusic";
        private const string GiveRewardsRpc = "ZaltevoRaids_GiveRewards";
        private const string MobDeathRpc = "ZaltevoRaids_MobDeath";
        /// <summary>
        /// Server-side sessions per altar. An entry exists from a validated start until OnFinished,
        /// a failed Start or IsRaidActiveOnServer removes it; on clients it stays empty.
        /// </summary>
        private static readonly Dictionary<ZDOID, RaidSession> ActiveRaids =
            new Dictionary<ZDOID, RaidSession>();
        /// <summary>
        /// Same sessions keyed by the string given to RegisterSession; RPC_StartRaid passes the
        /// altar ZDOID's ToString. RPC_MobDeath looks sessions up here.
        /// </summary>
        private static readonly Dictionary<string, RaidSession> ActiveRaidsByKey =
            new Dictionary<string, RaidSession>();
        /// <summary>
        /// The instance the handlers were last registered on. It is compared by reference, so
        /// repeated registration calls for the same instance do nothing.
        /// </summary>
        private static ZRoutedRpc _registeredRoutedRpc;
        /// <summary>
        /// Counts registrations and appears only in the log line.
        /// </summary>
        private static int _networkSession;

        /// <summary>
        /// If ZRoutedRpc.instance is still null, registration is skipped here and is left to the
        /// Game.Start patch or WaitAndRegisterRoutedRpc.
        /// </summary>
        public static void Init()
        {
            Debug.Log("[ZaltevoRaids] RaidManager initialisé.");
            RegisterRoutedRpc();
        }

        [HarmonyPatch(typeof(Game), "Start")]
        private static class Game_Start_RaidPatch
        {
            /// <summary>
            /// A new Game gets a new ZRoutedRpc instance, so the reference check in
            /// RegisterRoutedRpc lets this registration through.
            /// </summary>
            private static void Postfix() => RegisterRoutedRpc(ZRoutedRpc.instance);
        }

        [HarmonyPatch(typeof(ZNet), "Shutdown")]
        private static class ZNet_Shutdown_RaidPatch
        {
            /// <summary>
            /// Runs as a prefix, before ZNet shuts down, so ZNet.instance can still report IsServer
            /// and live sessions can be aborted.
            /// </summary>
            private static void Prefix() => ResetNetworkState();
        }

        private static void RegisterRoutedRpc(ZRoutedRpc routedRpc = null)
        {
            var rpc = routedRpc ?? ZRoutedRpc.instance;
            // A null argument falls back to the current instance. Nothing happens when there is no
            // instance or it is already registered.
            if (rpc == null || ReferenceEquals(_registeredRoutedRpc, rpc)) return;

            rpc.Register<ZPackage>(StartRaidRpc, RPC_StartRaid);
            rpc.Register<ZPackage>(RequestUiRpc, RPC_RequestRaidUi);
            rpc.Register<ZPackage>(ReceiveUiRpc, RPC_ReceiveRaidUi);
            rpc.Register<string>(MessageRpc, RPC_Message);
            // The generic argument types must match what callers pass to InvokeRoutedRPC for this
            // name, or the arguments won't deserialize as expected.
            rpc.Register<string, bool, float>(PlayMusicRpc, RaidMusic.RPC_PlayMusic);
            rpc.Register(StopMusicRpc, RaidMusic.RPC_StopMusic);
            rpc.Register<ZPackage>(GiveRewardsRpc, RaidRewards.RPC_GiveRewards);
            rpc.Register<string, int, string>(MobDeathRpc, RPC_MobDeath);
            _registeredRoutedRpc = rpc;
            // Incremented only after a real registration, so the logged number counts distinct
            // instances.
            _networkSession++;
            Debug.Log("[ZaltevoRaids] ZRoutedRpc enregistrés pour la session réseau " +
                _networkSession + ".");
        }

        // Protège contre les ZNetViews détruites ou déjà recréées sans Awake.
        [HarmonyPatch(typeof(Character), "OnDeath")]
        private static class Character_OnDeath_RaidPatch
        {
            private static void Postfix(Character __instance)
            {
                // Only creatures whose ZDO carries the ZaltevoRaid flag are reported; the session
                // key and wave come from that same ZDO.
                var nview = __instance.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;
                var zdo = nview.GetZDO();
                if (!zdo.GetBool("ZaltevoRaid", false)) return;

                var sessionKey = zdo.GetString("ZaltevoRaidSession", "");
                // Defaults to -1 when no wave was stored; the value is passed to NotifyMobDeath
                // unchanged.
                var waveIndex = zdo.GetInt("ZaltevoRaidWave", -1);
                var mobId = zdo.m_uid.ToString();
                if (string.IsNullOrWhiteSpace(sessionKey)) return;

                // Every receiving handler other than the server drops this call, because
                // RPC_MobDeath checks IsServer first.
                ZRoutedRpc.instance?.InvokeRoutedRPC(0L, MobDeathRpc,
                    sessionKey, waveIndex, mobId);
            }
        }

        // Le client peut quitter ou se reconnecter sans réinitialiser Unity.
        public static void ResetNetworkState()
        {
            // Only the server aborts sessions. ToList takes a snapshot, so the loop keeps going
            // even if Abort changes ActiveRaids.
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                foreach (var session in ActiveRaids.Values.Distinct().ToList())
                    session?.Abort(null, false);
            }

            ActiveRaids.Clear();
            ActiveRaidsByKey.Clear();
            // Clearing the remembered instance makes the next RegisterRoutedRpc call register
            // again, even if the new instance is the same object.
            _registeredRoutedRpc = null;
            RaidUI.ResetSession();
            RaidMusic.ResetSession();
            Debug.Log("[ZaltevoRaids] État de session réseau réinitialisé.");
        }

        /// <summary>
        /// Broadcast to everybody, but RPC_Message drops it unless the sender is the server, so a
        /// call made on a client displays nothing anywhere.
        /// </summary>
        public static void SendRaidMessage(string message)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(
                ZRoutedRpc.Everybody,
                MessageRpc,
                message
            );
        }

        private static void RPC_Message(long sender, string message)
        {
            // Text may carry localization tokens; without Localization the raw string is shown.
            // MessageHud is used first, and the local player is the fallback.
            if (!IsServerSender(sender) || string.IsNullOrWhiteSpace(message)) return;
            var localized = Localization.instance != null
                ? Localization.instance.Localize(message)
                : message;

            if (MessageHud.instance != null)
            {
                MessageHud.instance.ShowMessage(
                    MessageHud.MessageType.Center,
                    localized
                );
                Debug.Log("[ZaltevoRaids] Broadcast reçu : " + localized);
            }
            else
            {
                Player.m_localPlayer?.Message(
                    MessageHud.MessageType.Center,
                    localized
                );
            }
        }
        
        /// <summary>
        /// Reads the server-only dictionary, so on a client this returns false even while a raid
        /// runs.
        /// </summary>
        public static bool HasActiveRaid(ZNetView altar)
        {
            if (altar == null || !altar.IsValid()) return false;
            var zdo = altar.GetZDO();
            return zdo != null && ActiveRaids.ContainsKey(zdo.m_uid);
        }

        // Le dictionnaire reflète la session locale. Le ZDO reflète l'état serveur.
        public static bool IsRaidActiveOnAltar(ZNetView altar)
        {
            // Reads the replicated ZDO flag, which clients can see.
            if (altar == null || !altar.IsValid()) return false;
            var zdo = altar.GetZDO();
            return zdo != null && zdo.GetBool("ZaltevoRaidActive", false);
        }

        /// <summary>
        /// requestId is echoed back so RaidUI can match the reply to its request; attempt is only
        /// logged. Returns true once the packet is sent, with no confirmation that it was received.
        /// </summary>
        public static bool RequestRaidUi(RaidAltar altar, int requestId, int attempt)
        {
            if (altar == null || ZRoutedRpc.instance == null) return false;
            var nview = altar.GetZNetView();
            if (nview == null || !nview.IsValid()) return false;

            var pkg = new ZPackage();
            pkg.Write(ProtocolVersion);
            pkg.Write(requestId);
            // Identifiant stable et compact, copié côté serveur dans l'instance.
            pkg.Write(altar.GetAltarId());
            Debug.Log("[ZaltevoRaids] Demande de configuration UI au serveur : requête=" +
                requestId + ", tentative=" + attempt + ".");
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RequestUiRpc, pkg);
            return true;
        }

        private static void RPC_RequestRaidUi(long sender, ZPackage pkg)
        {
            // Runs on the server only. Fields are read in the order RequestRaidUi writes them:
            // int, int, ZDOID.
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

            int protocol;
            int requestId;
            ZDOID altarId;
            try
            {
                protocol = pkg.ReadInt();
                requestId = pkg.ReadInt();
                altarId = pkg.ReadZDOID();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[ZaltevoRaids] Requête UI invalide : " + e.Message);
                return;
            }
            if (protocol != ProtocolVersion)
            {
                Debug.LogWarning("[ZaltevoRaids] Requête UI refusée : protocole " + protocol +
                    ", attendu " + ProtocolVersion + ".");
                return;
            }

            var altarZdo = ZDOMan.instance?.GetZDO(altarId);
            RaidAltarConfig altarConfig = null;
            bool raidActive = false;
            List<KeyValuePair<string, RaidTrialConfig>> allowed;
            // An unknown altar still gets a reply, with no trials and raidActive false.
            if (altarZdo == null)
            {
                Debug.LogWarning("[ZaltevoRaids] Requête UI : ZDO de l'autel introuvable.");
                allowed = new List<KeyValuePair<string, RaidTrialConfig>>();
            }
            else
            {
                raidActive = IsRaidActiveOnServer(altarId, altarZdo);
                // While a raid runs, the trial list is sent empty, so the UI gets nothing to
                // launch.
                allowed = raidActive
                    ? new List<KeyValuePair<string, RaidTrialConfig>>()
                    : GetAllowedTrialsFromServer(altarZdo, out altarConfig);
            }

            // Les données lues servent uniquement à l'affichage. Le lancement
            // resérialise et revalide l'épreuve choisie côté serveur.
            var response = new ZPackage();
            // Layout: version, requestId, altarId, active flag, altar name, trial count, then per
            // trial key, name, description, item, amount, max players, reward count and reward
            // pairs. RPC_ReceiveRaidUi reads the fields in this exact order, and null strings go
            // out as "".
            response.Write(ProtocolVersion);
            response.Write(requestId);
            response.Write(altarId);
            response.Write(raidActive);
            response.Write(altarConfig?.displayName ?? "");
            response.Write(allowed.Count);
            foreach (var entry in allowed)
            {
                var trial = entry.Value;
                response.Write(entry.Key);
                response.Write(trial.displayName ?? "");
                response.Write(trial.description ?? "");
                response.Write(trial.requiredItem ?? "");
                response.Write(trial.requiredAmount);
                response.Write(trial.maxPlayers);

                // A null reward list writes a count of 0 and skips the pairs, so the reader stays
                // aligned. For example, two rewards write 2 followed by two prefab/amount pairs.
                var rewardCount = trial.rewards?.Count ?? 0;
                response.Write(rewardCount);
                if (trial.rewards == null) continue;
                foreach (var reward in trial.rewards)
                {
                    response.Write(reward.prefab ?? "");
                    response.Write(reward.amount);
                }
            }
            // The reply goes only to the requester.
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ReceiveUiRpc, response);
            Debug.Log("[ZaltevoRaids] Configuration UI serveur envoyée : requête=" +
                requestId + ", destinataire=" + sender + ", active=" + raidActive +
                ", épreuves=" + allowed.Count + ".");
        }

        private static void RPC_ReceiveRaidUi(long sender, ZPackage pkg)
        {
            // On a client, the reply is accepted only from the server peer's uid. On the host,
            // IsServer is true and the check is skipped.
            if (Player.m_localPlayer == null) return;
            if (ZNet.instance != null && !ZNet.instance.IsServer())
            {
                var serverPeer = ZNet.instance.GetServerPeer();
                if (serverPeer == null || sender != serverPeer.m_uid)
                {
                    Debug.LogWarning(
                        "[ZaltevoRaids] Réponse UI ignorée : elle ne provient pas du serveur.");
                    return;
                }
            }
            try
            {
                var protocol = pkg.ReadInt();
                var requestId = pkg.ReadInt();
                // The version is checked after the first two ints are read, so an old-format reply
                // is rejected before the rest is parsed.
                if (protocol != ProtocolVersion)
                {
                    Debug.LogWarning("[ZaltevoRaids] Réponse UI ignorée : protocole " + protocol +
                        ", attendu " + ProtocolVersion + ".");
                    return;
                }
                var altarId = pkg.ReadZDOID();
                var raidActive = pkg.ReadBool();
                var altarDisplayName = pkg.ReadString();
                var count = pkg.ReadInt();
                var trials = new List<KeyValuePair<string, RaidTrialConfig>>();
                for (var i = 0; i < count; i++)
                {
                    var key = pkg.ReadString();
                    // Only the fields the server sends are filled; the other RaidTrialConfig
                    // fields keep their default values.
                    var trial = new RaidTrialConfig
                    {
                        displayName = pkg.ReadString(),
                        description = pkg.ReadString(),
                        requiredItem = pkg.ReadString(),
                        requiredAmount = pkg.ReadInt(),
                        maxPlayers = pkg.ReadInt(),
                        rewards = new List<RaidRewardConfig>()
                    };
                    var rewardCount = pkg.ReadInt();
                    for (var j = 0; j < rewardCount; j++)
                    {
                        trial.rewards.Add(new RaidRewardConfig
                        {
                            prefab = pkg.ReadString(),
                            amount = pkg.ReadInt()
                        });
                    }
                    trials.Add(new KeyValuePair<string, RaidTrialConfig>(key, trial));
                }
                // Reached only after the whole package parsed. Any read failure is caught below,
                // and no partial list reaches RaidUI.
                RaidUI.ApplyServerTrials(requestId, altarId, raidActive,
                    altarDisplayName, trials);
                Debug.Log("[ZaltevoRaids] Configuration UI reçue : requête=" + requestId +
                    ", active=" + raidActive + ", épreuves=" + trials.Count + ".");
            }
            catch (Exception e)
            {
                Debug.LogError("[ZaltevoRaids] Erreur lecture configuration UI serveur : " + e);
            }
        }

        /// <summary>
        /// Maps the altar ZDO's prefab to its configured altar entry, then to its allowed trials.
        /// The entry "all" returns every trial; otherwise trials are filtered by key. For example,
        /// allowed ["a","c"] against trials a, b, c yields a and c. Any missing piece gives an
        /// empty list.
        /// </summary>
        private static List<KeyValuePair<string, RaidTrialConfig>> GetAllowedTrialsFromServer(
            ZDO altarZdo,
            out RaidAltarConfig altarConfig)
        {
            // The out value must be set before any return; it is non-null only when the altar
            // entry was found.
            altarConfig = null;
            if (altarZdo == null ||
                ZaltevoRaids.Config?.altars == null ||
                ZaltevoRaids.Config.trials == null)
            {
                return new List<KeyValuePair<string, RaidTrialConfig>>();
            }

            var altarPrefab = ZNetScene.instance?.GetPrefab(altarZdo.GetPrefab());
            var prefabName = altarPrefab != null ? Utils.GetPrefabName(altarPrefab) : "";
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                Debug.LogWarning("[ZaltevoRaids] Impossible d'identifier le prefab de l'autel.");
                return new List<KeyValuePair<string, RaidTrialConfig>>();
            }

            if (!ZaltevoRaids.Config.altars.TryGetValue(prefabName, out altarConfig))
            {
                Debug.LogWarning("[ZaltevoRaids] Autel absent du YAML serveur : " + prefabName);
                return new List<KeyValuePair<string, RaidTrialConfig>>();
            }

            var allowedTrialIds = altarConfig.allowedTrials;
            if (allowedTrialIds == null)
            {
                return new List<KeyValuePair<string, RaidTrialConfig>>();
            }

            if (allowedTrialIds.Contains("all"))
            {
                return ZaltevoRaids.Config.trials.ToList();
            }

            // Trial keys that are listed but not present in the config are silently ignored.
            return ZaltevoRaids.Config.trials
                .Where(entry => allowedTrialIds.Contains(entry.Key))
                .ToList();
        }

        /// <summary>
        /// Client side. Player count and offering are checked locally, and the offering is removed
        /// before the server validates anything; the server refunds it if it refuses the start.
        /// </summary>
        public static void TryStartRaid(
            RaidAltar altar,
            string trialId,
            RaidTrialConfig serverTrial)
        {
            if (altar == null || Player.m_localPlayer == null || ZRoutedRpc.instance == null ||
                serverTrial == null)
            {
                return;
            }
            var nview = altar.GetZNetView();
            if (nview == null || !nview.IsValid()) return;

            // Counts live loaded players within the trial's radius, inclusive.
            var players = GetPlayersInRadius(
                altar.transform.position,
                serverTrial.playerRadius
            );
            if (serverTrial.failIfTooManyPlayers && players.Count > serverTrial.maxPlayers)
            {
                Player.m_localPlayer.Message(
                    MessageHud.MessageType.Center,
                    "Trop de joueurs autour de l'autel."
                );
                return;
            }

            // On failure nothing has been removed, because ConsumeOffering checks the total first.
            if (!ConsumeOffering(Player.m_localPlayer, serverTrial))
            {
                var itemName = GetItemDisplayName(serverTrial.requiredItem);
                Player.m_localPlayer.Message(
                    MessageHud.MessageType.Center,
                    $"Offrande manquante : {serverTrial.requiredAmount}x {itemName}"
                );
                return;
            }

            // Layout read by RPC_StartRaid: version, altar ZDOID, trial key, then the player ID,
            // which the server uses as the refund owner.
            var pkg = new ZPackage();
            pkg.Write(ProtocolVersion);
            // Identifiant compact spécifique à l'autel, jamais le nom affiché.
            pkg.Write(altar.GetAltarId());
            pkg.Write(trialId);
            pkg.Write(Player.m_localPlayer.GetPlayerID());

            Debug.Log("[ZaltevoRaids] Demande serveur de lancement : " + trialId);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, StartRaidRpc, pkg);
        }

        private static void RPC_StartRaid(long sender, ZPackage pkg)
        {
            int protocol;
            ZDOID altarId;
            string trialId;
            long ownerId;
            try
            {
                // Fields are read before the version and server-role checks, so every receiver
                // parses the package.
                protocol = pkg.ReadInt();
                altarId = pkg.ReadZDOID();
                trialId = pkg.ReadString();
                ownerId = pkg.ReadLong();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[ZaltevoRaids] Requête de lancement invalide : " + e.Message);
                return;
            }
            if (protocol != ProtocolVersion)
            {
                Debug.LogWarning("[ZaltevoRaids] Requête de lancement refusée : protocole " +
                    protocol + ", attendu " + ProtocolVersion + ".");
                return;
            }
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            
            Debug.Log("[ZaltevoRaids] RPC_StartRaid reçu côté serveur : " + trialId);

            var altarZdo = ZDOMan.instance?.GetZDO(altarId);
            if (altarZdo == null)
            {
                Debug.LogWarning("[ZaltevoRaids] Stop : ZDO autel introuvable.");
                // From here on, every refusal refunds the offering, since the client already
                // removed it.
                RefundOffering(ownerId, trialId);
                return;
            }

            var altarPos = altarZdo.GetPosition();
            // This may also clear a stale lock flag, letting the start go ahead.
            if (IsRaidActiveOnServer(altarId, altarZdo))
            {
                SendMessageToPeer(sender, "Une épreuve est déjà lancée.");
                RefundOffering(ownerId, trialId);
                return;
            }

            // The trial is resolved again from the server config and this altar's allow list; the
            // client sends only its key.
            var allowedTrials = GetAllowedTrialsFromServer(altarZdo, out var altarConfig);
            var serverTrial = allowedTrials.FirstOrDefault(entry => entry.Key == trialId).Value;

            if (serverTrial == null)
            {
                Debug.LogWarning("[ZaltevoRaids] Stop : épreuve absente ou interdite sur cet autel : " + trialId);
                SendMessageToPeer(sender, "Cette épreuve n'est pas disponible sur cet autel.");
                RefundOffering(ownerId, trialId);
                return;
            }

            // The sender is always counted. Because it is a set, it adds nothing if the sender is
            // already inside. For example, with maxPlayers 3, two nearby peers plus the sender
            // make 3 and pass, and a fourth peer fails.
            var peerIds = GetPeerIdsInRadius(altarPos, serverTrial.playerRadius);
            peerIds.Add(sender);
            Debug.Log("[ZaltevoRaids] Peers dans le rayon de l'autel : " + peerIds.Count + " / limite : " + serverTrial.maxPlayers);
            if (serverTrial.failIfTooManyPlayers && peerIds.Count > serverTrial.maxPlayers)
            {
                Debug.LogWarning("[ZaltevoRaids] Stop : trop de joueurs autour de l'autel.");
                SendRaidMessageToPeers(new HashSet<long> { sender }, "Trop de joueurs autour de l'autel.");
                RefundOffering(ownerId, trialId);
                return;
            }

            // Verrou serveur : un second sender ne peut plus passer.
            altarZdo.Set("ZaltevoRaidActive", true);
            // The owner set holds the player ID, while participants are peer IDs plus the sender.
            var session = new RaidSession(altarId, altarPos, trialId,
                serverTrial, new HashSet<long> { ownerId }, peerIds, sender);
            // Both dictionaries must hold the session so that mob deaths can find it by key.
            ActiveRaids[altarId] = session;
            RegisterSession(altarId.ToString(), session);
            // The lock and entry are cleared only if the dictionary still points to this session,
            // so a late callback from an older session can't unlock a newer raid on the same
            // altar.
            session.OnFinished += () =>
            {
                var currentZdo = ZDOMan.instance?.GetZDO(altarId);
                if (ActiveRaids.TryGetValue(altarId, out var activeSession) &&
                    ReferenceEquals(activeSession, session))
                {
                    currentZdo?.Set("ZaltevoRaidActive", false);
                    ActiveRaids.Remove(altarId);
                }
                Debug.Log("[ZaltevoRaids] Session terminée : " + trialId);
            };
            Debug.Log("[ZaltevoRaids] Session.Start()");
            try
            {
                // A throw from Start undoes the lock, both dictionary entries, and refunds the
                // offering.
                session.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("[ZaltevoRaids] Erreur au démarrage de la session " + trialId + ": " + e);
                altarZdo.Set("ZaltevoRaidActive", false);
                ActiveRaids.Remove(altarId);
                UnregisterSession(altarId.ToString());
                SendMessageToPeer(sender, "Impossible de lancer l'épreuve.");
                RefundOffering(ownerId, trialId);
            }
        }

        // Le client retire l'offrande avant la validation serveur : un refus la lui rend.
        private static void RefundOffering(long ownerId, string trialId)
        {
            if (ZaltevoRaids.Config?.trials == null || !ZaltevoRaids.Config.trials.TryGetValue(trialId, out var trial) ||
                string.IsNullOrWhiteSpace(trial.requiredItem) || trial.requiredAmount <= 0) return;
            var offering = new RaidTrialConfig
            {
                rewards = new List<RaidRewardConfig>
                {
                    new RaidRewardConfig { prefab = trial.requiredItem, amount = trial.requiredAmount }
                }
            };
            RaidRewards.SendRewardsToParticipants(offering, new HashSet<long> { ownerId });
        }

        public static void SendRaidMessageToPeers(HashSet<long> peerIds, string message)
        {
            // Does nothing for a null or empty set; otherwise sends one RPC per peer.
            if (ZRoutedRpc.instance == null || peerIds == null || peerIds.Count == 0) return;
            foreach (var peerId in peerIds)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(peerId, MessageRpc, message);
            }
        }

        private static void SendMessageToPeer(long peerId, string message)
        {
            // Addressed to one peer; it still passes through RPC_Message's server-sender check.
            ZRoutedRpc.instance?.InvokeRoutedRPC(peerId, MessageRpc, message);
        }

        public static HashSet<long> GetPeerIdsInRadius(Vector3 center, float radius)
        {
            // Without ZNet this returns an empty set.
            var result = new HashSet<long>();
            if (ZNet.instance == null) return result;

            foreach (var peer in ZNet.instance.GetConnectedPeers())
            {
                if (peer == null || !peer.IsReady()) continue;
                // Avant spawn, mesure via la position réseau. Ensuite, via le ZDO du personnage.
                if (IsPeerInRadius(peer, center, radius)) result.Add(peer.m_uid);
            }

            // Adds the host's own living player under ZNet.GetUID. This covers a host that isn't
            // in its own peer list; on a dedicated server there is no local player.
            var local = Player.m_localPlayer;
            if (local != null &&
                !local.IsDead() &&
                Vector3.Distance(local.transform.position, center) <= radius)
            {
                result.Add(ZNet.GetUID());
            }

            return result;
        }

        private static bool ConsumeOffering(
            Player player,
            RaidTrialConfig trial
        )
        {
            // A trial with no item or a non-positive amount costs nothing and always passes.
            if (
                string.IsNullOrWhiteSpace(trial.requiredItem) ||
                trial.requiredAmount <= 0
            )
            {
                return true;
            }

            var inv = player.GetInventory();
            if (inv == null) return false;

            var count = CountItemByPrefab(
                inv,
                trial.requiredItem
            );

            Debug.Log(
                $"[ZaltevoRaids] Inventaire : {count}x {trial.requiredItem}"
            );

            // Items are removed only when the stacks already hold enough, so a failure here leaves
            // the inventory untouched.
            if (count < trial.requiredAmount)
                return false;

            return RemoveItemByPrefab(
                inv,
                trial.requiredItem,
                trial.requiredAmount
            );
        }
        
        public static List<Player> GetPlayersInRadius(
            Vector3 center,
            float radius
        )
        {
            var result = new List<Player>();

            // Dead players are skipped, and the distance check is inclusive.
            foreach (var player in Player.GetAllPlayers())
            {
                if (player == null || player.IsDead())
                    continue;

                var dist = Vector3.Distance(
                    player.transform.position,
                    center
                );

                if (dist <= radius)
                    result.Add(player);
            }

            return result;
        }
        
        public static IEnumerator WaitAndRegisterRoutedRpc()
        {
            // Polls once per frame until an instance exists, then registers.
            while (ZRoutedRpc.instance == null)
                yield return null;

            RegisterRoutedRpc(ZRoutedRpc.instance);
        }
        
        public static string GetItemDisplayName(
            string prefabName
        )
        {
            // Falls back to the raw prefab name when it isn't an item. Localization.instance is
            // used here without a null check.
            var itemPrefab = ObjectDB.instance
                ?.GetItemPrefab(prefabName);

            var itemDrop =
                itemPrefab?.GetComponent<ItemDrop>();

            if (itemDrop == null)
                return prefabName;

            return Localization.instance.Localize(
                itemDrop.m_itemData.m_shared.m_name
            );
        }
        
        private static int CountItemByPrefab(
            Inventory inventory,
            string prefabName
        )
        {
            // Sums matching stacks by drop prefab name; for example, stacks of 30 and 20 give 50.
            return inventory.GetAllItems()
                .Where(i =>
                    i?.m_dropPrefab != null
                    && i.m_dropPrefab.name == prefabName
                )
                .Sum(i => i.m_stack);
        }
        
        private static bool RemoveItemByPrefab(
            Inventory inventory,
            string prefabName,
            int amount
        )
        {
            var remaining = amount;

            // A snapshot list is used, so RemoveItem doesn't disturb the loop. Stacks are drained
            // in inventory order: needing 40 from stacks of 30 and 20 removes the first stack and
            // leaves 10 in the second.
            foreach (
                var item in inventory
                    .GetAllItems()
                    .ToList()
            )
            {
                if (
                    item?.m_dropPrefab == null
                    || item.m_dropPrefab.name != prefabName
                )
                    continue;

                var take = Mathf.Min(
                    item.m_stack,
                    remaining
                );

                item.m_stack -= take;
                remaining -= take;

                if (item.m_stack <= 0)
                    inventory.RemoveItem(item);

                if (remaining <= 0)
                    return true;
            }

            // Reached when matching stacks run out first; anything already taken stays taken.
            return false;
        }

        public static void RegisterSession(string key, RaidSession session)
        {
            // A duplicate key replaces the earlier session.
            ActiveRaidsByKey[key] = session;
        }

        public static void UnregisterSession(string key)
        {
            // Removing a key that isn't present does nothing.
            ActiveRaidsByKey.Remove(key);
        }

        // Sur dédié, le serveur local n'est pas un peer : comparer à son hôte.
        internal static bool IsServerSender(long sender)
        {
            if (ZNet.instance == null) return false;
            // On the server, only its own UID counts as the server, so messages from clients are
            // rejected.
            if (ZNet.instance.IsServer()) return sender == ZNet.GetUID();
            var serverPeer = ZNet.instance.GetServerPeer();
            return serverPeer != null && sender == serverPeer.m_uid;
        }

        // Le ZDO est un état persistant, pas une mémoire volatile locale.
        private static bool IsRaidActiveOnServer(ZDOID altarId, ZDO altarZdo)
        {
            // The dictionary decides. A live session reasserts the flag and returns true. A
            // finished one is pruned from both dictionaries. A flag set with no session, such as
            // one persisted in the ZDO, is cleared and logged.
            if (ActiveRaids.TryGetValue(altarId, out var session))
            {
                if (session != null && !session.IsFinished)
                {
                    if (!altarZdo.GetBool("ZaltevoRaidActive", false))
                        altarZdo.Set("ZaltevoRaidActive", true);
                    return true;
                }
                ActiveRaids.Remove(altarId);
                UnregisterSession(altarId.ToString());
            }
            if (altarZdo.GetBool("ZaltevoRaidActive", false))
            {
                altarZdo.Set("ZaltevoRaidActive", false);
                Debug.LogWarning("[ZaltevoRaids] Verrou d'autel orphelin réinitialisé : " + altarId + ".");
            }
            return false;
        }

        private static bool IsPeerInRadius(ZNetPeer peer, Vector3 center, float radius)
        {
            // The reference position is tried first; otherwise the character ZDO's position, when
            // one exists, is checked.
            if (Vector3.Distance(peer.m_refPos, center) <= radius) return true;
            if (peer.m_characterID == ZDOID.None || ZDOMan.instance == null) return false;
            var characterZdo = ZDOMan.instance.GetZDO(peer.m_characterID);
            return characterZdo != null && characterZdo.IsValid() &&
                Vector3.Distance(characterZdo.GetPosition(), center) <= radius;
        }

        private static void RPC_MobDeath(long sender, string sessionKey, int waveIndex, string mobId)
        {
            // Runs on the server only. Unknown keys are ignored, and the sender and wave go to the
            // session as received.
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            if (string.IsNullOrWhiteSpace(sessionKey) || string.IsNullOrWhiteSpace(mobId)) return;
            if (ActiveRaidsByKey.TryGetValue(sessionKey, out var session))
                session.NotifyMobDeath(sender, waveIndex, mobId);
        }

    }
}
