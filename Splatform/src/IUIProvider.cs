namespace Splatform
{
    /// <summary>
    /// Reference access to user interfaces. They can be used (i.e. shown modally) by calling the <c>Open</c> method.
    /// A property returns <c>null</c> if the platform does not provide that user interface.
    /// </summary>
    public interface IUIProvider
    {
        /// <summary>
        /// Represents the native sign in dialog and can be shown by calling <c>SignInLocalUser.Open()</c>
        /// </summary>
        SignInLocalUserUI SignInLocalUser => null;

        /// <summary>
        /// Represents the native user profile dialog and can be shown by calling <c>ShowUserProfile.Open()</c>
        /// </summary>
        ShowUserProfileUI ShowUserProfile => null;

        /// <summary>
        /// Represents the native privilege resolution dialog and can be shown by calling
        /// <c>ResolvePrivilege.Open()</c>
        /// </summary>
        ResolvePrivilegeUI ResolvePrivilege => null;

        /// <summary>
        /// Represents the native invite users dialogue dialog and can be shown by calling <c>InviteUsers.Open()</c>
        /// </summary>
        InviteUsersUI InviteUsers => null;

        /// <summary>
        /// Represents the native virtual keyboard controller.
        /// </summary>
        VirtualKeyboardUI VirtualKeyboard => null;
    }
}
