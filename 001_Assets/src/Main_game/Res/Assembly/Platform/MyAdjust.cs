// The game's wrapper over Adjust (install and event tracking); no tracking service here: the events are kept.
using System.Collections.Generic;

public class MyAdjust
{
	private static MyAdjust instance;

	public static MyAdjust Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MyAdjust();
			}
			return instance;
		}
	}

	// The attribution data of the last Adjust reply (sent with the device info); none without the service.
	public static string LastResponseData = null;

	public List<string> trackedEvents = new List<string>();

	public void EventLogin()
	{
		trackedEvents.Add("login");
	}

	public void EventDiwanLevel(int level)
	{
		trackedEvents.Add("diwan_level_" + level);
	}

	public void AddPackage(string productId, float revenueUSD)
	{
		trackedEvents.Add("purchase " + productId + " " + revenueUSD);
	}
}
