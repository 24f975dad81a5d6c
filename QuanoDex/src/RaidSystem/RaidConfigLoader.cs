/*
 * Finds the raid YAML in a folder under BepInEx's config path, writing a built-in default file
 * there if none exists, then deserializes it into RaidConfigRoot. After a successful parse, it
 * gives the dragon and viking altars copies of the raven altar's trial list when the file has no
 * entries for them. A read or parse exception inside the try block is logged and produces an empty
 * root instead of propagating.
 */
using System.IO;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace QuanoDex.RaidSystem
{
    public static class RaidConfigLoader
    {
        private const string FolderName = "ZaltevoRaids";
        private const string FileName = "ZaltevoRaids.yaml";

        /// <summary>
        /// Written only when the file is missing, so an existing file is never overwritten. It
        /// defines three altars that all offer test_trial, and test_trial has three waves.
        /// </summary>
        const string DefaultYaml = @"altars:
  zaltevo_raids_raven_altar:
    displayName: ""Corbeau des Épreuves""
    allowedTrials:
      - test_trial
  zaltevo_raids_dragon_altar:
    displayName: ""Autel du Dragon""
    allowedTrials:
      - test_trial
  zaltevo_raids_viking_altar:
    displayName: ""Autel Viking""
    allowedTrials:
      - test_trial

trials:
  test_trial:
    displayName: ""Épreuve de test""
    requiredItem: ""TrophyBoar""
    requiredAmount: 1

    maxPlayers: 5
    playerRadius: 35

    spawnMode: ""raycast_down""
    spawnRadius: 18
    minSpawnDistance: 8
    yOffset: 0.2
    raycastHeight: 25

    nextWaveDelay: 8
    checkInterval: 2
    waveTimeout: 300

    cleanupOnSuccess: true
    cleanupOnFail: true
    failIfTooManyPlayers: true
    failIfNoParticipantsNearby: true

    description: ""Une première épreuve simple pour tester le système.""
    music: ""raid_test.ogg""
    musicLoop: true
    musicVolume: 0.8

    rewards:
      - prefab: ""Coins""
        amount: 50

    waves:
      - delay: 3
        spawnInterval: 0.5
        mobs:
          - prefab: ""Boar""
            amount: 5
            stars: 0

      - delay: 5
        spawnInterval: 0.5
        mobs:
          - prefab: ""Neck""
            amount: 5
            stars: 1

      - delay: 5
        spawnInterval: 0.5
        mobs:
          - prefab: ""Greydwarf""
            amount: 6
            stars: 1
";

        /// <summary>
        /// Reading this property also creates the folder if it is missing.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                var folder = Path.Combine(BepInEx.Paths.ConfigPath, FolderName);
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, FileName);
            }
        }

        public static RaidConfigRoot LoadOrCreateDefault()
        {
            var folder = Path.Combine(BepInEx.Paths.ConfigPath, FolderName);
            Directory.CreateDirectory(folder);

            var path = Path.Combine(
                folder,
                FileName
            );

            if (!File.Exists(path))
                File.WriteAllText(path, DefaultYaml);

            try
            {
                string yaml = File.ReadAllText(path);

                // The camel-case convention maps keys like "allowedTrials" to the property of the
                // same name, and IgnoreUnmatchedProperties skips unknown keys instead of throwing.
                var deserializer = new DeserializerBuilder()
                    .WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .IgnoreUnmatchedProperties()
                    .Build();

                // A null result is replaced with an empty root so EnsureBuiltInAltars always gets
                // an object.
                var cfg = deserializer.Deserialize<RaidConfigRoot>(yaml) ?? new RaidConfigRoot();
                EnsureBuiltInAltars(cfg);
                UnityEngine.Debug.Log("[ZaltevoRaids] YAML chargé : " + path);
                return cfg;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("[ZaltevoRaids] Erreur chargement YAML : " + e);
                // This empty root has no altars or trials, and the built-in altars are not added.
                return new RaidConfigRoot();
            }
        }

        /// <summary>
        /// Uses the raven altar entry as the template and does nothing if it is absent. For
        /// example, a file listing only the raven altar with allowedTrials [test_trial] gains
        /// "Autel du Dragon" and "Autel Viking" entries, each with its own [test_trial] list.
        /// </summary>
        private static void EnsureBuiltInAltars(RaidConfigRoot config)
        {
            // Replaces a null altars dictionary, which the YAML could set, before any lookup.
            if (config.altars == null)
                config.altars = new System.Collections.Generic.Dictionary<string, RaidAltarConfig>();

            if (!config.altars.TryGetValue(ZaltevoRaids.RavenAltarPrefabName, out RaidAltarConfig fallback))
                return;

            AddBuiltInAltarIfMissing(config, ZaltevoRaids.DragonAltarPrefabName, "Autel du Dragon", fallback);
            AddBuiltInAltarIfMissing(config, ZaltevoRaids.VikingAltarPrefabName, "Autel Viking", fallback);
        }

        private static void AddBuiltInAltarIfMissing(RaidConfigRoot config, string prefabName, string displayName, RaidAltarConfig fallback)
        {
            // An existing entry is kept as it is, even if its trial list differs from the raven's.
            if (config.altars.ContainsKey(prefabName))
                return;

            config.altars[prefabName] = new RaidAltarConfig
            {
                displayName = displayName,
                allowedTrials = fallback.allowedTrials != null
                    ? new System.Collections.Generic.List<string>(fallback.allowedTrials)
                    : new System.Collections.Generic.List<string>()
            };
        }
    }
}
