/*
 * Registers two Steam users, one a friend with a ready avatar and one whose avatar is still
 * loading. It then requests both profiles and prints their names, friendship and avatar rows. The
 * provider is disposed through using when Run ends.
 */
using System;
using System.Linq;
using Splatform;
using Splatform.Steam;
using Steamworks;

static class SteamExample
{
    public static void Run()
    {
        // A 2x3 avatar, top row first: rows 1, 2 and 3 in the red channel.
        var rgba = new byte[] { 1, 0, 0, 255, 1, 0, 0, 255, 2, 0, 0, 255, 2, 0, 0, 255, 3, 0, 0, 255, 3, 0, 0, 255 };
        SteamHost.SetUser(76561198000000001, "Sigrid");
        // 2 by 3 pixels at 4 bytes each fill the 24-byte array.
        SteamHost.SetAvatar(76561198000000001, 64, 2, 3, rgba);
        SteamHost.SetRelationship(76561198000000001, EFriendRelationship.k_EFriendRelationshipFriend);
        SteamHost.SetUser(76561198000000002, "Halvar");
        SteamHost.SetAvatar(76561198000000002, 64, 2, 3, rgba, loading: true);

        using var relations = new SteamRelationsProvider();
        SteamAPI.RunCallbacks();
        Console.WriteLine("friends: " + string.Join(", ", relations.GetFriends()));
        foreach (var id in new ulong[] { 76561198000000001, 76561198000000002 })
        {
            var userId = new PlatformUserID(SteamPlatform.s_platform, id);
            relations.GetUserProfileAsync(userId, profile =>
            {
                // Subscribed before the avatar request so that an update it raises is not missed.
                // Row y covers pixels y*2 and y*2+1 (row 1 is pixels 2 and 3), and each red value
                // is scaled back to 0–255.
                profile.ProfilePictureUpdated += () => Console.WriteLine("  avatar rows, bottom first: " + string.Join(" | ",
                    Enumerable.Range(0, 3).Select(y => string.Join(",", profile.ProfilePicture.UploadedPixels.Skip(y * 2).Take(2).Select(p => Math.Round(p.r * 255))))));
                Console.WriteLine($"{profile.DisplayName}: {profile.PlatformUserID}, friend: {relations.IsFriend(userId)}");
                profile.RequestProfilePictureAsync(64);
                // Halvar's avatar was registered as loading, so when no picture is set yet,
                // loading is finished and callbacks are run to deliver Steam's loaded notice.
                if (profile.ProfilePicture == null)
                {
                    Console.WriteLine("  avatar still loading; Steam reports it later");
                    SteamHost.FinishLoading(id, 64);
                    SteamAPI.RunCallbacks();
                }
            }, (failedId, reason) => Console.WriteLine($"{failedId}: {reason}"));
        }
    }
}
