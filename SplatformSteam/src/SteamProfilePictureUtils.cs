/*
 * Relays Steam's avatar-loaded callback to a static event and picks a Steam avatar size for a
 * requested resolution. The callback is created once, in the static constructor, on first use of
 * the class. Choosing a resolution is handed to ProfilePictureUtils with the sizes 32, 64 and 184.
 */
using System;
using Steamworks;

namespace Splatform.Steam
{
	/// <summary>
	/// Maps requested picture sizes onto Steam's small, medium and large avatars.
	/// </summary>
	internal static class SteamProfilePictureUtils
	{
		private static readonly uint[] s_avatarResolutions = { 32, 64, 184 };
		private static readonly Callback<AvatarImageLoaded_t> s_avatarLoadedCallback;

		/// <summary>
		/// Raised for each avatar that Steam finishes loading.
		/// </summary>
		internal static event Action<AvatarImageLoaded_t> s_avatarLoadedEvent;

		static SteamProfilePictureUtils()
		{
			s_avatarLoadedCallback = Callback<AvatarImageLoaded_t>.Create(loaded => s_avatarLoadedEvent?.Invoke(loaded));
		}

		internal static uint GetAppropriateResolution(uint requestedResolutionPerAxis)
		{
			return ProfilePictureUtils.GetAppropriateResolution(requestedResolutionPerAxis, s_avatarResolutions);
		}

		internal static int GetFriendAvatar(CSteamID steamID, uint resolutionPerAxis)
		{
			// Picks the smallest avatar that covers the request: 32 or less gives small, 33 to 64
			// gives medium, and anything above 64, such as 100, gives large.
			if (resolutionPerAxis <= s_avatarResolutions[0])
			{
				return SteamFriends.GetSmallFriendAvatar(steamID);
			}

			if (resolutionPerAxis <= s_avatarResolutions[1])
			{
				return SteamFriends.GetMediumFriendAvatar(steamID);
			}

			return SteamFriends.GetLargeFriendAvatar(steamID);
		}
	}
}
