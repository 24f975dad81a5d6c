/*
 * Plain data classes that the YAML config is deserialized into. RaidConfigRoot maps altar keys to
 * RaidAltarConfig and trial keys to RaidTrialConfig, and each altar's allowedTrials refers to
 * trial keys. A trial holds its item cost, player limits, spawn placement, timing, cleanup and
 * failure flags, music, rewards and an ordered list of waves, each listing mob prefabs with counts
 * and star levels. Every property starts with a default, so a key missing from the YAML keeps that
 * value. Property names are lower camel case, matching the camel-case naming convention the
 * loader's deserializer uses.
 */
using System.Collections.Generic;

namespace QuanoDex.RaidSystem
{
    [System.Serializable]
    public class RaidConfigRoot
    {
        /// <summary>
        /// Keys are altar prefab names, the same names RaidAltar uses for its localization key,
        /// such as "zaltevo_raids_raven_altar".
        /// </summary>
        public Dictionary<string, RaidAltarConfig> altars { get; set; } = new Dictionary<string, RaidAltarConfig>();
        /// <summary>
        /// Keys are trial ids such as "test_trial", which allowedTrials entries point to.
        /// </summary>
        public Dictionary<string, RaidTrialConfig> trials { get; set; } = new Dictionary<string, RaidTrialConfig>();
    }

    [System.Serializable]
    public class RaidAltarConfig
    {
        public string displayName { get; set; } = "";
        /// <summary>
        /// Each entry should be a key of RaidConfigRoot.trials.
        /// </summary>
        public List<string> allowedTrials { get; set; } = new List<string>();
    }

    [System.Serializable]
    public class RaidTrialConfig
    {
        public string displayName { get; set; } = "";
        /// <summary>
        /// requiredAmount gives how many of the requiredItem prefab the trial asks for.
        /// </summary>
        public string requiredItem { get; set; } = "";
        public int requiredAmount { get; set; } = 1;

        public int maxPlayers { get; set; } = 5;
        public float playerRadius { get; set; } = 35f;

        /// <summary>
        /// Stored as free text; the default is "raycast_down".
        /// </summary>
        public string spawnMode { get; set; } = "raycast_down";
        public float spawnRadius { get; set; } = 18f;
        public float minSpawnDistance { get; set; } = 8f;
        public float yOffset { get; set; } = 0.2f;
        public float raycastHeight { get; set; } = 25f;

        public float nextWaveDelay { get; set; } = 8f;
        public float checkInterval { get; set; } = 2f;
        public float waveTimeout { get; set; } = 300f;

        public bool cleanupOnSuccess { get; set; } = true;
        public bool cleanupOnFail { get; set; } = true;
        public bool failIfTooManyPlayers { get; set; } = true;
        public bool failIfNoParticipantsNearby { get; set; } = true;

        public string description { get; set; } = "";
        public string music { get; set; } = "";
        public bool musicLoop { get; set; } = true;
        public float musicVolume { get; set; } = 1f;

        /// <summary>
        /// Both lists start empty, so a trial with no rewards or waves listed in the YAML has empty
        /// lists.
        /// </summary>
        public List<RaidRewardConfig> rewards { get; set; } = new List<RaidRewardConfig>();
        public List<RaidWaveConfig> waves { get; set; } = new List<RaidWaveConfig>();
    }

    [System.Serializable]
    public class RaidWaveConfig
    {
        public float delay { get; set; } = 0f;
        public float spawnInterval { get; set; } = 0.5f;
        /// <summary>
        /// Each mob entry gives a prefab name, how many to spawn and a star level, which defaults
        /// to 0.
        /// </summary>
        public List<RaidMobConfig> mobs { get; set; } = new List<RaidMobConfig>();
    }

    [System.Serializable]
    public class RaidMobConfig
    {
        public string prefab { get; set; } = "";
        public int amount { get; set; } = 1;
        public int stars { get; set; } = 0;
    }

    [System.Serializable]
    public class RaidRewardConfig
    {
        public string prefab { get; set; } = "";
        public int amount { get; set; } = 1;
    }
}
