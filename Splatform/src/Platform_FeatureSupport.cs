/*
 * Declares value types and callbacks describing device hardware, hosted multiplayer sessions and
 * friends' remote sessions, plus an interface that exposes HardwareInfo.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

namespace Splatform
{
    /// <summary>
    /// A flag set where Default (0) means no optional features; members combine with bitwise or.
    /// </summary>
    [Flags]
    public enum MatchmakingFeatureSet
    {
        Default = 0,
        GetFriendMultiplayerSessions = 1 << 0,
    }

    public enum HardwareCategory
    {
        Unknown,
        Phone,
        Console,
        Computer
    }
    public enum HardwareTier
    {
        Unknown,
        Mobile,
        Budget,
        Standard,
        Premium
    }

    public struct HardwareInfo
    {
        public string m_rawName;
        public HardwareCategory m_category;
        public string m_brand;
        public string m_family;
        public string m_product;
        public uint m_generation;
        public HardwareTier m_tier;
        public bool m_isDevkit;
    }

    public enum MultiplayerJoinRestriction
    {
        Private,
        Friends,
        Public,
    }

    public struct MultiplayerSessionData
    {
        public string m_connectionString;
        public MultiplayerJoinRestriction m_joinRestriction;
        /// <summary>
        /// m_maxPlayers and m_currentPlayers are both unsigned, so counts cannot be negative.
        /// </summary>
        public uint m_maxPlayers;
        public uint m_currentPlayers;
    }

    public struct RemoteMultiplayerSessionData
    {
        /// <summary>
        /// Identifies whose session this is, unlike the local MultiplayerSessionData, which carries
        /// a join restriction instead.
        /// </summary>
        public PlatformUserID m_user;
        public string m_connectionString;
        public uint m_maxPlayers;
        public uint m_currentPlayers;
    }

    public delegate void GetFriendMultiplayerSessionsCompletedHandler(bool succeeded);
    public delegate void GetFriendMultiplayerSessionsResultHandler(RemoteMultiplayerSessionData[] sessionDatas);

    public delegate void AcceptMultiplayerSessionInviteHandler(Invite invite);

    public interface IHardwareInfoProvider
    {
        HardwareInfo HardwareInfo { get; }
    }
}
