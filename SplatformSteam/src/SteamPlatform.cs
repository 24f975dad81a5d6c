/*
 * Holds the single shared Platform value that marks a user ID as Steam's.
 */
namespace Splatform.Steam
{
	public static class SteamPlatform
	{
		public static readonly Platform s_platform = new Platform("Steam");
	}
}
