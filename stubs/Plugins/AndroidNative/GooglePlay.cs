// Stand-in for Android Native's Google Play services (Stan's Assets): sign-in stays signed out, so there is no player and no account.
using System;
using System.Collections.Generic;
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
	static GPConnectionState _state = GPConnectionState.STATE_UNCONFIGURED;

	public static event Action ActionPlayerConnected = delegate { };
	public static event Action ActionPlayerDisconnected = delegate { };
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	public static GPConnectionState state { get { return _state; } }

	public static bool IsInitialized { get { return _state != GPConnectionState.STATE_UNCONFIGURED; } }

	// The sign-in is not completed here: it ends signed out, with the result a cancelled sign-in gives.
	public void connect()
	{
		_state = GPConnectionState.STATE_DISCONNECTED;
		GooglePlayConnectionResult result = new GooglePlayConnectionResult();
		result.code = GP_ConnectionResultCode.CANCELED;
		ActionConnectionResultReceived(result);
	}

	public void disconnect()
	{
		bool wasConnected = _state == GPConnectionState.STATE_CONNECTED;
		_state = GPConnectionState.STATE_DISCONNECTED;
		if (wasConnected) ActionPlayerDisconnected();
	}
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	// Signed out: no player and no current account.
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
