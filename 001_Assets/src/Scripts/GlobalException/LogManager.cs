// The game's client event log: keeps entries (code, server time, text, data) in PlayerPrefs and sends them to the error-log web service, or to the game server (user_service LOG) where the settings say so.
using System;
using UnityEngine;
using Boomlagoon.JSON;

public class LogManager : Singleton<LogManager>
{
	private const string PREFS_KEY = "LogManager";

	public enum LOG_TYPE
	{
		LOG_SYSTEM = 1,
		IAP = 7,
	}

	public enum Type
	{
		GAME = 3,
	}

	public enum LogType
	{
		Auto_Tap = 15,
	}

	public enum LogCode
	{
		JoinSendRequest = 13,
	}

	private JSONArray logs;
	private bool isSending;
	private int sendingCount;

	public void Init()
	{
		logs = null;
		string saved = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
		// An empty or unreadable saved log gives a new empty list, so a corrupt saved log is
		// dropped.
		if (saved != string.Empty)
		{
			logs = JSONArray.Parse(saved);
		}
		if (logs == null)
		{
			logs = new JSONArray();
		}
	}

	public void WriteLog(Enum type, DateTime time, string message, JSONObject data = null)
	{
		// The enum's number is stored, e.g. LOG_TYPE.IAP as 7.
		WriteLog(Convert.ToInt32(type), time, message, data);
	}

	public void WriteLog(int type, DateTime time, string message, JSONObject data = null)
	{
		if (!GameConstants.ENABLE_LOG)
		{
			return;
		}
		if (logs == null)
		{
			Init();
		}

		JSONObject entry = new JSONObject();
		entry.Add("type", type);
		entry.Add("time", time.ToString(Utils.TIME_FORMAT));
		entry.Add("userId", AccountManager.userId);
		// an error may come before the server settings are read: the entry is kept without the build number then
		entry.Add("version", ServerConfig.Instance != null ? ServerConfig.Instance.GetBuildNumber() : string.Empty);
		entry.Add("message", message ?? string.Empty);
		if (data != null)
		{
			entry.Add("data", data);
		}
		logs.Add(entry);
		// The whole list is saved on each write, so the entries outlive a restart until they are
		// sent.
		PlayerPrefs.SetString(PREFS_KEY, logs.ToString());
		PlayerPrefs.Save();
	}

	// Sends the kept entries; they are dropped once the web service has taken them.
	public void SendLog()
	{
		if (logs == null)
		{
			Init();
		}
		// A second send is refused while one is running.
		if (isSending || logs.Length == 0)
		{
			return;
		}
		if (!GameConstants.SEND_LOG_TO_WEBSERVICE)
		{
			// Through the game server instead (user_service LOG), once logged in.
			if (SFSConnector.Self != null && SFSConnector.Self.IsLoggedIn())
			{
				isSending = true;
				sendingCount = logs.Length;
				SFSConnector.Self.SendLog(logs.ToString(), gameObject, "SendLogCallback", "SendLogError");
			}
			return;
		}

		isSending = true;
		// Only the entries sent are dropped: if 5 are sent and 2 more are written meanwhile, the 2
		// stay.
		int sentCount = logs.Length;
		WebBrowser.SendRequestAsyn(new Games.Web.RequestInfor
		{
			url = GameConstants.WEBSERVICE_IP + "?data=" + Uri.EscapeDataString(logs.ToString()),
			method = Games.Web.HttpRequestMethod.Get
		},
		null,
		delegate(WWW www)
		{
			isSending = false;
			// On an error every entry stays for the next SendLog.
			if (string.IsNullOrEmpty(www.error))
			{
				JSONArray rest = new JSONArray();
				for (int i = sentCount; i < logs.Length; i++)
				{
					rest.Add(logs[i]);
				}
				logs = rest;
				PlayerPrefs.SetString(PREFS_KEY, logs.ToString());
				PlayerPrefs.Save();
			}
		});
	}

	private void SendLogCallback()
	{
		isSending = false;
		JSONArray rest = new JSONArray();
		for (int i = sendingCount; i < logs.Length; i++)
		{
			rest.Add(logs[i]);
		}
		logs = rest;
		PlayerPrefs.SetString(PREFS_KEY, logs.ToString());
		PlayerPrefs.Save();
	}

	private void SendLogError(int errorCode)
	{
		// The entries stay for the next SendLog.
		isSending = false;
	}
}
