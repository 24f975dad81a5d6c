namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI to show user profiles remotely or locally. These methods and properties may be called from any
    ///     thread.
    /// </summary>
    public abstract class ShowUserProfileUI : UIController
    {
        /// <summary>
        ///     Shows the user's profile of the external user being inspected by the Local User.
        ///     Note that the profile that is viewed can be the local user's profile.
        /// </summary>
        /// <param name="userId">The PlatformUserID of the user inspected.</param>
        /// <remarks>
        ///     This method will synchronously activate the OS system UI, which may block the calling thread.
        ///     <para>
        ///         The calling code should listen to the <c>Closed</c> event. It is guaranteed to be called even if the user
        ///         interface was actually not shown to the user.
        ///     </para>
        /// </remarks>
        public abstract void Open(PlatformUserID userId);
    }
}
