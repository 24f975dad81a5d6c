/*
 * Turns platform user IDs into Steam IDs and answers profile, friend and block queries from
 * Steam's friends data. Every query goes through TryGetSteamID, so an ID from another platform, or
 * one that does not parse, gives a failure or false and never reaches Steam. Profiles are cached
 * per Steam ID, so repeated requests share one object. Dispose disposes the cached profiles along
 * with the persona-change callback, which raises RelationsChanged only for relationship changes.
 */
using System;
using System.Collections.Generic;
using Steamworks;

namespace Splatform.Steam
{
	/// <summary>
	/// Hands out Steam users' profiles, one per user, and reads the local user's friends and
	/// blocked users from Steam.
	/// </summary>
	public class SteamRelationsProvider : IRelationsProvider, IDisposable
	{
		private const string c_logHeader = "SteamRelationsProvider -";

		private readonly Dictionary<CSteamID, SteamUserProfile> m_profiles = new Dictionary<CSteamID, SteamUserProfile>();
		private readonly Callback<PersonaStateChange_t> m_personaStateChangeCallback;

		public event RelationsChangedHandler RelationsChanged;

		public SteamRelationsProvider()
		{
			m_personaStateChangeCallback = Callback<PersonaStateChange_t>.Create(OnPersonaStateChange);
		}

		private void OnPersonaStateChange(PersonaStateChange_t change)
		{
			// Name, status and other persona changes also arrive here, but only the
			// relationship-changed flag raises RelationsChanged.
			if ((change.m_nChangeFlags & EPersonaChange.k_EPersonaChangeRelationshipChanged) != 0)
			{
				RelationsChanged?.Invoke();
			}
		}

		private static bool TryGetSteamID(PlatformUserID userId, out CSteamID steamID, out GetUserProfileFailReason failReason)
		{
			steamID = default;
			failReason = GetUserProfileFailReason.InvalidID;
			// The platform check runs only for valid IDs, so an invalid ID always reports
			// InvalidID and never DifferentPlatformsNotAvailable. A valid Steam ID whose value
			// does not parse as a ulong also gets InvalidID.
			if (userId.IsValid && userId.m_platform != SteamPlatform.s_platform)
			{
				failReason = GetUserProfileFailReason.DifferentPlatformsNotAvailable;
				return false;
			}

			if (!userId.IsValid || !userId.TryParseAsUInt64(out ulong id))
			{
				return false;
			}

			steamID = new CSteamID(id);
			return true;
		}

		public void GetUserProfileAsync(PlatformUserID userId, GetUserProfileCompletedHandler completedHandler, GetUserProfileFailedHandler failedHandler)
		{
			// Finishes synchronously: the matching handler has run before this returns, and a null
			// handler is skipped.
			if (TryGetSteamID(userId, out CSteamID steamID, out GetUserProfileFailReason failReason))
			{
				completedHandler?.Invoke(GetOrCreateProfile(steamID));
				return;
			}

			failedHandler?.Invoke(userId, failReason);
		}

		public bool TryGetUserProfile(PlatformUserID userId, out IUserProfile profile)
		{
			if (!TryGetSteamID(userId, out CSteamID steamID, out GetUserProfileFailReason failReason))
			{
				// Unlike GetUserProfileAsync, this logs the failure with its reason instead of
				// passing it to a callback.
				Logger.LogWarning($"{c_logHeader} No profile for user \"{userId}\": {failReason}");
				profile = null;
				return false;
			}

			profile = GetOrCreateProfile(steamID);
			return true;
		}

		private SteamUserProfile GetOrCreateProfile(CSteamID steamID)
		{
			// Two calls with the same Steam ID return the same profile object until Dispose clears
			// the cache.
			if (!m_profiles.TryGetValue(steamID, out SteamUserProfile profile))
			{
				profile = new SteamUserProfile(steamID);
				m_profiles.Add(steamID, profile);
			}

			return profile;
		}

		public bool IsFriend(PlatformUserID userId)
		{
			return TryGetSteamID(userId, out CSteamID steamID, out _) &&
				SteamFriends.GetFriendRelationship(steamID) == EFriendRelationship.k_EFriendRelationshipFriend;
		}

		public bool IsBlocked(PlatformUserID userId)
		{
			if (!TryGetSteamID(userId, out CSteamID steamID, out _))
			{
				return false;
			}

			EFriendRelationship relationship = SteamFriends.GetFriendRelationship(steamID);
			// Ignored users count as blocked. An ID that cannot become a Steam ID is neither a
			// friend nor blocked.
			return relationship == EFriendRelationship.k_EFriendRelationshipBlocked || relationship == EFriendRelationship.k_EFriendRelationshipIgnored;
		}

		public PlatformUserID[] GetFriends()
		{
			// Lists immediate friends only. The same flag goes to the count and to each index
			// lookup, so the indices stay within the count.
			PlatformUserID[] friends = new PlatformUserID[SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate)];
			for (int i = 0; i < friends.Length; i++)
			{
				friends[i] = new PlatformUserID(SteamPlatform.s_platform, (ulong)SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate));
			}

			return friends;
		}

		public void Dispose()
		{
			m_personaStateChangeCallback.Dispose();
			foreach (SteamUserProfile profile in m_profiles.Values)
			{
				profile.Dispose();
			}

			m_profiles.Clear();
		}
	}
}
