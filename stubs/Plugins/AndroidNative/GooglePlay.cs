// Stand-in for Android Native's Google Play services (Stan's Assets): the sign-in signs in as the one local account that
// the replies folder's google_account.json gives ({"playerId": ..., "name": ..., "account": <e-mail>}); without that
// file it stays signed out, so there is no player and no account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(T)) as T;
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
			}
			return _instance;
		}
	}
}

public enum GPConnectionState
{
	STATE_UNCONFIGURED,
	STATE_DISCONNECTED,
	STATE_CONNECTING,
	STATE_CONNECTED
}

public enum GP_ConnectionResultCode
{
	SUCCESS = 0,
	SIGN_IN_REQUIRED = 4,
	CANCELED = 13
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;

	public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
}

public class GooglePlayerTemplate
{
	public string playerId;
	public string name;
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	GPConnectionState _state = GPConnectionState.STATE_UNCONFIGURED;

	public static event Action ActionPlayerConnected = delegate { };
	public static event Action ActionPlayerDisconnected = delegate { };
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	public static GPConnectionState state { get { return instance._state; } }

	public static bool IsInitialized { get { return instance._state != GPConnectionState.STATE_UNCONFIGURED; } }

	// Signs in as the local account where the replies folder gives one; else it ends signed out, with the result a
	// cancelled sign-in gives.
	public void connect()
	{
		string file = string.IsNullOrEmpty(Sfs2X.SmartFox.RepliesFolder) ? null : Path.Combine(Sfs2X.SmartFox.RepliesFolder, "google_account.json");
		GooglePlayConnectionResult result = new GooglePlayConnectionResult();
		if (file == null || !File.Exists(file))
		{
			_state = GPConnectionState.STATE_DISCONNECTED;
			result.code = GP_ConnectionResultCode.CANCELED;
			ActionConnectionResultReceived(result);
			return;
		}
		using (JsonDocument account = JsonDocument.Parse(File.ReadAllText(file)))
		{
			GooglePlayerTemplate player = new GooglePlayerTemplate();
			player.playerId = account.RootElement.GetProperty("playerId").GetString();
			player.name = account.RootElement.GetProperty("name").GetString();
			GooglePlayManager.instance.player = player;
			GooglePlayManager.instance.currentAccount = account.RootElement.GetProperty("account").GetString();
		}
		_state = GPConnectionState.STATE_CONNECTED;
		result.code = GP_ConnectionResultCode.SUCCESS;
		ActionConnectionResultReceived(result);
		ActionPlayerConnected();
	}

	public void disconnect()
	{
		bool wasConnected = _state == GPConnectionState.STATE_CONNECTED;
		_state = GPConnectionState.STATE_DISCONNECTED;
		GooglePlayManager.instance.player = null;
		GooglePlayManager.instance.currentAccount = null;
		if (wasConnected) ActionPlayerDisconnected();
	}
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	// The signed-in player and account; none while signed out.
	public GooglePlayerTemplate player;
	public string currentAccount;
	public List<string> deviceGoogleAccountList = new List<string>();

	public static event Action<List<string>> ActionAvailableDeviceAccountsLoaded = delegate { };

	// No Google account is on this device.
	public void RetrieveDeviceGoogleAccounts()
	{
		deviceGoogleAccountList.Clear();
		ActionAvailableDeviceAccountsLoaded(deviceGoogleAccountList);
	}

	public void showAchievementsUI()
	{
	}
}
