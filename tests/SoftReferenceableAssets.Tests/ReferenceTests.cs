/*
 * Checks soft-reference counting: Load takes one reference, and a GameObject can take that
 * reference over or hold extra ones, releasing them when it is destroyed.
 */
using SoftReferenceableAssets;
using UnityEngine;

public class ReferenceTests
{
    static SoftReference<GameObject> Asset() => new SoftReference<GameObject>(() => new GameObject("asset"));

    [Fact]
    public void TransferThenDestroyReleasesTheAsset()
    {
        var asset = Asset();
        asset.Load();
        var instance = new GameObject("instance");

        instance.TransferReference(asset);
        Assert.Equal(1, asset.ReferenceCount);
        Assert.True(asset.IsLoaded);

        // Destruction takes effect at the end of the frame, so the count drops to zero only after
        // EngineLoop.Frame.
        Object.Destroy(instance);
        EngineLoop.Frame();
        Assert.Equal(0, asset.ReferenceCount);
        Assert.False(asset.IsLoaded);
    }

    [Fact]
    public void HoldKeepsTheCallersReferenceAndReusesTheHolder()
    {
        var asset = Asset();
        asset.Load();
        var instance = new GameObject("instance");

        instance.HoldReferenceTo(asset);
        instance.HoldReferenceTo(asset);
        // 3 = the reference from Load plus one per HoldReferenceTo call, and both calls share a
        // single holder component.
        Assert.Equal(3, asset.ReferenceCount);
        Assert.Single(instance.GetComponents<IReferenceHolder>());

        asset.Release();
        Object.Destroy(instance);
        EngineLoop.Frame();
        Assert.False(asset.IsLoaded);
    }
}
