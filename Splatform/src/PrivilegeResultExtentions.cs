namespace Splatform
{
    public static class PrivilegeResultExtentions
    {
        /// <summary>
        ///     Check if the PrivilegeResult is a result indicating that the check was successful. This method returns true for
        ///     results that indicate that the privilege check succeeded and the privilege is granted. <example>
        ///         <para>
        ///             if (myPrivilegeResult.IsGranted()){
        ///                 //Display some level of success to the user or continue
        ///                 //some desired flow!
        ///             }
        ///         </para>
        ///     </example>
        /// </summary>
        /// <param name="privilegeResult">Result to check the flags on.</param>
        /// <returns><c>true</c> on success</returns>
        public static bool IsGranted(this PrivilegeResult privilegeResult)
        {
            // NotImplemented counts as granted, so a platform without a privilege check does not
            // block features.
            return privilegeResult == PrivilegeResult.Granted || privilegeResult == PrivilegeResult.NotImplemented;
        }

        /// <summary>
        ///     Check if the PrivilegeResult is a result indicating that some error occurred. This method
        ///     returns true for results that indicate that an SDK error occurred during the privilege check. <example>
        ///         <para>
        ///             if (myPrivilegeResult.IsError()){
        ///                 //Display some level of failure to the user
        ///                 //or continue an error path!
        ///             }
        ///         </para>
        ///     </example>
        /// </summary>
        /// <param name="privilegeResult">Result to check the flags on.</param>
        /// <returns><c>true</c> on failure</returns>
        public static bool IsError(this PrivilegeResult privilegeResult)
        {
            // Only SDKError is an error. Denials are neither granted nor error, so callers must
            // test both to single them out.
            return privilegeResult == PrivilegeResult.SDKError;
        }
    }
}
