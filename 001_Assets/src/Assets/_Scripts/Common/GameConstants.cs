/// <summary>
/// Holds the game's tunable settings as static fields, starts them with built-in defaults, and lets
/// Init overwrite them from the "Setting" table of a CSV string. Several integers are kept XORed
/// with BuildingReference.random rather than as plain values. The scalar ones go through properties
/// that apply the XOR on set and undo it on get. The masked arrays (MATCH_COST, the PURCHASE_SHIELD
/// arrays, AUTOTAP_CHECK_MINUTES_ONLINE and the IAP_PROMO_LIMIT integer arrays) hold the XORed form
/// directly, so whoever reads them has to XOR again. Init resets every masked value before it
/// applies the CSV, so it must run before those values are read.
/// </summary>
public class GameConstants
{
	public static int SAVE_INTERVAL = 30; // seconds

	/// <summary>
	/// The initial literal is stored unmasked, so reading CHANGE_NAME_PRICE before Init gives 1500
	/// XOR BuildingReference.random; Init reassigns it through the setter so that it reads back as
	/// 1500.
	/// </summary>
	private static int mChangeNamePrice = 1500;
	/// <summary>
	/// XOR by the same number undoes itself, so a set followed by a get returns the value as long
	/// as BuildingReference.random has not changed in between; e.g. with random 5, setting 1500
	/// stores 1497 and reading gives 1497 ^ 5 = 1500.
	/// </summary>
	public static int CHANGE_NAME_PRICE { get { return mChangeNamePrice ^ BuildingReference.random; } set { mChangeNamePrice = value ^ BuildingReference.random; } }
	/// <summary>
	/// Filled by the five gem package rows (Pile_Of_Gems through Chest_Of_Gems at indexes 0 to 4),
	/// reading column 2 here and column 3 for ARABIC_PURCHASE_GEMS; a slot with no row stays 0.
	/// </summary>
	public static int[] ENGLISH_PURCHASE_GEMS = new int[5];
	public static int[] ARABIC_PURCHASE_GEMS = new int[5];
	/// <summary>
	/// These stay null until their CSV row appears; the three int arrays below are then sized to
	/// the item count of the list and hold masked entries.
	/// </summary>
	public static string[] IAP_PROMO_LIMIT_PACKAGES = null;
	public static int[] IAP_PROMO_LIMIT_VALUES = null;
	public static int[] IAP_PROMO_LIMIT_TIMES = null;
	public static int[] IAP_PROMO_LIMIT_PERCENTAGES = null;
	/// <summary>
	/// Replaced in place by the Gem_Range_For_Calculate_Time row, so its length stays 4 and the row
	/// must supply at least four numbers.
	/// </summary>
	public static int[] gemValues = new int[] {1, 20, 260, 1000};
	/// <summary>
	/// These three arrays are overwritten element by element from the Gold_Water_Range, Oil_Range
	/// and Gem_Range_For_Calculate_Resource rows, so each row needs at least six numbers.
	/// </summary>
	public static float[] resourceRange = new float[] {100, 1000, 10000, 100000, 1000000, 10001250};
	public static float[] darkWaterRange = new float[] {1, 10, 100, 1000, 10000, 100000};
	public static float[] resourceGemRange = new float[] {1, 5, 25, 125, 600, 3000};
	public static float IAP_RATIO = 0.7f;

	//If false -> Find SFS server on start. 
	//If true -> Find SFS server on every connection attemp
	public static bool SHOULD_FIND_SFS_SERVER = false;

	/// <summary>
	/// Filled from the start of a comma list; entries beyond the fifth are ignored and missing ones
	/// keep their earlier values.
	/// </summary>
	public static int[] GEM_SALES = new int[5];
	public static int[] GEM_SALE_PERCENTAGES = new int[5];

	public static int COME_BACK_NOTIFICATION_DURATION = 172800; // 2 days at the moment 60 * 60 * 48

	/// <summary>
	/// Empty until Init; the TERM_SERVICE_LINK and POLICY_LINK rows fill the EN fields from column
	/// 2 and the AR fields from column 3.
	/// </summary>
	public static string EN_TERM_SERVICE_LINK = string.Empty;
	public static string EN_POLICY_LINK = string.Empty;
	public static string AR_TERM_SERVICE_LINK = string.Empty;
	public static string AR_POLICY_LINK = string.Empty;
	public static string FACEBOOK_LINK = string.Empty;
	public static string TWITTER_LINK = string.Empty;
	public static string YOUTUBE_LINK = string.Empty;
	public static string INSTAGRAM_LINK = string.Empty;
	public static string TWITCH_LINK = string.Empty;
	public static string FORUM_LINK = string.Empty;

	public static int SEND_MAIL_COOLDOWN_SECONDS = 60 * 30; // 30 minutes
	public static int SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER = 60 * 60 * 12; // 12 hours
	public static int KICK_OUT_COOLDOWN_SECONDS = 60 * 20; // 20 minutes

	/// <summary>
	/// Init sets the boolean flags by parsing an integer and comparing it with 1, so 0 or any other
	/// number gives false and non-numeric text throws FormatException.
	/// </summary>
	public static bool ENABLE_LOG = true;
	public static bool ENABLE_IAP_LOG = true;
	public static bool ENABLE_ADJUST_LOG = false;
	public static bool ENABLE_SAVE_CHANGES_ONLY = true;//save only change
	public static bool ENABLE_CHECK_HARD_QUIT = true;
	public static bool SEND_LOG_TO_WEBSERVICE = true;
	public static int MAX_LOG = 100;
	public static int MAX_LOG_STRING_LENGTH = 100;
	/// <summary>
	/// The static initializer asks ServerConfig for these values when the class is first
	/// initialized, which is before Init can run; a WEBSERVICE_IP or WEBSERVICE_PING_IP row then
	/// replaces them with its trimmed text.
	/// </summary>
	public static string WEBSERVICE_IP = ServerConfig.GetSetting("webServiceUrl", "http://localhost:3000/error_log/getdata");
	public static string WEBSERVICE_PING_IP = ServerConfig.GetSetting("webServicePingUrl", "http://localhost:3001/error_log/ping");
	public static float CHAT_INTERVAL = 1f; // second
	public static int SAVE_HISTORY_MINUTES = 60; // in 60 minutes
	public static int SEND_TROOP_SECONDS = 10;
	public static float PING_INTERVAL_SECONDS = 30; // second

	public static int SEND_BATLLE_STATUS_SECONDS = 10;
	public static float SEND_BATLLE_STATUS_FIRST_TIME_SECONDS = 0;

	public static int REQUEST_TIME_OUT = 58;//second
	public static int BATTLE_REQUEST_TIME_OUT = 60;//second
	public static int MAX_ONLINE_MINUTES = 360;

	public static float TIME_TO_PEARL_RATE = 1;

	public static int MAX_GRAVES = 40; // max grave for each layout

	public static int MAX_RESET_CONNECTION_TIME = 3;
	/// <summary>
	/// These literals are plain; Init overwrites each entry with its value XOR
	/// BuildingReference.random, so after Init a caller wanting the cost at index 3 must compute
	/// MATCH_COST[3] ^ BuildingReference.random to get 75.
	/// </summary>
	public static int[] MATCH_COST = new int[11] { 0, 10, 50, 75, 110, 170, 250, 380, 580, 750, 1000 };
	public static bool SHOULD_RESET_CONNECTION = true;

	public static bool SHOULD_RESET_CONNECTION_IN_FIGHT = true;

	//chan ket noi yeu
	public static bool ENABLE_WEAK_CONNECTION = true;
	public static int WEAK_CONNECTION_TIME_SECONDS = 30;

	public static int[] PURCHASE_SHIELD_PRICES = new int[3] { 100, 150, 250 };
	/// <summary>
	/// For example, entry 0 is 5 * 24 * 3600 = 432000 seconds; like the prices, all three arrays
	/// hold masked entries after Init.
	/// </summary>
	public static int[] PURCHASE_SHIELD_COOLDOWN_SECONDS = new int[3] { 5 * 24 * 3600, 10 * 24 * 3600, 35 * 24 * 3600 };//5, 10, 35 Days
	public static int[] PURCHASE_SHIELD_DURATION_SECONDS = new int[3] { 1 * 24 * 3600, 2 * 24 * 3600, 7 * 24 * 3600 };//1, 2, 7 Days

	public static bool ENABLE_NO_ONEWEEKSHIELD_TOP_LEAGUE = true;

	public static int[] LAYOUT_OPEN_BY_TOWN_HALL_LEVEL = new int[] { 1, 5, 7 };

	public static float SECONDS_TO_RELOAD_IDLE = 300.0f; // 5 MINUTE

	public static int LINK_DEVICE_CODE_LENGTH = 14;

	public static int TOWN_HALL_LEVEL_LOGIN_GAMESERVICE_AUTO = 4;

	public static int SEND_REVENGE_REQUEST_INTERVAL = 5;

	public static int SEND_ATTACK_REQUEST_INTERVAL = 5;

	private static int mCREATE_CLAN_COST = 40000;
	/// <summary>
	/// Same masked-property pattern as CHANGE_NAME_PRICE; Init resets it to 40000 through the
	/// setter, and the CSV cannot change it because no row key targets it.
	/// </summary>
	public static int CREATE_CLAN_COST { get { return mCREATE_CLAN_COST ^ BuildingReference.random; } set { mCREATE_CLAN_COST = value ^ BuildingReference.random; } }

	public static bool ENABLE_AUTOTAP_CHECK = true;
	public static int[] AUTOTAP_CHECK_MINUTES_ONLINE = new int[4] { 30, 45, 60, 90 }; //MINUTE
	/// <summary>
	/// Undoes the mask on one entry; the index must be 0 to 3 or IndexOutOfRangeException is
	/// thrown, and before Init the entries are plain, so this would return e.g. 30 ^
	/// BuildingReference.random.
	/// </summary>
	public static int GetAutoTapCheckMinuteOnline(int index) { return AUTOTAP_CHECK_MINUTES_ONLINE[index] ^ BuildingReference.random; }
	
	private static int mMAX_IDLE_TIME_AUTO_TAP_CHECK = 30;
	public static int MAX_IDLE_TIME_AUTO_TAP_CHECK { get { return mMAX_IDLE_TIME_AUTO_TAP_CHECK ^ BuildingReference.random; } set { mMAX_IDLE_TIME_AUTO_TAP_CHECK = value ^ BuildingReference.random; } }

	private static int mMAX_IDLE_TIME_ARE_YOU_THERE = 300;
	public static int MAX_IDLE_TIME_ARE_YOU_THERE { get { return mMAX_IDLE_TIME_ARE_YOU_THERE ^ BuildingReference.random; } set { mMAX_IDLE_TIME_ARE_YOU_THERE = value ^ BuildingReference.random; } }

	private static int mPEARL_REWARD_AUTOTAP_CHECK = 3;
	public static int PEARL_REWARD_AUTOTAP_CHECK { get { return mPEARL_REWARD_AUTOTAP_CHECK ^ BuildingReference.random; } set { mPEARL_REWARD_AUTOTAP_CHECK = value ^ BuildingReference.random; } }

	private static int mMIN_SECONDS_TO_RESET_CHECK_ONLINE = 480;
	public static int MIN_SECONDS_TO_RESET_CHECK_ONLINE { get { return mMIN_SECONDS_TO_RESET_CHECK_ONLINE ^ BuildingReference.random; } set { mMIN_SECONDS_TO_RESET_CHECK_ONLINE = value ^ BuildingReference.random; } }

	private static int mAUTO_TAP_CLICK_PASS_NUMB = 3;
	public static int AUTO_TAP_CLICK_PASS_NUMB { get { return mAUTO_TAP_CLICK_PASS_NUMB ^ BuildingReference.random; } set { mAUTO_TAP_CLICK_PASS_NUMB = value ^ BuildingReference.random; } }

	private static int mAUTO_TAP_MAX_CLICK_NUMB = 4;
	public static int AUTO_TAP_MAX_CLICK_NUMB { get { return mAUTO_TAP_MAX_CLICK_NUMB ^ BuildingReference.random; } set { mAUTO_TAP_MAX_CLICK_NUMB = value ^ BuildingReference.random; } }

	public static float RECONNECT_RESENT_REQUEST_DELAY = 1.0f; //second

	public static float SEND_LOAD_COMMAND_DELAY_SECONDS = 1.0f; //second
	public static float MAX_RECONNECT_WAIT_SECONDS = 90.0f;

	private static int mARMY_BUILDING_BOOST_SECONDS = 2700;
	/// <summary>
	/// 2700 seconds is 45 minutes; Init resets it through the setter, and no CSV row key targets
	/// it.
	/// </summary>
	public static int ARMY_BUILDING_BOOST_SECONDS { get { return mARMY_BUILDING_BOOST_SECONDS ^ BuildingReference.random; } set { mARMY_BUILDING_BOOST_SECONDS = value ^ BuildingReference.random; } }
	
	private static int mRESOUCE_BUILDING_BOOST_SECONDS = 21600;
	/// <summary>
	/// 21600 seconds is 6 hours; masked like ARMY_BUILDING_BOOST_SECONDS and likewise untouched by
	/// the CSV.
	/// </summary>
	public static int RESOUCE_BUILDING_BOOST_SECONDS { get { return mRESOUCE_BUILDING_BOOST_SECONDS ^ BuildingReference.random; } set { mRESOUCE_BUILDING_BOOST_SECONDS = value ^ BuildingReference.random; } }

	/// <summary>
	/// A comma-separated list of names kept as one string; the SIGNATURE_ORDER row replaces the
	/// whole string and nothing here splits it.
	/// </summary>
	public static string SIGNATURE_ORDER = "SIGNATURE_UTC_TIME,SIGNATURE_CLIENT_VERSION,SIGNATURE_SFS_VERSION,SIGNATURE_PLAYER_ID,SIGNATURE_VILLAGE_NAME,SIGNATURE_CATEGORY,SIGNATURE_LANGUAGE,SIGNATURE_DEVICE_TYPE,SIGNATURE_OS_VERSION,SIGNATURE_BUILD_DATE,SIGNATURE_BUILD_NUMBER";

	/// <summary>
	/// Resets each masked value to its default, masking with the current BuildingReference.random,
	/// then walks the CSV rows and overwrites matching settings. Calling it again re-masks from the
	/// defaults, while the plain fields keep whatever an earlier run or an earlier row set. A parse
	/// failure on any row throws out of Init and leaves the rows after it unapplied.
	/// </summary>
	public static void Init (string data)
	{
		// Assigning through the setters replaces the unmasked field initializers with masked
		// values, so the getters return the intended numbers from here on.
		CHANGE_NAME_PRICE = 1500;
		CREATE_CLAN_COST = 40000;
		// The XOR is applied inline because the array is written directly; in the shield lines
		// below * binds tighter than ^, so 5 * 24 * 3600 ^ random masks the full 432000.
		MATCH_COST [0] = (0 ^ BuildingReference.random);
		MATCH_COST [1] = (10 ^ BuildingReference.random);
		MATCH_COST [2] = (50 ^ BuildingReference.random);
		MATCH_COST [3] = (75 ^ BuildingReference.random);
		MATCH_COST [4] = (110 ^ BuildingReference.random);
		MATCH_COST [5] = (170 ^ BuildingReference.random);
		MATCH_COST [6] = (250 ^ BuildingReference.random);
		MATCH_COST [7] = (380 ^ BuildingReference.random);
		MATCH_COST [8] = (580 ^ BuildingReference.random);
		MATCH_COST [9] = (750 ^ BuildingReference.random);
		MATCH_COST [10] = (1000 ^ BuildingReference.random);
		AUTOTAP_CHECK_MINUTES_ONLINE [0] = (30 ^ BuildingReference.random);
		AUTOTAP_CHECK_MINUTES_ONLINE [1] = (45 ^ BuildingReference.random);
		AUTOTAP_CHECK_MINUTES_ONLINE [2] = (60 ^ BuildingReference.random);
		AUTOTAP_CHECK_MINUTES_ONLINE [3] = (90 ^ BuildingReference.random);
		MAX_IDLE_TIME_AUTO_TAP_CHECK = 30;
		MAX_IDLE_TIME_ARE_YOU_THERE = 300;
		PEARL_REWARD_AUTOTAP_CHECK = 3;
		MIN_SECONDS_TO_RESET_CHECK_ONLINE = 480;
		AUTO_TAP_CLICK_PASS_NUMB = 3;
		AUTO_TAP_MAX_CLICK_NUMB = 4;
		PURCHASE_SHIELD_PRICES [0] = (100 ^ BuildingReference.random);
		PURCHASE_SHIELD_PRICES [1] = (150 ^ BuildingReference.random);
		PURCHASE_SHIELD_PRICES [2] = (250 ^ BuildingReference.random);
		PURCHASE_SHIELD_COOLDOWN_SECONDS [0] = (5 * 24 * 3600 ^ BuildingReference.random);
		PURCHASE_SHIELD_COOLDOWN_SECONDS [1] = (10 * 24 * 3600 ^ BuildingReference.random);
		PURCHASE_SHIELD_COOLDOWN_SECONDS [2] = (35 * 24 * 3600 ^ BuildingReference.random);
		PURCHASE_SHIELD_DURATION_SECONDS [0] = (1 * 24 * 3600 ^ BuildingReference.random);
		PURCHASE_SHIELD_DURATION_SECONDS [1] = (2 * 24 * 3600 ^ BuildingReference.random);
		PURCHASE_SHIELD_DURATION_SECONDS [2] = (7 * 24 * 3600 ^ BuildingReference.random);
		ARMY_BUILDING_BOOST_SECONDS = 2700;
		RESOUCE_BUILDING_BOOST_SECONDS = 21600;

		int i = 0;
		// CSVReader returns the table as rows by columns and reports through i how many rows to
		// read; the loop uses that count rather than the array's first dimension.
		string[,] values = CSVReader.GetDataReference("Setting", data, out i);

		for (int row = 0; row < i; row++) {
			// This tests the column count of the whole table rather than of one row, so a
			// single-column table skips every row.
			if (values.GetLength(1) > 1) { // for 2 columns and greater	
				// Only the key is trimmed; int.Parse accepts surrounding whitespace in the value,
				// and the string settings trim theirs explicitly. Unknown keys do nothing, and
				// when a key repeats the later row wins.
				switch (values[row, 0].Trim()) {
					case "SAVE_INTERVAL":
						SAVE_INTERVAL = int.Parse (values [row, 1]);
						break;
					case "SAVE_HISTORY_MINUTES":
						SAVE_HISTORY_MINUTES = int.Parse (values [row, 1]);
						break;
					case "SEND_TROOP_SECONDS":
						SEND_TROOP_SECONDS = int.Parse (values [row, 1]);
						break;
					case "SEND_BATLLE_STATUS_SECONDS":
						SEND_BATLLE_STATUS_SECONDS = int.Parse (values [row, 1]);
						break;
					case "REQUEST_TIME_OUT":
						REQUEST_TIME_OUT = int.Parse (values [row, 1]);
						break;
					case "BATTLE_REQUEST_TIME_OUT":
						BATTLE_REQUEST_TIME_OUT = int.Parse (values [row, 1]);
						break;
					case "CHANGE_NAME_PRICE":
						CHANGE_NAME_PRICE = int.Parse (values [row, 1]);
						break;
					case "MAX_RESET_CONNECTION_TIME":
						MAX_RESET_CONNECTION_TIME = int.Parse (values [row, 1]);
						break;
					case "PING_INTERVAL_SECONDS":
						// Only this key tolerates an empty value, keeping the default 30; an empty
						// value for any other numeric key throws FormatException.
						if (values [row, 1] != string.Empty) {
							// InvariantCulture makes "0.5" parse the same on devices whose locale
							// uses a comma as the decimal separator; the int.Parse calls use the
							// current culture.
							PING_INTERVAL_SECONDS = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					case "TIME_TO_PEARL_RATE":
						TIME_TO_PEARL_RATE = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "ENABLE_LOG":
						ENABLE_LOG = int.Parse (values [row, 1]) == 1;
						break;
					case "MAX_GRAVES":
						MAX_GRAVES = int.Parse (values [row, 1]);
						break;
					case "SHOULD_RESET_CONNECTION":
						SHOULD_RESET_CONNECTION = int.Parse (values [row, 1]) == 1;
						break;
					case "SEND_LOG_TO_WEBSERVICE":
						SEND_LOG_TO_WEBSERVICE = int.Parse (values [row, 1]) == 1;
						break;
					case "ENABLE_IAP_LOG":
						ENABLE_IAP_LOG = int.Parse (values [row, 1]) == 1;
						break;
					case "ENABLE_ADJUST_LOG":
						ENABLE_ADJUST_LOG = int.Parse (values [row, 1]) == 1;
						break;
					case "ENABLE_SAVE_CHANGES_ONLY":
						ENABLE_SAVE_CHANGES_ONLY = int.Parse (values [row, 1]) == 1;
						break;
					case "ENABLE_CHECK_HARD_QUIT":
						ENABLE_CHECK_HARD_QUIT = int.Parse (values [row, 1]) == 1;
						break;
					case "MAX_LOG":
						MAX_LOG = int.Parse (values [row, 1]);
						break;
					case "MAX_LOG_STRING_LENGTH":
						MAX_LOG_STRING_LENGTH = int.Parse (values [row, 1]);
						break;
					case "IAP_RATIO":
						IAP_RATIO = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "CHAT_INTERVAL":
						CHAT_INTERVAL = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "COME_BACK_NOTIFICATION_DURATION":
						COME_BACK_NOTIFICATION_DURATION = int.Parse (values [row, 1]);
						break;
					case "SEND_MAIL_COOLDOWN_SECONDS":
						SEND_MAIL_COOLDOWN_SECONDS = int.Parse (values [row, 1]);
						break;
					case "SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER":
						SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER = int.Parse (values [row, 1]);
						break;
					case "KICK_OUT_COOLDOWN_SECONDS":
						KICK_OUT_COOLDOWN_SECONDS = int.Parse (values [row, 1]);
						break;
					case "MAX_ONLINE_MINUTES":
						MAX_ONLINE_MINUTES = int.Parse (values [row, 1]);
						break;
					case "Pile_Of_Gems":
						ENGLISH_PURCHASE_GEMS [0] = int.Parse (values [row, 2]);
						ARABIC_PURCHASE_GEMS [0] = int.Parse (values [row, 3]);
						break;
					case "Bag_Of_Gems":
						ENGLISH_PURCHASE_GEMS [1] = int.Parse (values [row, 2]);
						ARABIC_PURCHASE_GEMS [1] = int.Parse (values [row, 3]);
						break;
					case "Sack_Of_Gems":
						ENGLISH_PURCHASE_GEMS [2] = int.Parse (values [row, 2]);
						ARABIC_PURCHASE_GEMS [2] = int.Parse (values [row, 3]);
						break;
					case "Box_Of_Gems":
						ENGLISH_PURCHASE_GEMS [3] = int.Parse (values [row, 2]);
						ARABIC_PURCHASE_GEMS [3] = int.Parse (values [row, 3]);
						break;
					case "Chest_Of_Gems":
						ENGLISH_PURCHASE_GEMS [4] = int.Parse (values [row, 2]);
						ARABIC_PURCHASE_GEMS [4] = int.Parse (values [row, 3]);
						break;
					case "Gem_Range_For_Calculate_Time":
						string[] collect = values [row, 1].Split (new char[] { ',' });
						// The loop runs over the array's length, not the list's: a list of three
						// numbers throws IndexOutOfRangeException, and a list of five leaves the
						// fifth unused.
						for (int g = 0; g < gemValues.Length; g++) {
							gemValues [g] = int.Parse (collect [g]);
						}
						break;
					case "GEM_SALES":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < (collect).Length; g++) {
							// This bound lets a list of any length be applied safely: e.g. seven
							// numbers fill slots 0 to 4 and drop the last two.
							if((GEM_SALES.Length - 1) >= g){
								GEM_SALES [g] = int.Parse (collect [g]);
							}
						}
						break;
					case "GEM_SALE_PERCENTAGES":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < (collect).Length; g++) {
							if((GEM_SALE_PERCENTAGES.Length - 1) >= g){
								GEM_SALE_PERCENTAGES [g] = int.Parse (collect [g]);
							}
						}
						break;
					case "LAYOUT_OPEN_BY_TOWN_HALL_LEVEL":
						collect = values [row, 1].Split (new char[] { ',' });
						// Fixed three iterations, so the list must have at least three numbers.
						for (int w = 0; w < LAYOUT_OPEN_BY_TOWN_HALL_LEVEL.Length; w++) {
							LAYOUT_OPEN_BY_TOWN_HALL_LEVEL [w] = int.Parse (collect [w]);
						}
						break;
					case "PURCHASE_SHIELD_PRICES":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int w = 0; w < PURCHASE_SHIELD_PRICES.Length; w++) {
							// Parsed values are masked before storing, matching the defaults set
							// at the start of Init.
							PURCHASE_SHIELD_PRICES [w] = int.Parse (collect [w]) ^ BuildingReference.random;
						}
						break;
					case "PURCHASE_SHIELD_COOLDOWN_SECONDS":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int w = 0; w < PURCHASE_SHIELD_COOLDOWN_SECONDS.Length; w++) {
							PURCHASE_SHIELD_COOLDOWN_SECONDS [w] = int.Parse (collect [w]) ^ BuildingReference.random;
						}
						break;
					case "PURCHASE_SHIELD_DURATION_SECONDS":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int w = 0; w < PURCHASE_SHIELD_DURATION_SECONDS.Length; w++) {
							PURCHASE_SHIELD_DURATION_SECONDS [w] = int.Parse (collect [w]) ^ BuildingReference.random;
						}
						break;
					case "Gold_Water_Range":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < resourceRange.Length; g++) {
							resourceRange [g] = float.Parse (collect [g], System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					case "Oil_Range":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < darkWaterRange.Length; g++) {
							darkWaterRange [g] = float.Parse (collect [g], System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					case "Gem_Range_For_Calculate_Resource":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < resourceGemRange.Length; g++) {
							resourceGemRange [g] = float.Parse (collect [g], System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					case "WEBSERVICE_IP":
						// The CSV value replaces the ServerConfig value read by the static
						// initializer.
						WEBSERVICE_IP = values [row, 1].Trim ();
						break;
					case "WEBSERVICE_PING_IP":
						WEBSERVICE_PING_IP = values [row, 1].Trim ();
						break;
					case "TERM_SERVICE_LINK":
						EN_TERM_SERVICE_LINK = values [row, 2].Trim ();
						AR_TERM_SERVICE_LINK = values [row, 3].Trim ();
						break;
					case "POLICY_LINK":
						EN_POLICY_LINK = values [row, 2].Trim ();
						AR_POLICY_LINK = values [row, 3].Trim ();
						break;
					case "FACEBOOK_LINK":
						FACEBOOK_LINK = values [row, 1].Trim ();
						break;
					case "TWITTER_LINK":
						TWITTER_LINK = values [row, 1].Trim ();
						break;
					case "YOUTUBE_LINK":
						YOUTUBE_LINK = values [row, 1].Trim ();
						break;
					case "INSTAGRAM_LINK":
						INSTAGRAM_LINK = values [row, 1].Trim ();
						break;
					case "TWITCH_LINK":
						TWITCH_LINK = values [row, 1].Trim ();
						break;
					case "FORUM_LINK":
						FORUM_LINK = values [row, 1].Trim ();
						break;
					case "SIGNATURE_ORDER":
						SIGNATURE_ORDER = values [row, 1].Trim ();
						break;
					case "ENABLE_WEAK_CONNECTION":
						ENABLE_WEAK_CONNECTION = int.Parse (values [row, 1]) == 1;
						break;
					case "WEAK_CONNECTION_TIME_SECONDS":
						WEAK_CONNECTION_TIME_SECONDS = int.Parse (values [row, 1]);
						break;
					case "ENABLE_NO_ONEWEEKSHIELD_TOP_LEAGUE":
						ENABLE_NO_ONEWEEKSHIELD_TOP_LEAGUE = int.Parse (values [row, 1]) == 1;
						break;
					case "SEND_BATLLE_STATUS_FIRST_TIME_SECONDS":
						SEND_BATLLE_STATUS_FIRST_TIME_SECONDS = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "SECONDS_TO_RELOAD_IDLE":
						SECONDS_TO_RELOAD_IDLE = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "LINK_DEVICE_CODE_LENGTH":
						LINK_DEVICE_CODE_LENGTH = int.Parse (values [row, 1]);
						break;
					case "TOWN_HALL_LEVEL_LOGIN_GAMESERVICE_AUTO":
						TOWN_HALL_LEVEL_LOGIN_GAMESERVICE_AUTO = int.Parse (values [row, 1]);
						break;
					case "SHOULD_RESET_CONNECTION_IN_FIGHT":
						SHOULD_RESET_CONNECTION_IN_FIGHT = int.Parse (values [row, 1]) == 1;
						break;
					case "MATCH_COST":
						collect = values [row, 1].Split (new char[] { ',' });
						for (int g = 0; g < MATCH_COST.Length; g++) {
							// Eleven entries are required here, one for each element of
							// MATCH_COST, and each is stored masked.
							MATCH_COST [g] = int.Parse (collect [g]) ^ BuildingReference.random;
						}
						break;
					case "SEND_REVENGE_REQUEST_INTERVAL":
						SEND_REVENGE_REQUEST_INTERVAL = int.Parse (values [row, 1]);
						break;
					case "SEND_ATTACK_REQUEST_INTERVAL":
						SEND_ATTACK_REQUEST_INTERVAL = int.Parse (values [row, 1]);
						break;
					case "MAX_IDLE_TIME_AUTO_TAP_CHECK":
						MAX_IDLE_TIME_AUTO_TAP_CHECK = int.Parse (values [row, 1]);
						break;
					case "PEARL_REWARD_AUTOTAP_CHECK":
						PEARL_REWARD_AUTOTAP_CHECK = int.Parse (values [row, 1]);
						break;
					case "MIN_SECONDS_TO_RESET_CHECK_ONLINE":
						MIN_SECONDS_TO_RESET_CHECK_ONLINE = int.Parse (values [row, 1]);
						break;
					case "ENABLE_AUTOTAP_CHECK":
						ENABLE_AUTOTAP_CHECK = int.Parse (values [row, 1]) == 1;
						break;
					case "AUTOTAP_CHECK_MINUTES_ONLINE":
						// The parsed minutes are stored masked; GetAutoTapCheckMinuteOnline
						// recovers them, and the list needs at least four numbers.
						string[] timeOnlineCollect = values [row, 1].Split (new char[] { ',' });
						for (int i2 = 0; i2 < AUTOTAP_CHECK_MINUTES_ONLINE.Length; i2++) {
							AUTOTAP_CHECK_MINUTES_ONLINE [i2] = int.Parse (timeOnlineCollect [i2]) ^ BuildingReference.random;
						}
						break;
					case "AUTO_TAP_CLICK_PASS_NUMB":
						AUTO_TAP_CLICK_PASS_NUMB = int.Parse (values [row, 1]);
						break;
					case "AUTO_TAP_MAX_CLICK_NUMB":
						AUTO_TAP_MAX_CLICK_NUMB = int.Parse (values [row, 1]);
						break;
					case "RECONNECT_RESENT_REQUEST_DELAY":
						RECONNECT_RESENT_REQUEST_DELAY = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "SEND_LOAD_COMMAND_DELAY_SECONDS":
						SEND_LOAD_COMMAND_DELAY_SECONDS = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "MAX_RECONNECT_WAIT_SECONDS":
						MAX_RECONNECT_WAIT_SECONDS = float.Parse (values [row, 1], System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "IAP_PROMO_LIMIT_PACKAGES":
						// The whole value is trimmed before splitting, so individual names keep
						// inner spaces: "a, b" yields "a" and " b".
						IAP_PROMO_LIMIT_PACKAGES = values [row, 1].Trim ().Split (new char[] { ',' });
						break;
					case "IAP_PROMO_LIMIT_VALUES":
						collect = values [row, 1].Split (new char[] { ',' });
						// The array is reallocated to the list's size, so its length follows the
						// CSV; an empty value yields one empty item and int.Parse then throws.
						IAP_PROMO_LIMIT_VALUES = new int[collect.Length];
						for (int g = 0; g < IAP_PROMO_LIMIT_VALUES.Length; g++) {
							IAP_PROMO_LIMIT_VALUES [g] = int.Parse (collect [g]) ^ BuildingReference.random;
						}
						break;
					case "IAP_PROMO_LIMIT_TIMES":
						collect = values [row, 1].Split (new char[] { ',' });
						// Same sizing and masking as IAP_PROMO_LIMIT_VALUES; nothing here checks
						// that the promo lists have matching lengths.
						IAP_PROMO_LIMIT_TIMES = new int[collect.Length];
						for (int g = 0; g < IAP_PROMO_LIMIT_TIMES.Length; g++) {
							IAP_PROMO_LIMIT_TIMES [g] = int.Parse (collect [g]) ^ BuildingReference.random;
						}
						break;
					case "IAP_PROMO_LIMIT_PERCENTAGES":
						collect = values [row, 1].Split (new char[] { ',' });
						IAP_PROMO_LIMIT_PERCENTAGES = new int[collect.Length];
						for (int g = 0; g < IAP_PROMO_LIMIT_PERCENTAGES.Length; g++) {
							IAP_PROMO_LIMIT_PERCENTAGES [g] = int.Parse (collect [g]) ^ BuildingReference.random;
						}
						break;
				}
			}
		}
	}
}
