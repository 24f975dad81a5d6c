namespace Splatform
{
    /// <summary>
    /// Invoked when checking for if the keyboard and mouse are connected.
    /// <para>
    /// <paramref name="keyboardConnected"/> is set to <b>true</b> if there is a keyboard connected to the system.
    /// <para></para>
    /// <paramref name="mouseConnected"/> is set to <b>true</b> if there is a mouse connected to the system.
    /// </para>
    /// </summary>
    public delegate void CheckKeyboardMouseConnectedFunc(out bool keyboardConnected, out bool mouseConnected);

    /// <summary>
    /// Handler for gamepad assignment being updated.
    /// </summary>
    public delegate void GamepadAssignmentUpdatedHandler();

    public interface IInputDeviceManager
    {
        bool UIIsOpen { get; }

        /// <summary>
        /// Tells the platform SDK that we want processing to wait after the user has 
        /// signed in to a user and local profile, so we can give the user a chance to assign a gamepad to be controlled by that local user.
        /// Until called, processing will proceed even if an input device hasn't been assigned.
        /// <para>
        /// NOTE: This must be called before the first call to `GetUserProfileAsync()`.
        /// <br />
        /// NOTE: False is expected to be passed into `IPlatformUser.GetUserProfileAsync()` when this is used.
        /// </para>
        /// <paramref name="requireGamepad"/> is true if the overlay needs to wait until the user has assigned a gamepad for themselves.
        /// <br />
        /// <paramref name="uiDisplayedHandler"/> is invoked when the overlay is opened or closed.
        /// </summary>
        void SetInputDeviceRequiredForLocalUser(bool requireGamepad,
            CheckKeyboardMouseConnectedFunc checkKeyboardMouseConnectedFunc = null, UIDisplayedHandler uiDisplayedHandler = null,
            GamepadAssignmentUpdatedHandler updatedHandler = null);

        /// <summary>
        /// Tells the platform SDK that we want processing to not wait even if the user has signed in.
        /// </summary>
        void SetInputDeviceNotRequiredForLocalUser();

        /// <summary>
        /// Notifies the platform SDK that we've received gamepad input, so it can update assignments.
        /// </summary>
        void NotifyGamepadInput();

        /// <summary>
        /// Gets the ID of the gamepad assigned to a Splatform player, as assigned by the Platform SDK.
        /// </summary>
        bool TryGetGamepadAssociation(PlatformUserID user, out string deviceId);

        /// <summary>
        /// Gets a list of input devices that are currently associated with a particular Splatform `Player`.
        /// </summary>
        void HasInputDeviceAssociation(PlatformUserID user, out bool hasKeyboardMouse, out bool hasGamepad);

        /// <summary>
        /// Bool form of the out-parameter overload above. It doesn't say which kind of device is
        /// associated.
        /// </summary>
        bool HasInputDeviceAssociation(PlatformUserID user);
    }
}
