/*
 * Tests the Steam relations provider against SteamHost's simulated Steam data. Profiles are looked
 * up per Steam ID, and avatar requests may complete later when SteamAPI.RunCallbacks delivers a
 * loaded image. The tests check that pictures arrive flipped and mip-mapped, that repeats and
 * unrelated callbacks are ignored, and that friend and blocked relations are told apart. Parallel
 * runs are off since the simulated Steam state is shared.
 */
using System.Linq;
using Splatform;
using Splatform.Steam;
using Steamworks;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SteamUserProfileTests
{
    // A 2x3 avatar whose rows are 10, 20 and 30 in red, top row first.
    static byte[] Rows() => new byte[] { 10, 0, 0, 255, 10, 0, 0, 255, 20, 0, 0, 255, 20, 0, 0, 255, 30, 0, 0, 255, 30, 0, 0, 255 };
    /// <summary>
    /// The avatar is 2 pixels wide, so taking every other pixel gives one red value per row, scaled
    /// back to 0–255.
    /// </summary>
    static int[] RedRows(UnityEngine.Texture2D t) => t.UploadedPixels.Where((p, i) => i % 2 == 0).Select(p => (int)System.Math.Round(p.r * 255)).ToArray();
    static PlatformUserID Steam(ulong id) => new PlatformUserID(SteamPlatform.s_platform, id);
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own provider.
    /// </summary>
    readonly SteamRelationsProvider relations = new SteamRelationsProvider();

    IUserProfile Profile(ulong id)
    {
        Assert.True(relations.TryGetUserProfile(Steam(id), out var profile));
        return profile;
    }

    [Fact]
    public void AvatarArrivesAfterLoadingFlippedAndMipMapped()
    {
        SteamHost.SetUser(101, "Ada");
        SteamHost.SetAvatar(101, 64, 2, 3, Rows(), loading: true);
        var profile = Profile(101);
        int updates = 0;
        profile.ProfilePictureUpdated += () => updates++;

        // Only a 64 avatar exists, and it is still loading. The picture stays null until
        // FinishLoading and RunCallbacks deliver it, which raises one update. Rows come out
        // reversed (30, 20, 10) because Unity textures start at the bottom row.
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
        var profile = Profile(102);
        int updates = 0;
        profile.ProfilePictureUpdated += () => updates++;
        // After the 64 picture is set, requests for 32 and 60 cause no further update.
        profile.RequestProfilePictureAsync(64);
        profile.RequestProfilePictureAsync(32);
        profile.RequestProfilePictureAsync(60);
        Assert.Equal(1, updates);
        var texture = profile.ProfilePicture;
        // Disposing the provider drops the picture and destroys the texture on the next frame.
        relations.Dispose();
        Assert.Null(profile.ProfilePicture);
        UnityEngine.EngineLoop.Frame();
        Assert.False(texture);
    }

    [Fact]
    public void NoAvatarAndCallbacksForOtherUsersOrSizesAreIgnored()
    {
        // With no avatar at all, the request leaves the picture null.
        var none = Profile(103);
        none.RequestProfilePictureAsync(184);
        Assert.Null(none.ProfilePicture);

        SteamHost.SetAvatar(104, 184, 2, 3, Rows(), loading: true);
        SteamHost.SetAvatar(105, 184, 2, 3, Rows(), loading: true);
        SteamHost.SetAvatar(104, 32, 2, 3, Rows(), loading: true);
        var profile = Profile(104);
        profile.RequestProfilePictureAsync(184);
        // Loads finishing for another user (105) or another size (32) must not set the picture.
        // Only the requested 184 load for 104 does.
        SteamHost.FinishLoading(105, 184);
        SteamHost.FinishLoading(104, 32);
        SteamAPI.RunCallbacks();
        Assert.Null(profile.ProfilePicture);

        SteamHost.FinishLoading(104, 184);
        SteamAPI.RunCallbacks();
        Assert.NotNull(profile.ProfilePicture);
    }

    [Fact]
    public void ProfilesAreHandedOutOnceAndOtherIDsRefused()
    {
        // The provider hands out the same profile object every time, including through the async
        // call.
        Assert.Same(Profile(106), Profile(106));
        IUserProfile got = null;
        relations.GetUserProfileAsync(Steam(106), p => got = p, null);
        Assert.Same(Profile(106), got);

        var reasons = new System.Collections.Generic.List<GetUserProfileFailReason>();
        Assert.False(relations.TryGetUserProfile(new PlatformUserID("Xbox", 106), out _));
        relations.GetUserProfileAsync(new PlatformUserID("Xbox", 106), null, (id, reason) => reasons.Add(reason));
        // A non-Steam ID and Steam ID 0 fail, with the reasons reported in call order.
        relations.GetUserProfileAsync(Steam(0), null, (id, reason) => reasons.Add(reason));
        Assert.Equal(new[] { GetUserProfileFailReason.DifferentPlatformsNotAvailable, GetUserProfileFailReason.InvalidID }, reasons);
    }

    [Fact]
    public void FriendsAndBlockedUsersAreToldApartAndChangesReported()
    {
        int changes = 0;
        relations.RelationsChanged += () => changes++;
        // Each relationship change raises RelationsChanged once. Friend and ignored status map to
        // IsFriend and IsBlocked, and a non-Steam ID is never a friend.
        SteamHost.SetRelationship(107, EFriendRelationship.k_EFriendRelationshipFriend);
        SteamHost.SetRelationship(108, EFriendRelationship.k_EFriendRelationshipIgnored);
        SteamAPI.RunCallbacks();

        Assert.Equal(2, changes);
        Assert.True(relations.IsFriend(Steam(107)));
        Assert.False(relations.IsBlocked(Steam(107)));
        Assert.False(relations.IsFriend(Steam(108)));
        Assert.True(relations.IsBlocked(Steam(108)));
        Assert.False(relations.IsFriend(new PlatformUserID("Xbox", 107)));
        Assert.Contains(Steam(107), relations.GetFriends());
        Assert.DoesNotContain(Steam(108), relations.GetFriends());
    }
}
