/*
 * Traces a soft reference's count as the caller loads it, a Player object holds it, a Chest takes
 * it over, and both objects are destroyed.
 */
using System;
using SoftReferenceableAssets;
using UnityEngine;

static class SoftRefsExample
{
    public static void Run()
    {
        var asset = new SoftReference<GameObject>(() => new GameObject("Sword"));
        // Load raises the count from 0 to 1. Only that step runs the loader, which creates the
        // Sword object.
        asset.Load();
        Console.WriteLine($"loaded by the caller: count {asset.ReferenceCount}, loaded {asset.IsLoaded}");

        var first = new GameObject("Player");
        first.HoldReferenceTo(asset);
        Console.WriteLine($"held by Player: count {asset.ReferenceCount}");

        var second = new GameObject("Chest");
        second.TransferReference(asset);
        Console.WriteLine($"transferred to Chest: count {asset.ReferenceCount}");

        UnityEngine.Object.Destroy(first);
        EngineLoop.Frame();
        Console.WriteLine($"Player destroyed: count {asset.ReferenceCount}, loaded {asset.IsLoaded}");

        UnityEngine.Object.Destroy(second);
        EngineLoop.Frame();
        Console.WriteLine($"Chest destroyed: count {asset.ReferenceCount}, loaded {asset.IsLoaded}");
    }
}
