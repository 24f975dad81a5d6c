using System;

namespace Splatform
{
    public enum Privilege
    {
        /// <summary>
        /// The values are explicit, so reordering the members doesn't change them.
        /// </summary>
        OnlineMultiplayer = 0,
        CrossPlatformMultiplayer = 1,
        ViewUserGeneratedContent = 2,
        TextCommunication = 3,
    }

    [Flags]
    public enum PrivilegeResult
    {
        /// <summary>
        /// Granted is 0, so HasFlag(Granted) is always true; test result == Granted instead. The
        /// other bits combine, e.g. Restricted | PurchaseRequired is 24.
        /// </summary>
        Granted = 0,

        ResolveIssueRequired = 1,

        // Splatform doesn't support this platform function. This means it is not implemented by Splatform, it doesn't necessarily mean the platform doesn't have a cohesive similar function.
        NotImplemented = 1 << 1,

        // For the function operating on this privilege, the Platform SDK failed.
        SDKError = 1 << 2,


        // This privilege has been explicitly disabled for the application (by OS parental controls or app
        // access controls).
        Restricted = 1 << 3,

        // The purchase of an upgrade unlocking a required feature has not completed.
        PurchaseRequired = 1 << 4,

        // The user is banned from online access. Online access functions will be disabled in the current title until the user restarts the Title and signs in again.
        Banned = 1 << 5,

        // The user is blocked from using this privilege, but the reason is deemed 'unknown'. This means the user can't use this platform function, but reason is unknown.
        DeniedUnknown = 1 << 6,
    }

    public interface IPrivilegeProvider
    {
        PrivilegeResult CheckPrivilege(Privilege privilege);
    }
}
