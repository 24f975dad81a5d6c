using System.Linq;
using Splatform;
using Splatform.Steam;
using Steamworks;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SteamUserProfileTests
{
    // A 2x3 avatar whose rows are 10, 20 and 30 in red, top row first.
    static byte[] Rows() => new byte[] { 10, 0, 0, 255, 10, 0, 0, 255, 20, 0, 0, 255, 20, 0, 0, 255, 30, 0, 0, 255, 30, 0, 0, 255 };
    static int[] RedRows(UnityEngine.Texture2D t) => t.UploadedPixels.Where((p, i) => i % 2 == 0).Select(p => (int)System.Math.Round(p.r * 255)).ToArray();

    [Fact]
    public void AvatarArrivesAfterLoadingFlippedAndMipMapped()
    {
        SteamHost.SetUser(101, "Ada");
        SteamHost.SetAvatar(101, 64, 2, 3, Rows(), loading: true);
        var profile = new SteamUserProfile(new CSteamID(101));
        int updates = 0;
        profile.ProfilePictureUpdated += () => updates++;

        profile.RequestProfilePictureAsync(48);
        Assert.Null(profile.ProfilePicture);
        SteamHost.FinishLoading(101, 64);
        SteamAPI.RunCallbacks();

        Assert.Equal(1, updates);
        Assert.Equal("Ada", profile.DisplayName);
        Assert.Equal("Steam_101", profile.PlatformUserID.ToString());
        Assert.Equal(PermissionResult.Granted, profile.CheckPermission(Permission.PlayMultiplayerWith));
        Assert.True(profile.ProfilePicture.mipmap);
        Assert.Equal(new[] { 30, 20, 10 }, RedRows(profile.ProfilePicture));
    }

    [Fact]
    public void SizeAlreadyHeldIsNotFetchedAgain()
    {
        SteamHost.SetAvatar(102, 32, 2, 3, Rows());
        SteamHost.SetAvatar(102, 64, 2, 3, Rows());
        var profile = new SteamUserProfile(new CSteamID(102));
        int updates = 0;
        profile.ProfilePictureUpdated += () => updates++;
        profile.RequestProfilePictureAsync(64);
        profile.RequestProfilePictureAsync(32);
        profile.RequestProfilePictureAsync(60);
        Assert.Equal(1, updates);
        var texture = profile.ProfilePicture;
        profile.Dispose();
        Assert.Null(profile.ProfilePicture);
        UnityEngine.EngineLoop.Frame();
        Assert.False(texture);
    }

    [Fact]
    public void NoAvatarAndCallbacksForOtherUsersOrSizesAreIgnored()
    {
        var none = new SteamUserProfile(new CSteamID(103));
        none.RequestProfilePictureAsync(184);
        Assert.Null(none.ProfilePicture);

        SteamHost.SetAvatar(104, 184, 2, 3, Rows(), loading: true);
        SteamHost.SetAvatar(105, 184, 2, 3, Rows(), loading: true);
        SteamHost.SetAvatar(104, 32, 2, 3, Rows(), loading: true);
        var profile = new SteamUserProfile(new CSteamID(104));
        profile.RequestProfilePictureAsync(184);
        SteamHost.FinishLoading(105, 184);
        SteamHost.FinishLoading(104, 32);
        SteamAPI.RunCallbacks();
        Assert.Null(profile.ProfilePicture);

        SteamHost.FinishLoading(104, 184);
        SteamAPI.RunCallbacks();
        Assert.NotNull(profile.ProfilePicture);
    }
}
