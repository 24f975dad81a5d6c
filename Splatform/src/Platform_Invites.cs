namespace Splatform
{
    /// <summary>
    /// PlatformUserID is a struct, so neither ID can be null. An unset sender or receiver is
    /// PlatformUserID.None, which fails IsValid.
    /// </summary>
    public struct Invite
    {
        public InviteType m_inviteType;
        public string m_connectionString;

        /// <summary>
        /// The platform user ID for the host of our connection string - this is who we're being invited by.        
        /// </summary>
        public PlatformUserID m_sender;

        /// <summary>
        /// The platform user ID who received this invite from someone else. Might be null if not implemented by a platform.
        /// </summary>
        public PlatformUserID m_receiver;
    }

    public enum InviteType
    {
        /// <summary>
        /// For when you receive an invite to a lobby.
        /// </summary>
        Invite,

        /// <summary>
        /// For when you opt to join a session via an overlay in your friends list, and don't need the player to accept an invite.
        /// </summary>
        JoinSession,
    }
}
