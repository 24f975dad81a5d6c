namespace Splatform
{
    /// <summary>
    ///     Dummy user representing a platform with only one local user, and does not require authentication.
    /// </summary>
    public class DummyUser : ILocalUser
    {
        PlatformUserID m_platformUserId;

        /// <summary>
        /// The display name is empty and the locale is null, as no platform profile backs this
        /// user.
        /// </summary>
        public string DisplayName => "";
        public string Locale => null;

        public PlatformUserID PlatformUserID => m_platformUserId;

        public bool IsSignedIn => true;

        public event SignedInHandler SignedIn
        {
            // The user is always signed in, so a handler fires at once when added and is never
            // stored. Removing a handler therefore does nothing.
            add { value?.Invoke(); }
            remove { }
        }

        public DummyUser(PlatformUserID platformUserId)
        {
            m_platformUserId = platformUserId;
        }
    }
}
