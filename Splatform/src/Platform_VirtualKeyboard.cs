/*
 * Declares the text-submitted callback and the virtual keyboard input kinds.
 */
namespace Splatform
{
    public delegate void VirtualKeyboardTextSubmittedHandler(string newText);

    public enum VirtualKeyboardType
    {
        Standard,
        Alphanumeric,
        Password,
        Numerical,
        URI,
        Search,
        EmailAddress,
        PhoneNumber,
        NoEmojis,
    }
}
