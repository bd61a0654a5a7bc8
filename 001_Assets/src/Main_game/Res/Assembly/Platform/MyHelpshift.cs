// The game's wrapper over Helpshift (support chat and FAQs); no support service here: it keeps what was asked.
using UnityEngine;

public class MyHelpshift
{
	private static MyHelpshift instance;

	public static MyHelpshift Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MyHelpshift();
			}
			return instance;
		}
	}

	public string language = "en";
	public string lastOpened;
	public int notificationCount = 0;

	public void ShowConversation()
	{
		lastOpened = "conversation";
	}

	public void ShowFAQs()
	{
		lastOpened = "faqs";
	}

	public void SetLanguage(string languageCode)
	{
		language = languageCode;
	}

	// The number of unread support replies; no service answers, so none.
	public int QueryNotificationCount(bool isAsync)
	{
		notificationCount = 0;
		return notificationCount;
	}
}
