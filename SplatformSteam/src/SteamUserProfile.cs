/*
 * Wraps a Steam user as an IUserProfile, exposing the persona name read at construction and an
 * avatar texture loaded on request. RequestProfilePictureAsync picks a supported resolution and
 * calls GetProfilePictureInternalAsync, which asks Steam for an image handle. A handle of -1
 * subscribes to a shared static load event, and OnAvatarLoaded retries once the matching image
 * arrives. A positive handle goes to GetAvatar, which builds the texture and raises
 * ProfilePictureUpdated. Dispose drops the event subscription and the texture.
 */
using Steamworks;
using UnityEngine;

namespace Splatform.Steam
{
	internal class SteamUserProfile : IUserProfile
	{
		private const string c_logHeader = "SteamUserProfile -";

		private CSteamID m_steamID;
		private string m_personaName;
		private Texture2D m_avatar;
		private int m_avatarHandle;
		private bool m_profilePictureRetrieved;
		private uint m_profilePictureResolutionPerAxis;

		public string DisplayName => m_personaName;
		public Texture2D ProfilePicture => m_avatar;

		public event ProfilePictureUpdatedHandler ProfilePictureUpdated;
		public event ProfileDataUpdatedHandler ProfileDataUpdated;

		public PlatformUserID PlatformUserID => new PlatformUserID(SteamPlatform.s_platform, (ulong)m_steamID, zeroIsInvalid: true);

		public PermissionResult CheckPermission(Permission permission)
		{
			// Every permission is granted without asking Steam.
			return PermissionResult.Granted;
		}

		internal SteamUserProfile(CSteamID steamID)
		{
			m_steamID = steamID;
			m_personaName = SteamFriends.GetFriendPersonaName(steamID);
		}

		private void GetAvatar()
		{
			if (!SteamUtils.GetImageSize(m_avatarHandle, out uint width, out uint height))
			{
				Logger.LogError($"{c_logHeader} Tried to get the size of an image that doesn't exist!");
				return;
			}

			// Four bytes per RGBA pixel, so a 64x64 avatar needs 16384 bytes.
			byte[] rgba = new byte[width * height * 4];
			if (!SteamUtils.GetImageRGBA(m_avatarHandle, rgba, rgba.Length))
			{
				Logger.LogError($"{c_logHeader} Failed to get image!");
				return;
			}

			// Our buffer is flipped, might be better to just properly texture the Unity texture instead of flipping it over though
			for (uint row = 0; row < height / 2; row++)
			{
				// This loop walks bytes within one row, four per pixel, so it runs to width * 4.
				for (uint rowByte = 0; rowByte < width * 4; rowByte++)
				{
					// The loop swaps row r with row height-1-r; with height 5, rows 0↔4 and 1↔3
					// swap and row 2 stays.
					uint index = (rowByte + (row * width * 4));
					uint flipIndex = (rowByte + ((height - row - 1) * width * 4));
					byte temp = rgba[index];
					rgba[index] = rgba[flipIndex];
					rgba[flipIndex] = temp;
				}
			}

			// Raw data is loaded into a texture without mipmaps, then its pixels are copied into a
			// mipmapped one.
			Texture2D textureAvatarRaw = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, linear: false)
			{
				hideFlags = HideFlags.HideAndDontSave
			};
			textureAvatarRaw.LoadRawTextureData(rgba);

			// The old avatar is destroyed before its field is overwritten.
			Utilities.DestroyTextureIfNecessary(ref m_avatar);

			m_avatar = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, mipChain: true, linear: false)
			{
				hideFlags = HideFlags.HideAndDontSave
			};
			m_avatar.SetPixels(textureAvatarRaw.GetPixels());

			Utilities.DestroyTextureIfNecessary(ref textureAvatarRaw);

			// Apply builds the mip levels and drops the CPU-side copy, so pixels can't be read
			// back later.
			m_avatar.Apply(updateMipmaps: true, makeNoLongerReadable: true);
			m_profilePictureRetrieved = true;

			ProfilePictureUpdated?.Invoke();
		}

		public void RequestProfilePictureAsync(uint requestedResolutionPerAxis)
		{
			if (m_profilePictureRetrieved)
			{
				if (m_profilePictureResolutionPerAxis >= requestedResolutionPerAxis)
				{
					return;
				}

				// Rounding to a supported size may give the size already held, so nothing is
				// refetched.
				uint resolutionPerAxis = SteamProfilePictureUtils.GetAppropriateResolution(requestedResolutionPerAxis);
				if (resolutionPerAxis == m_profilePictureResolutionPerAxis)
				{
					return;
				}
			}

			// Stored before fetching because OnAvatarLoaded compares handles at this resolution.
			m_profilePictureResolutionPerAxis = SteamProfilePictureUtils.GetAppropriateResolution(requestedResolutionPerAxis);
			GetProfilePictureInternalAsync();
		}

		private void GetProfilePictureInternalAsync()
		{
			m_avatarHandle = SteamProfilePictureUtils.GetFriendAvatar(m_steamID, m_profilePictureResolutionPerAxis);
			switch (m_avatarHandle)
			{
				case -1:
				{
					SteamProfilePictureUtils.s_avatarLoadedEvent += OnAvatarLoaded;
					break;
				}

				case 0:
				{
					// No avatar set by user.
					break;
				}

				default:
				{
					GetAvatar();
					break;
				}
			}
		}

		private void OnAvatarLoaded(AvatarImageLoaded_t loaded)
		{
			if (loaded.m_steamID != m_steamID)
			{
				// Avatar loaded for a different user.
				return;
			}

			// Comparing handles ignores loads of the same user at another size.
			if (loaded.m_iImage != SteamProfilePictureUtils.GetFriendAvatar(m_steamID, m_profilePictureResolutionPerAxis))
			{
				// Avatar loaded for a different resolution.
				return;
			}

			// We got our avatar!
			SteamProfilePictureUtils.s_avatarLoadedEvent -= OnAvatarLoaded;
			// The retry now gets a real handle and reaches GetAvatar.
			GetProfilePictureInternalAsync();
		}

		public void Dispose()
		{
			// The event is static, so without this it would keep calling a disposed profile.
			SteamProfilePictureUtils.s_avatarLoadedEvent -= OnAvatarLoaded;
			Utilities.DestroyTextureIfNecessary(ref m_avatar);
		}
	}
}
