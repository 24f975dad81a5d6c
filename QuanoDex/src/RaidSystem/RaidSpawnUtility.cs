/*
 * Spawns one raid monster around an altar. SpawnMob looks up the prefab by name in ZNetScene and
 * asks GetSpawnPosition for a point in a ring around the altar. It then instantiates the prefab
 * with a random yaw, applies the star level and writes the trial, wave and altar onto the
 * monster's network object. GetSpawnPosition picks a random direction and distance, then sets the
 * height according to the trial's spawn mode.
 */
using System;
using UnityEngine;
using QuanoDex.RaidSystem;

namespace QuanoDex.RaidSystem;

public static class RaidSpawnUtility
{
    public static Character SpawnMob(Vector3 altarPosition, ZDOID altarId, RaidTrialConfig trial, RaidMobConfig mob,
        string trialId, int waveIndex, long simulationPeerId)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(mob.prefab);

        // An unknown prefab name is logged and yields null, so callers must handle a null
        // Character.
        if (prefab == null)
        {
            Debug.LogWarning($"[ZaltevoRaids] Mob prefab introuvable : {mob.prefab}");
            return null;
        }

        Vector3 spawnPosition = GetSpawnPosition(altarPosition, trial);
        Quaternion spawnRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);

        GameObject instance = UnityEngine.Object.Instantiate(prefab, spawnPosition, spawnRotation);
        Character character = instance.GetComponent<Character>();

        // A prefab that is not a creature is destroyed right away, so no stray object is left in
        // the world.
        if (character == null)
        {
            UnityEngine.Object.Destroy(instance);
            return null;
        }

        // Stars map to level stars + 1: stars 2 gives level 3. Zero or negative stars keep the
        // prefab's default level.
        if (mob.stars > 0)
        {
            character.SetLevel(mob.stars + 1);
        }

        ZNetView netView = instance.GetComponent<ZNetView>();

        // Tags are written only when the network view has a live ZDO. Without one the monster
        // still spawns, but it carries no raid markers.
        if (netView != null && netView.IsValid())
        {
            ZDO zdo = netView.GetZDO();

            zdo.Set("ZaltevoRaid", true);
            zdo.Set("ZaltevoRaidTrial", trialId);
            zdo.Set("ZaltevoRaidWave", waveIndex);
            zdo.Set("ZaltevoRaidAltar", altarId.ToString());
            // The session key stores the same altar id string as the altar key.
            zdo.Set("ZaltevoRaidSession", altarId.ToString());

            // A peer id of 0 means no peer was chosen, so ownership stays with whoever created the
            // object.
            if (simulationPeerId != 0)
            {
                zdo.SetOwner(simulationPeerId);
                Debug.Log($"[ZaltevoRaids] Propriétaire réseau du mob {zdo.m_uid} = {simulationPeerId}");
            }
        }

        return character;
    }

    private static Vector3 GetSpawnPosition(Vector3 center, RaidTrialConfig trial)
    {
        // Normalizing the inside-circle sample turns it into a unit direction, so the distance
        // alone sets how far out the monster lands.
        Vector2 randomOffset = UnityEngine.Random.insideUnitCircle.normalized;
        // Example: min 5, radius 15, drawn distance 10, direction (0.6, 0.8) and altar at (100,
        // 20, 50) give x 106 and z 58. The start height is the altar height plus raycastHeight.
        float distance = UnityEngine.Random.Range(trial.minSpawnDistance, trial.spawnRadius);

        Vector3 position = new Vector3(
            center.x + randomOffset.x * distance,
            center.y + trial.raycastHeight,
            center.z + randomOffset.y * distance
        );

        if (trial.spawnMode == "altar_y")
        {
            position.y = center.y + trial.yOffset;
            return position;
        }

        if (trial.spawnMode == "ground")
        {
            // The height is taken from the terrain at the chosen x/z, plus the offset.
            position.y = ZoneSystem.instance.GetGroundHeight(position) + trial.yOffset;
            return position;
        }

        if (trial.spawnMode == "raycast_down")
        {
            // The ray starts raycastHeight above the altar and reaches twice that far down, so it
            // can find surfaces as low as raycastHeight below the altar. Only the piece, Default
            // and terrain layers count.
            if (Physics.Raycast(position, Vector3.down, out RaycastHit hit, trial.raycastHeight * 2f,
                    LayerMask.GetMask("piece", "Default", "terrain")))
            {
                position.y = hit.point.y + trial.yOffset;
                return position;
            }

            // If the ray hits nothing, the mob is placed at altar height, the same as the altar_y
            // mode.
            position.y = center.y + trial.yOffset;
            return position;
        }

        // Any other spawnMode value, including null, falls back to altar height plus yOffset.
        position.y = center.y + trial.yOffset;
        return position;
    }
}
