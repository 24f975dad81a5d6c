/*
 * Runs one raid at an altar. Start validates the setup, broadcasts the start, starts music and
 * runs the wave coroutine through a wrapper that turns exceptions or an unexpected end into
 * failure. Each wave waits its delay and spawns mobs through RaidSpawnUtility. It then polls at
 * checkInterval, checking players near the altar and counting live mobs by ZDO, until none remain
 * or waveTimeout passes. NotifyMobDeath removes reported deaths from the tracked lists. Finish is
 * the single exit and acts once: it broadcasts, rewards on success, optionally removes mobs, stops
 * music, unregisters the session and raises OnFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuanoDex.RaidSystem
{
    /// <summary>
    /// Exécution d'une instance de raid en cours.
    /// </summary>
    public class RaidSession
    {
        /// <summary>
        /// Also provides SessionKey, the key under which RaidManager holds this session.
        /// </summary>
        private readonly ZDOID _altarId;
        private readonly Vector3 _altarPosition;
        private readonly string _trialId;
        private readonly RaidTrialConfig _trial;
        /// <summary>
        /// Player IDs, used only to choose who receives rewards.
        /// </summary>
        private readonly HashSet<long> _participantIds = new HashSet<long>();

        private readonly List<Character> _spawnedMobs = new List<Character>();
        /// <summary>
        /// Spawn time per mob, so CleanupDeadMobRefs can ignore mobs younger than 3 seconds.
        /// </summary>
        private readonly Dictionary<Character, float> _mobSpawnTimes = new Dictionary<Character, float>();
        /// <summary>
        /// ZDO IDs of spawned mobs; when ZDOMan exists, this list alone decides how many mobs are
        /// alive.
        /// </summary>
        private readonly List<ZDOID> _spawnedMobZdos = new List<ZDOID>();
        /// <summary>
        /// Network peer IDs, used for messages, music, proximity checks and accepting death
        /// reports.
        /// </summary>
        private readonly HashSet<long> _participantPeerIds = new HashSet<long>();

        /// <summary>
        /// String forms of deaths already accepted in the current wave; cleared at each wave start
        /// so duplicate reports are ignored.
        /// </summary>
        private readonly HashSet<string> _deadMobIds = new HashSet<string>();

        /// <summary>
        /// Set only by Finish; once true, every loop and public entry point stops.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// Peer that simulates the altar; it is passed to spawns and accepted as a sender of death
        /// reports.
        /// </summary>
        private readonly long _simulationPeerId;
        /// <summary>
        /// Stays -1 until the first wave, so death reports cannot match before then.
        /// </summary>
        private int _currentWaveIndex = -1;
        private int _aliveMobs;

        public event Action OnFinished;

        public bool IsFinished => _finished;

        public RaidSession(
            ZDOID altarId,
            Vector3 altarPosition,
            string trialId,
            RaidTrialConfig trial,
            HashSet<long> participantIds,
            HashSet<long> participantPeerIds,
            long simulationPeerId)
        {
            _altarId = altarId;
            _altarPosition = altarPosition;
            _trialId = trialId;
            _trial = trial;
            // Copies the caller's set so later changes to it do not affect the session; null
            // becomes empty.
            _participantIds = participantIds != null
                ? new HashSet<long>(participantIds)
                : new HashSet<long>();
            _participantPeerIds = participantPeerIds != null
                ? new HashSet<long>(participantPeerIds)
                : new HashSet<long>();
            _simulationPeerId = simulationPeerId;
        }

        /// <summary>
        /// Démarre l'exécution du raid.
        /// </summary>
        public void Start()
        {
            if (_finished)
                return;

            bool invalidSetup =
                _altarId == ZDOID.None ||
                _trial == null ||
                ZaltevoRaids.Instance == null;

            // A bad setup still goes through Finish, so OnFinished fires and the session is
            // released.
            if (invalidSetup || !IsAltarAvailable())
            {
                Finish(false, "Autel invalide.");
                return;
            }

            Broadcast("$zaltevo_raid_started");
            RaidMusic.PlayForParticipants(_participantPeerIds, _trial);
            ZaltevoRaids.Instance.StartCoroutine(RunRaidSafely());
        }

        /// <summary>
        /// Steps RunRaid by hand because C# forbids yield return inside a try block that has a
        /// catch clause; an exception in a step becomes a failure instead of silently ending the
        /// coroutine.
        /// </summary>
        private IEnumerator RunRaidSafely()
        {
            IEnumerator raid = RunRaid();
            // Also stops stepping when Finish was called from outside, for example by Abort.
            while (!_finished)
            {
                bool hasNext;
                try
                {
                    hasNext = raid.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogError("[ZaltevoRaids] Exception dans la session " + _trialId + ": " + ex);
                    Finish(false, "$zaltevo_raid_failed");
                    yield break;
                }

                if (!hasNext)
                {
                    if (!_finished)
                        Finish(false, "$zaltevo_raid_failed");
                    yield break;
                }

                yield return raid.Current;
            }
        }

        private static string GetWaveSummary(RaidWaveConfig wave)
        {
            // For mobs {3 of A, 1 of B} this gives "3x A, 1x B".
            return string.Join(", ", wave.mobs.Select(m => $"{m.amount}x {m.prefab}"));
        }

        private IEnumerator RunRaid()
        {
            yield return new WaitForSeconds(1f);

            if (_trial.waves == null || _trial.waves.Count == 0)
            {
                Finish(false, "Aucune vague configurée.");
                yield break;
            }

            for (int i = 0; i < _trial.waves.Count; i++)
            {
                // The altar is checked both before and after the wave delay, since it can
                // disappear during the wait.
                if (!IsAltarAvailable())
                {
                    Finish(false, "$zaltevo_raid_failed");
                    yield break;
                }

                _currentWaveIndex = i;

                RaidWaveConfig wave = _trial.waves[i];
                if (wave == null || wave.mobs == null)
                {
                    Finish(false, "$zaltevo_raid_failed");
                    yield break;
                }

                if (wave.delay > 0f)
                    yield return new WaitForSeconds(wave.delay);

                if (!IsAltarAvailable())
                {
                    Finish(false, "$zaltevo_raid_failed");
                    yield break;
                }

                Broadcast($"Vague {i + 1}/{_trial.waves.Count} : {GetWaveSummary(wave)}");

                _aliveMobs = 0;
                _deadMobIds.Clear();
                // Registration is repeated for each wave under the altar key.
                RaidManager.RegisterSession(SessionKey, this);

                // Unity runs the nested enumerator to completion before this coroutine continues.
                yield return SpawnWave(wave);

                if (_finished) yield break;

                Broadcast($"Vague {i + 1} lancée !");

                // Time is counted in check intervals, not measured. With checkInterval 2 and
                // waveTimeout 60, the pass where timer reaches 60 fails the raid if mobs are still
                // alive.
                float timer = 0f;
                float announceTimer = 0f;

                while (!_finished)
                {
                    if (!ValidateParticipants())
                    {
                        Finish(false, "$zaltevo_raid_failed");
                        yield break;
                    }

                    CleanupDeadMobRefs();

                    int alive = CountAliveTrackedMobs();
                    _aliveMobs = alive;
                    Debug.Log("[ZaltevoRaids] Wave " + (_currentWaveIndex + 1) + " alive = " + alive);

                    if (alive <= 0)
                        break;

                    timer += _trial.checkInterval;
                    announceTimer += _trial.checkInterval;

                    // Every 15 seconds of counted time a progress line is sent. With an interval
                    // of 5, it goes out every third pass, and remaining is 60 − 15 = 45 at the
                    // first one.
                    if (announceTimer >= 15f)
                    {
                        announceTimer = 0f;
                        float remaining = Mathf.Max(0f, _trial.waveTimeout - timer);

                        Broadcast(
                            $"Vague {i + 1}/{_trial.waves.Count} — " +
                            $"ennemis restants : {alive} — temps restant : {Mathf.CeilToInt(remaining)}s");
                    }

                    // A waveTimeout of 0 or less disables the time limit.
                    if (_trial.waveTimeout > 0f && timer >= _trial.waveTimeout)
                    {
                        Finish(false, "Temps écoulé.");
                        yield break;
                    }

                    yield return new WaitForSeconds(_trial.checkInterval);
                }

                Broadcast($"Vague {i + 1} terminée.");

                // No pause follows the last wave.
                if (i < _trial.waves.Count - 1)
                    yield return new WaitForSeconds(_trial.nextWaveDelay);
            }

            Finish(true, "$zaltevo_raid_success");
        }

        /// <summary>
        /// Without ZDOMan, it counts Character references with health above zero. Otherwise it
        /// counts ZDO IDs that still resolve to a valid ZDO, pruning IDs confirmed dead or no
        /// longer found. It iterates over a copy so removal is allowed.
        /// </summary>
        private int CountAliveTrackedMobs()
        {
            int alive = 0;

            if (ZDOMan.instance == null)
                return _spawnedMobs.Count(mob => mob != null && mob.GetHealth() > 0f);

            foreach (ZDOID id in _spawnedMobZdos.ToList())
            {
                if (_deadMobIds.Contains(id.ToString()))
                {
                    _spawnedMobZdos.Remove(id);
                    continue;
                }

                ZDO zdo = ZDOMan.instance.GetZDO(id);

                if (zdo != null && zdo.IsValid())
                    alive++;
                else
                    _spawnedMobZdos.Remove(id);
            }

            return alive;
        }

        private IEnumerator SpawnWave(RaidWaveConfig wave)
        {
            foreach (RaidMobConfig mob in wave.mobs)
            {
                // An amount of 0 or less spawns nothing for that entry.
                for (int i = 0; i < mob.amount; i++)
                {
                    Character spawned;
                    try
                    {
                        spawned = RaidSpawnUtility.SpawnMob(
                            _altarPosition,
                            _altarId,
                            _trial,
                            mob,
                            _trialId,
                            _currentWaveIndex,
                            _simulationPeerId);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("[ZaltevoRaids] Erreur spawn de " + mob.prefab + " : " + ex);
                        Finish(false, "$zaltevo_raid_failed");
                        yield break;
                    }

                    Debug.Log("[ZaltevoRaids] Mob spawned character = " + (spawned != null));

                    if (spawned == null)
                    {
                        Finish(false, "$zaltevo_raid_failed");
                        yield break;
                    }

                    // Tracked before the view check so CleanupMobs can still destroy this object
                    // if the check fails.
                    _spawnedMobs.Add(spawned);
                    _mobSpawnTimes[spawned] = Time.time;
                    _aliveMobs++;

                    ZNetView znv = spawned.GetComponent<ZNetView>();
                    if (znv == null || !znv.IsValid())
                    {
                        Finish(false, "$zaltevo_raid_failed");
                        yield break;
                    }

                    ZDOID mobId = znv.GetZDO().m_uid;
                    if (!_spawnedMobZdos.Contains(mobId))
                        _spawnedMobZdos.Add(mobId);

                    Debug.Log("[ZaltevoRaids] Mob tracked. Alive = " + _aliveMobs);

                    // With an interval of 0, all mobs of the wave spawn in the same frame.
                    if (wave.spawnInterval > 0f)
                        yield return new WaitForSeconds(wave.spawnInterval);
                }
            }
        }

        /// <summary>
        /// Fails when the altar is gone, when more than maxPlayers peers are in radius (if that
        /// rule is on), or when no participant peer is in radius (if that rule is on). For example,
        /// maxPlayers 4 with 5 peers nearby fails.
        /// </summary>
        private bool ValidateParticipants()
        {
            if (!IsAltarAvailable())
                return false;

            HashSet<long> playersInRadius =
                RaidManager.GetPeerIdsInRadius(_altarPosition, _trial.playerRadius);

            if (_trial.failIfTooManyPlayers && playersInRadius.Count > _trial.maxPlayers)
            {
                Broadcast("$zaltevo_raid_too_many_players");
                return false;
            }

            if (_trial.failIfNoParticipantsNearby &&
                !_participantPeerIds.Overlaps(playersInRadius))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops destroyed references, which Unity's == treats as null, and mobs older than 3
        /// seconds with no health left. Mobs with no recorded spawn time are kept.
        /// </summary>
        private void CleanupDeadMobRefs()
        {
            _spawnedMobs.RemoveAll(mob =>
            {
                if (mob == null)
                    return true;

                if (!_mobSpawnTimes.TryGetValue(mob, out float spawnTime))
                    return false;

                if (Time.time - spawnTime < 3f)
                    return false;

                return mob.GetHealth() <= 0f;
            });
        }

        private static ZNetView GetNView(Component component)
        {
            return component != null ? component.GetComponent<ZNetView>() : null;
        }

        public void Abort(string message, bool broadcast)
        {
            if (_finished)
                return;

            // Passing null suppresses the broadcast in Finish.
            Finish(false, broadcast ? message : null);
        }

        public void NotifyMobDeath(long sender, int waveIndex, string mobId)
        {
            // Reports for another wave are ignored, for example a late death from the previous
            // wave.
            if (_finished ||
                waveIndex != _currentWaveIndex ||
                string.IsNullOrWhiteSpace(mobId))
            {
                return;
            }

            // Une mort n'est acceptée que de la simulation de l'autel,
            // d'un participant ou de l'hôte local.
            if (sender != _simulationPeerId &&
                !_participantPeerIds.Contains(sender) &&
                sender != ZNet.GetUID())
            {
                return;
            }

            // The ID arrives as a string, so each ZDOID is matched through ToString.
            int removedIndex = _spawnedMobZdos.FindIndex(
                (ZDOID id) => id.ToString() == mobId);

            // Unknown IDs are rejected before being added, so only tracked mobs enter _deadMobIds,
            // and a second report for the same mob is dropped.
            if (removedIndex < 0 || !_deadMobIds.Add(mobId))
                return;

            _spawnedMobZdos.RemoveAt(removedIndex);
            // Also drops the matching Character so the fallback count agrees.
            _spawnedMobs.RemoveAll(mob =>
            {
                ZNetView mobView = GetNView(mob);
                return mobView != null && mobView.IsValid() &&
                       mobView.GetZDO().m_uid.ToString() == mobId;
            });

            _aliveMobs = CountAliveTrackedMobs();

            Debug.Log(
                "[ZaltevoRaids] Mort confirmée : session=" +
                SessionKey + ", vague=" + waveIndex + ", mob=" + mobId + ".");
        }

        private bool IsAltarAvailable()
        {
            if (_altarId == ZDOID.None || ZDOMan.instance == null)
                return false;

            ZDO zdo = ZDOMan.instance.GetZDO(_altarId);

            return zdo != null && zdo.IsValid();
        }

        private void Finish(bool success, string message)
        {
            if (_finished)
                return;

            // Set before anything else, so re-entrant calls from broadcasts or handlers return at
            // once.
            _finished = true;

            try
            {
                if (!string.IsNullOrWhiteSpace(message))
                    Broadcast(message);

                if (success && _trial != null)
                {
                    RaidRewards.SendRewardsToParticipants(_trial, _participantIds);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ZaltevoRaids] Erreur pendant la finalisation de " + _trialId + ": " + ex);
            }
            finally
            {
                // Each later step has its own try block, so one failing step does not skip the
                // next.
                try
                {
                    // The trial settings decide whether mobs are removed after success or after
                    // failure.
                    if (_trial != null && ((success && _trial.cleanupOnSuccess) || (!success && _trial.cleanupOnFail)))
                    {
                        CleanupMobs();
                    }
                }
                catch (Exception cleanupEx)
                {
                    Debug.LogError("[ZaltevoRaids] Erreur nettoyage des mobs de " + _trialId + ": " + cleanupEx);
                }

                try
                {
                    RaidMusic.StopForParticipants(_participantPeerIds);
                }
                catch (Exception musicEx)
                {
                    Debug.LogWarning("[ZaltevoRaids] Erreur arrêt musique : " + musicEx.Message);
                }

                RaidManager.UnregisterSession(SessionKey);

                try
                {
                    OnFinished?.Invoke();
                }
                catch (Exception eventEx)
                {
                    Debug.LogError("[ZaltevoRaids] Erreur libération de la session " + _trialId + ": " + eventEx);
                }
            }
        }

        /// <summary>
        /// Takes ownership of each remaining valid mob ZDO before destroying it. A ZDO is counted
        /// as removed only if the lookup no longer finds it. Any Character objects still held are
        /// destroyed, and all tracking lists are cleared.
        /// </summary>
        private void CleanupMobs()
        {
            int removedZdos = 0;
            long localUid = ZNet.GetUID();

            if (ZDOMan.instance != null)
            {
                foreach (ZDOID id in _spawnedMobZdos.ToList())
                {
                    ZDO zdo = ZDOMan.instance.GetZDO(id);
                    if (zdo == null || !zdo.IsValid())
                        continue;

                    try
                    {
                        zdo.SetOwner(localUid);
                        ZDOMan.instance.DestroyZDO(zdo);
                        if (ZDOMan.instance.GetZDO(id) == null)
                        {
                            removedZdos++;
                        }
                        else
                        {
                            Debug.LogWarning("[ZaltevoRaids] Le ZDO existe encore après DestroyZDO : " + id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("[ZaltevoRaids] Impossible de détruire le ZDO " + id + " : " + ex.Message);
                    }
                }
            }

            foreach (Character mob in _spawnedMobs)
            {
                if (mob == null)
                    continue;

                UnityEngine.Object.Destroy(mob.gameObject);
            }

            Debug.Log("[ZaltevoRaids] Nettoyage session " + _trialId + " : " + removedZdos + " ZDO détruit(s).");
            _spawnedMobs.Clear();
            _mobSpawnTimes.Clear();
            _spawnedMobZdos.Clear();
        }

        private void Broadcast(string message)
        {
            // Messages reach only participant peers, not every player nearby.
            RaidManager.SendRaidMessageToPeers(_participantPeerIds, message);
        }

        private string SessionKey => _altarId.ToString();
    }
}
