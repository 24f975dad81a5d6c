using System;

namespace Splatform
{
    /// <summary>
    ///     High-level interface that should be used by the distribution platform implementation be implemented for each
    ///     platform.
    /// </summary>
    public interface IDistributionPlatform : IDisposable
    {
        /// <summary>
        ///     Gets the name of the platform.
        /// </summary>
        /// <value>The platform name.</value>
        Platform Platform { get; }

        /// <summary>
        ///     Gets the local user.
        /// </summary>
        /// <value>The local user.</value>
        ILocalUser LocalUser { get; }

        /// <summary>
        ///     Provides access to system-provided UI.
        /// </summary>
        /// <value>The system UI.</value>
        IUIProvider UIProvider { get; }

        /// <summary>
        ///     Provides access to the privilege system. This system allows platform-agnostic management of privileges needed to
        ///     access various features.
        /// </summary>
        /// <value>The privilege system.</value>
        IPrivilegeProvider PrivilegeProvider { get; }

        /// <summary>
        ///     Provides access to hardware information.
        /// </summary>
        IHardwareInfoProvider HardwareInfoProvider => null;

        /// <summary>
        ///     Provides access to PLM lifecycle events if supported on the current platform.
        /// </summary>
        IPLMProvider PLMProvider => null;

        /// <summary>
        ///     Access to save data.
        /// </summary>
        ISaveDataProvider SaveDataProvider => null;

        /// <summary>
        ///     Access to social relations.
        /// </summary>
        IRelationsProvider RelationsProvider => null;

        /// <summary>
        ///     Gets matchmaking / multiplayer service handle.
        /// </summary>
        IMatchmakingProvider MatchmakingProvider => null;

        /// <summary>
        ///     Gets authentication service handle.
        /// </summary>
        IAuthenticationProvider AuthenticationProvider => null;

        /// <summary>
        ///     Provides access to the physical input device.
        /// </summary>
        IInputDeviceManager InputDeviceManager => null;

        /// <summary>
        /// Initializes the Platform Manager asynchronously.
        /// </summary>
        /// <param name="platformConfiguration"></param>
        /// <param name="completedHandler">
        /// <para>Completion Callback.</para>
        /// <para>
        /// <b>Parameter bool initResult:</b>
        /// <para>true if all providers could be initialized successfully.</para>
        /// </para>
        /// </param>
        void InitializeAsync(PlatformConfiguration platformConfiguration , InitializeCompletedHandler completedHandler);

        /// <summary>
        /// Update call for the platform.
        /// Updates various subsystems of the platform as needed.
        /// </summary>
        void Update()
        {
        }
    }
}
