using System;
using UnityEngine;

namespace Splatform
{
    /// <summary>
    /// Members have no explicit values, so inserting one renumbers every member after it.
    /// </summary>
    public enum Permission
    {
        /// Determines whether the current user can send asynchronous, text-based chat messages to the specified
        /// user, meaning messages that can arrive outside of a voice session.  
        CommunicateWithUsingText,

        /// Determines whether the current user can play multiplayer games with a specified user.  
        PlayMultiplayerWith,

        /// Determines whether the current user can access user-generated content enabled by the PC client of a specified user,
        /// meaning custom content or campaign data created by the other user.  
        ViewUserGeneratedContent,
    }

    [Flags]
    public enum PermissionResult
    {
        /// <summary>
        /// Granted is 0, so HasFlag(Granted) is always true; test result == Granted instead. The
        /// other bits combine, e.g. Denied | UserFromDifferentPlatform is 65.
        /// </summary>
        Granted = 0,
        
        Denied = 1 << 0,
    
        /// This permission failed. The Splatform system could not determine the permission status based on the error the Platform SDK gave back.
        Error = 1 << 1,

        // For the function operating on this permission, the Platform SDK failed.
        SDKError = 1 << 2,

        // Splatform doesn't support this platform function. This means it is not implemented by Splatform, it doesn't necessarily mean the platform doesn't have a cohesive similar function.
        NotImplemented = 1 << 3,

        // For the function operating on this permissions, a value could not be found saved from the platform. There may be an attempt to poll for updates from the platform again.
        NotCached = 1 << 4,

        // The user is blocked from using this permission, but the reason is deemed 'unknown'. This means the user can't use this platform function, but reason is unknown.
        DeniedUnknown = 1 << 5,

        // User is from a different platform, so they may have permission blocked because of that, not due to a moderation action.
        UserFromDifferentPlatform = 1 << 6,


        // The function associated with this result has been blocked by the local user in some manner. (eg. they chose to prevent communication)
        NotAllowed = 1 << 7,

        // This action has been blocked, because the associated Privilege is missing.
        MissingPrivilege = 1 << 8,

        // This action has been blocked, because the other user doesn't have the required privilege to participate.
        TargetHasMissingPrivilege = 1 << 9,

        // The target user has blocked the local user.
        BlockedByTarget = 1 << 10,
    }

    public delegate void ProfileDataUpdatedHandler();
    public delegate void ProfilePictureUpdatedHandler();

    public interface IUser
    {
        string DisplayName { get; }
        PlatformUserID PlatformUserID { get; }
    }

    public interface IUserProfile : IUser
    {
        Texture2D ProfilePicture { get; }
        void RequestProfilePictureAsync(uint requestedResolutionPerAxis);

        event ProfilePictureUpdatedHandler ProfilePictureUpdated;
        event ProfileDataUpdatedHandler ProfileDataUpdated;

        PermissionResult CheckPermission(Permission permission);
    }
}
