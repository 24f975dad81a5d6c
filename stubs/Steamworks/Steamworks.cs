// Stand-in for the Steamworks API: users, names, avatars, friends and blocked users, the gamepad text
// keyboard and callbacks, all kept in this process and set up by the host through SteamHost.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static explicit operator ulong(CSteamID id) => id.m_SteamID;
        public static explicit operator CSteamID(ulong id) => new CSteamID(id);
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => !(a == b);
        public bool Equals(CSteamID other) => this == other;
        public override bool Equals(object obj) => obj is CSteamID id && this == id;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct AvatarImageLoaded_t
    {
        public CSteamID m_steamID;
        public int m_iImage;
        public int m_iWide;
        public int m_iTall;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    [Flags] public enum EPersonaChange { k_EPersonaChangeRelationshipChanged = 0x0200 }
    [Flags] public enum EFriendFlags { k_EFriendFlagImmediate = 0x04 }
    public enum EFriendRelationship { k_EFriendRelationshipNone = 0, k_EFriendRelationshipBlocked = 1, k_EFriendRelationshipFriend = 3, k_EFriendRelationshipIgnored = 5 }

    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal, k_EGamepadTextInputModePassword }
    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine, k_EGamepadTextInputLineModeMultipleLines }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        internal static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
        readonly DispatchDelegate m_func;
        Callback(DispatchDelegate func) { m_func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            s_registered.Add(callback);
            return callback;
        }

        public void Dispose() => s_registered.Remove(this);

        internal static void Dispatch(T param) { foreach (var c in s_registered.ToArray()) c.m_func(param); }
    }

    public static class SteamAPI
    {
        internal static readonly Queue<Action> s_pending = new Queue<Action>();

        /// <summary>Delivers the callbacks that Steam has queued since the last call.</summary>
        public static void RunCallbacks()
        {
            while (s_pending.Count > 0) s_pending.Dequeue()();
        }
    }

    /// <summary>The host's side of Steam: users, avatars, the local user's relationships and the gamepad keyboard.</summary>
    public static class SteamHost
    {
        internal static readonly Dictionary<ulong, string> s_names = new Dictionary<ulong, string>();
        internal static readonly Dictionary<ulong, EFriendRelationship> s_relationships = new Dictionary<ulong, EFriendRelationship>();
        internal static readonly Dictionary<(ulong, int), int> s_avatars = new Dictionary<(ulong, int), int>();
        internal static readonly Dictionary<int, (uint width, uint height, byte[] rgba)> s_images = new Dictionary<int, (uint, uint, byte[])>();
        internal static readonly HashSet<int> s_loading = new HashSet<int>();
        static int s_nextHandle;

        public static bool BigPictureMode { get; set; }
        public static bool RefuseGamepadTextInput { get; set; }
        /// <summary>The gamepad keyboard's request while it shows, else null.</summary>
        public static (EGamepadTextInputMode mode, string title, uint maxChars, string text)? GamepadTextInput { get; internal set; }
        internal static string s_enteredText = "";

        public static void SetUser(ulong steamID, string personaName) => s_names[steamID] = personaName;

        /// <summary>Sets the local user's relationship with a user; Steam reports the change at the next RunCallbacks.</summary>
        public static void SetRelationship(ulong steamID, EFriendRelationship relationship)
        {
            s_relationships[steamID] = relationship;
            SteamAPI.s_pending.Enqueue(() => Callback<PersonaStateChange_t>.Dispatch(new PersonaStateChange_t
            {
                m_ulSteamID = steamID, m_nChangeFlags = EPersonaChange.k_EPersonaChangeRelationshipChanged
            }));
        }

        /// <summary>Gives a user an avatar of the size (32, 64 or 184) as RGBA rows, top row first.</summary>
        public static int SetAvatar(ulong steamID, int size, uint width, uint height, byte[] rgba, bool loading = false)
        {
            var handle = ++s_nextHandle;
            s_avatars[(steamID, size)] = handle;
            s_images[handle] = (width, height, rgba);
            if (loading) s_loading.Add(handle);
            return handle;
        }

        /// <summary>Ends an avatar's loading; Steam reports it at the next RunCallbacks.</summary>
        public static void FinishLoading(ulong steamID, int size)
        {
            var handle = s_avatars[(steamID, size)];
            s_loading.Remove(handle);
            var image = s_images[handle];
            SteamAPI.s_pending.Enqueue(() => Callback<AvatarImageLoaded_t>.Dispatch(new AvatarImageLoaded_t
            {
                m_steamID = new CSteamID(steamID), m_iImage = handle, m_iWide = (int)image.width, m_iTall = (int)image.height
            }));
        }

        /// <summary>The user closes the gamepad keyboard, submitting the text or not.</summary>
        public static void DismissGamepadTextInput(bool submitted, string text = "")
        {
            GamepadTextInput = null;
            s_enteredText = submitted ? text : "";
            SteamAPI.s_pending.Enqueue(() => Callback<GamepadTextInputDismissed_t>.Dispatch(new GamepadTextInputDismissed_t
            {
                m_bSubmitted = submitted, m_unSubmittedText = (uint)s_enteredText.Length
            }));
        }
    }

    public static class SteamFriends
    {
        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            SteamHost.s_names.TryGetValue(steamIDFriend.m_SteamID, out var name) ? name : "[unknown]";
        public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend) =>
            SteamHost.s_relationships.TryGetValue(steamIDFriend.m_SteamID, out var relationship) ? relationship : EFriendRelationship.k_EFriendRelationshipNone;
        // Immediate friends are the only flag asked for.
        public static int GetFriendCount(EFriendFlags iFriendFlags) => Friends().Count;
        /// <summary>
        /// The flags argument is ignored here and in GetFriendCount, unlike Steam, which filters
        /// friends by those flags. An index past the end throws from the list, where Steam returns
        /// an invalid ID.
        /// </summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => new CSteamID(Friends()[iFriend]);
        static List<ulong> Friends() => SteamHost.s_relationships.Where(r => r.Value == EFriendRelationship.k_EFriendRelationshipFriend).Select(r => r.Key).ToList();
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) => Avatar(steamIDFriend, 32);
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) => Avatar(steamIDFriend, 64);
        public static int GetLargeFriendAvatar(CSteamID steamIDFriend) => Avatar(steamIDFriend, 184);

        static int Avatar(CSteamID id, int size)
        {
            if (!SteamHost.s_avatars.TryGetValue((id.m_SteamID, size), out var handle)) return 0;
            return SteamHost.s_loading.Contains(handle) ? -1 : handle;
        }
    }

    public static class SteamUtils
    {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            var found = SteamHost.s_images.TryGetValue(iImage, out var image) && !SteamHost.s_loading.Contains(iImage);
            pnWidth = found ? image.width : 0;
            pnHeight = found ? image.height : 0;
            return found;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            if (!SteamHost.s_images.TryGetValue(iImage, out var image) || nDestBufferSize < image.rgba.Length) return false;
            Array.Copy(image.rgba, pubDest, image.rgba.Length);
            return true;
        }

        public static bool IsSteamInBigPictureMode() => SteamHost.BigPictureMode;

        /// <summary>
        /// Unlike Steam, which shows the keyboard only while the Big Picture overlay runs, this
        /// ignores BigPictureMode and the line mode. It refuses only when RefuseGamepadTextInput is
        /// set or a keyboard request is already showing.
        /// </summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            if (SteamHost.RefuseGamepadTextInput || SteamHost.GamepadTextInput != null) return false;
            SteamHost.GamepadTextInput = (eInputMode, pchDescription, unCharMax, pchExistingText);
            return true;
        }

        /// <summary>
        /// This always returns true and keeps at most cchText - 1 characters, so "hello" with
        /// cchText 3 gives "he". Steam instead returns false when there is no text or the buffer
        /// size does not match the entered length.
        /// </summary>
        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            var text = SteamHost.s_enteredText;
            pchText = text.Length < cchText ? text : text.Substring(0, (int)Math.Max(0, cchText - 1));
            return true;
        }
    }
}
