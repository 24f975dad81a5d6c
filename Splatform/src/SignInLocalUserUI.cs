namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI to sign in a local user. These methods and properties may be called from any thread.
    /// </summary>
    public abstract class SignInLocalUserUI : UIController
    {
        /// <summary>
        ///     Opens the Sign in user UI.
        ///     This UI allows the user to go through the Primary Local User sign-on process.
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
