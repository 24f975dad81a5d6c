using UnityEngine;

namespace Splatform
{
    public delegate void GetUserProfileCompletedHandler(IUserProfile profile);

    public enum GetUserProfileFailReason
    {
        /// <summary>
        /// No user exists on the platform with the specified ID.
        /// </summary>
        InvalidID,

        /// <summary>
        /// The specified player ID is on a different platform the other player, and no connection exists between them.
        /// </summary>
        DifferentPlatformsNotAvailable,

        /// <summary>
        /// The specified player ID is on the same platform as the other player, but no connection exists between them.
        /// </summary>
        SamePlatformNotAvailable,

        /// <summary>
        /// An error occurred while getting the profile.
        /// </summary>
        Error,
    }

    /// <summary>
    /// The failed handler receives the requested ID, so one handler can serve several requests.
    /// </summary>
    public delegate void GetUserProfileFailedHandler(PlatformUserID userId, GetUserProfileFailReason failReason);


    public interface IRelationsProvider
    {
        /// <summary>
        /// Occurs when a social relationship or relevant state changes. This event is currently limited to
        /// changes specifically involving the current signed-in player's relationships.
        /// </summary>
        event RelationsChangedHandler RelationsChanged;

        void GetUserProfileAsync(PlatformUserID userId, GetUserProfileCompletedHandler completedHandler, GetUserProfileFailedHandler failedHandler);

        bool TryGetUserProfile(PlatformUserID userId, out IUserProfile profile);

        bool IsFriend(PlatformUserID userId);
        bool IsBlocked(PlatformUserID userId);

        PlatformUserID[] GetFriends();
    }
}
