/*
 * Sets up the raid feature at plugin start. Init stores the asset bundle and the plugin
 * MonoBehaviour in static properties and loads the raid configuration. It then registers French
 * text, adds the three altar pieces and initialises RaidManager. Other raid code reads Bundle for
 * UI assets and Instance to run coroutines, so Init must run before any altar window is opened.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using QuanoDex.RaidSystem;

namespace QuanoDex.RaidSystem
{
    public static class ZaltevoRaids
    {
        public const string RavenAltarPrefabName = "zaltevo_raids_raven_altar";
        public const string DragonAltarPrefabName = "zaltevo_raids_dragon_altar";
        public const string VikingAltarPrefabName = "zaltevo_raids_viking_altar";

        const string RaidAssetFolder = "assets/raids/";

        public static AssetBundle Bundle { get; private set; }
        public static RaidConfigRoot Config { get; set; }
        public static MonoBehaviour Instance { get; private set; }

        public static void Init(AssetBundle bundle, MonoBehaviour pluginInstance)
        {
            // The instance and bundle are set first because AddRaidPieces loads its prefabs from
            // Bundle.
            Instance = pluginInstance;
            Bundle = bundle;
            Config = RaidConfigLoader.LoadOrCreateDefault();

            // The piece names registered below are "$piece_..." tokens, and those tokens resolve
            // to the keys added here.
            AddTranslations();
            AddRaidPieces();
            RaidManager.Init();
        }

        static void AddRaidPieces()
        {
            AddRaidPiece(RavenAltarPrefabName, "Corbeau des Épreuves");
            AddRaidPiece(DragonAltarPrefabName, "Autel du Dragon");
            AddRaidPiece(VikingAltarPrefabName, "Autel Viking");
        }

        /// <summary>
        /// Each altar is a bundle prefab given a RaidAltar component and then registered on the
        /// Hammer's Misc tab. A missing prefab is logged and skipped, so the other altars are still
        /// added.
        /// </summary>
        static void AddRaidPiece(string prefabName, string displayName)
        {
            // Example: "assets/raids/zaltevo_raids_raven_altar.prefab".
            string assetPath = RaidAssetFolder + prefabName + ".prefab";

            GameObject prefab = Bundle.LoadAsset<GameObject>(assetPath);

            if (prefab == null)
            {
                Debug.LogError($"[ZaltevoRaids] Prefab introuvable : {assetPath}");
                return;
            }

            // The component is added only if the prefab lacks one, so a prefab that already
            // carries it is left unchanged.
            if (prefab.GetComponent<RaidAltar>() == null)
                prefab.AddComponent<RaidAltar>();

            PieceConfig pieceConfig = new PieceConfig
            {
                Name = "$piece_" + prefabName,
                Description = "$piece_" + prefabName + "_desc",
                PieceTable = "Hammer",
                Category = "Misc",
                Requirements = new[]
                {
                    new RequirementConfig("SwordCheat", 1, 0, true)
                }
            };

            CustomPiece piece = new CustomPiece(
                prefab,
                true,
                pieceConfig
            );

            PieceManager.Instance.AddPiece(piece);

            // The display name is used only in this log line; the in-game name comes from the
            // translation token.
            Debug.Log($"[ZaltevoRaids] Pièce {displayName} ajoutée.");
        }

        static void AddTranslations()
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();

            // Only French text is registered, so other languages get no entries from here.
            string lang = "French";

            localization.AddTranslation(ref lang, new System.Collections.Generic.Dictionary<string, string>
            {
                ["piece_zaltevo_raids_raven_altar"] = "Corbeau des Épreuves",
                ["piece_zaltevo_raids_raven_altar_desc"] = "Permet de lancer une épreuve contre des vagues de monstres.",

                ["piece_zaltevo_raids_dragon_altar"] = "Autel du Dragon",
                ["piece_zaltevo_raids_dragon_altar_desc"] = "Permet de lancer une épreuve contre des vagues de monstres.",

                ["piece_zaltevo_raids_viking_altar"] = "Autel Viking",
                ["piece_zaltevo_raids_viking_altar_desc"] = "Permet de lancer une épreuve contre des vagues de monstres.",

                ["zaltevo_raid_hover"] = "Lancer une épreuve",
                ["zaltevo_raid_busy"] = "Une épreuve est déjà en cours.",
                ["zaltevo_raid_no_trial"] = "Aucune offrande valide trouvée.",
                ["zaltevo_raid_too_many_players"] = "Trop de joueurs autour de l'autel.",
                ["zaltevo_raid_started"] = "L'épreuve commence.",
                ["zaltevo_raid_success"] = "Épreuve réussie.",
                ["zaltevo_raid_failed"] = "Épreuve échouée."
            });
        }
    }
}
