// The game's wrapper over the Android device: native alerts, local notifications and shared preferences. No device here: the alert shown is kept in LastAlert for the host to print.
using System.Collections.Generic;
using UnityEngine;

public class MyAndroidPlugins
{
	public const string PP_KEY_NOTIFICATION_COUNT = "NotificationCount";
	private const string SHARED_PREFERENCES_PREFIX = "SharedPreferences_";

	// The alert on screen: title, message and button titles; null when none is shown.
	public static string[] LastAlert;

	// The local notifications waiting to be shown: "delay seconds | title | message".
	public static List<string> scheduledNotifications = new List<string>();

	public static void ShowAlert(string title, string message, string button)
	{
		LastAlert = new string[] { title, message, button };
		Global.isAlertActive = true;
		Debug.Log("Alert: " + title + " | " + message + " [" + button + "]");
	}

	public static void ShowAlert(string title, string message, string button, string otherButton)
	{
		LastAlert = new string[] { title, message, button, otherButton };
		Global.isAlertActive = true;
		Debug.Log("Alert: " + title + " | " + message + " [" + button + "] [" + otherButton + "]");
	}

	public static void HideAlert()
	{
		LastAlert = null;
		Global.isAlertActive = false;
	}

	// The texture extensions of the device's GPU; the device stand-in reports none.
	public static string GPUInfo()
	{
		return string.Empty;
	}

	public static string GetAppName()
	{
		return "Lanrerix";
	}

	public static void SendNotification(int id, int delaySeconds, string title, string message, Color32 color, bool vibrate, bool sound, bool light, string smallIcon)
	{
		scheduledNotifications.Add(delaySeconds + " | " + title + " | " + message);
	}

	public static void CancelAllLocalNotifications()
	{
		scheduledNotifications.Clear();
	}

	public static void ClearAllNotifications()
	{
		PlayerPrefs.SetInt(PP_KEY_NOTIFICATION_COUNT, 0);
	}

	public static string SharedPreferencesGetString(string key)
	{
		return PlayerPrefs.GetString(SHARED_PREFERENCES_PREFIX + key, string.Empty);
	}

	public static void SharedPreferencesSet(string key, string value)
	{
		PlayerPrefs.SetString(SHARED_PREFERENCES_PREFIX + key, value);
		PlayerPrefs.Save();
	}
}
