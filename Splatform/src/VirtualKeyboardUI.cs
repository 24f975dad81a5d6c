namespace Splatform
{
    /// <summary>
    ///     Represents a modal UI to act as a virtual keyboard. These methods and properties may be called from any thread.
    /// </summary>
    public abstract class VirtualKeyboardUI : UIController
    {
        /// <summary>
        ///     Call this function to open
        /// </summary>
        /// <param name="existingText">Existing text to display.</param>
        /// <param name="title">Title message string.</param>
        /// <param name="description">Message string.</param>
        /// <param name="keyboardType">Type of keyboard to show.</param>
        /// <param name="maxLength">Max length in characters.</param>
        /// <param name="textSubmittedHandler">Called when the user hits submit.</param>
        /// <remarks>
        ///     This method will synchronously activate the OS system UI, which may block the calling thread.
        ///     <para>
        ///         The calling code should listen to the <c>Closed</c> event. It is guaranteed to be called even if the user
        ///         interface was actually not shown to the user.
        ///     </para>
        /// </remarks>
        public abstract void Open(string existingText, string title, string description,
            VirtualKeyboardType keyboardType, ulong maxLength,
            VirtualKeyboardTextSubmittedHandler textSubmittedHandler);

        /// <summary>
        ///     Checks if a keyboard type is supported
        /// </summary>
        /// <param name="keyboardType">Keyboard type check</param>
        /// <returns>true if supported</returns>
        public abstract bool IsKeyboardTypeSupported(VirtualKeyboardType keyboardType);

        /// <summary>
        ///     Retrieves a counterpart of a keyboard type this platform supports
        /// </summary>
        /// <param name="keyboardType">Virtual keyboard type</param>
        /// <returns>Counterpart if any is supported</returns>
        public abstract VirtualKeyboardType GetClosestSupportedCounterpart(VirtualKeyboardType keyboardType);
    }
}
