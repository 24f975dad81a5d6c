namespace Splatform
{
    /// <summary>
    ///     This implementation of IPrivilegeProvider will always return PrivilegeResult_Granted. This implementation is
    ///     appropriate for platforms that have no privilege concept, such as Windows.
    /// </summary>
    public class AllPrivilegesGranted : IPrivilegeProvider
    {
        /// <summary>
        /// Every privilege is reported as granted, whatever is asked.
        /// </summary>
        public PrivilegeResult CheckPrivilege(Privilege privilege)
        {
            return PrivilegeResult.Granted;
        }
    }
}
