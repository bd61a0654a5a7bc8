// The game's login signature: the MD5 of one of its keys with the user id and the login time.
namespace AdMod
{
	public class ChiaKhoa
	{
		private static readonly string[] keys = { "LOGIN_KEY_PLACEHOLDER_1", "LOGIN_KEY_PLACEHOLDER_2" };

		// The signature of (userId, mtime) with key number index (1-based); null for a key the game does not have.
		public string ChuKy(string userId, string mtime, int index)
		{
			if (index < 1 || index > keys.Length || mtime == null)
			{
				return null;
			}
			return Utils.Md5Sum(keys[index - 1] + (userId ?? string.Empty) + mtime);
		}
	}
}
