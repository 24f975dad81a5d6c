namespace Splatform
{
    /// <summary>
    ///     High-level interface that should be implemented for making multiplayer sessions
    /// </summary>
    public interface IMatchmakingProvider
    {
        /// <summary>
        ///     Shows which multiplayer APIs' are available to the application on the current platform.
        /// </summary>
        MatchmakingFeatureSet AvailableFeatureSet { get; }

        /// <summary>
        ///     Sets a multiplayer session to display as the user's presence/rich presence.
        /// </summary>
        /// <param name="data">Multiplayer session data</param>
        void SetMultiplayerSession(MultiplayerSessionData data);

        /// <summary>
        ///     Clears multiplayer session from the presence/rich presence.
        /// </summary>
        void ClearMultiplayerSession();

        /// <summary>
        /// Optional for implementers. The default does nothing with the ids.
        /// </summary>
        void AddRecentPlayers(PlatformUserID[] userIds) { }

        /// <summary>
        ///     Retrieves the multiplayer matchmaking sessions of friends / direct play networking.
        /// </summary>
        /// <param name="resultHandler">
        ///     Called back for each multiplayer session found
        ///     <para></para>
        ///     Parameters:
        ///     <para><c>resultMultiplayerSession</c> - The Multiplayer Session that was found.</para>
        /// </param>
        /// <param name="completedHandler">
        ///     Called back when all multiplayer sessions were found
        ///     <para></para>
        ///     Parameters:
        ///     <para><c>getMultiplayerSessionResult</c> - The result of retrieving the multiplayer sessions.</para>
        /// </param>
        void GetFriendMultiplayerSessions(GetFriendMultiplayerSessionsResultHandler resultHandler,
            GetFriendMultiplayerSessionsCompletedHandler completedHandler);

        /// <summary>
        ///     Fired when a multiplayer session is accepted by the user or invite is otherwise received.
        /// </summary>
        event AcceptMultiplayerSessionInviteHandler AcceptMultiplayerSessionInvite;
    }
}
