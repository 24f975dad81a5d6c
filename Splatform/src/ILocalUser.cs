namespace Splatform
{
    /// <summary>
    ///     Current user.
    /// </summary>
    /// <seealso cref="IUser" />
    public interface ILocalUser : IUser
    {
        /// <summary>
        /// Indicates if the user is currently signed in.
        /// </summary>
        bool IsSignedIn { get; }
        
        /// <summary>
        /// Fires when a user successfully signs in.
        /// </summary>
        event SignedInHandler SignedIn;

        /// <summary>
        ///     Indicates user country and language preferences.
        /// </summary>
        /// <value>
        ///     The IANA standard language and region tag
        ///     format of [language]-[region] for example "en-US"
        ///     If Locale is unsupported on the platform it will return null.
        /// </value>
        string Locale => null;
    }
}
