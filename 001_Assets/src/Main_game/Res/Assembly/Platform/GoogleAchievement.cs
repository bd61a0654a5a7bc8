// The game's Google Play achievements and sign-in reminder flags; achievements unlock only while signed in.
using System.Collections.Generic;

public class GoogleAchievement
{
	public const string GoogleSignInReminderKey = "GoogleSignInReminder";

	public static bool shouldShowReminder = false;
	public static bool shouldAuthenticated = false;
	public static bool isAddGameServiceToAccountPopupShowing = false;

	// The achievements (id, level) unlocked on Google Play in this session.
	public static List<string> unlocked = new List<string>();

	public static void UnlockAchievement(int achievementId, int level)
	{
		if (!MyGooglePlay.IsConnectedToGooglePlay())
		{
			return;
		}
		string key = achievementId + "_" + level;
		if (!unlocked.Contains(key))
		{
			unlocked.Add(key);
		}
	}
}
