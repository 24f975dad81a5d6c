namespace Splatform
{
    /// <summary>
    /// Collapses the many PermissionResult values into three categories: Granted, Denied and Error.
    /// </summary>
    public static class PermissionResultExtentions
    {
        /// <summary>
        ///     Check if the result is an error.
        /// </summary>
        /// <param name="permissionResult">Result of a permission query.</param>
        /// <returns><c>true</c> if the result was an error.</returns>
        public static bool IsError(this PermissionResult permissionResult)
        {
            return permissionResult.GetCategory() == PermissionResult.Error;
        }

        /// <summary>
        /// Gets the category of a PermissionResult, which is either 'Granted' (0), 'Denied' or 'Error'.
        /// </summary>
        /// <param name="permissionResult">Result of a permission query.</param>
        public static PermissionResult GetCategory(this PermissionResult permissionResult)
        {
            // Only Granted itself maps to Granted.
            if (permissionResult == PermissionResult.Granted)
            {
                return PermissionResult.Granted;
            }

            // The listed refusals all count as Denied, including refusals caused by the target
            // user or a different platform.
            if (permissionResult == PermissionResult.Denied
                || permissionResult == PermissionResult.NotAllowed
                || permissionResult == PermissionResult.MissingPrivilege
                || permissionResult == PermissionResult.TargetHasMissingPrivilege
                || permissionResult == PermissionResult.BlockedByTarget
                || permissionResult == PermissionResult.DeniedUnknown
                || permissionResult == PermissionResult.UserFromDifferentPlatform)
            {
                return PermissionResult.Denied;
            }

            // Any other value, including one added to the enum later and not listed here, is
            // treated as Error.
            return PermissionResult.Error;
        }
    }
}
