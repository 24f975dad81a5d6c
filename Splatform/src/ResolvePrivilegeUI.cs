namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI to resolve a privilege. These methods and properties may be called from any thread.
    /// </summary>
    public abstract class ResolvePrivilegeUI : UIController
    {
        /// <summary>
        ///     Opens the modal dialog to indicate a privilege requirement for a feature  that is being blocked.
        /// </summary>
        /// <param name="privilege">Privilege that was denied to the Local User.</param>
        /// <param name="privilegeResult">
        ///     Is the result being checked against. If <c>result</c> matches the actual result this
        ///     will display more verbose information about the denial.
        /// </param>
        /// <remarks>
        ///     This method will synchronously activate the OS system UI, which may block the calling thread.
        ///     <para>
        ///         The calling code should listen to the <c>Closed</c> event. It is guaranteed to be called even if the user
        ///         interface was actually not shown to the user.
        ///     </para>
        /// </remarks>
        public abstract void Open(Privilege privilege, PrivilegeResult privilegeResult = PrivilegeResult.DeniedUnknown);
    }
}
