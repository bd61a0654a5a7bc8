/// <summary>
/// Integer codes held as compile-time constants, with two nested classes, SaveType and Platform,
/// holding their own separate code sets. Values are distinct within each set, but the nested sets
/// restart at zero and so overlap the outer codes. Only context tells which set a given int belongs
/// to. Because C# copies const values into every calling assembly at compile time, changing any
/// value requires rebuilding each user.
/// </summary>
public class ServerCommand
{
	/// <summary>
	/// Outer codes are not contiguous: 7, 9, 11, 20 and others are skipped. Code that loops over or
	/// range-checks these values must not assume every integer from 4 to 92 is defined.
	/// </summary>
	public const int LOAD_BATTLE_LOG = 4;

	public const int ADD_EMAIL = 5;

	public const int LOAD_FROM_EMAIL = 6;

	public const int LOAD_ACHIEVEMENTS = 8;

	public const int LOAD_FACEBOOK_FRIENDS = 10;

	public const int REQUEST_EMAIL_PASSWORD_RESET = 12;

	public const int RESET_EMAIL_PASSWORD = 13;

	public const int RELEASE_TROOPS = 14;

	public const int BUILD_CLAN_CASTLE = 15;

	public const int CHECK_USERNAME = 16;

	public const int PING = 17;

	public const int GET_USER_PROFILE = 18;

	public const int SAVE_LOG = 19;

	public const int CREATE_CLAN = 21;

	public const int LIST_CLANS = 22;

	public const int LOAD_CLAN = 23;

	public const int JOIN_CLAN = 24;

	public const int LEAVE_CLAN = 25;

	public const int SEND_CLAN_MESSAGE = 26;

	public const int EDIT_CLAN = 27;

	public const int SEARCH_CLANS = 28;

	public const int CHANGE_CLAN_ROLE = 29;

	public const int KICK_CLAN_MEMBER = 30;

	public const int LOGIN_CLAN = 31;

	public const int ACCEPT_JOIN_CLAN_REQUEST = 32;

	public const int REJECT_JOIN_CLAN_REQUEST = 33;

	public const int LOAD_CLAN_MESSAGES = 34;

	public const int LIST_PLAYERS = 35;

	public const int LIST_PUBLIC_CLANS = 36;

	public const int REQUEST_CLAN_TROOPS = 37;

	public const int DONATE_CLAN_TROOPS = 38;

	public const int GET_CLAN = 39;

	public const int INVITE_JOIN_CLAN = 40;

	public const int ACCEPT_INVITE_JOIN_CLAN = 41;

	public const int REJECT_INVITE_JOIN_CLAN = 42;

	public const int PAY_REQUEST_CLAN_TROOPS_NOW = 43;

	public const int LIST_LEAGUE_PLAYER = 44;

	public const int LOAD_INBOX = 50;

	public const int ACCEPT_TOURNAMENT_REWARD = 51;

	public const int ACCEPT_LEAGUE_REWARD = 52;

	public const int LOAD_NOTICES = 60;

	public const int MARK_NOTICES = 61;

	public const int BATTLE_STATUS = 62;

	public const int GET_NEWS = 64;

	public const int PURCHASE = 70;

	public const int DAU = 71;

	public const int LOAD = 80;

	public const int SAVE = 81;

	public const int LOAD_OPPONENT = 82;

	public const int LOAD_OTHER = 83;

	public const int LOAD_REVENGE_OPPONENT = 84;

	public const int SAVE_AND_LOAD_OPPONENT = 85;

	public const int LOAD_REPLAY = 86;

	public const int LOAD_REPLAY_BYTE = 87;

	public const int LOAD_BY_GAMECENTER = 88;

	public const int GET_LINK_DEVICE_CODE = 89;

	public const int LOAD_BY_LINK_DEVICE_CODE = 90;

	public const int CHECK_GAME_SERVICE_ID = 91;

	/// <summary>
	/// At 92 this is the highest outer code. A lookup table indexed by code therefore needs 93
	/// slots.
	/// </summary>
	public const int LOAD_BY_EMAIL_WITH_GAME_SERVICE_ID = 92;

	/// <summary>
	/// SaveType values run contiguously from 0 to 8, so ALL equals the default value of an
	/// uninitialised int field.
	/// </summary>
	public class SaveType
	{
		public const int ALL = 0;

		public const int CAMPAIGN = 1;

		public const int DEVICE = 2;

		public const int FACEBOOK = 3;

		public const int FIGHT = 4;

		public const int DEVICE_INFO_AND_CURRENCY = 5;

		public const int CHANGES_ONLY = 6;

		public const int FIGHT_BYTE = 7;

		public const int SAVE_LAYOUTS = 8;
	}

	/// <summary>
	/// Only two values exist here, 0 and 1; any other integer matches neither constant.
	/// </summary>
	public class Platform
	{
		public const int IOS = 0;

		public const int ANDROID = 1;
	}
}
