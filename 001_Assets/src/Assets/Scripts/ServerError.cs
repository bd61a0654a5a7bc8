// The game server's error codes and the text the game shows for each (the red fly text).
using UnityEngine;

public class ServerError
{
	public const int NULL = 0;
	public const int FileNotFound = 1;
	public const int INVALID_EMAIL_CHARACTERS = 5;
	public const int USER_ALREADY_EXISTS = 6;
	public const int EMAIL_NOT_FOUND_IN_SYSTEM = 7;
	public const int UserNotLogin = 8;
	public const int UnverifiedUser = 9;
	public const int ClanNotExisted = 10;
	public const int CLAN_MISSING = ClanNotExisted;
	public const int ATTACK_NOT_AVAILABLE = 11;
	public const int BLOCK_ATTACK_BEFORE_KICK = 12;

	// The localized text of an error code ("ServerError_<code>"), or the general error text where the table has none.
	public static string ToString(int code)
	{
		string key = "ServerError_" + code;
		string text = Localization.instance.Get(key);
		if (string.IsNullOrEmpty(text) || text == key)
		{
			text = Localization.instance.Get("Error_LabelContent");
		}
		return text;
	}
}
