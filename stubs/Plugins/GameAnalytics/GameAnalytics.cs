// Stand-in for the GameAnalytics SDK: sends nothing, keeps the events it is given.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public class Settings
	{
		public string CustomUserID;

		public void SetCustomUserID(string customID)
		{
			CustomUserID = customID;
		}
	}

	public class GameAnalytics : MonoBehaviour
	{
		public static readonly Settings SettingsGA = new Settings();

		// Each event as text: "design:<id>" or "business:<currency>:<amount>:<itemType>:<itemId>:<cartType>".
		public static readonly List<string> SentEvents = new List<string>();

		public static void NewDesignEvent(string eventName)
		{
			SentEvents.Add("design:" + eventName);
		}

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			SentEvents.Add("business:" + currency + ":" + amount + ":" + itemType + ":" + itemId + ":" + cartType);
		}
	}
}
