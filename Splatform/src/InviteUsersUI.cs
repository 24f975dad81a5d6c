namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI to invite users. These methods and properties may be called from any thread.
    /// </summary>
    public abstract class InviteUsersUI : UIController
    {
        /// <summary>
        /// Whether Open can currently invite anyone is decided by each implementation.
        /// </summary>
        public abstract bool CanInviteUsers { get; }

        /// <summary>
        ///     Opens the dialog for inviting other users to the title.
        /// </summary>
        /// <remarks>
        ///     This method will synchronously activate the OS system UI, which may block the calling thread.
        ///     <para>
        ///         The calling code should listen to the <c>Closed</c> event. It is guaranteed to be called even if the user
        ///         interface was actually not shown to the user.
        ///     </para>
        /// </remarks>
        public abstract void Open();
    }
}
