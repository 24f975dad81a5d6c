/*
 * Identifies a user by a Platform plus a string ID, with "platform_id" as its text form. TryParse
 * splits that text at the first underscore, and ToString rebuilds it. A value is valid only when
 * the ID is non-null and the platform reports valid. All invalid values compare equal and share
 * one hash.
 */
using System;
using UnityEngine;

namespace Splatform
{
    public struct PlatformUserID : IEquatable<PlatformUserID>
    {
        public const int c_SizeOf =
            1 + // Platform
            15; // UserID

        public readonly Platform m_platform;
        public readonly string m_userID;

        public static PlatformUserID None
        {
            // A default value has a null ID, so None is never valid.
            get { return new PlatformUserID(); }
        }

        public bool TryParseAsUInt64(out ulong result)
        {
            return ulong.TryParse(m_userID, out result);
        }

        public bool IsValid
        {
            get { return m_userID != null && m_platform.IsValid; }
        }

        public static bool operator ==(PlatformUserID lhs, PlatformUserID rhs) { return lhs.Equals(rhs); }
        public static bool operator !=(PlatformUserID lhs, PlatformUserID rhs) { return !lhs.Equals(rhs); }

        /// <summary>
        /// On parse failure it logs, then leaves an Unknown platform and null ID, so IsValid is
        /// false.
        /// </summary>
        public PlatformUserID(String platformUserID)
        {
            if (TryParse(platformUserID, out var parsed))
            {
                this = parsed;
                return;
            }
            Debug.Log($"PlatformUserID \"{platformUserID}\" failed to parse!");
            m_platform = Platform.Unknown;
            m_userID = null;
        }

        public PlatformUserID(Platform platform, string userID)
        {
            m_platform = platform;
            m_userID = userID;
        }

        public PlatformUserID(Platform platform, ulong userID, bool zeroIsInvalid = true)
        {
            m_platform = platform;
            // With zeroIsInvalid, an ID of 0 becomes null and makes the result invalid; passing
            // false keeps it as "0".
            if(zeroIsInvalid && userID == 0UL)
                m_userID = null;
            else
                m_userID = userID.ToString();
        }

        public PlatformUserID(string platform, string userID)
        {
            m_platform = new Platform(platform);
            m_userID = userID;
        }

        public PlatformUserID(string platform, ulong userID, bool zeroIsInvalid = true)
        {
            m_platform = new Platform(platform);
            if (zeroIsInvalid && userID == 0UL)
                m_userID = null;
            else
                m_userID = userID.ToString();
        }

        /// <summary>
        /// If you're attempting to parse this from PlayerPrefs and there's no player id, because you haven't logged in, we do see platformUserID as null.
        /// </summary>
        public static bool TryParse(string platformUserID, out PlatformUserID platform)
        {
            if (string.IsNullOrEmpty(platformUserID))
            {
                platform = None;
                return false;
            }

            // Only the first underscore splits, so "pc_12_3" yields platform "pc" and ID "12_3".
            // Text with no underscore, a leading one, or one as its last character is rejected.
            var idx = platformUserID.IndexOf('_');
            if (idx < 0)
            {
                platform = None;
                return false;
            }

            if (idx == 0)
            {
                platform = None;
                return false;
            }

            if (idx == platformUserID.Length - 1) // Last `_` found.
            {
                platform = None;
                return false;
            }

            var platformString = platformUserID.Substring(0, idx);
            platform = new PlatformUserID(new Platform(platformString), platformUserID.Substring(idx + 1, platformUserID.Length - (idx + 1)));
            return true;
        }

        public static string GetPlatformPrefix(string platformString)
        {
            return $"{platformString}_";
        }

        public static string GetPlatformPrefix(Platform platform)
        {
            return $"{platform}_";
        }

        public override string ToString()
        {
            // Invalid values print as "", which TryParse rejects.
            if (IsValid == false)
                return "";

            return GetPlatformPrefix(m_platform) + m_userID;
        }

        public override bool Equals(object obj)
        {
            return obj is PlatformUserID id && Equals(id);
        }
        
        public bool Equals(PlatformUserID other)
        {
            // Any two invalid values are equal whatever their contents.
            if (IsValid == false && other.IsValid == false)
                return true;

            if (m_platform != other.m_platform)
                return false;

            if (m_userID != other.m_userID)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashing the text form gives every invalid value the hash of "", which is consistent
            // with Equals treating them all as equal.
            return HashCode.Combine(ToString().GetHashCode());
        }
    }
}
