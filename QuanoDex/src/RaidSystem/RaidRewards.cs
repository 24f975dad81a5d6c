using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace QuanoDex.RaidSystem
{
    /// <summary>
    /// Distribution des récompenses de raid aux participants en ligne,
    /// via le RoutedRPC "ZaltevoRaids_GiveRewards".
    ///
    /// Le payload contient :
    ///  - la liste des PlayerID des participants (seul celui-ci ajoute les loots),
    ///  - la liste des loots (prefab + quantité).
    /// </summary>
    public static class RaidRewards
    {
        /// <summary>
        /// Envoie les loots de la configuration du raid uniquement aux participants
        /// actuellement en ligne ayant participé au raid.
        /// </summary>
        public static void SendRewardsToParticipants(RaidTrialConfig trial, HashSet<long> participantIds)
        {
            // Nothing is sent when the trial has no rewards or there are no participants.
            if (trial?.rewards == null || trial.rewards.Count == 0 || participantIds == null || participantIds.Count == 0 || ZRoutedRpc.instance == null)
                return;

            ZPackage pkg = new ZPackage();

            // 1) Liste des participants.
            pkg.Write(participantIds.Count);
            foreach (long id in participantIds)
                pkg.Write(id);

            // 2) Liste des loots.
            pkg.Write(trial.rewards.Count);
            foreach (RaidRewardConfig reward in trial.rewards)
            {
                pkg.Write(reward.prefab); // string
                pkg.Write(reward.amount); // int
            }

            // Sent to every peer. Each client keeps the rewards only if its own PlayerID is
            // listed, so a participant who is offline receives nothing.
            ZRoutedRpc.instance?.InvokeRoutedRPC(
                ZRoutedRpc.Everybody,
                "ZaltevoRaids_GiveRewards",
                pkg
            );
        }

        /// <summary>
        /// Reçoit le RoutedRPC des récompenses et, s'il est concerné, ajoute
        /// les items à son inventaire (déposés au sol si l'inventaire est plein).
        /// </summary>
        public static void RPC_GiveRewards(long sender, ZPackage pkg)
        {
            // Rewards are accepted only from the server and only when a local player exists.
            if (!RaidManager.IsServerSender(sender) || Player.m_localPlayer == null) return;
            long localId = Player.m_localPlayer.GetPlayerID();

            // Lecture de la liste des participants.
            int participantCount = pkg.ReadInt();
            bool isParticipant = false;

            // The whole ID list must be read even after a match, because the reward entries follow
            // it in the package.
            for (int i = 0; i < participantCount; i++)
            {
                long participantId = pkg.ReadLong();
                if (participantId == localId)
                    isParticipant = true;
            }

            // Lecture du nombre de loots, qu'on soit participant ou pas.
            int rewardCount = pkg.ReadInt();

            if (!isParticipant) return;

            Inventory inv = Player.m_localPlayer.GetInventory();

            for (int i = 0; i < rewardCount; i++)
            {
                string prefab = pkg.ReadString();
                int amount = pkg.ReadInt();

                // An unknown prefab is skipped only after its name and amount have been read,
                // which keeps the reader aligned for the next entry.
                GameObject itemPrefab = ObjectDB.instance.GetItemPrefab(prefab);
                ItemDrop itemDrop = itemPrefab?.GetComponent<ItemDrop>();

                if (itemDrop == null)
                {
                    Debug.LogWarning("[ZaltevoRaids] Reward introuvable : " + prefab);
                    continue;
                }

                ItemDrop.ItemData addedItem =
                    inv.AddItem(prefab, amount, itemDrop.m_itemData.m_quality, itemDrop.m_itemData.m_variant, 0L, "");

                // The dropped item spawns one unit in front of and above the player as a single
                // stack, e.g. an amount of 20 gives one stack of 20.
                if (addedItem == null)
                {
                    // Inventaire plein, on dépose au sol.
                    Vector3 drop = Player.m_localPlayer.transform.position + Player.m_localPlayer.transform.forward + Vector3.up;
                    GameObject spawned = UnityEngine.Object.Instantiate(itemPrefab, drop, Quaternion.identity);
                    spawned.GetComponent<ItemDrop>().m_itemData.m_stack = amount;
                }
            }

            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Récompenses reçues.");
        }
    }
}
